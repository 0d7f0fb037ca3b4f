/// <summary>
/// Easing curves a dialog transition can be set to use.
/// </summary>
public enum EaseType
{
	Linear,
	EaseOutBack
}
