using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An attraction: a production building whose harvested orders also draw a card from its loot
/// deck. The deck used follows the attraction's mastery: the mastery tracker (set from the
/// attraction's mastery table) names, per mastery level, the drop table the deck rolls on, and
/// every harvested order counts towards the next level. Taps are left to the attraction's
/// controller, which harvests or opens the attraction dialog.
/// </summary>
public class ProductionLootDeckBuilding : ProductionBuilding
{
	private LootDeck _lootDeck;
	private MasteryTracker _masteryTracker;

	public override void Awake()
	{
		base.Awake();
		_lootDeck = GetComponent<LootDeck>();
		_masteryTracker = GetComponent<MasteryTracker>();
		ProtoAttraction attraction = Data as ProtoAttraction;
		if (_masteryTracker != null && attraction != null && !string.IsNullOrEmpty(attraction.protoMasteryTableID))
		{
			_masteryTracker.SetData(attraction.protoMasteryTableID);
		}
	}

	public override bool OnTouch(SVGestureEvent gesture)
	{
		return false;
	}

	public int GetMasteryLevel()
	{
		return _masteryTracker != null ? _masteryTracker.GetMasteryLevel() : 0;
	}

	/// <summary>
	/// The drop table of the current mastery level.
	/// </summary>
	public ProtoDropTable GetDropTable()
	{
		if (_lootDeck == null)
		{
			return null;
		}
		if (_masteryTracker != null)
		{
			string dropTableId = _masteryTracker.GetMasteryStringData();
			if (!string.IsNullOrEmpty(dropTableId))
			{
				_lootDeck.DropTableID = dropTableId;
			}
		}
		return _lootDeck.DropTable;
	}

	public ProtoDropItem[] GetLootDeckDropItems()
	{
		ProtoDropTable dropTable = GetDropTable();
		return dropTable != null ? dropTable.dropItems : null;
	}

	/// <summary>
	/// Harvests the order as any production building does; a fully harvested order then draws a
	/// card from the deck, whose rewards are added to the inventory and to totalRewards, and
	/// counts towards mastery.
	/// </summary>
	public override bool HarvestCompletedOrder(ProductionBuildingOrder order, out ProductionOrderErrorType errorType, ref List<ProtoItemAmount> totalRewards, int currentHarvestNum)
	{
		bool fullyHarvested = base.HarvestCompletedOrder(order, out errorType, ref totalRewards, currentHarvestNum);
		if (fullyHarvested && GetDropTable() != null)
		{
			ProtoItemAmount[] cardRewards = _lootDeck.PerformRoll();
			if (cardRewards != null && cardRewards.Length > 0)
			{
				InventoryHelper.AddItems(cardRewards, "AttractionLootDeck", HudResourceUpdateActionType.None);
				totalRewards.AddRange(cardRewards);
			}
			if (_masteryTracker != null)
			{
				_masteryTracker.IncrementMasteryCounter();
			}
		}
		return fullyHarvested;
	}
}
