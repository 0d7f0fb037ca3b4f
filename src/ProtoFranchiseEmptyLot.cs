using ProtoBuf;
using UnityEngine;

/// <summary>
/// An empty lot a franchise building can be placed on.
/// </summary>
[ProtoDerivedFromData(114, typeof(ProtoBuilding))]
[ProtoContract]
public class ProtoFranchiseEmptyLot : ProtoBuilding
{

	public override string groupName
	{
		get { return "franchiseLot"; }
		set { Debug.LogError("' Set ' operation not support for ProtoFranchiseEmptyLot.groupName on " + this.id); }
	}
}
