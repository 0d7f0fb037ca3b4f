/*
 * Shows a business's supply figures in a tooltip, read from the proto database by id: the coin
 * reward from its harvest loot, the funding cost, the time between harvests and its minimum charge
 * amount.
 */
using UnityEngine;
using Lib;

public class FranchiseBusinessInfoTooltip : MonoBehaviour 
{
	[SerializeField] protected UILabel supplyRewardAmountLabel;
	[SerializeField] protected UILabel supplyCostAmountLabel;
	[SerializeField] protected UILabel supplyTimeAmountLabel;
	[SerializeField] protected UILabel effectOnHousesAmountLabel;
	[SerializeField] protected UIWidget widget;

	public UIWidget Widget { get { return this.widget; } }

	/// <summary>
	/// Each label is optional and is skipped when not assigned, so a tooltip layout can leave some
	/// of them out.
	/// </summary>
	public void Init(string protoId)
	{
		var business = SVProtoDatabase.GetDataByTypeAndId<ProtoBusiness>(protoId);
		// An unknown id leaves every label holding whatever text it had before.
		if (business == null) return;

		if (null != this.supplyRewardAmountLabel) this.supplyRewardAmountLabel.text = business.harvestLoot.GetItemCount(InventoryHelper.COINS_ITEM_NAME).ToString();
		if (null != this.supplyCostAmountLabel) this.supplyCostAmountLabel.text = business.fundingItemAmount.ToString();
		// The second argument, 2, is passed through unchanged to the shared time formatter.
		if (null != this.supplyTimeAmountLabel) this.supplyTimeAmountLabel.text = SVTime.SecondsAsFormattedString(business.timeBetweenHarvests, 2);
		if (null != this.effectOnHousesAmountLabel) this.effectOnHousesAmountLabel.text = business.minChargeAmount.ToString();
	}
}
