// Stand-in for UnityEngine.QueueMode (engine stand-in): when Animation.PlayQueued starts a clip.
namespace UnityEngine
{
	public enum QueueMode
	{
		CompleteOthers = 0,
		PlayNow = 2,
	}
}
