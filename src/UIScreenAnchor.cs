/// <summary>
/// A screen edge a dialog moves from or to. None leaves the position alone; Auto defers to the
/// UI manager's setting.
/// </summary>
public enum UIScreenAnchor
{
	None,
	Top,
	Right,
	Bottom,
	Left,
	Auto
}
