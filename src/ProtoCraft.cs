using ProtoBuf;
using UnityEngine;

/// <summary>
/// A crafting industry, whose price rises by costIncrease with each one bought.
/// </summary>
[ProtoDerivedFromData(111, typeof(ProtoIndustry))]
[ProtoContract]
public class ProtoCraft : ProtoIndustry
{
	[ProtoMember(24, IsRequired = false)]
	public ProtoItemAmount[] costIncrease { get; set; }

	public ProtoCraft()
	{
	}

	public ProtoCraft(ProtoCraft source) : base(source)
	{
		this.costIncrease = source.costIncrease.Copy();
	}

	public override string groupName
	{
		get { return "craft"; }
		set { Debug.LogError("' Set ' operation not support for ProtoCraft.groupName on " + this.id); }
	}

	public override ProtoBuilding Clone()
	{
		return new ProtoCraft(this);
	}
}
