/*
 * City project definition. It names the buildings a project targets by id, group or tag, and lists
 * its fixed and variable item costs, rewards, duration, street-tile need, unlock expression,
 * exclusive and cooldown tags, setpiece animations and category. The drainer, normal, pushback and
 * timed project classes derive from it.
 */
using ProtoBuf;
[ProtoDerivedFromData(168,typeof(ProtoData))]
[ProtoContract()]

public class ProtoCityProject: ProtoData
{ [ProtoMember(2, IsRequired = false)] 
		public  string iconName;
 [ResourcePathValidator]
[ProtoMember(4, IsRequired = false)] 
		public  string inProgressPrefab;
 [SpreadsheetColumnNames(new string[]{ "targetBuildingIds"})]
[ProtoMember(5, IsRequired = false)] 
		public  string[] targetBuildingIds;
 [SpreadsheetColumnNames(new string[]{ "targetBuildingGroups"})]
[ProtoMember(6, IsRequired = false)] 
		public  string[] targetBuildingGroups;
 /// <summary>
 /// Each ProtoMember number is the field's tag in the serialized data, so renumbering a member
 /// stops existing data from being read into it.
 /// </summary>
 [ProtoMember(7, IsRequired = true)] 
		public  ProtoItemAmount[] projectDefiniteCosts;
 [ProtoMember(8, IsRequired = true)] 
		public  ProtoItemAmount[] projectVariableCosts;
 [SpreadsheetColumnNames(new string[]{ "rewardItems"})]
[ProtoMember(9, IsRequired = false)] 
		public  string[] rewardItems;
 [ProtoMember(10, IsRequired = false)] 
		public  int timeInSeconds;
 [ProtoMember(11, IsRequired = false)] 
		public  int numberOfStreetTilesNeeded;
 [ProtoMember(12, IsRequired = false)] 
		public  ProtoExpression unlockPreReqs;
 [SpreadsheetColumnNames(new string[]{ "exclusiveTags"})]
[ProtoMember(13, IsRequired = false)] 
		public  string[] exclusiveTags;
 [SpreadsheetColumnNames(new string[]{ "cooldownTags"})]
[ProtoMember(14, IsRequired = false)] 
		public  string[] cooldownTags;
 [ProtoMember(15, IsRequired = false)] 
		public  int cooldownTimeSeconds;
 [SpreadsheetColumnNames(new string[]{ "pickStyle"})]
[ProtoMember(16, IsRequired = false)] 
		public  string pickStyle;
 [SpreadsheetSubtable()]
[ProtoMember(17, IsRequired = false)] 
		public  ProtoSetpieceAnimation[] setpieceAnimations;
 [SpreadsheetColumnNames(new string[]{ "targetBuildingTags"})]
[ProtoMember(18, IsRequired = false)] 
		public  string[] targetBuildingTags;
 [ProtoMember(19, IsRequired = false)] 
		public  CityProjectCategory category;
public ProtoCityProject()
{
}

	/// <summary>
	/// Twelve icon names kept in one static array shared by every instance; nothing in this class
	/// indexes it.
	/// </summary>
	public static string[] CATEGORY_ICONS =  new string[]{
"icon_cityworks_constructionwork",
"icon_cityworks_emergency",
"icon_cityworks_sprucingup",
"icon_cityworks_foodparty",
"icon_cityworks_research",
"icon_cityworks_police",
"icon_cityworks_artandfilm",
"icon_cityworks_newscoverage",
"icon_cityworks_clerical",
"icon_cityworks_musicparty",
"icon_cityworks_renovation",
"icon_cityworks_computers"
};
}
