/// <summary>
/// Upgrades a building to its next level. The building offers it only when a builder is free and
/// the cost is on hand.
/// </summary>
public class CitySimulationActionUpgradeBuilding : CitySimulationAction
{
	public CitySimulationActionUpgradeBuilding(ISimulationEntity targetObject) : base(targetObject)
	{
		actionType = ActionType.UpgradeBuilding;
		canAfford = true;
	}

	public override bool Execute()
	{
		return ExecuteTargetStep();
	}
}
