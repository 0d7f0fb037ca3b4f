/*
 * Builds localized title and body strings for a tooltip from an id, an optional list of extra
 * strings and a tooltip type. GetTooltipDataForId is the only public method. It looks the id up as
 * an item and routes to one private builder, chosen by the type and by whether the item drops from
 * a harvestable building. Several builders form a key in the "Tooltips" table from a category
 * prefix, a Text_ or Title_ prefix and the id, and read it only when ZLoc.Exists finds it. Ids
 * that are not items fall through to the building and production-info builders.
 */
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

public class TooltipDataHelper : MonoBehaviour
{
	#region constants

	/// <summary>
	/// Keys are concatenated as category + part + id, for example "Resource_" + "Text_" + an item
	/// id.
	/// </summary>
	const string TOOLTIP_TEXT_ZLOC_KEY_PREFIX = "Text_";
	const string TOOLTIP_TITLE_ZLOC_KEY_PREFIX = "Title_";

	const string RESOURCE_TOOLTIP_ZLOC_KEY_PREFIX = "Resource_";

	const string BUILDING_TOOLTIP_ZLOC_KEY_PREFIX = "Building_";

	const string RESULT_PRODUCTION_TOOLTIP_ZLOC_KEY_PREFIX = "Result_Production_";

	const string INFO_TOOLTIP_ZLOC_KEY_PREFIX = "Info_";

	const string RESULT_CAPACITY_TOOLTIP_ZLOC_KEY_PREFIX = "Result_Capacity_";

	#endregion

	/// <summary>
	/// Turns each crafter id into the crafting dialog title with the crafter's localized name
	/// inserted. The output order matches the input order.
	/// </summary>
	static List<string> GetListOfCraftingStationNamesFromCraftingStationIds(List<string> craftStationIds)
	{
		List<string> crafterNames = new List<string>();
		for (int i = 0; i < craftStationIds.Count; ++i)
		{
			IProtoCrafter protoCrafter = SVProtoDatabase.GetDataByTypeAndId<IProtoCrafter>(craftStationIds[i]);
			crafterNames.Add(ZLoc.T2("Dialogs", "CraftingDialog_Title", "name", ZLoc.TK("Item", protoCrafter.crafterName, string.Empty, 1)));
		}
		return crafterNames;
	}

	/// <summary>
	/// Returns each building's name with its level, in the same order as the ids.
	/// </summary>
	static List<string> GetListOfBuildingNamesFromBuildingIds(List<string> buildingIds)
	{
		List<string> buildingNames = new List<string>();
		for (int i = 0; i < buildingIds.Count; ++i)
		{
			ProtoBuilding protoBuilding = SVProtoDatabase.GetDataByTypeAndId<ProtoBuilding>(buildingIds[i]);
			buildingNames.Add(protoBuilding.GetBuildingNameWithLevel());
		}
		return buildingNames;
	}

