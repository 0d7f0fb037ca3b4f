/// <summary>
/// Where a doober starts: at a world position or at a viewport (screen) position.
/// </summary>
public enum DooberPathType
{
	WORLD_TO_HUD,
	VIEWPORT_TO_HUD
}
