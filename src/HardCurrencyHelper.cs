/*
 * Turns item amounts and wait times into a hard-currency price, and spends that currency. Items
 * are grouped by cost tier, their per-unit tier costs are summed, and each tier's rounded-up total
 * is priced along a piecewise-linear conversion table scaled by ConsumablesPricing. Time is priced
 * as a "Time" or "BuilderTime" item and has a minimum rush cost once FTUEComplete is set.
 * TryRemoveHC chooses between spending at once, asking for confirmation first, or sending the
 * player to an out-of-resources toast or purchase dialog, and reports back through success, reset
 * and cancel callbacks.
 */
using System.Collections.Generic;
using UnityEngine;

public class HardCurrencyHelper
{
	/// <summary>
	/// Holds the three localization keys given to HCConfirmDialog.Init; the one-string constructor
	/// adds a suffix to each prefix, so "Rush" gives HCC_Title_Rush, HCC_Descrip_Rush and
	/// HCC_Button_Rush.
	/// </summary>
	public class HCConfirmDialogLocalizer
	{
		public string titleKey;
		public string descripKey;
		public string buttonKey;

		public HCConfirmDialogLocalizer()
		{
			this.titleKey = "HCC_Title_Default";
			this.descripKey = "HCC_Descrip_Default";
			this.buttonKey = "HCC_Button_Default";
		}

		public HCConfirmDialogLocalizer(string tKey, string dKey, string bKey)
		{
			this.titleKey = tKey;
			this.descripKey = dKey;
			this.buttonKey = bKey;
		}

		public HCConfirmDialogLocalizer(string type) : this("HCC_Title_" + type, "HCC_Descrip_" + type, "HCC_Button_" + type)
		{
		}
	}

	/// <summary>
	/// TryRemoveHC reads this flag; any non-zero value skips the confirmation dialog, even when
	/// forceConfirmDialog is true.
	/// </summary>
	public const string FLAG_DISABLE_HC_CONFIRM = "disableHCConfirm";

	/// <summary>
	/// TryRemoveHC uses this when the caller passes no localizer.
	/// </summary>
	public static readonly HardCurrencyHelper.HCConfirmDialogLocalizer DefaultLocalizer = new HardCurrencyHelper.HCConfirmDialogLocalizer();

	public static readonly HardCurrencyHelper.HCConfirmDialogLocalizer RushLocalizer = new HardCurrencyHelper.HCConfirmDialogLocalizer("Rush");

	public static readonly HardCurrencyHelper.HCConfirmDialogLocalizer BuyABuilderLocalizer = new HardCurrencyHelper.HCConfirmDialogLocalizer("BuyABuilder");

	/// <summary>
	/// A null list costs 0. Items are grouped by tier first so that each tier table prices the
	/// combined amount once; e.g. two tier "A" items with tier amounts 2.3 and 1.4 sum to 3.7,
	/// round up to 4, and are priced as 4.
	/// </summary>
	public static int GetHCCostForItems(IEnumerable<ProtoItemAmount> items)
	{
		int total = 0;
		if (items != null)
		{
			Dictionary<string, float> tierAmounts = HardCurrencyHelper.SplitItemListByTier(items);
			foreach (KeyValuePair<string, float> tierAmount in tierAmounts)
			{
				int amount = Mathf.CeilToInt(tierAmount.Value);
				total += HardCurrencyHelper.CalculateHCCostForAmountInTier(tierAmount.Key, amount);
			}
		}
		// Clamping to the range 0..total gives 0 when the summed cost is negative and total
		// otherwise.
		return Mathf.Clamp(total, 0, total);
	}

	public static int GetHCCostForItemsAndTime(IEnumerable<ProtoItemAmount> items, int timeInSeconds, bool requiresBuilder = false)
	{
		// The items are copied so that adding time leaves the caller's collection unchanged; null
		// counts as no items.
		List<ProtoItemAmount> itemsWithTime = (items != null) ? new List<ProtoItemAmount>(items) : new List<ProtoItemAmount>();
		// Time is added as one more item so it is grouped and priced with the other items.
		itemsWithTime.Add(new ProtoItemAmount((!requiresBuilder) ? "Time" : "BuilderTime", timeInSeconds));
		int cost = HardCurrencyHelper.GetHCCostForItems(itemsWithTime);
		// The minimum applies only after FTUEComplete; before that the raw cost is returned, which
		// can be 0. Unlike GetHCCostForTime, no PayToRushPricing factor is applied here.
		if (FlagsHelper.IsFlagSet("FTUEComplete"))
		{
			int minCost = (!requiresBuilder) ? ((int)SVProtoDatabase.GetSetting("RushMinCostNoBuilder")) : ((int)SVProtoDatabase.GetSetting("RushMinCostBuilder"));
			cost = ((cost > minCost) ? cost : minCost);
		}
		return cost;
	}

