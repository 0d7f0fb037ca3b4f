/// <summary>
/// Taps a building whose construction waits for a tap, finishing that stage.
/// </summary>
public class CitySimulationActionCompleteConstruction : CitySimulationAction
{
	public CitySimulationActionCompleteConstruction(ConstructableBuilding building) : base(building)
	{
		actionType = ActionType.CompleteConstruction;
		canAfford = true;
	}

	public override bool Execute()
	{
		ConstructableBuilding building = targetObject as ConstructableBuilding;
		if (building == null || !building.Active)
		{
			return false;
		}
		// The building finishes its waiting tap stage itself.
		targetObject.SimulationExecuteAction();
		return true;
	}
}
