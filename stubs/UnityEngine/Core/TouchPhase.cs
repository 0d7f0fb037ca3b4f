// Stand-in for UnityEngine.TouchPhase (engine stand-in): where a finger's touch is in its life.
namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4,
	}
}
