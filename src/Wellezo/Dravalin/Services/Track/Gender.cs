namespace Wellezo.Dravalin.Services.Track
{
	/// <summary>
	/// The gender a demographic stat records.
	/// </summary>
	public enum Gender
	{
		Unknown,
		Male,
		Female
	}
}
