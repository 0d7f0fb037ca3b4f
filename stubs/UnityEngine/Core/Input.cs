// Stand-in for UnityEngine.Input (engine stand-in): the touches and keys of the current frame. The host feeds
// them before a frame with SetTouches / SetKey (the stand-in's own API); touches last for that one frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		private static Touch[] s_nextTouches = new Touch[0];
		private static Touch[] s_touches = new Touch[0];
		private static readonly HashSet<KeyCode> s_keysHeld = new HashSet<KeyCode>();
		private static HashSet<KeyCode> s_keysThisFrame = new HashSet<KeyCode>();
		private static HashSet<KeyCode> s_keysLastFrame = new HashSet<KeyCode>();

		// Host API: the fingers on the screen during the next frame.
		public static void SetTouches(params Touch[] touches)
		{
			s_nextTouches = touches == null ? new Touch[0] : (Touch[])touches.Clone();
		}

		// Host API: press (true) or release (false) a key from the next frame on.
		public static void SetKey(KeyCode key, bool down)
		{
			if (down)
			{
				s_keysHeld.Add(key);
			}
			else
			{
				s_keysHeld.Remove(key);
			}
		}

		public static int touchCount
		{
			get { return s_touches.Length; }
		}

		public static Touch[] touches
		{
			get { return (Touch[])s_touches.Clone(); }
		}

		public static Touch GetTouch(int index)
		{
			return s_touches[index];
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return !s_keysThisFrame.Contains(key) && s_keysLastFrame.Contains(key);
		}

		internal static void BeginFrame()
		{
			s_touches = s_nextTouches;
			s_nextTouches = new Touch[0];
			s_keysLastFrame = s_keysThisFrame;
			s_keysThisFrame = new HashSet<KeyCode>(s_keysHeld);
		}

		internal static void EndFrame()
		{
			s_touches = new Touch[0];
		}

		internal static void ResetStatics()
		{
			s_nextTouches = new Touch[0];
			s_touches = new Touch[0];
			s_keysHeld.Clear();
			s_keysThisFrame = new HashSet<KeyCode>();
			s_keysLastFrame = new HashSet<KeyCode>();
		}
	}
}
