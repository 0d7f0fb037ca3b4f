using UnityEngine;

/// <summary>
/// Two fingers dragged together (tilts the camera).
/// </summary>
public class SVTwoFingerDragEvent : SVGenericGestureEvent<DragGesture>
{
	public SVTwoFingerDragEvent(DragGesture newEvent)
	{
		eventSource = newEvent;
	}

	public Vector2 Delta
	{
		get { return eventSource == null ? Vector2.zero : eventSource.DeltaMove; }
	}
}
