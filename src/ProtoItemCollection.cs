using ProtoBuf;

/// <summary>
/// A collection of items that is traded in for a building and item rewards.
/// </summary>
[ProtoDerivedFromData(156, typeof(ProtoData))]
[ProtoContract]
public class ProtoItemCollection : ProtoData
{
	[ProtoMember(1, IsRequired = false)]
	public ProtoItemAmount[] itemCosts { get; set; }

	[ProtoMember(2, IsRequired = false)]
	public string buildingRewardId { get; set; }

	[ProtoMember(3, IsRequired = false)]
	public ProtoItemAmount[] itemRewards { get; set; }
}
