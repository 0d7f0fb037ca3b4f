using System.Collections.Generic;
using Wellezo.Dravalin.ZLocalization;

/// <summary>
/// Shorthands for looking up text in the game's localization packages. T... takes a replacement
/// dictionary, T2... takes name/value pairs, TK... gives a token that is localized when it is
/// used (so a count can pick the plural form).
/// </summary>
public static class LocHelper
{
	private const string kDialogsPackage = "Dialogs";
	private const string kGoalsPackage = "Goals";
	private const string kTooltipsPackage = "Tooltips";
	private const string kAppPackage = "App";
	private const string kItemPackage = "Item";
	private const string kDetailsPackage = "BuildingDetails";

	private const string kPreReqDefaultKey = "CostPreReq_Default";
	private const string kPreReqBuildingSingleKey = "CostPreReq_SimpleBuildingPreReq_Single";
	private const string kPreReqBuildingPluralKey = "CostPreReq_SimpleBuildingPreReq_Plural";
	private const string kPreReqPopulationKey = "CostPreReq_PopulationReq";
	private const string kPreReqLevelKey = "CostPreReq_LevelReq";

	public static string TDialog(string key, Dictionary<string, object> replacements = null)
	{
		return ZLoc.T(kDialogsPackage, key, replacements);
	}

	public static string T2Dialog(string key, params object[] replacementPairs)
	{
		return ZLoc.T2(kDialogsPackage, key, replacementPairs);
	}

	public static string TGoals(string key, Dictionary<string, object> replacements = null)
	{
		return ZLoc.T(kGoalsPackage, key, replacements);
	}

	public static string T2Goals(string key, params object[] replacementPairs)
	{
		return ZLoc.T2(kGoalsPackage, key, replacementPairs);
	}

	public static string T2Tooltips(string key, params object[] replacementPairs)
	{
		return ZLoc.T2(kTooltipsPackage, key, replacementPairs);
	}

	public static string TApp(string key, Dictionary<string, object> replacements = null)
	{
		return ZLoc.T(kAppPackage, key, replacements);
	}

	public static string T2App(string key, params object[] replacementPairs)
	{
		return ZLoc.T2(kAppPackage, key, replacementPairs);
	}

	public static string TDetails(string key, Dictionary<string, object> replacements = null)
	{
		return ZLoc.T(kDetailsPackage, key, replacements);
	}

	public static string TItem(string key, Dictionary<string, object> replacements = null)
	{
		return ZLoc.T(kItemPackage, key, replacements);
	}

	/// <summary>A token for an item name, in the form that suits count.</summary>
	public static ILocalizerToken TKItem(string key, int count)
	{
		return ZLoc.TK(kItemPackage, key, string.Empty, count);
	}

	/// <summary>The item name whose key is the fiction name.</summary>
	public static string GetItemNameFromFictionName(string fictionName)
	{
		return TItem(fictionName);
	}

	public static ILocalizerToken GetHouseToken(int count)
	{
		return TKItem("House_name", count);
	}

	public static ILocalizerToken GetDecorationToken(int count)
	{
		return TKItem("Decoration_name", count);
	}

	public static ILocalizerToken GetBusinessToken(int count)
	{
		return TKItem("Business_name", count);
	}

	/// <summary>
	/// What the player needs to unlock something: a level, a population, or a number of some
	/// building; anything else gets the default text.
	/// </summary>
	public static string GetUnlockPreReqText(ProtoPreReqInfo info)
	{
		if (info == null)
		{
			return T2Dialog(kPreReqDefaultKey);
		}
		switch (info.Kind)
		{
			case PreReqKind.Level:
			case PreReqKind.PlayerLevel:
				return T2Dialog(kPreReqLevelKey, "levelNumber", info.Count);
			case PreReqKind.Population:
				return T2Dialog(kPreReqPopulationKey, "populationNumber", info.Count);
			case PreReqKind.Building:
				ProtoData data = SVProtoDatabase.GetDataByTypeAndId<ProtoData>(info.Id);
				if (data != null)
				{
					if (info.Count > 1)
					{
						return T2Dialog(kPreReqBuildingPluralKey, "count", info.Count, "preReq", data.GetItemNameToken());
					}
					return T2Dialog(kPreReqBuildingSingleKey, "preReq", data.GetItemNameToken());
				}
				break;
		}
		return T2Dialog(kPreReqDefaultKey);
	}
}
