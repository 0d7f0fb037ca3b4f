/*
 * Shows one sub-request of a guild request payload as a cell with an item icon, a tooltip and a
 * completed marker. Init stores the sub-request index and sets the icon and tooltip once.
 * CheckPayload reads the same index from a later payload to update the marker, so Init has to run
 * first.
 */
using UnityEngine;

public class GuildChatRequestCell : MonoBehaviour
{
    // -----------------------------------------
    // Properties
    // -----------------------------------------

    public SimpleTextTooltipSpawner _toolTipSpawner;
    public BuildingIconTextTooltipSpawner _buildingIconTooltipSpawner;
	public GameObject CompletedGroup;
	public UISprite Sprite;

	/// <summary>
	/// Index into payload.SubRequests, set by Init and reused by CheckPayload; an index outside the
	/// list makes both methods throw.
	/// </summary>
	private int payloadIndex;

    // -----------------------------------------
    // Methods
    // -----------------------------------------

    public void Init(int index, GuildRequestsManager.Payload payload)
    {
		payloadIndex = index;

		GuildRequestsManager.SubPayload submission = new GuildRequestsManager.SubPayload(payload.SubRequests[payloadIndex]);

		if (Sprite != null)
		{
			UIHelper.SetIconForProtoItem(Sprite, submission.ResourceId, 0f);
		}

        ProtoItem item = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(submission.ResourceId);
        if (item != null)
        {
            // Items with targetInventory "Specialists" use the building icon spawner when one is
            // assigned. If no such spawner is assigned, they fall through to the plain tooltip
            // branch below.
            if (_buildingIconTooltipSpawner != null && item.targetInventory == "Specialists")
            {
                string building = HarvestableBuilding.GetBuildingIdForItemDrop(item.id);
                if (building != null)
                {
                    ProtoCraft dataByType = SVProtoDatabase.GetDataByTypeAndId<ProtoCraft>(building);
                    if (dataByType != null)
                    {
                        // The tooltip type is CRAFT_SPECIALIST only when the building id resolves
                        // to a ProtoCraft, and RESOURCE_ITEM otherwise; the building prefab is
                        // shown in both cases.
                        _buildingIconTooltipSpawner.SetItemIdAndContext(item.id, SimpleTextTooltipSpawner.TooltipType.CRAFT_SPECIALIST, new string[0]);
                    }
                    else
                    {
                        _buildingIconTooltipSpawner.SetItemIdAndContext(item.id, SimpleTextTooltipSpawner.TooltipType.RESOURCE_ITEM, new string[0]);
                    }
                    _buildingIconTooltipSpawner.SetPrefabDisplay(building);
                }
            }
            else if (_toolTipSpawner != null && !InventoryHelper.IsBasicItem(item.id))
            {
                // Same rule as the building branch: this is upgraded to CRAFT_SPECIALIST only when
                // the drop building resolves to a ProtoCraft.
                SimpleTextTooltipSpawner.TooltipType tooltipType = SimpleTextTooltipSpawner.TooltipType.RESOURCE_ITEM;
                if (item.targetInventory == "Specialists")
                {
                    string building2 = HarvestableBuilding.GetBuildingIdForItemDrop(item.id);
                    if (building2 != null)
                    {
                        ProtoCraft dataByType2 = SVProtoDatabase.GetDataByTypeAndId<ProtoCraft>(building2);
                        if (dataByType2 != null)
                        {
                            tooltipType = SimpleTextTooltipSpawner.TooltipType.CRAFT_SPECIALIST;
                        }
                    }
                }
                _toolTipSpawner.SetItemIdAndContext(item.id, tooltipType, new string[0]);
            }
        }
    }

	public void CheckPayload(GuildRequestsManager.Payload payload)
	{
		GuildRequestsManager.SubPayload submission = new GuildRequestsManager.SubPayload(payload.SubRequests[payloadIndex]);

		if (CompletedGroup != null)
		{
			// A null or empty PlayerId hides the marker, and any other value shows it.
			CompletedGroup.SetActive(!string.IsNullOrEmpty(submission.PlayerId));
		}
	}
}
