namespace Wellezo.Dravalin
{
	/// <summary>
	/// Where a marketplace listing stands: open for buyers, bought, or closed by its owner.
	/// </summary>
	public enum WellezoMarketItemState
	{
		Open = 0,
		Sold = 1,
		Closed = 2
	}
}
