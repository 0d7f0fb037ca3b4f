/*
 * Builds the item grid of a core dialog. Bonus cells are added straight into the grid. Specialist
 * entries go into one nested grid, which is created under a header cell on first use and reused
 * after that. AddSpecialistsFromData reads a building's drop list, keeps only the items bound for
 * the Specialists inventory and adds one entry for each, marking each entry as locked or new
 * against the building's level.
 */
using UnityEngine;
using System.Collections.Generic;
using Wellezo.Dravalin.ZLocalization;

public class CoreDialogItemGridView : CoreDialogView
{
	[SerializeField]
	protected CityUIGrid _cityUIGrid;

	/// <summary>
	/// Nested grid of the specialist header cell; it is null until the first specialist is added,
	/// then reused for every later entry.
	/// </summary>
	private CityUIGrid _specialistListGrid = null;

	[SerializeField]
	protected GameObject _specialistItemPrefab;

	[SerializeField]
	protected GameObject _specialistSubItemPrefab;

	public T AddGridBonusItem<T>(GameObject prefab) where T : UpgradeIncreaseItemCell
	{
		SetViewVisible(true);

		// Each bonus item sits inside its own new cell widget; the prefab is anchored to that
		// cell, and its component is returned for the caller to fill.
		UIGridCellWidget cellWidget = NGUITools.AddChild<UIGridCellWidget>(_cityUIGrid.gameObject);
		cellWidget.SetBufferSizes(20, 20);
		GameObject prefabObj = NGUITools.AddChild(cellWidget.gameObject, prefab);
		T item = prefabObj.GetComponent<T>();
		item.SetContainerWidget(cellWidget);
		return item;
	}

	public void AddGridSpecialistItem(string itemId, string typeName, string iconName, string unlockText, bool fade, bool isNew)
	{
		SetViewVisible(true);

		UIGridCellWidget cellWidget;
		GameObject obj;
		InfoSpecialistCell item;

		if (null == _specialistListGrid)
		{
			// create a new grid for the specialist items
			obj = NGUITools.AddChild(_cityUIGrid.gameObject, _specialistItemPrefab);
			cellWidget = obj.GetComponent<UIGridCellWidget>();
			cellWidget.SetBufferSizes(20, 20);
			item = obj.GetComponent<InfoSpecialistCell>();
			item.SetItemInfo(ZLoc.T("Dialogs", "HouseSP_SpecialistTitle", null));
			_specialistListGrid = item._grid;
		}

		// add item to grid
		GameObject specialistObj = NGUITools.AddChild(_specialistListGrid.gameObject, _specialistSubItemPrefab);
		cellWidget =  specialistObj.GetComponent<UIGridCellWidget>();
		cellWidget.SetBufferSizes(20, 20);
		NamedItemCell namedItem = specialistObj.GetComponent<NamedItemCell>();
		namedItem.SetItemInfo(itemId, iconName, typeName, unlockText, false, fade, isNew, SimpleTextTooltipSpawner.TooltipType.RESOURCE_ITEM);
	}

	public void AddSpecialistsFromData(ProtoBuilding buildingData, bool showNextLevel)
	{
		Dictionary<string, int> uniqueDropList = buildingData.GetUniqueDropListFromBuildingAndUpgrades();

		IProtoUpgradeable curUpgradeable = buildingData as IProtoUpgradeable;

		if (showNextLevel)
		{
			if (curUpgradeable == null)
			{
				Debug.LogError("Cannot show next level on a building that isn't upgradeable");
				showNextLevel = false;
			}
			else
			{
				// Only the proto used for the drop tables and strings is swapped: the drop list
				// was already taken from the current level, and curUpgradeable still holds the
				// current level for the lock checks below.
				buildingData = SVProtoDatabase.GetDataByTypeAndId<ProtoBuilding>(curUpgradeable.nextLevelId);
			}
		}

		IProtoDropTable upgradeDrop = buildingData as IProtoDropTable;
		if (upgradeDrop == null)
		{
			return;
		}

		Dictionary<string, string> uniqueLocalizablesList = buildingData.GetLocalizedDropStringsForDropTablesInBuildingAndUpgrades();

		if (uniqueDropList != null)
		{
			foreach (KeyValuePair<string, int> dropItem in uniqueDropList)
			{
				ProtoItem item = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(dropItem.Key);
				bool isSpecialist = (item != null && item.targetInventory == "Specialists");
				if (isSpecialist)
				{	// this is a specialist
					// With current level 2 and showNextLevel, a drop from level 3 is unlocked and
					// marked new, while a drop from level 4 is locked, shown faded, and labelled
					// with the level-4 unlock text instead of its drop string.
					bool isLocked = curUpgradeable != null && (curUpgradeable.level + (showNextLevel ? 1 : 0) < dropItem.Value);
					bool isNew = showNextLevel && curUpgradeable != null && curUpgradeable.level + 1 == dropItem.Value;
					if (buildingData is ProtoHouse)
					{
						AddGridSpecialistItem(item.id, item.GetItemName(), item.icon, string.Empty, false, isNew);
					}
					else
					{
						AddGridSpecialistItem(item.id, isLocked ? ZLoc.T2("Dialogs", "PopulationDialog_UnlockLabel", "levelNum", dropItem.Value) : uniqueLocalizablesList[item.id],
							 item.icon, string.Empty, isLocked, isNew);
					}
				}
			}
		}
			
	}
}
