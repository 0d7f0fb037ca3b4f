/// <summary>
/// Why a city simulation action failed.
/// </summary>
public enum ActionFailure
{
	None,
	NoBuildableSpace,
	NoAOEBonusApplied
}
