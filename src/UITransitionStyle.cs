/// <summary>
/// How a dialog moves in and out. Default means "use the UI manager's setting".
/// </summary>
public enum UITransitionStyle
{
	Default,
	Immediate,
	Zoom,
	FTUEZoom
}
