/*
 * Settings for one level of city projects: how many normal, pushback, drainer and timed events are
 * allowed, and a pro stack cap. ProtoCityProjectDataTables picks a row by level.
 */
using ProtoBuf;
[ProtoDerivedFromData(196,typeof(ProtoData))]
[ProtoContract()]

public class ProtoCityProjectDataTableRow: ProtoData
{ [ProtoMember(1, IsRequired = false)] 
		public  int level;
 [ProtoMember(2, IsRequired = false)] 
		public  int allowedNormalEvents;
 [ProtoMember(3, IsRequired = false)] 
		public  int allowedPushbackEvents;
 [ProtoMember(4, IsRequired = false)] 
		public  int allowedDrainerEvents;
 [ProtoMember(5, IsRequired = false)] 
		public  int allowedTimedEvents;
 [ProtoMember(6, IsRequired = false)] 
		public  int proStackCap;
public ProtoCityProjectDataTableRow()
{
}
}