	public static int GetHCCostForInvestment(ProtoInvestment investment, bool requiresBuilder)
	{
		return HardCurrencyHelper.GetHCCostForItemsAndTime(investment.costs, investment.timeInSeconds, requiresBuilder);
	}

	public static int GetHCCostForItemRequirements(IEnumerable<ProtoItemAmount> itemRequirements, out List<ProtoItemAmount> missingItems)
	{
		// Only what InventoryHelper reports as still remaining is priced, and that list is handed
		// back to the caller.
		missingItems = InventoryHelper.GetRemainingItemList(itemRequirements);
		return HardCurrencyHelper.GetHCCostForItems(missingItems);
	}

	public static int GetHCCostForItemRequirementsAndTime(IEnumerable<ProtoItemAmount> itemRequirements, int timeInSeconds, out List<ProtoItemAmount> missingItems)
	{
		// Time is always added as a plain "Time" item and priced with the remaining requirements;
		// no builder variant or minimum rush cost applies here.
		List<ProtoItemAmount> requirementsWithTime = new List<ProtoItemAmount>(itemRequirements);
		requirementsWithTime.Add(new ProtoItemAmount("Time", timeInSeconds));
		return HardCurrencyHelper.GetHCCostForItemRequirements(requirementsWithTime, out missingItems);
	}

	public static int GetHCCostForItemRequirement(ProtoItemAmount itemRequirement)
	{
		return HardCurrencyHelper.GetHCCostForItemRequirement(itemRequirement.item, itemRequirement.amount);
	}

	/// <summary>
	/// Prices one item alone: its tier amount is rounded up and run through that tier's table, so
	/// it is not combined with other items of the same tier.
	/// </summary>
	public static int GetHCCostForAmountOfItem(string itemName, int amount)
	{
		string tier = HardCurrencyHelper.GetHCTierForItem(itemName);
		float tierAmount = HardCurrencyHelper.TierAmountForItem(itemName, amount);
		return HardCurrencyHelper.CalculateHCCostForAmountInTier(tier, Mathf.CeilToInt(tierAmount));
	}

	public static int GetHCCostForItemRequirement(string itemName, int requirementAmount)
	{
		int cost = 0;
		int itemCount = InventoryHelper.GetItemCount(itemName);
		// Only the shortfall is priced: needing 10 while owning 7 prices 3, and owning 12 costs 0.
		int amount = requirementAmount - itemCount;
		if (amount > 0)
		{
			cost = HardCurrencyHelper.GetHCCostForAmountOfItem(itemName, amount);
		}
		return cost;
	}

	public static int GetHCCostForItem(string itemName)
	{
		return HardCurrencyHelper.GetHCCostForAmountOfItem(itemName, 1);
	}

	public static int GetHCCount()
	{
		return InventoryHelper.Currency.GetCount(GameProtoDatabase.GetHardCostCurrencyName());
	}

	public static void AddHC(int toAdd, string reason)
	{
		InventoryHelper.AddItem(GameProtoDatabase.GetHardCostCurrencyName(), toAdd, reason, HudResourceUpdateActionType.Instant, string.Empty, null);
	}

	/// <summary>
	/// Removes only when the balance covers the amount; otherwise returns false and leaves
	/// inventory unchanged.
	/// </summary>
	public static bool RemoveHC(int toRemove, string reason)
	{
		bool result = false;
		if (toRemove <= HardCurrencyHelper.GetHCCount())
		{
			InventoryHelper.RemoveItem(GameProtoDatabase.GetHardCostCurrencyName(), toRemove, reason, HudResourceUpdateActionType.Instant, string.Empty, null);
			result = true;
		}
		return result;
	}

