namespace Wellezo.Dravalin
{
	/// <summary>
	/// The social networks a player can sign in with; Anonymous is the device's own account. The
	/// values match Wellezo.Dravalin.Services.Common.Snid.
	/// </summary>
	public enum ZDKSNID
	{
		Anonymous = 0,
		Facebook = 1,
		GameCenter = 2,
		Google = 3
	}
}
