/// <summary>
/// Grid directions. The first four index a street tile's sides (north is +z, east is +x);
/// NUMDIRECTIONS counts them and also stands for "no previous direction".
/// </summary>
public enum DIRECTIONS
{
	INVALID = -1,
	NORTH = 0,
	EAST = 1,
	SOUTH = 2,
	WEST = 3,
	NUMDIRECTIONS = 4
}
