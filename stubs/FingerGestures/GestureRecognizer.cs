// Stand-in for FingerGestures (the outside gesture library): the recognizer components. Each one, while enabled,
// is driven once a frame by FingerGestures with the fingers that are down, and reports what it recognizes
// through its OnGesture event.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class GestureRecognizer : MonoBehaviour
{
	/// <summary>How many fingers make the gesture.</summary>
	public int RequiredFingerCount = 1;

	/// <summary>
	/// When a new gesture may start after one ended: Default and NextFrame from the next frame on,
	/// EndOfTouchSequence only after every finger has been lifted.
	/// </summary>
	public GestureResetMode ResetMode = GestureResetMode.Default;

	private bool waitingForRelease;
	private int lastTouchCount;

	protected virtual void OnEnable()
	{
		FingerGestures.Register(this);
	}

	protected virtual void OnDisable()
	{
		FingerGestures.Unregister(this);
		lastTouchCount = 0;
		waitingForRelease = false;
		ResetState();
	}

	internal void Step(IList<FingerGestures.Finger> touches)
	{
		if (touches.Count == 0)
		{
			waitingForRelease = false;
		}

		// A new set of fingers (one went down or up) starts a new attempt.
		bool fingersChanged = touches.Count != lastTouchCount;
		foreach (FingerGestures.Finger finger in touches)
		{
			fingersChanged |= finger.Began;
		}
		lastTouchCount = touches.Count;

		Recognize(touches, fingersChanged);
	}

	/// <summary>True while a finished gesture must wait for every finger to be lifted.</summary>
	protected bool WaitingForRelease
	{
		get { return waitingForRelease; }
	}

	/// <summary>Called when a gesture ends or fails.</summary>
	protected void GestureFinished()
	{
		if (ResetMode == GestureResetMode.EndOfTouchSequence)
		{
			waitingForRelease = true;
		}
	}

	protected abstract void Recognize(IList<FingerGestures.Finger> touches, bool fingersChanged);

	protected abstract void ResetState();

	protected static bool SameFingers(IList<FingerGestures.Finger> a, IList<FingerGestures.Finger> b)
	{
		if (a.Count != b.Count)
		{
			return false;
		}
		for (int i = 0; i < a.Count; ++i)
		{
			if (a[i] != b[i])
			{
				return false;
			}
		}
		return true;
	}
}

public abstract class GestureRecognizer<T> : GestureRecognizer where T : Gesture
{
	public event Action<T> OnGesture;

	protected void Raise(T gesture)
	{
		gesture.Recognizer = this;
		if (OnGesture != null)
		{
			OnGesture(gesture);
		}
	}
}

/// <summary>
/// Fingers that go down and come up again quickly, without moving; RequiredTaps of them in a row, each
/// within MaxDelayBetweenTaps of the previous one and near the first, make one tap gesture.
/// </summary>
public class TapRecognizer : GestureRecognizer<TapGesture>
{
	public int RequiredTaps = 1;
	/// <summary>Pixels a finger may move and still tap; the same as a drag's, so a touch is one or the other.</summary>
	public float MoveTolerance = 10f;
	/// <summary>Seconds a finger may stay down and still tap.</summary>
	public float MaxDuration = 0.5f;
	public float MaxDelayBetweenTaps = 0.3f;

	private bool tracking;
	private bool failed;
	private int maxFingers;
	private float downTime;
	private Vector2 lastPosition;
	private readonly List<FingerGestures.Finger> tapFingers = new List<FingerGestures.Finger>();
	private int taps;
	private float lastTapTime;
	private float firstTapTime;
	private Vector2 firstTapPosition;

	protected override void Recognize(IList<FingerGestures.Finger> touches, bool fingersChanged)
	{
		if (!tracking)
		{
			bool began = false;
			foreach (FingerGestures.Finger finger in touches)
			{
				began |= finger.Began;
			}
			if (!began)
			{
				return;
			}
			tracking = true;
			failed = false;
			maxFingers = 0;
			downTime = Time.time;
			if (taps > 0 && downTime - lastTapTime > MaxDelayBetweenTaps)
			{
				taps = 0;
			}
		}

		if (touches.Count > 0)
		{
			maxFingers = Mathf.Max(maxFingers, touches.Count);
			if (maxFingers > RequiredFingerCount || Time.time - downTime > MaxDuration)
			{
				failed = true;
			}
			foreach (FingerGestures.Finger finger in touches)
			{
				if (finger.DistanceFromStart > MoveTolerance)
				{
					failed = true;
				}
			}
			lastPosition = FingerGestures.AveragePosition(touches);
			if (touches.Count == RequiredFingerCount)
			{
				tapFingers.Clear();
				tapFingers.AddRange(touches);
			}
			return;
		}

		// Every finger is up: the attempt is over.
		tracking = false;
		if (failed || maxFingers != RequiredFingerCount)
		{
			taps = 0;
			return;
		}
		if (taps > 0 && (lastPosition - firstTapPosition).magnitude > MoveTolerance)
		{
			// Too far from the series' first tap: this one starts a new series.
			taps = 0;
		}
		if (taps == 0)
		{
			firstTapPosition = lastPosition;
			firstTapTime = downTime;
		}
		taps++;
		lastTapTime = Time.time;
		if (taps < RequiredTaps)
		{
			return;
		}

		TapGesture gesture = new TapGesture();
		gesture.StartPosition = firstTapPosition;
		gesture.Position = lastPosition;
		gesture.StartTime = firstTapTime;
		gesture.Taps = taps;
		gesture.State = GestureRecognitionState.Recognized;
		gesture.SetFingers(tapFingers);
		taps = 0;
		Raise(gesture);
	}

