using ProtoBuf;

/// <summary>
/// A change to one drop item's rate: added, then multiplied.
/// </summary>
[ProtoDerivedFromData(165, typeof(ProtoData))]
[ProtoContract]
public class ProtoDropTableModData : ProtoData
{
	[ProtoMember(1, IsRequired = false)]
	public string dropItem { get; set; }

	[ProtoMember(2, IsRequired = false)]
	public float rateAdd { get; set; }

	[ProtoMember(3, IsRequired = false)]
	public float rateMult { get; set; }
}
