/// <summary>
/// A record whose harvest is paid for with an item.
/// </summary>
public interface IProtoFundedHarvest : IProtoData
{
	string fundingItemName { get; }
	int fundingItemAmount { get; }
}
