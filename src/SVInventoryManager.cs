using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Holds the player's inventories and routes item changes to them by name. The inventories are
/// those of the game data: each ProtoItemInventory record becomes an inventory under this
/// manager's object (a capped one for ProtoCappedItemInventory), as the scene once held them; the
/// runtime ones (runtime currency, builders) are RuntimeInventory, whose contents are not saved.
/// They are built the first time the manager is used after the game data has loaded.
/// Which inventory an item goes to is the item's targetInventory in the game data, else the
/// first inventory that already holds it.
/// </summary>
public class SVInventoryManager : MonoBehaviour
{
	private const string kDefaultCurrencyInventoryName = "Currency";
	private const string kDefaultFlagsInventoryName = "Flags";

	private static readonly string[] kRuntimeInventoryNames = { "RuntimeCurrency", "Builders" };
	private const string kRuntimeInventoryType = "RuntimeInventory";

	private static SVInventoryManager _instance;

	private readonly List<SVInventory> _inventories = new List<SVInventory>();
	private bool _built;

	public static SVInventoryManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = SceneSingleton.FindOrCreate<SVInventoryManager>("Inventories");
			}
			_instance.EnsureInventories();
			return _instance;
		}
	}

	/// <summary>The inventory of coins, premium currency, XP and level (setting currencyInventoryName).</summary>
	public string CurrencyInventoryName
	{
		get { return SettingOrDefault("currencyInventoryName", kDefaultCurrencyInventoryName); }
	}

	/// <summary>The inventory whose items are the game's flags (setting flagsInventoryName).</summary>
	public string FlagsInventoryName
	{
		get { return SettingOrDefault("flagsInventoryName", kDefaultFlagsInventoryName); }
	}

	public IInventory GetInventory(string inventoryName)
	{
		if (string.IsNullOrEmpty(inventoryName))
		{
			return null;
		}
		_inventories.RemoveAll(inventory => inventory == null);
		foreach (SVInventory inventory in _inventories)
		{
			if (inventory.GetName() == inventoryName)
			{
				return inventory;
			}
		}
		return null;
	}

	/// <summary>
	/// The inventory an item belongs in: its targetInventory in the game data, else the first
	/// inventory holding some; null when neither is known.
	/// </summary>
	public IInventory GetInventoryForItem(string itemName)
	{
		if (string.IsNullOrEmpty(itemName))
		{
			return null;
		}
		IProtoInventoryItem item = SVProtoDatabase.instance != null ? SVProtoDatabase.GetDataByTypeAndId<IProtoInventoryItem>(itemName) : null;
		if (item != null && !string.IsNullOrEmpty(item.targetInventory))
		{
			IInventory target = GetInventory(item.targetInventory);
			if (target != null)
			{
				return target;
			}
		}
		foreach (SVInventory inventory in _inventories)
		{
			if (inventory != null && inventory.GetCount(itemName) > 0)
			{
				return inventory;
			}
		}
		return null;
	}

	public void Add(string inventoryName, string itemName, int amount, string reason)
	{
		IInventory inventory = GetInventory(inventoryName);
		if (inventory == null)
		{
			Debug.LogError("SVInventoryManager: no inventory " + inventoryName + " to add " + itemName + " to");
			return;
		}
		inventory.Add(itemName, amount, reason);
	}

	public void Remove(string inventoryName, string itemName, int amount, string reason)
	{
		SVInventory inventory = GetInventory(inventoryName) as SVInventory;
		if (inventory == null)
		{
			Debug.LogError("SVInventoryManager: no inventory " + inventoryName + " to remove " + itemName + " from");
			return;
		}
		inventory.Remove(itemName, amount, reason);
	}

	public int GetCount(string inventoryName, string itemName)
	{
		IInventory inventory = GetInventory(inventoryName);
		return inventory == null ? 0 : inventory.GetCount(itemName);
	}

	private void Awake()
	{
		SceneSingleton.Claim(ref _instance, this);
	}

	private void OnDestroy()
	{
		SceneSingleton.Release(ref _instance, this);
	}

	/// <summary>
	/// Builds the inventories of the game data once it has loaded, and wakes the level manager,
	/// which watches the XP they hold.
	/// </summary>
	private void EnsureInventories()
	{
		if (_built || SVProtoDatabase.instance == null)
		{
			return;
		}
		Dictionary<string, ProtoItemInventory> protos = SVProtoDatabase.GetDataByType<ProtoItemInventory>();
		if (protos.Count == 0)
		{
			return;
		}
		_built = true;

		foreach (KeyValuePair<string, ProtoItemInventory> pair in protos)
		{
			if (System.Array.IndexOf(kRuntimeInventoryNames, pair.Key) >= 0)
			{
				continue;
			}
			CreateInventory(pair.Value is ProtoCappedItemInventory ? typeof(CappedInventory) : typeof(CityInventory), pair.Key);
		}
		// The runtime inventories' type is named as the scene named it.
		System.Type runtimeType = typeof(SVInventory).Assembly.GetType(kRuntimeInventoryType);
		foreach (string runtimeName in kRuntimeInventoryNames)
		{
			CreateInventory(runtimeType ?? typeof(CappedInventory), runtimeName);
		}

		SVLevelManager levelManager = SVLevelManager.Instance;
	}

	/// <summary>
	/// One inventory on its own child object. The proto id is set as the scene's data did, before
	/// the inventory wakes and reads its game data.
	/// </summary>
	private CityInventory CreateInventory(System.Type inventoryType, string protoId)
	{
		GameObject go = new GameObject(protoId);
		go.SetActive(false);
		go.transform.parent = transform;
		CityInventory inventory = (CityInventory)go.AddComponent(inventoryType);
		inventory.SetName(protoId);
		FieldInfo protoIdField = typeof(CityInventory).GetField("_protoId", BindingFlags.Instance | BindingFlags.NonPublic);
		protoIdField.SetValue(inventory, protoId);
		_inventories.Add(inventory);
		go.SetActive(true);
		return inventory;
	}

	private static string SettingOrDefault(string settingName, string defaultValue)
	{
		ProtoSetting setting = SVProtoDatabase.instance != null ? SVProtoDatabase.GetDataByTypeAndId<ProtoSetting>(settingName) : null;
		return (setting == null || string.IsNullOrEmpty(setting.stringValue)) ? defaultValue : setting.stringValue;
	}
}
