/// <summary>
/// The city simulation's action-choosing strategies. Parsed by name from test data.
/// </summary>
public enum StrategyTypes
{
	Random,
	Ranked
}