	/// <summary>
	/// If the confirmation dialog is not forced and the balance is short, this goes straight to
	/// TryRemoveHCInternal, where removal fails and the toast or purchase dialog opens. Otherwise a
	/// forced request, or a cost of 50 or more, opens a confirmation dialog unless the flag is set.
	/// All other cases spend directly.
	/// </summary>
	public static void TryRemoveHC(int toRemove, string reason, HCRemoveSuccessHandler successCallback, HCRemoveCancelHandler resetCallback = null, HCRemoveCancelHandler cancelCallback = null, HardCurrencyHelper.HCConfirmDialogLocalizer confirmLocalizer = null, bool forceConfirmDialog = false, bool showToastBeforeIAPDialog = false, string statClass = "purchase", string statFamily = null, string statGenus = null)
	{
		if (!forceConfirmDialog && toRemove > HardCurrencyHelper.GetHCCount())
		{
			HardCurrencyHelper.TryRemoveHCInternal(toRemove, reason, successCallback, resetCallback, cancelCallback, showToastBeforeIAPDialog, statClass, statFamily, statGenus);
		}
		else if ((forceConfirmDialog || toRemove >= 50) && FlagsHelper.GetFlag(FLAG_DISABLE_HC_CONFIRM) == 0)
		{
			StatManager.Instance.TrackCount("dialog", "view", "confirm_currency_spend", statClass, statFamily, statGenus, (long)toRemove);
			HCConfirmDialog confirmDialog = SVUIManager.Instance.OpenDialogByProtoIdAndGetComponent<HCConfirmDialog>("HCConfirmDialog");
			confirmLocalizer = (confirmLocalizer ?? HardCurrencyHelper.DefaultLocalizer);
			confirmDialog.Init(toRemove, confirmLocalizer, delegate
			{
				StatManager.Instance.TrackCount("dialog", "click", "confirm_currency_spend", statClass, statFamily, statGenus, (long)toRemove);
				// After confirmation the toast option is false, so if the balance is short at that
				// point the purchase dialog opens instead of the toast.
				HardCurrencyHelper.TryRemoveHCInternal(toRemove, reason, successCallback, resetCallback, cancelCallback, false, "purchase", null, null);
			}, cancelCallback);
		}
		else
		{
			// The stat fields are not passed on this path; defaults are used.
			HardCurrencyHelper.TryRemoveHCInternal(toRemove, reason, successCallback, resetCallback, cancelCallback, showToastBeforeIAPDialog, "purchase", null, null);
		}
	}

	private static void TryRemoveHCInternal(int toRemove, string reason, HCRemoveSuccessHandler successCallback, HCRemoveCancelHandler resetCallback, HCRemoveCancelHandler cancelCallback, bool showToastBeforeIAPDialog, string statClass = "purchase", string statFamily = null, string statGenus = null)
	{
		// successCallback runs only once the currency has actually been removed.
		if (HardCurrencyHelper.RemoveHC(toRemove, reason))
		{
			successCallback();
		}
		else if (showToastBeforeIAPDialog)
		{
			// The toast is given the shortfall as a single "HC" item of the full requested amount.
			ProtoItemAmount[] cost = new ProtoItemAmount[]
			{
				new ProtoItemAmount("HC", toRemove)
			};
			// When the toast succeeds, removal is retried with the toast turned off, so a second
			// shortfall opens the purchase dialog rather than another toast.
			OORSuccessHandler success = delegate(int moneySpent, List<ProtoItemAmount> missingCurrency)
			{
				HardCurrencyHelper.TryRemoveHCInternal(toRemove, reason, successCallback, resetCallback, cancelCallback, false, "purchase", null, null);
			};
			// These wrappers let resetCallback and cancelCallback be null.
			OORCancelHandler reset = delegate
			{
				if (resetCallback != null)
				{
					resetCallback();
				}
			};
			OORCancelHandler cancel = delegate
			{
				if (cancelCallback != null)
				{
					cancelCallback();
				}
			};
			OutOfResourcesToast outOfResourcesToast = UIPrefabHelper.SpawnToast("OutOfResources") as OutOfResourcesToast;
			outOfResourcesToast.Init(cost, success, reset, cancel, statClass, statFamily, statGenus);
		}
		else
		{
			// Only resetCallback is passed to the purchase dialog; cancelCallback is not called on
			// this path.
			IAPDialog.TryOpenIAPDialog(IAPDialog.ViewReason.OOR, resetCallback);
		}
	}

	public static float GetTierCostForAmountOfItem(ProtoItemAmount itemAmount)
	{
		return HardCurrencyHelper.GetTierCostForAmountOfItem(itemAmount.item, itemAmount.amount);
	}

	public static float GetTierCostForAmountOfItem(string itemName, int amount)
	{
		return HardCurrencyHelper.GetTierCostForItem(itemName) * (float)amount;
	}

	/// <summary>
	/// Unit tier cost is tierCost times tierCostRatio, e.g. 2 × 1.5 = 3; an item missing from the
	/// database gives 0.
	/// </summary>
	public static float GetTierCostForItem(string itemName)
	{
		float tierCost = 0f;
		ProtoItem item = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(itemName);
		if (item != null)
		{
			tierCost = item.tierCost;
			tierCost *= item.tierCostRatio;
		}
		return tierCost;
	}

