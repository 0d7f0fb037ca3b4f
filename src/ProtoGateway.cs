/*
 * Gateway building data that adds one serialized container name. The copy constructor copies that
 * name on top of the base copy, Clone calls that constructor, and setting groupName only logs an
 * error.
 */
using ProtoBuf;
using UnityEngine;
[ProtoDerivedFromData(184,typeof(ProtoBuilding))]
[ProtoContract()]

public class ProtoGateway: ProtoBuilding
{ [ProtoMember(21, IsRequired = false)] 
		public  string aspirationDisplayContainerName { get; set; }
public ProtoGateway()
{
}
public ProtoGateway(ProtoGateway source):base(source)
{
		aspirationDisplayContainerName = source.aspirationDisplayContainerName;
}

	public override string groupName  { get{return "gateway";} set{Debug.LogError("\' Set \' operation not support for ProtoGateway.groupName on " + id);} }
	public override ProtoBuilding Clone() { return new ProtoGateway(this);}

}
