/// <summary>
/// Progress of a production order.
/// </summary>
public enum ProductionBuildingOrderState
{
	Unordered,
	NotStarted,
	Working,
	Done
}
