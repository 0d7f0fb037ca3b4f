/*
 * Link definition made of string fields: a type, a package, app and web URLs, three zrt keys, a
 * loc key, an icon, a stat and an icon URL, plus a sub-text key that carries a
 * StringReferenceValidator for "Dialogs".
 */
using ProtoBuf;
[ProtoDerivedFromData(191,typeof(ProtoData))]
[ProtoContract()]

public class ProtoLink: ProtoData
{ [ProtoMember(1, IsRequired = false)] 
		public  string type;
 [ProtoMember(2, IsRequired = false)] 
		public  string package;
 [ProtoMember(3, IsRequired = false)] 
		public  string appUrl;
 [ProtoMember(4, IsRequired = false)] 
		public  string webUrl;
 [ProtoMember(5, IsRequired = false)] 
		public  string zrtPackageKey;
 [ProtoMember(6, IsRequired = false)] 
		public  string zrtAppUrlKey;
 [ProtoMember(7, IsRequired = false)] 
		public  string zrtWebUrlKey;
 [ProtoMember(8, IsRequired = false)] 
		public  string locKey;
 [ProtoMember(9, IsRequired = false)] 
		public  string icon;
 [ProtoMember(10, IsRequired = false)] 
		public  string stat;
 [ProtoMember(11, IsRequired = false)] 
		public  string iconUrl;
 [StringReferenceValidator("Dialogs")]
[ProtoMember(12, IsRequired = false)] 
		public  string locKeySubText;
public ProtoLink()
{
}
}
