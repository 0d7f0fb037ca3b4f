using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

// All operation in the game that involve specific items are to be determined using this class.
public class InventoryHelper
{
	public const string PERMITS_ITEM_NAME = "Permits";
	public const string HEARTS_ITEM_NAME = "Hearts";
	public const string POPULATION_ITEM_NAME = "Population";
	public const string XP_ITEM_NAME = "Xp";
	public const string TIME_ITEM_NAME = "Time";
	public const string BUILDER_TIME_ITEM_NAME = "BuilderTime";
	public const string PROGRESS_ITEM_NAME = "progress";

	public const string RUNTIME_CURRENCY_INVENTORY_NAME = "RuntimeCurrency";

	private const string LOC_DIALOGS_KEY = "Dialogs";
	private const string LOC_POP_CAP = "PopulationCapReached";
	private const string LOC_POP_CAP_DESC = "PopulationCapReachedDesc";

	public const string SPECIALIST_INVENTORY_NAME = "Specialists";
	public const string ITEMS_INVENTORY_NAME = "Items";

	public const string SHOW_FLYOFF_TEXT = "s";
	public const string NO_FLYOFF_TEXT = "n";

	public static bool DisableDoobers = false;

	public static readonly string[] KEY_ITEM_NAMES = new string[] { "Key_01", "Key_02", "Key_03"
															      };

	/// <summary>
	/// Filled once when the class is first initialised, so the three currency names come from
	/// GameProtoDatabase at that moment. Later changes to those names are not seen here.
	/// </summary>
	public static readonly string[] BASIC_ITEM_NAMES = new string[] { COINS_ITEM_NAME,
																	 HEARTS_ITEM_NAME,
                                                                     POPULATION_ITEM_NAME,
                                                                     HC_ITEM_NAME,
                                                                     XP_ITEM_NAME,
		                                                             GOODS_ITEM_NAME
                                                                    };

	public static string COINS_ITEM_NAME { get { return GameProtoDatabase.GetSoftCostCurrencyName(); } }
	public static string HC_ITEM_NAME { get { return GameProtoDatabase.GetHardCostCurrencyName(); } }
	public static string GOODS_ITEM_NAME { get { return GameProtoDatabase.GetGoodsCurrencyName(); } }

	public static bool IsBasicItem(string itemName)
	{
		foreach (string basicItemName in BASIC_ITEM_NAMES)
		{
			if (basicItemName == itemName)
			{
				return true;
			}
		}

		return false;
	}

	private static CappedInventory _currency = null;
	public static CappedInventory Currency
	{
		get
		{
			// Cached after the first non-null lookup and never refreshed. A null result is looked
			// up again on the next access.
			if (_currency == null)
			{
				_currency = SVInventoryManager.Instance.GetInventory(SVInventoryManager.Instance.CurrencyInventoryName) as CappedInventory;
			}
			return _currency;
		}
	}

	private static RuntimeInventory _runtimeCurrency = null;
	public static RuntimeInventory RuntimeCurrency
	{
		get
		{
			if(_runtimeCurrency == null)
			{
				_runtimeCurrency = SVInventoryManager.Instance.GetInventory(RUNTIME_CURRENCY_INVENTORY_NAME) as RuntimeInventory;
			}
			return _runtimeCurrency;
		}
	}

	private static CappedInventory _specialistInventory = null;
	public static CappedInventory SpecialistInventory
	{
		get
		{
			if (_specialistInventory == null)
			{
				_specialistInventory = SVInventoryManager.Instance.GetInventory(SPECIALIST_INVENTORY_NAME) as CappedInventory;
			}
			return _specialistInventory;
		}
	}

	private static CappedInventory _items = null;
	public static CappedInventory Items
	{
		get
		{
			if (_items == null)
			{
				_items = SVInventoryManager.Instance.GetInventory(ITEMS_INVENTORY_NAME) as CappedInventory;
			}
			return _items;
		}
	}

	private static CappedInventory _buildingStorage = null;

	public static CappedInventory BuildingStorage
	{
		get
		{
			if (_buildingStorage == null)
			{
				_buildingStorage = SVInventoryManager.Instance.GetInventory("BuildingStorage") as CappedInventory;
			}
			return _buildingStorage;
		}
	}

	private static RuntimeInventory _builders = null;

	public static RuntimeInventory Builders
	{
		get
		{
			if (_builders == null)
			{
				_builders = SVInventoryManager.Instance.GetInventory("Builders") as RuntimeInventory;
			}
			return _builders;
		}
	}

	public static int Population
	{
		get
		{
			// Includes the visit-mode deduction made in GetItemCount.
			return GetItemCount(InventoryHelper.POPULATION_ITEM_NAME);
		}
	}

	public static IInventory GetInventoryForItem(string itemName)
	{
		IInventory result = null;
		// Returns null when there is no inventory manager.
		if (SVInventoryManager.Instance != null)
		{
			result = SVInventoryManager.Instance.GetInventoryForItem(itemName);
		}
		return result;
	}

