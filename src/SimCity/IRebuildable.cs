/*
 * Component contract for rebuilding: costs, remaining and total time, eligibility, status, and
 * starting or rushing a rebuild.
 */
namespace SimCity
{
	public interface IRebuildable : IComponentInterface
	{
		ProtoItemAmount[] RebuildCosts { get; }

		int RebuildTimeLeft { get; }

		int RebuildTime { get; }

		bool CanRebuild();

		bool IsRebuilding();

		void Rebuild();

		void Rush();
	}
}
