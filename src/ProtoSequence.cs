using ProtoBuf;

/// <summary>
/// A scripted sequence (tutorial or event): its prefab, when it starts and what follows it.
/// </summary>
[ProtoContract]
[ProtoDerivedFromData(128, typeof(ProtoData))]
public class ProtoSequence : ProtoData
{
	[ProtoMember(1, IsRequired = false)]
	public string prefab;

	[ProtoMember(2, IsRequired = false)]
	public bool startsAutomatically;

	[ProtoMember(3, IsRequired = false)]
	public bool runsOnlyOnce;

	/// <summary>
	/// A flag that, once set, keeps the sequence from starting.
	/// </summary>
	[ProtoMember(4, IsRequired = false)]
	public string completionFlag;

	[ProtoMember(5, IsRequired = false)]
	public string nextSequenceId;

	/// <summary>
	/// Must evaluate true (or be empty) for the sequence to start.
	/// </summary>
	[ProtoMember(6, IsRequired = false)]
	public ProtoExpression requirements;

	/// <summary>
	/// A sequence that is not saved with the city while it runs.
	/// </summary>
	[ProtoMember(7, IsRequired = false)]
	public bool noSave;
}
