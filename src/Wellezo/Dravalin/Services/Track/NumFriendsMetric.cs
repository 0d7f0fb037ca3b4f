namespace Wellezo.Dravalin.Services.Track
{
	/// <summary>
	/// Which friends a friend-count stat counts.
	/// </summary>
	public enum NumFriendsMetric
	{
		AppFriends,
		NetworkFriends
	}
}
