using UnityEngine;

/// <summary>
/// Takes a house off the board to make room (the simulator picks the cheapest): its people stop
/// counting, its tiles are freed and it is removed.
/// </summary>
public class CitySimulationActionScrapHouse : CitySimulationAction
{
	private readonly GameObject _house;

	public CitySimulationActionScrapHouse(GameObject house)
	{
		actionType = ActionType.ScrapHouse;
		_house = house;
		canAfford = true;
	}

	public override bool Execute()
	{
		if (_house == null)
		{
			return false;
		}
		ResourceGranterBuilding granter = _house.GetComponent<ResourceGranterBuilding>();
		if (granter != null)
		{
			granter.Reset();
		}
		SVObstruction obstruction = _house.GetComponent<SVObstruction>();
		if (obstruction != null)
		{
			obstruction.Remove();
		}
		Object.Destroy(_house);
		return true;
	}

	public override string ToString()
	{
		return string.Format("[{0} {1}]", actionType, _house != null ? _house.name : "none");
	}
}
