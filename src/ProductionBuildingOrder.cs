/*
 * Tracks one production order: its recipe data, the absolute time it finishes, and any rewards
 * that did not fit into inventory yet. The order's state is derived from the current time,
 * comparing the finish time against now and against one production time ahead. Rewards are
 * computed on demand from the recipe and scaled by multipliers, until a partial collect replaces
 * them with the leftover list. Save and Load round-trip the id, the finish time and the leftovers,
 * and Load needs the building for boosted times and area bonuses.
 */
using System.Collections.Generic;
using System.Linq;

public class ProductionBuildingOrder
{
	//data
	private ProtoItemAmount[] _remainingRewards;
	/// <summary>
	/// Makes State skip the NotStarted check, so the order counts as working even when its finish
	/// is more than one production time away.
	/// </summary>
	public bool ForceStart;

	//helpers
	private ProductionBuilding _building;

	public ProductionBuildingOrder()
	{
		Data = null;
		FinishTime = -1;
		_remainingRewards = null;
		_building = null;
	}

	public ProductionBuildingOrder
		(ProtoProductionOrderOption data,
		long finishTime,
		ProductionBuilding building)
	{
		Data = data;//as is
		FinishTime = finishTime;//as is
		_building = building;

		_remainingRewards = null;
	}

	public ProtoProductionOrderOption Data
	{
		get; private set;
	}

	public long FinishTime
	{
		get; private set;
	}

	public long RemainingTime
	{
		get
		{
			// Negative once the finish time has passed.
			return FinishTime - SVTime.CurrentTime;
		}
	}

	public bool IsFree()
	{
		// Free when the remaining time is within the goodsFreeSkipSeconds setting, or at any time
		// while the FTUE is not complete.
		bool isFree = RemainingTime <= (long)SVProtoDatabase.GetSetting("goodsFreeSkipSeconds");
		bool isComplete = GoalsManager.Instance.FTUEComplete();
		return isFree || !isComplete;
	}

	public int ProductionTime
	{
		get
		{
			// Without a building, as after the default constructor, the unboosted recipe time is
			// used.
			if (_building != null)
			{
				return _building.GetBoostedOrderTime(Data);
			}

			return Data.GetProductionTimeSeconds();
		}
	}

	public ProductionBuildingOrderState State
	{
		get
		{
			// An order finishing more than one production time from now has not begun; e.g. now
			// 1000, production 120, finish 1300: 1120 < 1300 gives NotStarted.
			if (SVTime.CurrentTime + ProductionTime < FinishTime && !ForceStart)
			{
				return ProductionBuildingOrderState.NotStarted;
			}

			if (FinishTime > SVTime.CurrentTime)
			{
				return ProductionBuildingOrderState.Working;
			}

			return ProductionBuildingOrderState.Done;
		}
	}

	public int ApplyTimerAdjustment(float mod, int adjustment)
	{
		// mod is a percent: 25 gives -0.25, so a 200 s recipe moves the finish 50 s earlier, plus
		// the flat adjustment. This uses the unboosted recipe time.
		float percentToAdjust = mod * -.01f; // -1 = -100%
		int adjustmentInSeconds = UnityEngine.Mathf.RoundToInt(percentToAdjust * Data.GetProductionTimeSeconds());
		FinishTime += (adjustmentInSeconds + adjustment);
		return adjustmentInSeconds;//return the "adjustment" for client tracking
	}

	public void SetFinalRewards(ProtoItemAmount[] rewards)
	{
		_remainingRewards = rewards;
	}

	public override string ToString()
	{
		string res = "{Data = " + Data + "} {FinishTime = " + FinishTime + "}";

		if (_remainingRewards != null)
		{
			res += " {Remaining = " + _remainingRewards + "}";
		}

		return res;
	}

	public void Rush()
	{
		// Only a working order is moved to done; queued and finished orders are left as they are.
		if (State == ProductionBuildingOrderState.Working)
		{
			FinishTime = SVTime.CurrentTime;
		}
	}

	public void Rush(long seconds)
	{
		if (State == ProductionBuildingOrderState.Done)
		{
			//do nothing
			return;
		}

		// Also shifts not-started orders earlier by the given seconds.
		FinishTime -= seconds;
	}

	public int GetGoodsRewardAmount()
	{
		return GetRewards().GetItemCount(InventoryHelper.GOODS_ITEM_NAME);
	}

	public int GetFirstRewardAmount()
	{
		return GetRewards()[0].amount;
	}

