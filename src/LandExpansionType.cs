/// <summary>
/// Kind of land expansion. Read from the game data as a number.
/// </summary>
public enum LandExpansionType
{
	Unlockable = 0,
	Unlocked = 1,
	Unplayable = 2
}
