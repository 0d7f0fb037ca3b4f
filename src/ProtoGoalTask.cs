using ProtoBuf;

/// <summary>
/// One task of a goal: what to do, on which target, and how often.
/// </summary>
[ProtoContract]
public class ProtoGoalTask
{
	[ProtoMember(1, IsRequired = false)]
	public GoalTaskType taskType { get; set; }

	[ProtoMember(2, IsRequired = false)]
	public string target { get; set; }

	[ProtoMember(3, IsRequired = false)]
	public string targetModifier { get; set; }

	[ProtoMember(4, IsRequired = false)]
	public int count { get; set; }

	[ProtoMember(5, IsRequired = false)]
	public ProtoCountTable[] countTable { get; set; }

	[ProtoMember(6, IsRequired = false)]
	public string icon { get; set; }

	[ProtoMember(7, IsRequired = false)]
	public bool history { get; set; }
}
