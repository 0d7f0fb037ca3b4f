using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A named store of item counts. Every change goes through Add and Remove, which keep counts at
/// zero or above, announce the change (SVTransaction, then SVEngineNotifications.ResourceChanged
/// with the new amount and the change) and ask for a save. The counts are saved with the user
/// blob under the inventory's name; restoring replaces them.
/// </summary>
public class SVInventory : MonoBehaviour, IInventory, IUserBlobCallbacksBase, IUserBlobCallbacks2, IUserBlobCallbacksUniqueIdentifier
{
	private const string kItemsKey = "items";
	private const string kRestoreReason = "restore";

	[SerializeField]
	protected string _name;

	protected CountedDictionary _inventory = new CountedDictionary();

	public virtual void Awake()
	{
		SVGameManager.Instance.RegisterComponentForUserBlob(this);
	}

	public string GetName()
	{
		return _name;
	}

	/// <summary>Names an inventory made at run time, before it wakes.</summary>
	public void SetName(string inventoryName)
	{
		_name = inventoryName;
	}

	public int GetCount(string itemName)
	{
		int count;
		if (itemName != null && _inventory.TryGetValue(itemName, out count))
		{
			return count;
		}
		return 0;
	}

	/// <summary>Every item held, with its count (the live view).</summary>
	public IEnumerable<KeyValuePair<string, int>> Items
	{
		get { return _inventory.Dictionary(); }
	}

	/// <summary>The names of the items held.</summary>
	public List<string> GetAllItems()
	{
		return _inventory.Keys();
	}

	public virtual void Add(string itemName, int amount, string reason = "grant/receive", bool allowMaxOverflow = false)
	{
		if (string.IsNullOrEmpty(itemName) || amount <= 0)
		{
			return;
		}
		int newCount = GetCount(itemName) + amount;
		_inventory.Set(itemName, newCount);

		SVTransaction.RaiseAdd(_name, itemName, amount, reason);
		SVEngineNotifications.RaiseResourceChanged(_name, itemName, newCount, amount, reason);
		SVGameManager.RequestSaveUserBlob();
	}

	/// <summary>Takes up to amount of the item; a count never goes below zero.</summary>
	public virtual void Remove(string itemName, int amount, string reason)
	{
		if (string.IsNullOrEmpty(itemName) || amount <= 0)
		{
			return;
		}
		int oldCount = GetCount(itemName);
		int removed = Mathf.Min(oldCount, amount);
		if (removed <= 0)
		{
			return;
		}
		int newCount = oldCount - removed;
		if (newCount == 0)
		{
			_inventory.Remove(itemName);
		}
		else
		{
			_inventory.Set(itemName, newCount);
		}

		SVTransaction.RaiseRemove(_name, itemName, removed, reason);
		SVEngineNotifications.RaiseResourceChanged(_name, itemName, newCount, -removed, reason);
		SVGameManager.RequestSaveUserBlob();
	}

	/// <summary>Adds without announcing anything (the starting contents).</summary>
	protected void AddSilently(string itemName, int amount)
	{
		if (string.IsNullOrEmpty(itemName) || amount == 0)
		{
			return;
		}
		_inventory.Set(itemName, Mathf.Max(0, GetCount(itemName) + amount));
	}

	#region User blob

	public string UniqueIdentifier
	{
		get { return "Inventory_" + _name; }
	}

	public virtual BlobSaveDictionary GetBlobDataToSave()
	{
		BlobSaveDictionary items = new BlobSaveDictionary();
		foreach (KeyValuePair<string, int> pair in _inventory.Dictionary())
		{
			items.Add(pair.Key, pair.Value);
		}
		BlobSaveDictionary data = new BlobSaveDictionary();
		data.Add(kItemsKey, items);
		return data;
	}

	/// <summary>
	/// Replaces the counts with the saved ones and announces each item's amount (with no change)
	/// so that displays show it.
	/// </summary>
	public virtual void RestoreFromBlobData(Dictionary<string, object> membersAndValues)
	{
		// A visited city's counts are not the visitor's: while visiting, the player holds their own.
		if (SVVisitModeManager.VisitMode)
		{
			return;
		}
		Dictionary<string, object> items = WellezoUtil.GetDictionary(membersAndValues, kItemsKey);
		if (items == null)
		{
			return;
		}
		List<string> held = _inventory.Keys();
		_inventory.Clear();
		foreach (KeyValuePair<string, object> pair in items)
		{
			int count = System.Convert.ToInt32(pair.Value, System.Globalization.CultureInfo.InvariantCulture);
			if (count > 0)
			{
				_inventory.Set(pair.Key, count);
			}
		}
		// Items held before (the starting contents) and not saved are announced as gone.
		foreach (string itemName in held.Union(_inventory.Keys()))
		{
			SVEngineNotifications.RaiseResourceChanged(_name, itemName, GetCount(itemName), 0, kRestoreReason);
		}
	}

	#endregion
}
