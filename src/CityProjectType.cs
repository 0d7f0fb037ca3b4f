/// <summary>
/// Kind of city project. Saved as its number; a missing value restores as Normal.
/// </summary>
public enum CityProjectType
{
	Normal = 0,
	Pushback = 1,
	Timed = 2,
	Drainer = 3
}
