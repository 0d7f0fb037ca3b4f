using ProtoBuf;

/// <summary>
/// How many buildings of a type the market allows, step by step, up to a maximum.
/// </summary>
[ProtoContract]
[ProtoDerivedFromData(121, typeof(ProtoData))]
public class ProtoMarketCap : ProtoData
{
	[ProtoMember(1, IsRequired = false)]
	public string type;

	[ProtoMember(2, IsRequired = false)]
	public int[] capArray;

	[ProtoMember(3, IsRequired = false)]
	public int maxCap;
}
