/*
 * Notification entry listing notification types, with a local flag and a loc key.
 */
using ProtoBuf;
[ProtoDerivedFromData(190,typeof(ProtoData))]
[ProtoContract()]

public class ProtoNotif: ProtoData
{ [ProtoMember(1, IsRequired = false)] 
		public  string[] notifTypes;
 [ProtoMember(2, IsRequired = false)] 
		public  bool isLocal;
 [ProtoMember(3, IsRequired = false)] 
		public  string locKey;
public ProtoNotif()
{
}
}
