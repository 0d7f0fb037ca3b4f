namespace Wellezo.Dravalin.Services.Common
{
	/// <summary>
	/// The kind of device a service client reports itself as; the numbers are those of
	/// Wellezo.Dravalin.DRAVALINClientID.
	/// </summary>
	public enum ClientId
	{
		iPhone = 1,
		iPad = 2,
		AndroidPhone = 3,
		Kindle = 4,
		AndroidTablet = 5
	}
}
