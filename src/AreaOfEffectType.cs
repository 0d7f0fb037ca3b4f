/// <summary>
/// What an area-of-effect source boosts. Read from the game data as a number.
/// </summary>
public enum AreaOfEffectType
{
	NONE = 0,
	POPULATION = 1,
	HEARTS = 2,
	RESIDENCE = 3,
	BUSINESS_DECO = 4,
	BUSINESS_TIMER = 5,
	BUILDING_TIMER = 6,
	TRAINING_TIMER = 7,
	FARM_GOODS = 8,
	TRUCK_GOODS = 9,
	FRANCHISE_COINS = 10,
	Unknown = -1
}
