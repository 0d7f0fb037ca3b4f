/// <summary>
/// Which placement controller is active.
/// </summary>
public enum PlacementMode
{
	NONE,
	EDIT,
	STAMPABLE,
	MARKET_PLACEMENT,
	PICK,
	VISIT,
	SOCIAL
}