	public static void GetTooltipDataForId(string itemId, List<string> additionalData, SimpleTextTooltipSpawner.TooltipType tooltipType, out string tooltipText, out string tooltipTitle)
	{
		// Both outputs start empty. Any case that no branch handles returns two empty strings.
		tooltipText = string.Empty;
		tooltipTitle = string.Empty;

		// The item lookup runs before the type checks, but the INFO and ITEM_GROUP_SOURCE branches
		// do not use it.
		ProtoItem itemProto = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(itemId);
		if (tooltipType == SimpleTextTooltipSpawner.TooltipType.INFO)
		{
			TooltipDataHelper.GetTooltipDataForInfoItem(itemId, additionalData, out tooltipText, out tooltipTitle);
		}
		else if (tooltipType == SimpleTextTooltipSpawner.TooltipType.ITEM_GROUP_SOURCE)
		{
			TooltipDataHelper.GetTooltipDataForItemGroup(itemId, out tooltipText, out tooltipTitle);
		}
		else if (itemProto != null)
		{
			// This is non-null only when the item drops from a harvestable building, and it
			// selects the harvest branches below.
			string harvestBuildingId = HarvestableBuilding.GetBuildingIdForItemDrop(itemId);
			bool foundResourceData = false;

			if (tooltipType == SimpleTextTooltipSpawner.TooltipType.ITEM_NAME_ONLY)
			{
				TooltipDataHelper.GetTooltipDataForItemNameOnly(itemProto, out tooltipText, out tooltipTitle);
			}
			else if (tooltipType == SimpleTextTooltipSpawner.TooltipType.ITEM_CRAFT_SOURCE && additionalData != null)
			{
				TooltipDataHelper.GetTooltipDataForCraftableItem(itemProto, additionalData, out tooltipText, out tooltipTitle);
			}
			else if (harvestBuildingId != null)
			{
				// For RESOURCE, a resource-specific key is tried first, and the harvest wording is
				// used only when neither its text key nor its title key exists. Other types leave
				// foundResourceData false and go straight to the fallback.
				if (tooltipType == SimpleTextTooltipSpawner.TooltipType.RESOURCE)
					TooltipDataHelper.GetTooltipDataForResourceItem(itemProto, out tooltipText, out tooltipTitle, out foundResourceData);

				if (!foundResourceData)
				{
					// A harvestable item whose type is not named in these branches, such as
					// RESULT_PRODUCTION, ends with both strings empty.
					if (tooltipType == SimpleTextTooltipSpawner.TooltipType.ITEM_CRAFT_SOURCE || tooltipType == SimpleTextTooltipSpawner.TooltipType.ITEM_HOUSE_SOURCE || tooltipType == SimpleTextTooltipSpawner.TooltipType.RESOURCE)
					{
						TooltipDataHelper.GetTooltipDataForHarvestableItem(itemProto, harvestBuildingId, out tooltipText, out tooltipTitle);
					}
					else if (tooltipType == SimpleTextTooltipSpawner.TooltipType.ATTRACTION_SPECIALIST)
					{
						TooltipDataHelper.GetTooltipDataForAttractionSpecialist(itemProto, harvestBuildingId, out tooltipText, out tooltipTitle);
					}
					else if (tooltipType == SimpleTextTooltipSpawner.TooltipType.CRAFT_SPECIALIST)
					{
						TooltipDataHelper.GetTooltipDataForCraftSpecialist(itemProto, harvestBuildingId, out tooltipText, out tooltipTitle);
					}
				}
			}
			else if (tooltipType == SimpleTextTooltipSpawner.TooltipType.RESOURCE)
			{
				TooltipDataHelper.GetTooltipDataForResourceItem(itemProto, out tooltipText, out tooltipTitle, out foundResourceData);
			}
			else if (tooltipType == SimpleTextTooltipSpawner.TooltipType.RESULT_PRODUCTION)
			{
				TooltipDataHelper.GetTooltipDataForProductionResultItem(itemProto, additionalData, out tooltipText, out tooltipTitle);
			}
		}
		else if (tooltipType == SimpleTextTooltipSpawner.TooltipType.BUILDING)
		{
			TooltipDataHelper.GetTooltipDataForBuilding(itemId, out tooltipText, out tooltipTitle);
		}
		else if (tooltipType == SimpleTextTooltipSpawner.TooltipType.RESULT_PRODUCTION)
		{
			TooltipDataHelper.GetTooltipDataForProductionInfoItem(itemId, additionalData, out tooltipText, out tooltipTitle);
		}
	}

	/// <summary>
	/// Only the first id in harvestIds is used, and it is looked up as a building. An empty list or
	/// an unknown building leaves the text empty, but the title is still the item's name.
	/// </summary>
	static void GetTooltipDataForCraftableItem(ProtoItem craftableItem, List<string> harvestIds, out string tooltipText, out string tooltipTitle)
	{
		tooltipText = string.Empty;
		if (harvestIds.Count > 0)
		{
			ProtoBuilding protoBuilding = SVProtoDatabase.GetDataByTypeAndId<ProtoBuilding>(harvestIds[0]);
			if (protoBuilding != null)
			{
				string craftingStationName = protoBuilding.GetBuildingNameWithLevel();
				tooltipText = ZLoc.T2("Tooltips", "CraftItemAt_text", "craftingStationName", craftingStationName);
			}
		}
		tooltipTitle = craftableItem.GetItemName();
	}

	/// <summary>
	/// Passes the building's name token as the buildingName argument. An unknown building logs an
	/// error and returns with both strings empty. An empty harvestId gives empty text but still
	/// sets the title to the item's name.
	/// </summary>
	static void GetTooltipDataForHarvestableItem(ProtoItem craftableItem, string harvestId, out string tooltipText, out string tooltipTitle)
	{
		tooltipText = string.Empty;
		tooltipTitle = string.Empty;
		if (string.IsNullOrEmpty(harvestId) == false)
		{
			ProtoBuilding buildingProto = SVProtoDatabase.GetDataByTypeAndId<ProtoBuilding>(harvestId);
			if (buildingProto == null)
			{
				Debug.LogError("Cannot find building with harvestID: " + harvestId);
				return;
			}
			else
			{
				ILocalizerToken procuredBuildingToken = buildingProto.GetItemNameToken();

				string textToken = "CollectItemAtHouse_text";
				tooltipText = ZLoc.T2("Tooltips", textToken, new object[]{
							"buildingName", procuredBuildingToken
						});
			}
		}
		tooltipTitle = craftableItem.GetItemName();
	}

