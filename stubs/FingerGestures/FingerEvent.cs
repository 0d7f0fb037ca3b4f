// Stand-in for FingerGestures (the outside gesture library): per-finger events (down, up, hover) and the
// detector components that raise them. Each detector, while enabled, is driven once a frame by FingerGestures
// and reports through its OnFingerEvent event.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class FingerEvent
{
	public FingerGestures.Finger Finger { get; internal set; }
	/// <summary>Screen position of the finger when the event happened.</summary>
	public Vector2 Position { get; internal set; }
	public FingerEventDetector Detector { get; internal set; }
}

public class FingerDownEvent : FingerEvent
{
}

public class FingerUpEvent : FingerEvent
{
	/// <summary>Seconds the finger was down.</summary>
	public float TimeHeldDown { get; internal set; }
}

public class FingerHoverEvent : FingerEvent
{
	public FingerHoverPhase Phase { get; internal set; }
	/// <summary>The object entered or left.</summary>
	public GameObject Selection { get; internal set; }
	/// <summary>The raycast hit on that object (for Exit, the last one seen).</summary>
	public RaycastHit Hit { get; internal set; }
}

public abstract class FingerEventDetector : MonoBehaviour
{
	protected virtual void OnEnable()
	{
		FingerGestures.Register(this);
	}

	protected virtual void OnDisable()
	{
		FingerGestures.Unregister(this);
	}

	internal abstract void Step(IList<FingerGestures.Finger> fingers);
}

public abstract class FingerEventDetector<T> : FingerEventDetector where T : FingerEvent
{
	public event Action<T> OnFingerEvent;

	protected void Raise(T e)
	{
		e.Detector = this;
		if (OnFingerEvent != null)
		{
			OnFingerEvent(e);
		}
	}
}

/// <summary>Reports each finger as it goes down.</summary>
public class FingerDownDetector : FingerEventDetector<FingerDownEvent>
{
	internal override void Step(IList<FingerGestures.Finger> fingers)
	{
		foreach (FingerGestures.Finger finger in fingers)
		{
			if (finger.Began)
			{
				FingerDownEvent e = new FingerDownEvent();
				e.Finger = finger;
				e.Position = finger.Position;
				Raise(e);
			}
		}
	}
}

/// <summary>Reports each finger as it is lifted.</summary>
public class FingerUpDetector : FingerEventDetector<FingerUpEvent>
{
	internal override void Step(IList<FingerGestures.Finger> fingers)
	{
		foreach (FingerGestures.Finger finger in fingers)
		{
			if (finger.Ended)
			{
				FingerUpEvent e = new FingerUpEvent();
				e.Finger = finger;
				e.Position = finger.Position;
				e.TimeHeldDown = Time.time - finger.StarTime;
				Raise(e);
			}
		}
	}
}

/// <summary>
/// Reports a finger entering the object under it (seen through the main camera) and leaving it again,
/// including when the finger is lifted.
/// </summary>
public class FingerHoverDetector : FingerEventDetector<FingerHoverEvent>
{
	/// <summary>Layers the raycast sees.</summary>
	public int RaycastLayerMask = ~0;

	private readonly Dictionary<FingerGestures.Finger, RaycastHit> hovered = new Dictionary<FingerGestures.Finger, RaycastHit>();

	internal override void Step(IList<FingerGestures.Finger> fingers)
	{
		foreach (FingerGestures.Finger finger in fingers)
		{
			RaycastHit previous;
			bool hadHover = hovered.TryGetValue(finger, out previous);
			// A hovered object destroyed since the last frame counts as left.
			GameObject previousObject = hadHover && previous.collider != null ? previous.collider.gameObject : null;

			RaycastHit hit = new RaycastHit();
			GameObject now = null;
			if (finger.IsDown && FingerGestures.Raycast(finger.Position, RaycastLayerMask, out hit) && hit.collider != null)
			{
				now = hit.collider.gameObject;
			}

			if (hadHover && (previousObject == null || previousObject != now))
			{
				hovered.Remove(finger);
				Raise(Make(finger, FingerHoverPhase.Exit, previousObject, previous));
			}
			if (now != null)
			{
				hovered[finger] = hit;
				if (!hadHover || previousObject != now)
				{
					Raise(Make(finger, FingerHoverPhase.Enter, now, hit));
				}
			}
		}
	}

	private static FingerHoverEvent Make(FingerGestures.Finger finger, FingerHoverPhase phase, GameObject selection, RaycastHit hit)
	{
		FingerHoverEvent e = new FingerHoverEvent();
		e.Finger = finger;
		e.Position = finger.Position;
		e.Phase = phase;
		e.Selection = selection;
		e.Hit = hit;
		return e;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		hovered.Clear();
	}
}
