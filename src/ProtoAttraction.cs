/*
 * Attraction building data: an industry subclass that adds a mastery table id and a required
 * setpiece animation, and fixes both its group name and its peep spawn behavior to "attraction".
 * Clone returns a new copy made by the copy constructor.
 */
using ProtoBuf;
using UnityEngine;
[ProtoDerivedFromData(173,typeof(ProtoIndustry))]
[ProtoContract()]

public class ProtoAttraction: ProtoIndustry
{ [ProtoIdReferenceValidator()]
		[SpreadsheetColumnNames(new string[]{ "ProtoMasteryID"})]
[ProtoMember(38, IsRequired = false)] 
		public  string protoMasteryTableID;
 [ProtoMember(39, IsRequired = true)] 
		public  ProtoSetpieceAnimation setPieceAnimation;
public ProtoAttraction()
{
}
public ProtoAttraction(ProtoAttraction source):base(source)
{
		// Builds new investment and animation objects from the source's values instead of
		// assigning the source's references.
		investmentData = new ProtoInvestment(source.investmentData);
		setPieceAnimation = new ProtoSetpieceAnimation(source.setPieceAnimation);
		protoMasteryTableID = source.protoMasteryTableID;
}

	public override string groupName  { get{return "attraction";} set{Debug.LogError("\' Set \' operation not support for ProtoAttraction.groupName on " + id);} }
	public override string peepSpawnBehavior { get{return "attraction";} }
	public override ProtoBuilding Clone() { return new ProtoAttraction(this);}

}
