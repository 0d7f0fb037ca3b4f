/// <summary>
/// Starts crafting specialists at a crafting building: the same as a production order, counted
/// as crafting.
/// </summary>
public class CitySimulationActionCraftSpecialists : CitySimulationActionOrderProduction
{
	public CitySimulationActionCraftSpecialists(ProductionBuilding building, ProtoProductionOrderOption orderType) : base(building, orderType)
	{
		actionType = ActionType.CraftSpecialists;
	}
}
