using ProtoBuf;

/// <summary>
/// A character of the story and the animations its quests play.
/// </summary>
[ProtoDerivedFromData(115, typeof(ProtoData))]
[ProtoContract]
public class ProtoGameCharacter : ProtoData
{
	[ProtoMember(2, IsRequired = false)]
	public string name { get; set; }

	[ProtoMember(3, IsRequired = false)]
	public string icon { get; set; }

	[ProtoMember(4, IsRequired = false)]
	public string defaultQuestIntroAnimation { get; set; }

	[ProtoMember(5, IsRequired = false)]
	public string defaultQuestProgressAnimation { get; set; }

	[ProtoMember(6, IsRequired = false)]
	public string defaultQuestCompletionAnimation { get; set; }
}
