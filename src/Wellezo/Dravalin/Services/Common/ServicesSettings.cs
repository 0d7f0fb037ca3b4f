namespace Wellezo.Dravalin.Services.Common
{
	/// <summary>
	/// Where the maker's services are and which game asks: the base URL ("https://{host}/") and the
	/// game's app id. Startup fills both; experiment overrides may change the URL later.
	/// </summary>
	public class ServicesSettings
	{
		public string WellezoServiceUrl;
		public string WellezoAppId;
	}
}
