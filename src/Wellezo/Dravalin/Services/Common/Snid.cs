namespace Wellezo.Dravalin.Services.Common
{
	/// <summary>
	/// The social network a session signed in with, as the services number them. The values match
	/// Wellezo.Dravalin.ZDKSNID, so one casts to the other.
	/// </summary>
	public enum Snid
	{
		Anonymous = 0,
		Facebook = 1,
		GameCenter = 2,
		Google = 3
	}
}
