/// <summary>
/// Game events that TriggerManager routes to listeners.
/// </summary>
public enum TriggerType
{
	TouchAnimationComplete,
	FundBuilding,
	DefundBuilding,
	RushBuilding,
	HarvestableBuilding,
	PlacementStarted,
	PlacementDoneStarted,
	PlacementDoneFinished,
	PlacementCancelled,
	PathObjectStopped
}
