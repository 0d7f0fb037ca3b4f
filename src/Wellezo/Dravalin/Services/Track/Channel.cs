namespace Wellezo.Dravalin.Services.Track
{
	/// <summary>
	/// How a player came to the game or a message reached them, as the track service records it
	/// (TrackServiceConstants.StringValue gives the recorded name).
	/// </summary>
	public enum Channel
	{
		Organic,
		Feed,
		Request,
		Notification,
		Email,
		Ad
	}
}
