/// <summary>
/// What a prerequisite waits for.
/// </summary>
public enum PreReqKind
{
	Level,
	PlayerLevel,
	Population,
	Building,
	Goal,
	Project,
	Sequence,
	ComingSoon
}
