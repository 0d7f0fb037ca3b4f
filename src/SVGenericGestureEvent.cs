using UnityEngine;

/// <summary>
/// A recognized FingerGestures gesture seen as a game gesture event. A one-off gesture (tap, long
/// press) is Instant; a continuous one (drag, pinch, twist) is Begin, InProgress or End by its
/// phase. Without a source it reports no fingers at the screen origin.
/// </summary>
public class SVGenericGestureEvent<T> : SVGestureEvent where T : Gesture
{
	public T eventSource;

	public SVGenericGestureEvent()
	{
	}

	public SVGenericGestureEvent(T source)
	{
		eventSource = source;
	}

	public override int TouchCount
	{
		get { return eventSource == null ? 0 : eventSource.Fingers.Count; }
	}

	public override GesturePhase Phase
	{
		get
		{
			ContinuousGesture continuous = eventSource as ContinuousGesture;
			if (eventSource == null)
			{
				return GesturePhase.None;
			}
			if (continuous == null)
			{
				return GesturePhase.Instant;
			}
			switch (continuous.Phase)
			{
				case ContinuousGesturePhase.Started:
					return GesturePhase.Begin;
				case ContinuousGesturePhase.Updated:
					return GesturePhase.InProgress;
				case ContinuousGesturePhase.Ended:
					return GesturePhase.End;
				default:
					return GesturePhase.None;
			}
		}
	}

	public override Vector2 Position
	{
		get { return eventSource == null ? Vector2.zero : eventSource.Position; }
	}
}
