/// <summary>
/// A record sold in the market: its category, price, unlock and the caps that raise how many may be owned.
/// </summary>
public interface IProtoMarketInfo : IProtoData
{
	string marketCategoryId { get; }
	ProtoInvestment marketInvestment { get; }
	IProtoRequirement purchasePreReq { get; }
	ProtoPlusCapPreReq[] capPreReqs { get; }
	string prefabDisplay { get; }
	string groupName { get; }
}
