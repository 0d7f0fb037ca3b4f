/*
 * Building record whose group name is fixed: reading it always returns the same text, setting it
 * only logs an error, and usesBuilder is read from field 21.
 */
using ProtoBuf;
using UnityEngine;

/// <summary>
/// A franchise headquarters building.
/// </summary>
[ProtoDerivedFromData(113, typeof(ProtoBuilding))]
[ProtoContract]
public class ProtoFranchiseBuilding : ProtoBuilding
{
	[ProtoMember(21, IsRequired = false)]
	public override bool usesBuilder { get; set; }

	public override string groupName
	{
		get { return "franchise"; }
		set { Debug.LogError("' Set ' operation not support for ProtoFranchiseBuilding.groupName on " + this.id); }
	}
}