	public static string GetInventoryNameForItem(string itemName)
	{
		IInventory inventory = GetInventoryForItem(itemName);
		// A fixed placeholder name is returned instead of null when no inventory holds the item.
		return (inventory == null ? "NoInventoryFound" : inventory.GetName());
	}

	/// <summary>
	/// Checks whether any of the given items are above confirmed cap
	/// </summary>
	/// <returns>true if any is above cap. false if none are above cap</returns>
	public static bool CheckItemsAboveCap(IEnumerable<ProtoItemAmount> toCheck)
	{
		// Compares each amount against the cap alone, not cap minus current count. Uncapped items
		// report int.MaxValue and never fail.
		foreach (ProtoItemAmount amount in toCheck)
		{
			if (GetItemCap(amount.item) < amount.amount)
			{
				return true;
			}
		}

		return false;
	}

	public static bool CheckItems(IEnumerable<ProtoItemAmount> toCheck)
	{
		bool result = true;
		// Each entry is checked on its own against the full count, so repeated items are not
		// summed. An empty list returns true.
		foreach (ProtoItemAmount amount in toCheck)
		{
			result = CheckItem(amount.item, amount.amount);
			if (!result)
			{
				break;
			}
		}

		return result;
	}

	public static bool CheckItems(IEnumerable<KeyValuePair<string, int>> toCheck)
	{
		bool result = true;
		foreach (KeyValuePair<string, int> entry in toCheck)
		{
			result = CheckItem(entry.Key, entry.Value);
			if (!result)
			{
			    break;
			}
		}

		return result;
	}

	public static bool CheckItem(string itemName, int count)
	{
		bool result = false;
		IInventory currencyInventory = GetInventoryForItem(itemName);

		// in visit mode, there's no payment yet since it won't be known until visit cost is unlocked
		if (SVVisitModeManager.VisitMode && NeighborVisitManager.Instance != null)
		{
			// In visit mode the items already spent there are still owed. For example, holding 10
			// with 4 spent means a check for 7 needs 11 and fails.
			count += NeighborVisitManager.Instance.GetSpentItems(itemName);
		}

		// make sure we have enough in the inventory that we owe
		if (currencyInventory != null && currencyInventory.GetCount(itemName) >= count)
		{
			result = true;
		}

		return result;
	}

	public static int GetItemCount(string itemName)
	{
		int count = 0;
		IInventory inventory = GetInventoryForItem(itemName);
		if (inventory != null)
		{
			count = inventory.GetCount(itemName);
		}

		// in visit mode, the count of an item is your count minus anything you've "spent" in visit mode that you haven't confirmed paying for
		if (SVVisitModeManager.VisitMode && NeighborVisitManager.Instance != null)
		{
			// Clamped so that unpaid visit spending never yields a negative count.
			count = Mathf.Max(0, count - NeighborVisitManager.Instance.GetSpentItems(itemName));
		}

		return count;
	}

	public static Dictionary<string, int> GetRemainingItems(IEnumerable<ProtoItemAmount> requirements)
	{
		List<ProtoItemAmount> remaining = GetRemainingItemList(requirements);
		Dictionary<string, int> requirementsLeftToBuy = new Dictionary<string, int>();
		foreach (ProtoItemAmount remainder in remaining)
		{
			// If an item appears twice, the later shortfall overwrites the earlier one.
			requirementsLeftToBuy[remainder.item] = remainder.amount;
		}
		return requirementsLeftToBuy;
	}

	public static List<ProtoItemAmount> GetRemainingItemList(IEnumerable<ProtoItemAmount> requirements)
	{
		List<ProtoItemAmount> requirementsLeftToBuy = new List<ProtoItemAmount>();
		// Each entry is compared with the whole count, so repeated items are not combined. Items
		// already covered are left out.
		foreach (ProtoItemAmount required in requirements)
		{
			int count = GetItemCount(required.item);
			int needed = required.amount - count;
			if (needed > 0)
			{
				requirementsLeftToBuy.Add(new ProtoItemAmount(required.item, needed));
			}
		}
		return requirementsLeftToBuy;
	}

	public static bool CanAddItems(IEnumerable<ProtoItemAmount> toAdd)
	{
		string failedItem;
		var result =  CanAddItems(toAdd, out failedItem);
        failedItem = null;
        return result;
	}

	public static bool CanAddItems(IEnumerable<ProtoItemAmount> toAdd, out string failedItem)
	{
		bool result = true;
		// Stays empty unless an item fails, and then names the first item that did not fit.
		failedItem = string.Empty;

		// A null list counts as addable, with failedItem left empty.
		if (toAdd != null)
		{
			foreach (ProtoItemAmount amount in toAdd)
			{
				result = CanAddItem(amount.item, amount.amount);
				if (!result)
				{
					failedItem = amount.item;
					break;
				}
			}
		}

		return result;
	}

