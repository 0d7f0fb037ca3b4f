using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The extra coins a business's harvest pays for the decorations around it: the business-boost
/// (BUSINESS_DECO) bonus of the area-of-effect sources in range, in percent of the loot's coins,
/// rounded up. 40 coins with a 10% boost pay 4 more.
/// </summary>
public class BusinessHarvestBonus : HarvestBonusBase
{
	public override List<ProtoItemAmount> GetBonusRewards(ProtoDropTable dropTable, ProtoItemAmount harvestLoot)
	{
		List<ProtoItemAmount> rewards = new List<ProtoItemAmount>();
		float percent = GetBonusPercent();
		if (percent > 0f && harvestLoot != null && harvestLoot.item == InventoryHelper.COINS_ITEM_NAME)
		{
			rewards.Add(new ProtoItemAmount(harvestLoot.item, Mathf.CeilToInt(harvestLoot.amount * percent * 0.01f)));
		}
		return rewards;
	}

	public override float GetHarvestLootMultiplier()
	{
		return 1f + GetBonusPercent() * 0.01f;
	}

	private float GetBonusPercent()
	{
		return AreaOfEffectManager.GetTargetBonus(AreaOfEffectType.BUSINESS_DECO, GetComponent<SVObstruction>());
	}
}
