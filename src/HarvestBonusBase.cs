using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A bonus a harvestable building adds to each harvest. HarvestableBuilding asks every bonus on
/// its object for the extra items it gives for the building's drop table and loot, the multiplier
/// it applies to the loot (1 for none), and the doober settings its items fly with.
/// </summary>
public abstract class HarvestBonusBase : MonoBehaviour
{
	public abstract List<ProtoItemAmount> GetBonusRewards(ProtoDropTable dropTable, ProtoItemAmount harvestLoot);

	public virtual float GetHarvestLootMultiplier()
	{
		return 1f;
	}

	public virtual DooberParamsContextName GetRewardContext()
	{
		return DooberParamsContextName.DEFAULT;
	}
}
