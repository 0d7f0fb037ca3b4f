/*
 * Component contract for boosting: check eligibility, read remaining and total time and
 * effectiveness, then boost.
 */
namespace SimCity
{
	public interface IBoostable : IComponentInterface
	{
	
		bool CanBoost();

		int TimeLeft();

		int TotalTime();

		float BoostEffectiveness();

		void Boost();
	}
}
