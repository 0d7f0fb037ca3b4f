/*
 * League record with an icon, the ids of the leagues before and after it, and a count of bonus
 * visit goods.
 */
using ProtoBuf;
[ProtoDerivedFromData(183,typeof(ProtoData))]
[ProtoContract()]

public class ProtoFranchiseLeague: ProtoData
{ [ProtoMember(1, IsRequired = false)] 
		public  string icon;
 [ProtoMember(2, IsRequired = false)] 
		public  string previousLeagueId;
 [ProtoMember(3, IsRequired = false)] 
		public  string nextLeagueId;
 [ProtoMember(4, IsRequired = false)] 
		public  int bonusVisitGoods;
public ProtoFranchiseLeague()
{
}
}
