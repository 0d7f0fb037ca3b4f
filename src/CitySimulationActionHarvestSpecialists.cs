/// <summary>
/// Collects the specialists a crafting building has finished: its own simulation step is carried
/// out. Collecting costs nothing, so it is always affordable.
/// </summary>
public class CitySimulationActionHarvestSpecialists : CitySimulationActionHarvestCoins
{
	public CitySimulationActionHarvestSpecialists(ISimulationEntity targetObject) : base(targetObject)
	{
		actionType = ActionType.HarvestSpecialists;
	}
}
