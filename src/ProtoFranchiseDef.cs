using ProtoBuf;

/// <summary>
/// What a franchise costs to buy and per member level.
/// </summary>
[ProtoDerivedFromData(163, typeof(ProtoData))]
[ProtoContract]
public class ProtoFranchiseDef : ProtoData
{
	[ProtoMember(1, IsRequired = false)]
	public ProtoItemAmount[] initialPurchaseCosts { get; set; }

	[ProtoMember(2, IsRequired = false)]
	public ProtoItemAmount[] newMemberCostPerLevel { get; set; }
}
