/*
 * Lists twelve city project categories, numbered implicitly from zero to eleven.
 */
namespace SimCity
{
	public enum CityProjectCategory
	{
		ConstructionWork,
		Emergency,
		SprucingUp,
		FoodParty,
		Research,
		Police,
		ArtAndFilm,
		NewsCoverage,
		Clerical,
		MusicParty,
		Renovation,
		Computers
	}
}