	public static bool CanAddItem(ProtoItemAmount itemAmount, bool allowPartial = false)
	{
		return CanAddItem(itemAmount.item, itemAmount.amount, allowPartial);
	}

	/// <summary>
	/// Helper to determine if we are able to add an item to its inventory without going over its cap
	/// </summary>
	public static bool CanAddItem(string itemName, int amount, bool allowPartial = false)
	{
		// An empty name or a non-positive amount always counts as addable.
		if (string.IsNullOrEmpty(itemName) || amount <= 0)
		{
			return true;
		}

		int ableToAdd = AmountOfItemCanAdd(itemName, amount);
		if (allowPartial)
		{
			return ableToAdd > 0;
		}
		else
		{
			// All or nothing unless allowPartial is set. In that case any room at all is enough.
			return amount == ableToAdd;
		}
	}

	public static bool CanAddToInventory(int amount, string inventoryName, bool allowPartial)
	{
		int count = GetInventoryCount(inventoryName);
		// Overflow beyond the total cap. For example, 90 held with a cap of 100, adding 15, leaves
		// 5 over. That passes only with allowPartial. When already full, the overflow equals the
		// amount and always fails.
		int remainder = (count + amount) - GetInventoryCap(inventoryName);
		bool result = false;

		//if there's no leftover, we don't have a problem
		if (remainder <= 0)
		{
			result = true;
		}
		// if there leftover, and we can partially add, we're okay
		else if (remainder < amount && allowPartial)
		{
			result = true;
		}

		return result;
	}

	/// <summary>
	/// Helper to determine how much of an item can be added to its inventory
	/// </summary>
	public static int AmountOfItemCanAdd(ProtoItemAmount itemAmount)
	{
		return AmountOfItemCanAdd(itemAmount.item, itemAmount.amount);
	}

	/// <summary>
	/// Helper to determine how much of an item can be added before we'll hit capacity
	/// </summary>
	public static int AmountOfItemCanAdd(string itemName, int amount)
	{
		int result = 0;

		// cast to capped inventory for cap will fail if its not capped
		CappedInventory inventory = GetInventoryForItem(itemName) as CappedInventory;
		if (inventory != null)
		{
			// figure out how much currency we can add
			result = inventory.CanAdd(itemName, amount);
		}

		return result;
	}

	/// <summary>
	/// Helper to wrap up an itemamount list for saving
	/// </summary>
	public static BlobSaveList SaveItemList(ProtoItemAmount[] toSave)
	{
		BlobSaveList blobList = new BlobSaveList();
		for (int i = 0; i < toSave.Length; i++)
		{
			blobList.Add(ProtoItemAmount.Serialize(toSave[i]));
		}
		return blobList;
	}

	/// <summary>
	/// Helper to pluck out an itemamount list from a blob
	/// </summary>
	public static ProtoItemAmount[] LoadItemList(List<object> list)
	{
		List<ProtoItemAmount> rewards = new List<ProtoItemAmount>();

		for (int i = 0; i < list.Count; i++)
		{
			rewards.Add(ProtoItemAmount.Deserialize(list[i] as string));
		}

		return rewards.ToArray();
	}

	/// <summary>
	/// Helper to list the current max that can be added to an item. If an item is not a CappedInventory, int.MaxValue will be returned as the cap.
	/// </summary>
	public static int GetItemCap(string itemName)
	{
		int result = int.MaxValue;

		// cast to capped inventory for cap will fail if its not capped
		CappedInventory inventory = GetInventoryForItem(itemName) as CappedInventory;
		if (inventory != null)
		{
			result = inventory.GetItemCap(itemName);
		}

		return result;
	}

	/// <summary>
	/// Helper to tell if an item has a capacity constraint. If an item is not a CappedInventory, false will be returned.
	/// </summary>
	public static bool HasItemCap(string itemName)
	{
		bool result = false;

		// cast to capped inventory for cap will fail if its not capped
		CappedInventory inventory = GetInventoryForItem(itemName) as CappedInventory;
		if (inventory != null)
		{
			// A cap of int.MaxValue is treated as no cap.
			result = !(inventory.GetItemCap(itemName) == int.MaxValue);
		}

		return result;
	}

	public static int GetInventoryCount(string inventoryName)
	{
		int result = 0;

		// cast to capped inventory for cap will fail if its not capped
		CappedInventory inventory = SVInventoryManager.Instance.GetInventory(inventoryName) as CappedInventory;
		if (inventory != null)
		{
			result = inventory.GetTotalItemCount();
		}

		return result;
	}

	public static int GetInventoryCap(string inventoryName)
	{
		int result = int.MaxValue;

		// cast to capped inventory for cap will fail if its not capped
		CappedInventory inventory = SVInventoryManager.Instance.GetInventory(inventoryName) as CappedInventory;
		if (inventory != null)
		{
			result = inventory.GetTotalCap();
		}

		return result;
	}