	public ProtoItemAmount[] GetRewards()
	{
		// Leftovers from a partial collect take precedence and are returned as stored, without
		// applying the multipliers again.
		ProtoItemAmount[] rewards = _remainingRewards;
		if (rewards == null && Data.investment.rewards != null)
		{
			// Copied so the multiplier edits below do not change the recipe data.
			rewards = Data.investment.rewards.Copy();
			float multiplier = 1f;
			if (_building != null && _building.Data.isFarm)
			{
				SVObstruction _building_obs = _building.GetComponent<SVObstruction>();
				
				if (_building_obs != null)
				{
					// The bonus is a percent: 20 gives a multiplier of 1.2, so 10 goods with an
					// experiment multiplier of 1 yield 12.
					multiplier += AreaOfEffectManager.GetTargetBonus(AreaOfEffectType.FARM_GOODS, _building_obs) * 0.01f;
				}
			}
			//	Check for Deport Bonus
			else if (_building != null && _building.Data.isTruckDepot)
			{
				SVObstruction _building_obs = _building.GetComponent<SVObstruction>();
				if (_building_obs != null)
				{
					multiplier += AreaOfEffectManager.GetTargetBonus(AreaOfEffectType.TRUCK_GOODS, _building_obs) * 0.01f;
				}
			}

			foreach (ProtoItemAmount item in rewards)
			{
				if (item.item == InventoryHelper.GOODS_ITEM_NAME)
				{
					item.amount = UnityEngine.Mathf.RoundToInt(item.amount * Data.experimentGoodsMultiplier * multiplier);
				}
			}
		}
		return rewards;
	}



	public bool CanFinishOrder()
	{
		bool isOkToFinish = true;

		ProtoItemAmount[] rewards = GetRewards();
		foreach (ProtoItemAmount pair in rewards)
		{
			string inventoryName = InventoryHelper.GetInventoryNameForItem(pair.item);
			// A full inventory blocks finishing even if only one of the rewards goes into it.
			if (InventoryHelper.GetInventoryCount(inventoryName) >= InventoryHelper.GetInventoryCap(inventoryName))
			{
				isOkToFinish = false;
				break;
			}

			int itemCap = InventoryHelper.GetItemCap(pair.item);
			// int.MaxValue means the item has no cap of its own.
			if (itemCap == int.MaxValue)
			{
				continue;
			}

			if (itemCap <= InventoryHelper.GetItemCount(pair.item))
			{
				isOkToFinish = false;
				break;
			}
		}

		return isOkToFinish;
	}

	public bool FinishOrder(ref List<ProtoItemAmount> totalRewards)
	{
		ProtoItemAmount[] rewards = GetRewards();
		// Adds what fits and accumulates the granted items into totalRewards; remains holds
		// whatever did not fit.
		List<ProtoItemAmount> remains = InventoryHelper.PartialAddItems(rewards, ref totalRewards, "ProductionFinishOrder");
		_remainingRewards = remains != null ? remains.ToArray() : null;
		// True only when every reward was granted.
		return _remainingRewards == null;
	}

	#region Save And Load + Support

	public virtual BlobSaveDictionary Save()
	{
		BlobSaveDictionary dic = new BlobSaveDictionary();
		if (Data != null)
		{
			// Nothing is written for an order without data.
			dic.Add("i", Data.id);
			dic.Add("f", FinishTime);

			if (_remainingRewards != null)
			{
				dic.Add("r", InventoryHelper.SaveItemList(_remainingRewards));
			}
		}

		return dic;
	}

	public virtual void Load(Dictionary<string, object> membersAndValues, ProductionBuilding building)
	{
		string iId = membersAndValues.GetOrDefaultString("i");
		Data = SVProtoDatabase.GetDataByTypeAndId<ProtoProductionOrderOption>(iId);
		// A missing f key loads as -1.
		FinishTime = membersAndValues.GetOrDefaultInt64("f", -1);

		object rewardList = null;
		if (membersAndValues.TryGetValue("r", out rewardList))
		{
			// Without an r key, the leftovers keep their previous value.
			_remainingRewards = InventoryHelper.LoadItemList(rewardList as List<object>);
		}

		_building = building;
	}

	#endregion


	public int GetRushCost()
	{
		//no more flat 2HC cost, it should always be priced on time!
		return HardCurrencyHelper.GetHCCostForTime((int)RemainingTime);
	}
}
