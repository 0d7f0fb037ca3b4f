using UnityEngine;

public abstract class SVGestureEvent
{
	public abstract int TouchCount {
		get;
	}
	public abstract GesturePhase Phase {
		get;
	}
	public abstract Vector2 Position {
		get;
	}
}

public class SVFingerGestureEvent<T> : SVGestureEvent where T : FingerEvent
{
	public T eventSource;
	
	public SVFingerGestureEvent ()
	{	
	}
	
	public SVFingerGestureEvent (T source)
	{	
		eventSource = source;
	}
	public override int TouchCount {
		get {
			// Fixed at one for every finger event, whatever the plugin reports.
			return 1;
		}
	}
	public override GesturePhase Phase {
		get {
			return GesturePhase.None;
		}
	}
	public override Vector2 Position {
		get {
			// A wrapper built with the parameterless constructor has no source and reports the
			// screen origin.
			return eventSource == null ? Vector2.zero : eventSource.Position;
		}
	}
}

public class SVFingerUpEvent : SVFingerGestureEvent<FingerUpEvent>
{
	public SVFingerUpEvent (FingerUpEvent newEvent)
	{
		eventSource = newEvent;
	}
}
public class SVFingerDownEvent : SVFingerGestureEvent<FingerDownEvent>
{
	public SVFingerDownEvent (FingerDownEvent newEvent)
	{
		eventSource = newEvent;
	}
}
public class SVFingerHoverEvent : SVFingerGestureEvent<FingerHoverEvent>
{
	/// <summary>
	/// Set only when hoverPhase is read during an Enter event; 0 until then, and shared by all
	/// instances, so a separate Exit wrapper sees it.
	/// </summary>
	private static float hoverStartTime;
	public SVFingerHoverEvent (FingerHoverEvent newEvent)
	{
		eventSource = newEvent;
	}
	
	public HoverPhase hoverPhase {
		get {
			// Reading this property has a side effect: on Enter it restarts the hover timer, so
			// read it before ElapsedTime.
			switch(eventSource.Phase){
			case FingerHoverPhase.Enter:
				hoverStartTime = Time.time;
				return HoverPhase.Enter;
			case FingerHoverPhase.Exit:
				return HoverPhase.Exit;
			default:
				return HoverPhase.None;
			}
		}
	}
	
	/// <summary>
	/// Seconds since hoverPhase last saw Enter on any hover wrapper; e.g. Enter read at 3.0 and now 4.5
	/// gives 1.5. Without that read it counts from zero.
	/// </summary>
	public float ElapsedTime {
		get {
			return Time.time - hoverStartTime;
		}
	}
	
	public RaycastHit hit {
		get {
			return eventSource.Hit;
		}
	}
}

public class SVTapEvent : SVGenericGestureEvent<TapGesture>
{
	public SVTapEvent (TapGesture newEvent)
	{
		eventSource = newEvent;
	}
}

public class SVDragEvent : SVGenericGestureEvent<DragGesture>
{
	public SVDragEvent (DragGesture newEvent)
	{
		eventSource = newEvent;
	}
	
	public Vector2 Delta {
		get {
			return eventSource == null ? Vector2.zero : eventSource.DeltaMove;
		}
	}
	
	public Vector2 TotalMove {
		get {
			return eventSource == null ? Vector2.zero : eventSource.TotalMove;
		}
	}
}


public class SVHoldEvent : SVGenericGestureEvent<LongPressGesture>
{
	public SVHoldEvent (LongPressGesture newEvent)
	{
		eventSource = newEvent;
	}
}

public class SVDoubleTapEvent : SVGenericGestureEvent<TapGesture>
{
	public SVDoubleTapEvent (TapGesture newEvent)
	{
		eventSource = newEvent;
	}
}
