/// <summary>
/// Result of evaluating a sequence task or effect. BreakEvaluation stops the node's effect loop
/// for this evaluation.
/// </summary>
public enum SequenceTaskResult
{
	InProgress,
	Finished,
	Failed,
	BreakEvaluation
}
