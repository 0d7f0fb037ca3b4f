/// <summary>
/// Groups of HUD tweens that dialogs raise and reset through HUDTweenManager.
/// </summary>
public enum HUDTweenType
{
	DisperseAll,
	DialogCenterTop
}
