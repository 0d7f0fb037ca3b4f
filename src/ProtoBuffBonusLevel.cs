using ProtoBuf;

/// <summary>
/// One buff bonus level: the points it needs and the business bonus it gives.
/// </summary>
[ProtoContract]
public class ProtoBuffBonusLevel
{
	[ProtoMember(1, IsRequired = false)]
	public float businessBonusModifier;

	[ProtoMember(2, IsRequired = false)]
	public int requiredBuffBonusPoints;
}
