/// <summary>
/// How the city simulation picks a spot for a new building: the first free one, or the one with
/// the best area-of-effect bonus. Parsed by name from test data.
/// </summary>
public enum PlacementStyle
{
	First,
	BestAOE
}
