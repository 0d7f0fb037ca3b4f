using ProtoBuf;

/// <summary>
/// A player level with the loot granted on reaching it.
/// </summary>
[ProtoDerivedFromData(119, typeof(ProtoLevel))]
[ProtoContract]
public class GameProtoLevel : ProtoLevel
{
	[ProtoMember(4, IsRequired = false)]
	public ProtoItemAmount[] rewardLoot { get; set; }
}