	/// <summary>
	/// Common handler for modifying an inventory amount up or down
	/// Returns how much was adjusted.
	/// </summary>
	private static int AdjustInventoryItem(string name, int amount, bool increase, bool force, string reason)
	{
		// int.MinValue is the failure result: no inventory was found or the amount was negative.
		// Callers test for exactly this value.
		int returnedAmount = int.MinValue;
		IInventory itemInventory = GetInventoryForItem(name);
		if(amount < 0)
		{
			Debug.LogError("Trying to add or remove a negative amount (" + amount + "). Not adding any.");
			itemInventory = null;
		}
		if (itemInventory != null)
		{
			//if it's a capped inventory, we requested an increase, make sure we don't go over cap
			if (increase)
			{
				if (itemInventory is CappedInventory)
				{
					if (force)
					{
						(itemInventory as CappedInventory).ForceAdd(name, amount, reason);
					}
					else
					{
						// Cuts the addition down to the free space, so the returned amount may be
						// smaller than requested or even 0.
						amount = (itemInventory as CappedInventory).CanAdd(name, amount);
						SVInventoryManager.Instance.Add(itemInventory.GetName(), name, amount, reason);
					}
				}
				//not a capped inventory, allow infinite increases
				else
				{
					SVInventoryManager.Instance.Add(itemInventory.GetName(), name, amount, reason);
				}
			}
			//no checks needed
			else
			{
				SVInventoryManager.Instance.Remove(itemInventory.GetName(), name, amount, reason);
			}

			returnedAmount = amount;
		}

		return returnedAmount;
	}

	public static List<ProtoItemAmount> PartialAddItems(IEnumerable<ProtoItemAmount> toAdd, ref List<ProtoItemAmount> added, string reason, HudResourceUpdateActionType type = HudResourceUpdateActionType.Instant, string visualOption = "", GameObject source = null)
	{
		List<ProtoItemAmount> remainder = null;
		// Per-item space is only worked out when the full list would not fit. Otherwise everything
		// goes through unchanged.
		if (!CanAddItems(toAdd))
		{
			remainder = new List<ProtoItemAmount>();
			List<ProtoItemAmount> toAddMod = new List<ProtoItemAmount>();
			int cap = int.MaxValue;
			int holdingSpace = 0;
			int snipped = 0;
			foreach (ProtoItemAmount amount in toAdd)
			{
				cap = InventoryHelper.GetItemCap(amount.item);
				if (cap != int.MaxValue)
				{
					// Free space under the cap. For example, a cap of 100 with 80 held gives 20,
					// so adding 30 stores 20 and returns 10 in the remainder.
					holdingSpace = cap - InventoryHelper.GetItemCount(amount.item);
					snipped = amount.amount - holdingSpace;
					if (snipped > 0)
					{
						remainder.Add(new ProtoItemAmount(amount.item, snipped));
					}
					toAddMod.Add(new ProtoItemAmount(amount.item, Mathf.Min(holdingSpace, amount.amount)));
				}
				else
				{
					toAddMod.Add(new ProtoItemAmount(amount.item, amount.amount));
				}
			}

			InventoryHelper.AddItems(toAddMod, reason, type, visualOption, source);

			// Receives the amounts that were asked of AddItems, not the amounts the inventories
			// actually took.
			if (added != null)
			{
				added.AddRange(toAddMod);
			}
		}
		else if (toAdd != null)
		{
			//We can add everything... so lets just...Add it all.
			InventoryHelper.AddItems(toAdd, reason, type, visualOption, source);

			if (added != null)
			{
				added.AddRange(toAdd);
			}
		}

		// Returns null rather than an empty list when nothing was cut off.
		return (remainder != null && remainder.Count > 0 ? remainder : null);
	}
	
	/// <summary>
	/// Helper to add items
	/// </summary>
	public static bool AddItems(IEnumerable<ProtoItemAmount> toAdd,string reason, HudResourceUpdateActionType type = HudResourceUpdateActionType.Instant, string visualOption = "", GameObject source = null)
	{
		bool resultSoFar = true;
		foreach (ProtoItemAmount amount in toAdd)
		{
			resultSoFar &= InventoryHelper.AddItem(amount, reason, type, visualOption, source);
		}
		return resultSoFar;
	}
	
	/// <summary>
	/// Helper to add an item
	/// </summary>
	public static bool AddItem(string item, int amount, string reason, HudResourceUpdateActionType type = HudResourceUpdateActionType.Instant, string visualOption = "", GameObject source = null)
	{
		return AddItem(new ProtoItemAmount(item, amount), reason, type, visualOption, source);
	}
	
	/// <summary>
	/// Common handler for increasing an inventory amount. Checks for any caps to increase go under. Optionally shows doobers.
	/// </summary>
	public static bool AddItem(ProtoItemAmount toAdd, string reason, HudResourceUpdateActionType type = HudResourceUpdateActionType.Instant, string visualOption = "", GameObject source = null)
	{
		return AddItemInternal(toAdd, reason, type, visualOption, source);
	}

