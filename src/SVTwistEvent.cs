/// <summary>
/// Two fingers turning around each other.
/// </summary>
public class SVTwistEvent : SVGenericGestureEvent<TwistGesture>
{
	public SVTwistEvent(TwistGesture newEvent)
	{
		eventSource = newEvent;
	}

	/// <summary>
	/// Degrees turned since the last update.
	/// </summary>
	public float DeltaRotation
	{
		get { return eventSource == null ? 0f : eventSource.DeltaRotation; }
	}
}
