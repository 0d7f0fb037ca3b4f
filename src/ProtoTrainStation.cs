/*
 * Upgradeable train station with a maximum count of visit actions. groupName reads "trainstation"
 * and its setter discards writes.
 */
using ProtoBuf;
using System;
[ProtoDerivedFromData(182,typeof(ProtoUpgradeableBuilding))]
[System.Serializable]
[ProtoContract()]

public class ProtoTrainStation: ProtoUpgradeableBuilding
{ [ProtoMember(102, IsRequired = false)] 
		public  int maxVisitActions;
public ProtoTrainStation()
{
}

	public override string groupName  { get{return "trainstation";} set{} }
}
