using ProtoBuf;

/// <summary>
/// One entry of a drop table: its weight and the rewards it gives.
/// </summary>
[ProtoDerivedFromData(153, typeof(ProtoData))]
[ProtoContract]
public class ProtoDropItem : ProtoData
{
	[ProtoMember(1, IsRequired = false)]
	public float dropRate { get; set; }

	[ProtoMember(2, IsRequired = false)]
	public ProtoItemAmount[] rewards { get; set; }
}