	/// <summary>
	/// Common handler for increasing an inventory amount. Checks for any caps to increase go under. Shows doobers along the given path.
	/// </summary>
	public static bool AddItemWithDoober(ProtoItemAmount toAdd, SVDooberPath path, bool showFlyoffText = true, DooberParamsContextName context = DooberParamsContextName.DEFAULT, float uiOffset = 0.0f, float flyupInterval = 1.0f, string reason = "", GameObject source = null)
	{
		return AddItemInternal(toAdd, reason, HudResourceUpdateActionType.Doober, path, showFlyoffText, context, uiOffset, flyupInterval, source);
	}

	private static bool AddItemInternal(ProtoItemAmount toAdd, string reason, HudResourceUpdateActionType type, params object[] typeParams)
	{
		int itemAdjusted = 0;

		if (toAdd.item == HC_ITEM_NAME)
		{
			//get a multiplier of the hard currency earn. Should only be > 0 and < 2.
			float overallRewardMultiplier = (float)SVProtoDatabase.GetSetting("OverallRewardsMultiplier");
			if (overallRewardMultiplier != 1.0f)
			{
				// A multiplier outside (0, 2) is logged, and the unscaled amount is added.
				if (overallRewardMultiplier > 0 && overallRewardMultiplier < 2)
				{
					// Floors the scaled amount but never goes below 1. With a multiplier of 1.5,
					// an amount of 5 gives 7. With a multiplier of 0.5, an amount of 1 gives 0,
					// which is raised to 1.
					int newValue = (int)Mathf.Max(Mathf.FloorToInt(toAdd.amount * overallRewardMultiplier), 1);
					toAdd = new ProtoItemAmount(toAdd.item, newValue);
				}
				else
				{
					Debug.LogError("Invalid OverallRewardMultiplier=" + overallRewardMultiplier);
				}
			}
		}

		// For a capped inventory the amount may be cut down to what fits. The doober below shows
		// this adjusted amount, not the requested one.
		itemAdjusted = AdjustInventoryItem(toAdd.item, toAdd.amount, true, false, reason);

		// True whenever the inventory was found and the amount was not negative, even if nothing
		// fit under the cap.
		bool giveCredit = (itemAdjusted != int.MinValue);

		switch (type)
		{
			case HudResourceUpdateActionType.Doober:
				SpawnDoober(new ProtoItemAmount(toAdd.item, itemAdjusted), typeParams);
				break;
		}

		return giveCredit;
	}

	/// <summary>
	/// Helper to force add items
	/// </summary>
	public static bool ForceAddItems(IEnumerable<ProtoItemAmount> toAdd, string reason, HudResourceUpdateActionType type = HudResourceUpdateActionType.Instant, string visualOption = "", GameObject source = null)
	{
		bool resultSoFar = true;
		foreach (ProtoItemAmount amount in toAdd)
		{
			resultSoFar &= InventoryHelper.ForceAddItem(amount, reason, type, visualOption, source);
		}
		return resultSoFar;
	}
	
	/// <summary>
	/// Helper to force add an item
	/// </summary>
	public static bool ForceAddItem(string item, int amount, string reason, HudResourceUpdateActionType type = HudResourceUpdateActionType.Instant, string visualOption = "", GameObject source = null)
	{
		return ForceAddItem(new ProtoItemAmount(item, amount), reason, type, visualOption, source);
	}
	
	/// <summary>
	/// Common handler for forcing an inventory amount to increase without worrying about the cap.
	/// </summary>
	public static bool ForceAddItem(ProtoItemAmount toAdd, string reason, HudResourceUpdateActionType type = HudResourceUpdateActionType.Instant, string visualOption = "", GameObject source = null)
	{
		return ForceAddItemInternal(toAdd, reason, type, visualOption, source);
	}

	private static bool ForceAddItemInternal(ProtoItemAmount toAdd, string reason, HudResourceUpdateActionType type, params object[] typeParams)
	{
		int itemAdjusted = AdjustInventoryItem(toAdd.item, toAdd.amount, true, true, reason);

		bool giveCredit = (itemAdjusted != int.MinValue);

		switch (type)
		{
			case HudResourceUpdateActionType.Doober:
				SpawnDoober(new ProtoItemAmount(toAdd.item, itemAdjusted), typeParams);
				break;
		}
		return giveCredit;
	}

	/// <summary>
	/// Helper to remove items
	/// </summary>
	public static bool RemoveItems(IEnumerable<ProtoItemAmount> toRemove, string reason, HudResourceUpdateActionType type = HudResourceUpdateActionType.Instant, string visualOption = "", GameObject source = null)
	{
		bool resultSoFar = true;
		foreach (ProtoItemAmount amount in toRemove)
		{
			resultSoFar &= InventoryHelper.RemoveItem(amount, reason, type, visualOption,source);
		}
		return resultSoFar;
	}
	
