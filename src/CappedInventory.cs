/*
 * Wraps a city inventory with a per-item cap table and an optional total cap, and trims every Add
 * to the room that both leave. Caps load in OnAwake from the proto record's initialTotalCap and
 * initialCaps, after the base Awake has already put in the starting items. They are later changed
 * through UpdateCapForItem and UpdateTotalCap, which raise the static ItemCapUpdated event. CanAdd
 * is the one place that works out the room; Add trims to it and raises an inventory-full
 * notification when anything is cut, and ForceAdd sets a flag for one manager call so that Add
 * skips the trimming.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CappedInventory : CityInventory
{
	public delegate void ItemCapUpdatedHandler(string itemName, int delta);
	/// <summary>
	/// Static, so one subscriber hears cap changes from every capped inventory; a total-cap change
	/// reports the inventory name in the itemName slot.
	/// </summary>
	public static event ItemCapUpdatedHandler ItemCapUpdated;
	
	/// <summary>
	/// Zero or less means no total cap, and CanAdd, GetTotalCap, GetTotalSpaceRemaining and
	/// GetTotalCapRatio all treat it that way.
	/// </summary>
	private int _totalCap = 0;
	private bool _ignoreCaps = false;

	/// <summary>
	/// Requires the proto record to be a ProtoCappedItemInventory; otherwise this is null and
	/// OnAwake throws when it reads initialTotalCap.
	/// </summary>
	public ProtoCappedItemInventory CapData { get { return Data as ProtoCappedItemInventory; } }

	/// <summary>
	/// Only items with an entry here have an item limit; items without one are limited by the total
	/// cap alone.
	/// </summary>
	private Dictionary<string, int> _itemCaps = new Dictionary<string, int>();
	
	protected override void OnAwake()
	{
		base.OnAwake();

		// Adds to the starting zero, so this sets the total cap, and it also raises
		// ItemCapUpdated.
		UpdateTotalCap(CapData.initialTotalCap);
		
		if (CapData.initialCaps != null)
		{
			foreach(var item in CapData.initialCaps)
			{
				ResetCapForItem(item.item);	
			}
		}
	}

	/// <summary>
	/// Use this functions for all item changes in the game to respect all item caps on the target (ie. no overfilling storage etc)
	/// </summary>
	public override void Add(string itemName, int amount, string reason = "grant/receive", bool allowMaxOverflow = false)
	{
		var amountWhichFits = CanAdd(itemName, amount);
		if (_ignoreCaps)
		{
			amountWhichFits = amount;
		}
		else
		{
			if (amountWhichFits < amount)
			{
				var targetName = GetName();
			
				SVGameNotifications.RaiseInventoryFull(targetName, itemName);
			}
		}
		// allowMaxOverflow is always passed as false, whatever the caller gave.
		base.Add(itemName, amountWhichFits, reason, false);
	}

	/// <summary>
	/// Adds an item without any care for item caps (ie. can overfill the inventory).
	/// </summary>
	public void ForceAdd(string itemName, int amount, string reason)
	{
		// The flag is cleared as soon as the manager call returns, so only Add calls made during
		// that call skip the caps.
		_ignoreCaps = true;
		SVInventoryManager.Instance.Add(GetName(), itemName, amount, reason);
		_ignoreCaps = false;
	}

	/// <summary>
	/// 	Returns the amount which can be added to this inventory, considering the passed in one
	/// 	Takes both item and total inventory size into consideration
	/// </summary>
	/// <returns>
	/// 	The amount which can be added to this inventory.
	/// </returns>
	public int CanAdd(string itemName, int amount)
	{
		int initialCap = 0;
		int amountBasedOnItemCap = int.MaxValue;
		int amountBasedOnTotalCap = int.MaxValue;
		
		if (_itemCaps.TryGetValue(itemName, out initialCap))
		{
			int currentAmount = GetCount(itemName);
			amountBasedOnItemCap = initialCap - currentAmount;
			amountBasedOnItemCap = Mathf.Max(amountBasedOnItemCap, 0);
		}

		if (_totalCap > 0)
		{
			var currentTotalAmount = GetTotalItemCount();
			amountBasedOnTotalCap = _totalCap - currentTotalAmount;
			amountBasedOnTotalCap = Mathf.Max(amountBasedOnTotalCap, 0);
		}
		
		// Example: an item cap of 10 with 7 held leaves 3, and a total cap of 50 with 48 held
		// leaves 2, so asking for 5 returns 2. Limits with no cap stay int.MaxValue, and a
		// negative amount passes through unchanged.
		var amountWhichFits = Mathf.Min(amount, amountBasedOnItemCap);
		amountWhichFits = Mathf.Min(amountWhichFits, amountBasedOnTotalCap);
		
		return amountWhichFits;
	}
	
	public int GetItemSpaceRemaining(string itemName)
	{
		int remaining = int.MaxValue;
		int maxAmount = GetItemCap(itemName);
		// An uncapped item gives int.MaxValue; unlike GetTotalSpaceRemaining this result is not
		// clamped at zero.
		if (maxAmount < int.MaxValue)
		{
			remaining = maxAmount - GetCount(itemName);
		}
		return remaining;
	}
	
	public int GetTotalSpaceRemaining()
	{
		int remaining = int.MaxValue;
		if (_totalCap > 0)
		{
			remaining = _totalCap - GetTotalItemCount();
			remaining = Mathf.Max(remaining, 0);
		}
		return remaining;
	}
	
	public int GetItemCap(string itemName)
	{
		int amountBasedOnItemCap = int.MaxValue;
		if (_itemCaps.ContainsKey(itemName))
		{
			amountBasedOnItemCap = _itemCaps[itemName];
		}
		return amountBasedOnItemCap;
	}
	
	public int GetTotalCap()
	{
		return _totalCap <= 0 ? int.MaxValue : _totalCap;
	}
	
	public bool IsUpgradeAllowed(ProtoInventoryUpgrade nextUpgrade)
	{
		// Check if we can still upgrade based on max total cap
		if (CapData.maxTotalCap > 0 && CapData.initialTotalCap + nextUpgrade.inventorySizeIncrease > CapData.maxTotalCap)
		{
			return false;
		}
		
		return true;
	}
	public int GetTotalItemCount()
	{
		int result = _inventory.GetValueSum();
		return result;
	}
	
	public float GetTotalCapRatio()
	{
		if (_totalCap > 0)
		{
			int totalItemCount = GetTotalItemCount();
			float fillRatio = ((float)totalItemCount) / ((float)_totalCap);
			return fillRatio;
		}
		// With no total cap the ratio reports full.
		return 1f;
	}

	public int GetInitialCapForItem(string itemName)
	{
		ProtoItemAmount initialItemCap = null;
		if (CapData.initialCaps != null)
		{
			initialItemCap = CapData.initialCaps.FindItemAmount(itemName);
		}
		if (initialItemCap != null)
		{
			return initialItemCap.amount;
		}
		
		// Items with no initial cap entry report 0 here, while GetItemCap reports int.MaxValue for
		// them.
		return 0;
	}
	
	public void ResetCapForItem(string itemName)
	{
		ProtoItemAmount initialItemCap = null;
		if (CapData.initialCaps != null)
		{
			initialItemCap = CapData.initialCaps.FindItemAmount(itemName);
		}
		if (initialItemCap != null)
		{
			// Any growth from UpdateCapForItem is overwritten with the initial amount, and no
			// event is raised; items without an initial entry keep whatever cap they had.
			if (!_itemCaps.ContainsKey(itemName))
			{
				_itemCaps.Add(itemName, 0);	
			}
			_itemCaps[itemName] = initialItemCap.amount;
		}
	}
	
	/// <summary>
	/// Updates the item cap
	/// </summary>
	public void UpdateCapForItem(string itemName, int amount)
	{
		// Only items that already have a cap entry change, and amount is a delta that may be
		// negative.
		if (_itemCaps.ContainsKey(itemName))
		{
			_itemCaps[itemName] += amount;
				
			if (ItemCapUpdated != null)
			{
				ItemCapUpdated(itemName, amount);	
			}
		}
	}

	public void UpdateTotalCap(int amount)
	{
		_totalCap += amount;
		if (ItemCapUpdated != null)
		{
			ItemCapUpdated(GetName(), amount);	
		}
	}
	
}
