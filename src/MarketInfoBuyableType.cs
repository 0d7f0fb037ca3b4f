/// <summary>
/// Whether a market entry can be bought now, and if not, what stops it.
/// </summary>
public enum MarketInfoBuyableType
{
	Buyable,
	PreReqLocked,
	LocallyCapped,
	GloballyCapped,
	RewardCapped,
	ForeverMax
}
