using System.Collections.Generic;
using Wellezo.Dravalin.ZLocalization;

/// <summary>
/// Localized names of records (package "Item"): a record's name key is its own itemsKey when it is
/// IProtoLocalized, otherwise its id followed by "_name". Also the drop lists of a building's level
/// chain, which the building dialogs name.
/// </summary>
public static class ProtoLocalizationExtensions
{
	public const string ITEM_PACKAGE = "Item";

	public static string GetItemNameKey(this IProtoData data)
	{
		IProtoLocalized localized = data as IProtoLocalized;
		return localized != null ? localized.itemsKey : data.id + "_name";
	}

	public static string GetItemName(this IProtoData data)
	{
		return ZLoc.T(ITEM_PACKAGE, data.GetItemNameKey());
	}

	/// <summary>
	/// A token for the name, localized where it is used; count picks the plural form and fills
	/// "{count}" (int.MinValue leaves it out), variant picks "key_variant".
	/// </summary>
	public static ILocalizerToken GetItemNameToken(this IProtoData data, int count = int.MinValue, string variant = null)
	{
		return ZLoc.TK(ITEM_PACKAGE, data.GetItemNameKey(), variant ?? string.Empty, count);
	}

	/// <summary>
	/// The building's name with its level (Dialogs "BuildingNameWithLevel" with "name" and "level");
	/// a building without levels gives its plain name.
	/// </summary>
	public static string GetBuildingNameWithLevel(this ProtoBuilding building)
	{
		IProtoUpgradeable upgradeable = building as IProtoUpgradeable;
		if (upgradeable == null)
		{
			return building.GetItemName();
		}
		return ZLoc.T2("Dialogs", "BuildingNameWithLevel", "name", building.GetItemNameToken(), "level", upgradeable.level);
	}

	/// <summary>
	/// The items the building and its later levels drop, each with the level it first drops at.
	/// </summary>
	public static Dictionary<string, int> GetUniqueDropListFromBuildingAndUpgrades(this ProtoBuilding building)
	{
		Dictionary<string, int> result = new Dictionary<string, int>();
		foreach (ProtoBuilding level in LevelChain(building))
		{
			IProtoDropTable dropTable = level as IProtoDropTable;
			if (dropTable != null && dropTable.harvestDropTable != null)
			{
				IProtoUpgradeable upgradeable = level as IProtoUpgradeable;
				dropTable.harvestDropTable.AddDrops(result, upgradeable != null ? upgradeable.level : 1);
			}
		}
		return result;
	}

	/// <summary>
	/// The localized drop chances of the drop tables of the building and its later levels, by item
	/// id; the first level an item drops at gives its text.
	/// </summary>
	public static Dictionary<string, string> GetLocalizedDropStringsForDropTablesInBuildingAndUpgrades(this ProtoBuilding building)
	{
		Dictionary<string, string> result = new Dictionary<string, string>();
		foreach (ProtoBuilding level in LevelChain(building))
		{
			IProtoDropTable dropTable = level as IProtoDropTable;
			if (dropTable != null && dropTable.harvestDropTable != null)
			{
				foreach (KeyValuePair<string, string> entry in dropTable.harvestDropTable.GetLocalizedDropStrings())
				{
					if (!result.ContainsKey(entry.Key))
					{
						result[entry.Key] = entry.Value;
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// The building followed by each next level, until one is missing or repeats.
	/// </summary>
	private static List<ProtoBuilding> LevelChain(ProtoBuilding building)
	{
		List<ProtoBuilding> chain = new List<ProtoBuilding>();
		ProtoBuilding current = building;
		while (current != null && !chain.Contains(current))
		{
			chain.Add(current);
			IProtoUpgradeable upgradeable = current as IProtoUpgradeable;
			current = (upgradeable != null && !string.IsNullOrEmpty(upgradeable.nextLevelId)) ? SVProtoDatabase.GetDataByTypeAndId<ProtoBuilding>(upgradeable.nextLevelId) : null;
		}
		return chain;
	}
}