	/// <summary>
	/// Returns 0 before FTUEComplete, whatever the time. Otherwise the time item is priced, then
	/// scaled by PayToRushPricing, then raised to the minimum. For example, a raw cost of 37 with
	/// pricing 0.8 gives floor(29.6) = 29, and a minimum of 5 leaves it at 29.
	/// </summary>
	public static int GetHCCostForTime(int time, bool requiresBuilder = false)
	{
		int cost = 0;
		if (FlagsHelper.IsFlagSet("FTUEComplete"))
		{
			int minCost = (!requiresBuilder) ? ((int)SVProtoDatabase.GetSetting("RushMinCostNoBuilder")) : ((int)SVProtoDatabase.GetSetting("RushMinCostBuilder"));
			if (time > 0)
			{
				if (requiresBuilder)
				{
					cost = HardCurrencyHelper.GetHCCostForAmountOfItem("BuilderTime", time);
				}
				else
				{
					cost = HardCurrencyHelper.GetHCCostForAmountOfItem("Time", time);
				}
			}
			float pricing = (float)SVProtoDatabase.GetSetting("PayToRushPricing");
			if (pricing != 1f)
			{
				// Only factors strictly between 0 and 2 are applied; any other value is logged and
				// the unscaled cost is kept.
				if (pricing > 0f && pricing < 2f)
				{
					cost = Mathf.FloorToInt((float)cost * pricing);
				}
				else
				{
					Debug.LogError("Invalid PayToRushPricing=" + pricing);
				}
			}
			cost = ((cost > minCost) ? cost : minCost);
		}
		return cost;
	}

	private static Dictionary<string, float> SplitItemListByTier(IEnumerable<ProtoItemAmount> itemList)
	{
		// Keyed by costTier name; each value is the float sum of the tier amounts of that tier's
		// items, still unrounded.
		Dictionary<string, float> tierAmounts = new Dictionary<string, float>();
		foreach (ProtoItemAmount itemAmount in itemList)
		{
			string tier = HardCurrencyHelper.GetHCTierForItem(itemAmount.item);
			float amount = HardCurrencyHelper.TierAmountForItem(itemAmount);
			if (tierAmounts.ContainsKey(tier))
			{
				tierAmounts[tier] = tierAmounts[tier] + amount;
			}
			else
			{
				tierAmounts[tier] = amount;
			}
		}
		return tierAmounts;
	}

	private static string GetHCTierForItem(string itemName)
	{
		ProtoItem item = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(itemName);
		// The tier name also picks the "ConversionData_" table used by
		// CalculateHCCostForAmountInTier.
		return item.costTier;
	}

	private static float TierAmountForItem(string itemName, int amount)
	{
		float result = 0f;
		result = HardCurrencyHelper.GetTierCostForAmountOfItem(itemName, amount);
		return result;
	}

	private static float TierAmountForItem(ProtoItemAmount itemAmount)
	{
		return HardCurrencyHelper.TierAmountForItem(itemAmount.item, itemAmount.amount);
	}

	private static int CalculateHCCostForAmountInTier(string tierName, int amount)
	{
		ProtoHCConversionData conversionData = SVProtoDatabase.GetDataByTypeAndId<ProtoHCConversionData>("ConversionData_" + tierName);
		ProtoHCConversionTier lowerTier = null;
		ProtoHCConversionTier upperTier = null;
		int index;
		// The loop looks for the first adjacent pair of entries whose amounts bracket the amount.
		// If none matches, it ends on the last pair and the price is extrapolated along that final
		// segment.
		for (index = 0; index < conversionData.tiers.Length - 1; index++)
		{
			lowerTier = conversionData.tiers[index];
			upperTier = conversionData.tiers[index + 1];
			if (amount >= lowerTier.amount && amount < upperTier.amount)
			{
				break;
			}
		}
		// Linear interpolation between the two entries. Example: entries (10, 20) and (100, 110)
		// give a slope of 1, so an amount of 40 costs 1 × 30 + 20 = 50.
		float slope = ((float)upperTier.maxCost - (float)lowerTier.maxCost) / (float)(upperTier.amount - lowerTier.amount);
		float cost = slope * (float)(amount - lowerTier.amount);
		cost += (float)lowerTier.maxCost;
		float pricing = (float)SVProtoDatabase.GetSetting("ConsumablesPricing");
		// Follows the same rule as PayToRushPricing: only factors between 0 and 2 are applied, and
		// other values are logged and ignored.
		if (pricing != 1f)
		{
			if (pricing > 0f && pricing < 2f)
			{
				cost *= pricing;
			}
			else
			{
				Debug.LogError("Invalid ConsumablesPricing=" + pricing);
			}
		}
		// The final cost is floored, so any fractional price rounds down.
		return Mathf.FloorToInt(cost);
	}
}
