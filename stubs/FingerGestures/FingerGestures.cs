// Stand-in for FingerGestures (the outside gesture library): the per-frame driver. Once a frame it reads the
// touches from UnityEngine.Input into its fingers, then lets every enabled detector and recognizer look at them,
// detectors first, in the order they were enabled.
using System.Collections.Generic;
using UnityEngine;

public class FingerGestures : MonoBehaviour
{
	/// <summary>
	/// One finger on the screen, followed by its touch fingerId.
	/// </summary>
	public class Finger
	{
		private readonly int index;
		private bool isDown;
		private bool wasDown;
		private Vector2 position;
		private Vector2 previousPosition;
		private Vector2 startPosition;
		private float starTime;

		public Finger(int index)
		{
			this.index = index;
		}

		public int Index { get { return index; } }
		public bool IsDown { get { return isDown; } }
		public bool WasDown { get { return wasDown; } }
		/// <summary>Went down this frame.</summary>
		public bool Began { get { return isDown && !wasDown; } }
		/// <summary>Went up this frame.</summary>
		public bool Ended { get { return !isDown && wasDown; } }
		public Vector2 Position { get { return position; } }
		public Vector2 PreviousPosition { get { return previousPosition; } }
		public Vector2 StartPosition { get { return startPosition; } }
		/// <summary>Time.time when the finger went down.</summary>
		public float StarTime { get { return starTime; } }
		public float DistanceFromStart { get { return (position - startPosition).magnitude; } }

		internal void Update(bool down, Vector2 newPosition)
		{
			wasDown = isDown;
			isDown = down;
			if (isDown && !wasDown)
			{
				startPosition = newPosition;
				previousPosition = newPosition;
				starTime = Time.time;
			}
			else
			{
				previousPosition = position;
			}
			position = newPosition;
		}
	}

	private static FingerGestures instance;

	private readonly List<Finger> fingers = new List<Finger>();
	private readonly List<Finger> touches = new List<Finger>();
	private readonly List<FingerEventDetector> detectors = new List<FingerEventDetector>();
	private readonly List<GestureRecognizer> recognizers = new List<GestureRecognizer>();

	/// <summary>
	/// The driver in the scene; one is made on a new object the first time it is asked for.
	/// </summary>
	public static FingerGestures Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("FingerGestures");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<FingerGestures>();
			}
			return instance;
		}
	}

	/// <summary>Fingers that are down this frame, in fingerId order.</summary>
	public static IList<Finger> Touches
	{
		get { return Instance.touches; }
	}

	/// <summary>Every finger seen so far, down or not; indexed by fingerId.</summary>
	public static IList<Finger> Fingers
	{
		get { return Instance.fingers; }
	}

	internal static void Register(FingerEventDetector detector)
	{
		List<FingerEventDetector> list = Instance.detectors;
		if (!list.Contains(detector))
		{
			list.Add(detector);
		}
	}

	internal static void Unregister(FingerEventDetector detector)
	{
		if (instance != null)
		{
			instance.detectors.Remove(detector);
		}
	}

	internal static void Register(GestureRecognizer recognizer)
	{
		List<GestureRecognizer> list = Instance.recognizers;
		if (!list.Contains(recognizer))
		{
			list.Add(recognizer);
		}
	}

	internal static void Unregister(GestureRecognizer recognizer)
	{
		if (instance != null)
		{
			instance.recognizers.Remove(recognizer);
		}
	}

	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	private void Update()
	{
		UpdateFingers();

		// Copies, so a handler that enables or disables a component does not break the loop.
		foreach (FingerEventDetector detector in detectors.ToArray())
		{
			detector.Step(fingers);
		}
		foreach (GestureRecognizer recognizer in recognizers.ToArray())
		{
			recognizer.Step(touches);
		}
	}

	private void UpdateFingers()
	{
		int count = Input.touchCount;
		bool[] seen = new bool[fingers.Count];
		for (int i = 0; i < count; ++i)
		{
			Touch touch = Input.GetTouch(i);
			int id = touch.fingerId;
			while (fingers.Count <= id)
			{
				fingers.Add(new Finger(fingers.Count));
			}
			Finger finger = fingers[id];
			if (id < seen.Length)
			{
				seen[id] = true;
			}
			bool ending = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
			// A touch that begins and ends between two frames still counts as down for one frame;
			// it is released on the next frame, when it is no longer reported.
			finger.Update(!ending || !finger.IsDown, touch.position);
		}
		for (int id = 0; id < seen.Length; ++id)
		{
			if (!seen[id])
			{
				fingers[id].Update(false, fingers[id].Position);
			}
		}

		touches.Clear();
		foreach (Finger finger in fingers)
		{
			if (finger.IsDown)
			{
				touches.Add(finger);
			}
		}
	}

	/// <summary>
	/// Average position of the given fingers; zero for none.
	/// </summary>
	internal static Vector2 AveragePosition(IList<Finger> list)
	{
		if (list.Count == 0)
		{
			return Vector2.zero;
		}
		Vector2 sum = Vector2.zero;
		foreach (Finger finger in list)
		{
			sum += finger.Position;
		}
		return sum / list.Count;
	}

	internal static Vector2 AverageStartPosition(IList<Finger> list)
	{
		if (list.Count == 0)
		{
			return Vector2.zero;
		}
		Vector2 sum = Vector2.zero;
		foreach (Finger finger in list)
		{
			sum += finger.StartPosition;
		}
		return sum / list.Count;
	}

	/// <summary>
	/// What the main camera sees under a screen point, through Physics.Raycast.
	/// </summary>
	internal static bool Raycast(Vector2 screenPosition, int layerMask, out RaycastHit hit)
	{
		hit = new RaycastHit();
		Camera cam = Camera.main;
		if (cam == null)
		{
			return false;
		}
		Ray ray = cam.ScreenPointToRay(screenPosition);
		return Physics.Raycast(ray, out hit, Mathf.Infinity, layerMask);
	}
}
