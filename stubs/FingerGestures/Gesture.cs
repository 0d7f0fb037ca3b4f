// Stand-in for FingerGestures (the outside gesture library): the gesture objects its recognizers report.
// Discrete gestures (tap, long press) are reported once, recognized; continuous ones (drag, pinch, twist) are
// reported as they start, on every frame while they go on, and when they end.
using System.Collections.Generic;
using UnityEngine;

public abstract class Gesture
{
	private readonly List<FingerGestures.Finger> fingers = new List<FingerGestures.Finger>();

	/// <summary>Current (or, once ended, last) screen position: the fingers' average.</summary>
	public Vector2 Position { get; internal set; }
	/// <summary>Screen position where the fingers went down.</summary>
	public Vector2 StartPosition { get; internal set; }
	public GestureRecognitionState State { get; internal set; }
	/// <summary>Time.time when the gesture started.</summary>
	public float StartTime { get; internal set; }
	public GestureRecognizer Recognizer { get; internal set; }

	public float ElapsedTime
	{
		get { return Time.time - StartTime; }
	}

	/// <summary>The fingers that make the gesture.</summary>
	public IList<FingerGestures.Finger> Fingers
	{
		get { return fingers; }
	}

	internal void SetFingers(IList<FingerGestures.Finger> list)
	{
		fingers.Clear();
		fingers.AddRange(list);
	}
}

public abstract class DiscreteGesture : Gesture
{
}

public abstract class ContinuousGesture : Gesture
{
	public ContinuousGesturePhase Phase
	{
		get
		{
			switch (State)
			{
			case GestureRecognitionState.Started:
				return ContinuousGesturePhase.Started;
			case GestureRecognitionState.InProgress:
				return ContinuousGesturePhase.Updated;
			case GestureRecognitionState.Ended:
			case GestureRecognitionState.Failed:
				return ContinuousGesturePhase.Ended;
			default:
				return ContinuousGesturePhase.None;
			}
		}
	}
}

public class TapGesture : DiscreteGesture
{
	/// <summary>Taps made in a row, as the recognizer required (2 for a double tap).</summary>
	public int Taps { get; internal set; }
}

public class LongPressGesture : DiscreteGesture
{
}

public class DragGesture : ContinuousGesture
{
	/// <summary>Movement since the previous report; on the start report, the whole move so far.</summary>
	public Vector2 DeltaMove { get; internal set; }

	public Vector2 TotalMove
	{
		get { return Position - StartPosition; }
	}
}

public class PinchGesture : ContinuousGesture
{
	/// <summary>Change of the distance between the two fingers since the previous report, in pixels; positive when
	/// they spread apart.</summary>
	public float Delta { get; internal set; }
	/// <summary>Distance between the two fingers.</summary>
	public float Gap { get; internal set; }
}

public class TwistGesture : ContinuousGesture
{
	/// <summary>Rotation of the line between the two fingers since the previous report, in degrees,
	/// counter-clockwise on the screen positive.</summary>
	public float DeltaRotation { get; internal set; }
	public float TotalRotation { get; internal set; }
}