	/// <summary>
	/// Same lookup and failure rules as the harvestable builder, but the token goes into
	/// attractionName in the attraction wording.
	/// </summary>
	static void GetTooltipDataForAttractionSpecialist(ProtoItem item, string harvestId, out string tooltipText, out string tooltipTitle)
	{
		tooltipText = string.Empty;
		tooltipTitle = string.Empty;
		if (string.IsNullOrEmpty(harvestId) == false)
		{
			ProtoBuilding buildingProto = SVProtoDatabase.GetDataByTypeAndId<ProtoBuilding>(harvestId);
			if (buildingProto == null)
			{
				Debug.LogError("Cannot find building with harvestID: " + harvestId);
				return;
			}
			else
			{
				ILocalizerToken procuredBuildingToken = buildingProto.GetItemNameToken();
				
				tooltipText = ZLoc.T2("Tooltips", "CollectItemAtAttraction_text", new object[]{
					"attractionName", procuredBuildingToken
				});
			}
		}
		tooltipTitle = item.GetItemName();
	}
	
	/// <summary>
	/// Same lookup and failure rules as the harvestable builder, and the item's own name token is
	/// also passed as itemName.
	/// </summary>
	static void GetTooltipDataForCraftSpecialist(ProtoItem item, string harvestId, out string tooltipText, out string tooltipTitle)
	{
		tooltipText = string.Empty;
		tooltipTitle = string.Empty;
		if (string.IsNullOrEmpty(harvestId) == false)
		{
			ProtoBuilding buildingProto = SVProtoDatabase.GetDataByTypeAndId<ProtoBuilding>(harvestId);
			if (buildingProto == null)
			{
				Debug.LogError("Cannot find building with harvestID: " + harvestId);
				return;
			}
			else
			{
				ILocalizerToken procuredBuildingToken = buildingProto.GetItemNameToken();
				tooltipText = ZLoc.T2("Tooltips", "CollectItemAtCraft_text", new object[]{
					"buildingName", procuredBuildingToken,
					"itemName", item.GetItemNameToken()
				});
			}
		}
		tooltipTitle = item.GetItemName();
	}

	/// <summary>
	/// foundResourceData becomes true if either key exists, because found is always true. A
	/// resource with only a title key therefore still blocks the harvest fallback in
	/// GetTooltipDataForId.
	/// </summary>
	static void GetTooltipDataForResourceItem(ProtoItem item, out string tooltipText, out string tooltipTitle, out bool foundResourceData)
	{
		bool found = true;

		tooltipText = tooltipTitle = string.Empty;
		foundResourceData = false;

		string key = RESOURCE_TOOLTIP_ZLOC_KEY_PREFIX + TOOLTIP_TEXT_ZLOC_KEY_PREFIX + item.id;
		if (ZLoc.Exists("Tooltips", key))
		{
			tooltipText = ZLoc.T2("Tooltips", key);
			foundResourceData |= found;
		}

		key = RESOURCE_TOOLTIP_ZLOC_KEY_PREFIX + TOOLTIP_TITLE_ZLOC_KEY_PREFIX + item.id;
		if (ZLoc.Exists("Tooltips", key))
		{
			tooltipTitle = ZLoc.T2("Tooltips", key);
			foundResourceData |= found;
		}
	}

	/// <summary>
	/// The text names the market tab for the building's category, or gives the default hint when
	/// the category is "none". An unknown id leaves both strings empty.
	/// </summary>
	static void GetTooltipDataForBuilding(string id, out string tooltipText, out string tooltipTitle)
	{
		tooltipText = tooltipTitle = string.Empty;
		ProtoBuilding buildingProto = SVProtoDatabase.GetDataByTypeAndId<ProtoBuilding>(id);
		if (buildingProto != null)
		{
			if (buildingProto.marketCategoryId != "none")
				tooltipText = LocHelper.T2Tooltips("Building_Find_Market_text", new object[] { "marketTabName", MarketCategory.GetCategoryName(buildingProto.marketCategoryId) });
			else
				tooltipText = LocHelper.T2Tooltips("Building_Find_Default_text", new object[] { });

			tooltipTitle = buildingProto.GetItemName();
		}
	}

