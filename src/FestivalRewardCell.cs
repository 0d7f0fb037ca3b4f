/*
 * Fills one reward cell from an item and amount. It sets a localized amount label that includes
 * the player's current count of the item, sets the item icon, and then chooses a tooltip. Items
 * whose target inventory is "Specialists" get a building-icon tooltip. Any other item that is not
 * a basic item gets a plain info tooltip with an empty list.
 */
using UnityEngine;
using System.Collections.Generic;

public class FestivalRewardCell : MonoBehaviour 
{
	public SVLocLabel amountLabel;
	
	public UISprite ResourceIcon;

	public SimpleTextTooltipSpawner _toolTipSpawner;
	public BuildingIconTextTooltipSpawner _buildingIconTooltipSpawner;

	public void Init ( ProtoItemAmount itemAmount )
	{
		if ( amountLabel != null )
		{
			// Both "amount" and "max" receive itemAmount.amount; "current" is the player's
			// inventory count of the same item.
			amountLabel.LocalizeWithReplacements(new object[]  {"amount", itemAmount.amount, "current", InventoryHelper.GetItemCount(itemAmount.item), "max", itemAmount.amount });
		}
		
		if ( ResourceIcon != null )
		{
			UIHelper.SetIconForProtoItem( ResourceIcon , itemAmount.item, 0f);
		}
		
		ProtoItem itemData = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(itemAmount.item);
		if ( itemData != null )
		{
			// If the building spawner is null, specialist items skip this branch and fall through
			// to the plain tooltip check below.
			if (_buildingIconTooltipSpawner != null && itemData.targetInventory == "Specialists")
			{
				string buildingId = HarvestableBuilding.GetBuildingIdForItemDrop(itemAmount.item);
				// When no building drops this item, no tooltip is configured at all.
				if (buildingId != null)
				{
					ProtoCraft craftProto = SVProtoDatabase.GetDataByTypeAndId<ProtoCraft>(buildingId);
					// A building id that has a craft proto gets CRAFT_SPECIALIST, otherwise
					// RESOURCE_ITEM; either way the prefab display shows that building.
					if (craftProto != null)
					{
						_buildingIconTooltipSpawner.SetItemIdAndContext(itemAmount.item, SimpleTextTooltipSpawner.TooltipType.CRAFT_SPECIALIST);
					}
					else
					{
						_buildingIconTooltipSpawner.SetItemIdAndContext(itemAmount.item, SimpleTextTooltipSpawner.TooltipType.RESOURCE_ITEM);
					}
					
					_buildingIconTooltipSpawner.SetPrefabDisplay(buildingId);
				}
			}
			else if (_toolTipSpawner != null && !InventoryHelper.IsBasicItem(itemAmount.item))
			{
				SimpleTextTooltipSpawner.TooltipType type = SimpleTextTooltipSpawner.TooltipType.INFO;
				
				_toolTipSpawner.SetItemIdAndContext(itemAmount.item, type, new List<string>(0));
			}
		}		
	}
}
