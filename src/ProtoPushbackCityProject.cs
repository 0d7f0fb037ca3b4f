/*
 * Pushback city project that adds a pushback type and four shared icon names.
 */
using ProtoBuf;
[ProtoDerivedFromData(193,typeof(ProtoCityProject))]
[ProtoContract()]

public class ProtoPushbackCityProject: ProtoCityProject
{ [ProtoMember(1, IsRequired = false)] 
		public  PushbackType pushbackType;
public ProtoPushbackCityProject()
{
}

	public static string[] ICONS =  new string[]{
"icon_cityEvents_fire",
"icon_cityEvents_hospital",
"icon_cityProjects",
"icon_cityEvents_Police"
};
	/// <summary>
	/// Builds the key "PushbackType_" + the enum member name + "_name" and passes it to
	/// LocHelper.TItem.
	/// </summary>
	public string GetLocName () {
		return LocHelper.TItem ("PushbackType_" + pushbackType.ToString () + "_name");
	}
}
