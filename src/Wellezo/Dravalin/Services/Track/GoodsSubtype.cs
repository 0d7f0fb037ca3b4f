namespace Wellezo.Dravalin.Services.Track
{
	/// <summary>
	/// Whether the goods are used up or kept.
	/// </summary>
	public enum GoodsSubtype
	{
		Consumable,
		Permanent
	}
}
