using ProtoBuf;

/// <summary>
/// A match of buildings that combine into another building.
/// </summary>
[ProtoDerivedFromData(154, typeof(ProtoData))]
[ProtoContract]
public class ProtoMatch : ProtoData
{
	[ProtoMember(2, IsRequired = false)]
	public string[] matchRequirementProtoIds { get; set; }

	[ProtoMember(3, IsRequired = false)]
	public ProtoInvestment combineInvestment { get; set; }

	[ProtoMember(4, IsRequired = false)]
	public string resultBuildingProtoId { get; set; }
}
