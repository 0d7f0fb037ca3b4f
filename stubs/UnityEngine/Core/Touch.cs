// Stand-in for UnityEngine.Touch (engine stand-in): one finger on the screen during a frame, in pixels from the
// bottom-left corner. The host builds these and hands them to Input.SetTouches.
namespace UnityEngine
{
	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}
}
