/// <summary>
/// Events a sequence reports to its listeners.
/// </summary>
public enum SequenceEventType
{
	SequenceStarted,
	SequenceCompleted,
	SequenceInterrupted,
	Failed
}