	/// <summary>
	/// Helper to remove an item
	/// </summary>
	public static bool RemoveItem(string item, int amount, string reason, HudResourceUpdateActionType type = HudResourceUpdateActionType.Instant, string visualOption = "", GameObject source = null)
	{
		return RemoveItem(new ProtoItemAmount(item, amount), reason, type, visualOption, source);
	}
	
	/// <summary>
	/// Common handler for decreasing an inventory amount. Shows doobers if needed.
	/// </summary>
	public static bool RemoveItem(ProtoItemAmount toRemove, string reason, HudResourceUpdateActionType type = HudResourceUpdateActionType.Instant, string visualOption = "", GameObject source = null)
	{
		return RemoveItemInternal(toRemove, reason, type, visualOption, source);
	}

	private static bool RemoveItemInternal(ProtoItemAmount toRemove, string reason, HudResourceUpdateActionType type, params object[] typeParams)
	{
		int itemAdjusted = AdjustInventoryItem(toRemove.item, toRemove.amount, false, false, reason);

		bool giveCredit = (itemAdjusted != int.MinValue);

		switch (type)
		{
			case HudResourceUpdateActionType.Doober:
				// The doober shows the removal as a negative amount, using the requested amount.
				SpawnDoober(new ProtoItemAmount(toRemove.item, toRemove.amount * -1), typeParams);
				break;
		}
		return giveCredit;
	}

	/// <summary>
	/// Helper to increase the total cap of a capped inventory
	/// </summary>
	public static void IncreaseItemCap(string itemName, int capIncrease)
	{
		IncreaseItemCap(new ProtoItemAmount(itemName, capIncrease));
	}

	public static void IncreaseItemCap(ProtoItemAmount capIncrease)
	{
		UpdateItemCap(capIncrease, true);
	}

	/// <summary>
	/// Helper to decrease the total cap of a capped inventory
	/// </summary>
	public static void DecreaseItemCap(string itemName, int capDecrease)
	{
		DecreaseItemCap(new ProtoItemAmount(itemName, capDecrease));
	}
	public static void DecreaseItemCap(ProtoItemAmount capDecrease)
	{
		UpdateItemCap(capDecrease, false);
	}

	public static void UpdateItemCap(ProtoItemAmount capUpdate, bool increase)
	{
		// Direction comes only from the increase flag. Zero and negative amounts are rejected with
		// an error and change nothing.
		if(capUpdate.amount < 0)
		{
			Debug.LogError("Cannot increase or decrease by a negative amount! Use the 'increase' parameter to indicate increase or decrease!");
			return;
		}

		if(capUpdate.amount == 0)
		{
			Debug.LogError("Cannot increase or decrease by 0!");
			return;
		}

		UpdateItemCapInternal(capUpdate, increase);
	}

	private static void UpdateItemCapInternal(ProtoItemAmount capUpdate, bool increase)
	{
		// cast to capped inventory for cap will fail if its not capped
		CappedInventory cInv = GetInventoryForItem(capUpdate.item) as CappedInventory;

		// copy the protoitemamount so that we don't modify the caller's pia
		capUpdate = new ProtoItemAmount(capUpdate);

		// if the update is a decrease, make amount negative, to decrease the cap
		if(!increase)
		{
			capUpdate.amount *= -1;
		}

		// if the cast succeeded, we know that this is a valid item that can have its cap adjusted in a capped inventory
		if (cInv != null)
		{
			// if the PIA id is an item and it has a cap, that means it exists in a capped inventory
			cInv.UpdateCapForItem(capUpdate.item, capUpdate.amount);
		}
		else if (SVInventoryManager.Instance != null)
		{
			// if the PIA id == the cap inventory name, the update can be for the total cap - but only if the total cap is valid (the id exists as an inventory and is capped)
			cInv = SVInventoryManager.Instance.GetInventory(capUpdate.item) as CappedInventory;
			if (cInv != null)
			{
				cInv.UpdateTotalCap(capUpdate.amount);
			}
			// if the id is not valid, show the error
			else
			{
				Debug.LogError("Invalid cap update requested for : " + capUpdate.item + " ! Update must be on an item in a CappedInventory, or a CappedInventory!");
			}
		}
	}

	public static List<ProtoItemAmount> GetRewardsToAdjustForBuilding(string buildingId, bool filterRewards)
	{
		ProtoItemAmount[] rewards = null;
		ProtoBuilding proto = SVProtoDatabase.GetDataByTypeAndId<ProtoBuilding>(buildingId);

		if(proto != null)
		{
			rewards = proto.investmentData.rewards;
		}

		return FilterXPFromRewards(rewards, filterRewards);
	}

