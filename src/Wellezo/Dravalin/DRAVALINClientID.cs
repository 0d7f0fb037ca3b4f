namespace Wellezo.Dravalin
{
	/// <summary>
	/// The kind of device client the services are told they talk to; its number goes out in
	/// requests (the blob service's BLOB_CLIENT_ID header) and to game expressions.
	/// </summary>
	public enum DRAVALINClientID
	{
		iPhone = 1,
		iPad = 2,
		AndroidPhone = 3,
		Kindle = 4,
		AndroidTablet = 5
	}
}
