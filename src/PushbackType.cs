/// <summary>
/// Kind of pushback (city trouble) project. Read from the game data as a number.
/// </summary>
public enum PushbackType
{
	Fire = 0,
	Police = 1,
	Medical = 2,
	Repair = 3
}