	/// <summary>
	/// The item name goes into the text, and the title stays empty.
	/// </summary>
	static void GetTooltipDataForItemNameOnly(ProtoItem item, out string tooltipText, out string tooltipTitle)
	{
		tooltipTitle = string.Empty;
		tooltipText = item.GetItemName();
	}

	/// <summary>
	/// Reads "Group_Text_" + id without an Exists check, unlike the prefixed lookups.
	/// </summary>
	static void GetTooltipDataForItemGroup(string id, out string tooltipText, out string tooltipTitle)
	{
		tooltipTitle = string.Empty;
		tooltipText = ZLoc.T2("Tooltips", "Group_Text_" + id);
	}

	/// <summary>
	/// Expects exactly two extra values, a from number and a to number. A different count is
	/// logged, but the method carries on and reads additionalData[0] and [1] when the text key
	/// exists.
	/// </summary>
	static void GetTooltipDataForProductionResultItem(ProtoItem item, List<string> additionalData, out string tooltipText, out string tooltipTitle)
	{
		if (additionalData.Count != 2)
		{
			Debug.LogError("From number and To number not provided for showing tooltip on production result item");
		}
		tooltipText = tooltipTitle = string.Empty;

		string key = RESULT_PRODUCTION_TOOLTIP_ZLOC_KEY_PREFIX + TOOLTIP_TEXT_ZLOC_KEY_PREFIX + item.id;
		if (ZLoc.Exists("Tooltips", key))
		{
			tooltipText = ZLoc.T2("Tooltips", key, 
			                      "itemName", item.GetItemName(), 
			                      "fromNumber", additionalData[0],
			                      "toNumber", additionalData[1]);
		}

		key = RESULT_PRODUCTION_TOOLTIP_ZLOC_KEY_PREFIX + TOOLTIP_TITLE_ZLOC_KEY_PREFIX + item.id;
		if (ZLoc.Exists("Tooltips", key))
		{
			tooltipTitle = ZLoc.T2("Tooltips", key);
		}
	}

	/// <summary>
	/// Used for ids with no item entry, so itemName is the raw id and is passed into the text as
	/// is. When additionalData is null, the text is read with no arguments.
	/// </summary>
	static void GetTooltipDataForProductionInfoItem(string itemName, List<string> additionalData, out string tooltipText, out string tooltipTitle)
	{
		tooltipText = tooltipTitle = string.Empty;

		string key = RESULT_PRODUCTION_TOOLTIP_ZLOC_KEY_PREFIX + TOOLTIP_TEXT_ZLOC_KEY_PREFIX + itemName;
		if (ZLoc.Exists("Tooltips", key))
		{
			if (additionalData != null)
			{
				tooltipText = ZLoc.T2("Tooltips", key,
				                      "itemName", itemName, 
				                      "fromNumber", additionalData[0], 
				                      "toNumber", additionalData[1]
				                      );
			}
			else
			{
				tooltipText = ZLoc.T2("Tooltips", key);
			}
		}

		key = RESULT_PRODUCTION_TOOLTIP_ZLOC_KEY_PREFIX + TOOLTIP_TITLE_ZLOC_KEY_PREFIX + itemName;
		if (ZLoc.Exists("Tooltips", key))
		{
			tooltipTitle = ZLoc.T2("Tooltips", key);
		}
	}

	/// <summary>
	/// The whole additionalData list becomes the argument array for both the text and the title, so
	/// its entries reach ZLoc in list order.
	/// </summary>
	static void GetTooltipDataForInfoItem(string itemName, List<string> additionalData, out string tooltipText, out string tooltipTitle)
	{
		tooltipText = tooltipTitle = string.Empty;
		
		string key = INFO_TOOLTIP_ZLOC_KEY_PREFIX + TOOLTIP_TEXT_ZLOC_KEY_PREFIX + itemName;
		if (ZLoc.Exists("Tooltips", key))
		{
			tooltipText = ZLoc.T2("Tooltips", key, additionalData.ToArray());
		}
		
		key = INFO_TOOLTIP_ZLOC_KEY_PREFIX + TOOLTIP_TITLE_ZLOC_KEY_PREFIX + itemName;
		if (ZLoc.Exists("Tooltips", key))
		{
			tooltipTitle = ZLoc.T2("Tooltips", key, additionalData.ToArray());
		}
	}
}