	private static List<ProtoItemAmount> FilterXPFromRewards(ProtoItemAmount[] rewards, bool doFilter)
	{
		List<ProtoItemAmount> results = new List<ProtoItemAmount>();
		// Without filtering, the rewards are copied unchanged. Null rewards give an empty list in
		// both cases.
		if (doFilter)
		{
			if (rewards != null)
			{
				// Matching against the xpCurrencyName setting ignores case.
				string xpName = SVProtoDatabase.GetSetting("xpCurrencyName").stringValue.ToLower();
				foreach (ProtoItemAmount amount in rewards)
				{
					if (amount.item.ToLower() == xpName)
					{
						continue;
					}

					results.Add(amount);
				}
			}
		}
		else if (rewards != null)
		{
			results.AddRange(rewards);
		}

		return results;
	}

	public static int GetSCCount()
	{
		return Currency.GetCount(GameProtoDatabase.GetSoftCostCurrencyName());
	}

	public static void AddProgress(int amount = 1)
	{
		SVInventoryManager.Instance.Add(SVInventoryManager.Instance.CurrencyInventoryName, PROGRESS_ITEM_NAME, amount, "Progress");
	}

	public static void ResetProgress()
	{
		int count = Currency.GetCount(PROGRESS_ITEM_NAME);
		// Removes the whole current count, bringing progress back to 0.
		SVInventoryManager.Instance.Remove(SVInventoryManager.Instance.CurrencyInventoryName, PROGRESS_ITEM_NAME, count, "reset progress");
	}

	public static ProtoItemAmount GetFirstItemOverCapacity(ProtoItemAmount[] protoItemAmounts)
	{
		foreach (ProtoItemAmount amount in protoItemAmounts)
		{
			// Uses the all-or-nothing check, so an item that only partly fits is returned. Returns
			// null when everything fits.
			if (!CanAddItem(amount))
			{
				return amount;
			}
		}

		return null;
	}

	private static void ShowPopCapMessage()
	{
		UIPrefabHelper.ShowInfoToaster(ZLoc.T2(LOC_DIALOGS_KEY, LOC_POP_CAP), ZLoc.T2(LOC_DIALOGS_KEY, LOC_POP_CAP_DESC), 4f);
	}

	public static void ShowHarvestFailMessage(string failedItem)
	{
		if (!string.IsNullOrEmpty(failedItem))
		{
			// Population has its own toaster. Any other item gets a screen-centre message.
			if(failedItem == POPULATION_ITEM_NAME)
			{
				ShowPopCapMessage();
			}
			else
			{
				int numBuildingsForItem = 0;
				foreach (KeyValuePair<string, ProtoStorage> kvp in GameProtoDatabase.GetStorageForItem(failedItem))
				{
					numBuildingsForItem += SVEntitiesManager.GetNumEntitiesOnWorldById(kvp.Value.id);
				}

				string message;
				// When none of the storage buildings for the item are placed, the message says
				// storage is not built rather than full.
				if(numBuildingsForItem < 1)
				{
					message = ZLoc.T2("App", "storage_notBuilt", new object[] { "storageName", ZLoc.TK("Item", failedItem + "_storage", string.Empty, 1) });
				}
				else
				{
					message = ZLoc.T2("App", "storage_full", new object[] { "storageName", ZLoc.TK("Item", failedItem + "_storage", string.Empty, 1) });
				}
				message = message.ToUpper();
				SVFlyOffTextManager.Instance.SpawnTextScreenCenter(message, 3.5f, Color.white, false, true, false, 0.1f);
			}
		}
		else
		{
			Debug.LogError("Told to show fail message when collection should not have failed! Failed item is null or empty.");
		}
	}

	public static void OutOfResources(ProtoItemAmount requirement, bool useDialog, string reason, OORSuccessHandler onItemsPurchased, OORCancelHandler onReset = null, OORCancelHandler onCancel = null)
	{
		OutOfResources(new ProtoItemAmount[] { requirement }, useDialog, reason, onItemsPurchased, onReset, onCancel);
	}

	public static void OutOfResources(ProtoItemAmount[] requirements, bool useDialog, string reason, OORSuccessHandler onItemsPurchased, OORCancelHandler onReset = null, OORCancelHandler onCancel = null)
	{
		OutOfResources(requirements, useDialog, false, reason, onItemsPurchased, onReset, onCancel);
	}

