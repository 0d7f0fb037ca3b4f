using ProtoBuf;

/// <summary>
/// A goal (quest): when it starts, its tasks, its rewards and the peep who gives it.
/// </summary>
[ProtoDerivedFromData(162, typeof(ProtoData))]
[ProtoContract]
public class ProtoGoal : ProtoData
{
	[ProtoMember(1, IsRequired = false)]
	public bool autoStart { get; set; }

	[ProtoMember(2, IsRequired = false)]
	public GoalType goalType { get; set; }

	[ProtoMember(3, IsRequired = false)]
	public ProtoMultiPreReqInfo requirements { get; set; }

	[ProtoMember(4, IsRequired = false)]
	public ProtoItemAmount[] rewards { get; set; }

	[ProtoMember(5, IsRequired = false)]
	public ProtoRewardTable[] rewardTable { get; set; }

	[ProtoMember(6, IsRequired = false)]
	public ProtoGoalTask[] tasks { get; set; }

	[ProtoMember(7, IsRequired = false)]
	public string peepID { get; set; }

	[ProtoMember(8, IsRequired = false)]
	public bool showFTUEArrows { get; set; }

	[ProtoMember(9, IsRequired = false)]
	public bool isDismissable { get; set; }

	[ProtoMember(10, IsRequired = false)]
	public bool isChallenge { get; set; }

	[ProtoMember(11, IsRequired = false)]
	public string introPeepID { get; set; }

	/// <summary>
	/// A goal without tasks only gates others and is not shown.
	/// </summary>
	public bool isHidden
	{
		get { return tasks == null || tasks.Length == 0; }
	}

	/// <summary>
	/// Localization keys (package "Goals"), built from the goal id.
	/// </summary>
	public string introKey
	{
		get { return id + "_Intro"; }
	}

	public string textKey
	{
		get { return id + "_Text"; }
	}

	public string newspaperTitleKey
	{
		get { return id + "_NewspaperTitle"; }
	}

	public string newspaperSubtitleKey
	{
		get { return id + "_NewspaperSubtitle"; }
	}

	public string chapterNumberKey
	{
		get { return GetChapterId() + "_Number"; }
	}

	public string chapterNameKey
	{
		get { return GetChapterId() + "_Name"; }
	}

	/// <summary>
	/// The chapter a story goal belongs to: its id up to the last '_' ("Story_C1_3" is in
	/// "Story_C1"). The goals of a chapter are those whose id starts with it.
	/// </summary>
	public string GetChapterId()
	{
		int split = id.LastIndexOf('_');
		return split > 0 ? id.Substring(0, split) : id;
	}

	/// <summary>
	/// The peep that introduces the goal: introPeepID, or the goal's own peep when it has none.
	/// </summary>
	public string GetIntroPeepID()
	{
		return string.IsNullOrEmpty(introPeepID) ? peepID : introPeepID;
	}
}
