/// <summary>
/// Two fingers moving apart or together.
/// </summary>
public class SVPinchEvent : SVGenericGestureEvent<PinchGesture>
{
	public SVPinchEvent(PinchGesture newEvent)
	{
		eventSource = newEvent;
	}

	/// <summary>
	/// Change of the gap between the fingers since the last update, in pixels.
	/// </summary>
	public float Delta
	{
		get { return eventSource == null ? 0f : eventSource.Delta; }
	}

	/// <summary>
	/// Gap between the fingers, in pixels.
	/// </summary>
	public float Gap
	{
		get { return eventSource == null ? 0f : eventSource.Gap; }
	}
}
