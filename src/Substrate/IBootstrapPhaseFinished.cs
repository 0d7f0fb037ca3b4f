/*
 * Exposes a settable Action that implementers hold to signal their bootstrap phase finished.
 */
namespace Substrate
{
	public interface IBootstrapPhaseFinished
	{
		System.Action Finished { get; set; }
	}
}
