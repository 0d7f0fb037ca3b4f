using ProtoBuf;

/// <summary>
/// A peep (citizen) the city can show: its body type, prefab and the sprites that stand for it in
/// the UI. Custom peeps are only spawned by name, never at random.
/// </summary>
[ProtoContract]
[ProtoDerivedFromData(126, typeof(ProtoData))]
public class ProtoPeep : ProtoData
{
	[ProtoMember(1, IsRequired = false)]
	public string bodyType;

	[ProtoMember(2, IsRequired = false)]
	public string prefab;

	[ProtoMember(3, IsRequired = false)]
	public string iconId;

	[ProtoMember(4, IsRequired = false)]
	public string dialogSprite;

	[ProtoMember(5, IsRequired = false)]
	public bool custom;
}
