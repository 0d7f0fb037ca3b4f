// Stand-in for UnityEngine.WaitForEndOfFrame (engine stand-in): a coroutine yielding it resumes at the end of
// the frame, after LateUpdate.
namespace UnityEngine
{
	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}
}
