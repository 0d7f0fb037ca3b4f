/*
 * Upgradeable guild building with a goods request limit. Its group name is fixed to "guild" and
 * the setter ignores writes. Its details key is the level-stripped id plus "_details".
 */
using ProtoBuf;
[ProtoDerivedFromData(176,typeof(ProtoUpgradeableBuilding))]
[ProtoContract()]

public class ProtoGuildBuilding: ProtoUpgradeableBuilding
{ public const string GROUP_NAME = "guild";
 [ProtoMember(100, IsRequired = false)] 
		public  int goodsRequestLimit;
public ProtoGuildBuilding()
{
}

	public override string groupName  { get{return GROUP_NAME;} set{} }
	public override string detailsKey  { get{return StripLevelFromProtoID() +"_details";} }
}
