/// <summary>
/// Harvests the target: its own simulation step is carried out. Harvesting costs nothing, so it
/// is always affordable.
/// </summary>
public class CitySimulationActionHarvestCoins : CitySimulationAction
{
	public CitySimulationActionHarvestCoins(ISimulationEntity targetObject) : base(targetObject)
	{
		actionType = ActionType.HarvestCoins;
		canAfford = true;
	}

	public override bool Execute()
	{
		return ExecuteTargetStep();
	}
}
