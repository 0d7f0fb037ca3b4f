/// <summary>
/// Which doober settings to use when resources fly to the HUD.
/// </summary>
public enum DooberParamsContextName
{
	DEFAULT,
	GOAL_COLLECTION,
	KEY
}
