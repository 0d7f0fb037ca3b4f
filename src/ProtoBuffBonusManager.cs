using ProtoBuf;

/// <summary>
/// The buff bonus levels a business reaches as it collects buff bonus points.
/// </summary>
[ProtoContract]
[ProtoDerivedFromData(120, typeof(ProtoData))]
public class ProtoBuffBonusManager : ProtoData
{
	[ProtoMember(1, IsRequired = false)]
	public ProtoBuffBonusLevel[] levels;
}
