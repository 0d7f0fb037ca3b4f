using ProtoBuf;

/// <summary>
/// A hard currency price line: points (amount, cost) between which costs are interpolated.
/// </summary>
[ProtoDerivedFromData(148, typeof(ProtoData))]
[ProtoContract]
public class ProtoHCConversionData : ProtoData
{
	[ProtoMember(1, IsRequired = false)]
	public ProtoHCConversionTier[] tiers { get; set; }
}
