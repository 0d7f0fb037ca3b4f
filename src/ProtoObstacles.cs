using ProtoBuf;

/// <summary>
/// An obstacle on the map and what removing it costs.
/// </summary>
[ProtoContract]
[ProtoDerivedFromData(122, typeof(ProtoData))]
public class ProtoObstacles : ProtoData
{
	[ProtoMember(1, IsRequired = false)]
	public string name;

	[ProtoMember(2, IsRequired = false)]
	public int costAmount;

	[ProtoMember(3, IsRequired = false)]
	public string costType;

	[ProtoMember(4, IsRequired = false)]
	public float removeDurationSeconds;
}
