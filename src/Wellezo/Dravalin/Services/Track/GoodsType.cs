namespace Wellezo.Dravalin.Services.Track
{
	/// <summary>
	/// What kind of goods a goods purchase or use is about.
	/// </summary>
	public enum GoodsType
	{
		Item,
		Currency,
		Bundle
	}
}
