namespace Wellezo.Dravalin.Services.Track
{
	/// <summary>
	/// Who took a payment.
	/// </summary>
	public enum Provider
	{
		GooglePlay,
		Amazon,
		Apple
	}
}
