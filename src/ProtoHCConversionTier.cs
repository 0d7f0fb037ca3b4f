using ProtoBuf;

/// <summary>
/// One point of a hard currency price line: amount of an item and the hard currency it costs.
/// </summary>
[ProtoContract]
public class ProtoHCConversionTier
{
	[ProtoMember(1, IsRequired = false)]
	public int amount;

	[ProtoMember(2, IsRequired = false)]
	public int maxCost;
}