	protected override void ResetState()
	{
		tracking = false;
		taps = 0;
	}
}

/// <summary>
/// Fingers held still for Duration seconds.
/// </summary>
public class LongPressRecognizer : GestureRecognizer<LongPressGesture>
{
	public float Duration = 1f;
	public float MoveTolerance = 10f;

	private bool tracking;
	private bool done;
	private float downTime;
	private Vector2 startPosition;

	protected override void Recognize(IList<FingerGestures.Finger> touches, bool fingersChanged)
	{
		if (touches.Count == 0)
		{
			tracking = false;
			return;
		}
		if (!tracking)
		{
			bool began = false;
			foreach (FingerGestures.Finger finger in touches)
			{
				began |= finger.Began;
			}
			if (!began || WaitingForRelease)
			{
				return;
			}
			tracking = true;
			done = false;
			downTime = Time.time;
			startPosition = FingerGestures.AverageStartPosition(touches);
		}
		if (done)
		{
			return;
		}

		bool moved = false;
		foreach (FingerGestures.Finger finger in touches)
		{
			moved |= finger.DistanceFromStart > MoveTolerance;
		}
		if (moved || touches.Count > RequiredFingerCount)
		{
			done = true;
			GestureFinished();
			return;
		}
		if (touches.Count == RequiredFingerCount && Time.time - downTime >= Duration)
		{
			done = true;
			LongPressGesture gesture = new LongPressGesture();
			gesture.StartPosition = startPosition;
			gesture.Position = FingerGestures.AveragePosition(touches);
			gesture.StartTime = downTime;
			gesture.State = GestureRecognitionState.Recognized;
			gesture.SetFingers(touches);
			GestureFinished();
			Raise(gesture);
		}
	}

	protected override void ResetState()
	{
		tracking = false;
		done = false;
	}
}

/// <summary>
/// RequiredFingerCount fingers moving together past MoveTolerance. Reported when it starts, on every frame while
/// the same fingers stay down, and once more, ended, when one of them is lifted or another joins.
/// </summary>
public class DragRecognizer : GestureRecognizer<DragGesture>
{
	public float MoveTolerance = 10f;

	private DragGesture current;
	private Vector2 candidateStart;
	private float candidateTime;

	protected override void Recognize(IList<FingerGestures.Finger> touches, bool fingersChanged)
	{
		if (current != null)
		{
			if (!SameFingers(current.Fingers, touches))
			{
				DragGesture ended = current;
				current = null;
				ended.DeltaMove = Vector2.zero;
				ended.State = GestureRecognitionState.Ended;
				GestureFinished();
				Raise(ended);
			}
			else
			{
				Vector2 position = FingerGestures.AveragePosition(touches);
				current.DeltaMove = position - current.Position;
				current.Position = position;
				current.State = GestureRecognitionState.InProgress;
				Raise(current);
				return;
			}
		}

		if (fingersChanged)
		{
			// Measured from where this set of fingers was when it formed, so lifting one finger of
			// two does not turn the other's earlier travel into a jump.
			candidateStart = FingerGestures.AveragePosition(touches);
			candidateTime = Time.time;
		}
		if (WaitingForRelease || touches.Count != RequiredFingerCount)
		{
			return;
		}
		Vector2 now = FingerGestures.AveragePosition(touches);
		if ((now - candidateStart).magnitude < MoveTolerance)
		{
			return;
		}

		current = new DragGesture();
		current.StartPosition = candidateStart;
		current.Position = now;
		current.DeltaMove = now - candidateStart;
		current.StartTime = candidateTime;
		current.State = GestureRecognitionState.Started;
		current.SetFingers(touches);
		Raise(current);
	}

