/// <summary>
/// How the HUD shows an inventory change: not at all, at once, or by doobers flying to the HUD.
/// </summary>
public enum HudResourceUpdateActionType
{
	None,
	Instant,
	Doober
}