	public static void OutOfResources(ProtoItemAmount[] requirements, bool useDialog, bool needsBuilder, string reason, OORSuccessHandler onPurchased, OORCancelHandler onReset, OORCancelHandler onCancel = null, string statClass = "purchase", string statFamily = null, string statGenus = null)
	{
		if (StatManager.Instance != null && requirements != null)
		{
			// One array is reused so that each requirement is tracked with the hard currency cost
			// of that requirement alone.
			ProtoItemAmount[] requirement = new ProtoItemAmount[1];
			foreach (ProtoItemAmount amount in requirements)
			{
				string requirementName = amount.item;
				requirement[0] = amount;
				int hcCount = HardCurrencyHelper.GetHCCostForItems(requirement);
				StatManager.Instance.TrackCount("dialog", "view", "out_of_resources", null, requirementName, hcCount);
			}
		}

		if (useDialog)
		{
			OutOfResourcesDialog dialog = SVUIManager.Instance.OpenDialogByProtoIdAndGetComponent<OutOfResourcesDialog>("OutOfResourcesDialog");
			dialog.Init(requirements, needsBuilder, onPurchased, onReset, onCancel, statClass, statFamily, statGenus);
		}
		else
		{
			OutOfResourcesToast toast = UIPrefabHelper.SpawnToast("OutOfResources") as OutOfResourcesToast;
			toast.Init(requirements, onPurchased, onReset, onCancel, statClass, statFamily, statGenus);
		}

		// The dialog or toast is already open at this point. A missing reason only skips the
		// notification and logs an error.
		if (!string.IsNullOrEmpty(reason))
		{
			SVEngineNotifications.RaiseOutOfResourcesDialogOpened(reason);
		}
		else
		{
			Debug.LogError("No reason specified when opening Out Of Resources flow. Please specify a reason for tracking purposes!");
		}
	}

    /// <summary>
    /// Encodes the flag as a string because it travels to SpawnDoober as the visualOption argument.
    /// </summary>
    public static string ShowFlyOffText(bool show)
    {
		return show ? InventoryHelper.SHOW_FLYOFF_TEXT : InventoryHelper.NO_FLYOFF_TEXT;
    }

    public static void SpawnDoober(ProtoItemAmount PIA, params object[] typeParams)
    {
		// Skips only the visuals. The inventory change has already been made by the caller.
		if(DisableDoobers)
		{
			return;
		}

		// The argument count decides the layout. AddItem, ForceAddItem and RemoveItem pass 2
		// values: the visual option string, then the source object. AddItemWithDoober passes 6
		// values: path, flyoff flag, context, UI offset, flyup interval, source. Changing the
		// order at either end breaks the casts below.
		if(typeParams.Length == 2)
		{
			string showFlyoffTextParam = typeParams[0] as string;
			GameObject sourceParam = typeParams[1] as GameObject;
			// Any value other than NO_FLYOFF_TEXT shows the text, so the default empty
			// visualOption shows flyoff text.
			bool showFlyoffText = showFlyoffTextParam != InventoryHelper.NO_FLYOFF_TEXT;
			SpawnSimpleDoober(PIA, showFlyoffText, sourceParam);
		}
		else if(typeParams.Length == 6)
		{
			SVDooberPath pathParam = (SVDooberPath)typeParams[0];
			bool showFlyoffTextParam = (bool)typeParams[1];
			DooberParamsContextName contextParam = (DooberParamsContextName)typeParams[2];
			float uiOffsetParam = (float)typeParams[3];
			float flyupIntervalParam = (float)typeParams[4];
			GameObject sourceParam = typeParams[5] as GameObject;
			SpawnAdvancedDoober(PIA, pathParam, showFlyoffTextParam, contextParam, uiOffsetParam, flyupIntervalParam, sourceParam);
		}
		else
		{
			Debug.LogError("Unknown number of type parameters in spawning a doober!");
			return;
		}
    }

	private static void SpawnSimpleDoober(ProtoItemAmount PIA, bool showFlyoffText, GameObject sourceObject)
	{
		ResourceSpawner spawner = null;

		if (sourceObject != null)
		{
			spawner = sourceObject.GetComponent<ResourceSpawner>();
		}

		// Without a spawner on the source, the doober starts at the source's local position, or on
		// the ground under the screen centre when there is no source.
		if (spawner != null)
		{
			spawner.EnqueueResource(PIA, showFlyoffText, DooberParamsContextName.DEFAULT);
		}
		else
		{
			Vector3 position;
			if (sourceObject != null)
			{
				position = sourceObject.transform.localPosition;
			}
            else
            {
			    Ray ray = Camera.main.ScreenPointToRay(SVUIManager.Instance.ScreenCenter);
			    // Intersects the ray from the screen centre with the y = 0 ground plane. For
			    // example, a ray starting at height 20 with direction.y of -0.5 reaches the ground
			    // after 40 units.
			    float dist = -ray.origin.y / ray.direction.y;
			    position = ray.GetPoint(dist);
            }

		    spawner = ResourceSpawner.GlobalSpawner;
			spawner.EnqueueResource(PIA, new SVDooberPath(position), showFlyoffText, DooberParamsContextName.DEFAULT);
		}
	}

	private static void SpawnAdvancedDoober(ProtoItemAmount PIA, SVDooberPath path, bool showFlyoffText, DooberParamsContextName context, float uiOffset, float flyupInterval, GameObject source)
	{
		ResourceSpawner spawner = null;

		if (source != null)
		{
			spawner = source.GetComponent<ResourceSpawner>();
		}

		// With no source or no ResourceSpawner on it, the global spawner is used.
		spawner = spawner ?? ResourceSpawner.GlobalSpawner;

		spawner.EnqueueResource(PIA, path, showFlyoffText, context, uiOffset, flyupInterval);
	}
}