	protected override void ResetState()
	{
		current = null;
	}
}

/// <summary>
/// Two fingers moving apart or together by more than MinDistance pixels.
/// </summary>
public class PinchRecognizer : GestureRecognizer<PinchGesture>
{
	public float MinDistance = 10f;

	private PinchGesture current;
	private float candidateGap;
	private Vector2 candidateStart;
	private float candidateTime;

	public PinchRecognizer()
	{
		RequiredFingerCount = 2;
	}

	protected override void Recognize(IList<FingerGestures.Finger> touches, bool fingersChanged)
	{
		if (current != null)
		{
			if (!SameFingers(current.Fingers, touches))
			{
				PinchGesture ended = current;
				current = null;
				ended.Delta = 0f;
				ended.State = GestureRecognitionState.Ended;
				GestureFinished();
				Raise(ended);
			}
			else
			{
				float gap = Gap(touches);
				current.Delta = gap - current.Gap;
				current.Gap = gap;
				current.Position = FingerGestures.AveragePosition(touches);
				current.State = GestureRecognitionState.InProgress;
				Raise(current);
				return;
			}
		}

		if (touches.Count != 2)
		{
			return;
		}
		if (fingersChanged)
		{
			candidateGap = Gap(touches);
			candidateStart = FingerGestures.AveragePosition(touches);
			candidateTime = Time.time;
		}
		float now = Gap(touches);
		if (WaitingForRelease || Mathf.Abs(now - candidateGap) < MinDistance)
		{
			return;
		}

		current = new PinchGesture();
		current.StartPosition = candidateStart;
		current.Position = FingerGestures.AveragePosition(touches);
		current.Gap = now;
		current.Delta = now - candidateGap;
		current.StartTime = candidateTime;
		current.State = GestureRecognitionState.Started;
		current.SetFingers(touches);
		Raise(current);
	}

	private static float Gap(IList<FingerGestures.Finger> touches)
	{
		return (touches[1].Position - touches[0].Position).magnitude;
	}

	protected override void ResetState()
	{
		current = null;
	}
}

/// <summary>
/// Two fingers turning around each other by more than MinRotation degrees.
/// </summary>
public class TwistRecognizer : GestureRecognizer<TwistGesture>
{
	public float MinRotation = 5f;

	private TwistGesture current;
	private float lastAngle;
	private float candidateAngle;
	private Vector2 candidateStart;
	private float candidateTime;

	public TwistRecognizer()
	{
		RequiredFingerCount = 2;
	}

	protected override void Recognize(IList<FingerGestures.Finger> touches, bool fingersChanged)
	{
		if (current != null)
		{
			if (!SameFingers(current.Fingers, touches))
			{
				TwistGesture ended = current;
				current = null;
				ended.DeltaRotation = 0f;
				ended.State = GestureRecognitionState.Ended;
				GestureFinished();
				Raise(ended);
			}
			else
			{
				float angle = Angle(touches);
				current.DeltaRotation = DeltaAngle(lastAngle, angle);
				current.TotalRotation += current.DeltaRotation;
				lastAngle = angle;
				current.Position = FingerGestures.AveragePosition(touches);
				current.State = GestureRecognitionState.InProgress;
				Raise(current);
				return;
			}
		}

		if (touches.Count != 2)
		{
			return;
		}
		if (fingersChanged)
		{
			candidateAngle = Angle(touches);
			candidateStart = FingerGestures.AveragePosition(touches);
			candidateTime = Time.time;
		}
		float now = Angle(touches);
		float turned = DeltaAngle(candidateAngle, now);
		if (WaitingForRelease || Mathf.Abs(turned) < MinRotation)
		{
			return;
		}

		current = new TwistGesture();
		current.StartPosition = candidateStart;
		current.Position = FingerGestures.AveragePosition(touches);
		current.DeltaRotation = turned;
		current.TotalRotation = turned;
		current.StartTime = candidateTime;
		current.State = GestureRecognitionState.Started;
		current.SetFingers(touches);
		lastAngle = now;
		Raise(current);
	}

	private static float Angle(IList<FingerGestures.Finger> touches)
	{
		Vector2 d = touches[1].Position - touches[0].Position;
		return (float)(Math.Atan2(d.y, d.x) * 180.0 / Math.PI);
	}

	/// <summary>Shortest turn from one angle to another, in (-180, 180].</summary>
	private static float DeltaAngle(float from, float to)
	{
		float delta = (to - from) % 360f;
		if (delta > 180f)
		{
			delta -= 360f;
		}
		else if (delta <= -180f)
		{
			delta += 360f;
		}
		return delta;
	}

	protected override void ResetState()
	{
		current = null;
	}
}
