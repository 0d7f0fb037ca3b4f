/*
 * Job board building with a required board prefab name, which the copy constructor used by Clone
 * copies. Setting groupName logs an error and it keeps reading "jobBoard".
 */
using ProtoBuf;
using UnityEngine;
[ProtoDerivedFromData(199,typeof(ProtoBuilding))]
[ProtoContract()]

public class ProtoJobBoard: ProtoBuilding
{ public ProtoJobBoard()
{
}
public ProtoJobBoard(ProtoJobBoard source):base(source)
{
	boardPrefab = source.boardPrefab;
}

	public override string groupName  { get{return "jobBoard";} set{Debug.LogError("\' Set \' operation not support for ProtoJobBoard.groupName on " + id);} }
[ProtoMember(40, IsRequired = true)]
	     public string boardPrefab { get; set; }
	public override ProtoBuilding Clone() { return new ProtoJobBoard(this);}

}
