/// <summary>
/// Where a setpiece's peeps go. Read from the game data as a number.
/// </summary>
public enum SetpiecePeepAnimationPeepTarget
{
	STATIONARY = 0,
	BUILDING = 1
}
