using System;
using UnityEngine;

/// <summary>
/// The player's level. Level and XP are items of the currency inventory (their names are the
/// settings levelCurrencyName and xpCurrencyName). Each ProtoLevel's xpRequirement is the total
/// XP that reaches that level: when XP grows past the next level's requirement, the level item is
/// raised one step at a time and ReachLevel is raised with each new level.
/// </summary>
public class SVLevelManager : MonoBehaviour
{
	private const string kDefaultLevelCurrencyName = "Level";
	private const string kDefaultXpCurrencyName = "Xp";
	private const string kLevelUpReason = "LevelUp";

	/// <summary>Raised with the new level each time the player reaches one.</summary>
	public static event Action<int> ReachLevel;

	private static SVLevelManager _instance;

	public static SVLevelManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = SceneSingleton.FindOrCreate<SVLevelManager>("SVLevelManager");
			}
			return _instance;
		}
	}

	public string LevelCurrencyName
	{
		get { return SettingOrDefault("levelCurrencyName", kDefaultLevelCurrencyName); }
	}

	public string XpCurrencyName
	{
		get { return SettingOrDefault("xpCurrencyName", kDefaultXpCurrencyName); }
	}

	/// <summary>The player's level; 0 before the inventories exist.</summary>
	public int Level
	{
		get
		{
			SVInventoryManager inventories = SVInventoryManager.Instance;
			return inventories.GetCount(inventories.CurrencyInventoryName, LevelCurrencyName);
		}
	}

	private void Awake()
	{
		SceneSingleton.Claim(ref _instance, this);
		SVEngineNotifications.ResourceChanged += OnResourceChanged;
	}

	private void OnDestroy()
	{
		SVEngineNotifications.ResourceChanged -= OnResourceChanged;
		SceneSingleton.Release(ref _instance, this);
	}

	private void OnResourceChanged(string inventoryName, string itemName, int amount, int delta, string reason)
	{
		if (delta <= 0 || itemName != XpCurrencyName)
		{
			return;
		}
		SVInventoryManager inventories = SVInventoryManager.Instance;
		if (inventoryName != inventories.CurrencyInventoryName)
		{
			return;
		}

		// Raising the level item announces a change of another item, which this handler skips.
		while (true)
		{
			ProtoLevel next = SVProtoDatabase.GetProtoLevelForLevel(Level + 1);
			if (next == null || amount < next.xpRequirement)
			{
				break;
			}
			inventories.Add(inventories.CurrencyInventoryName, LevelCurrencyName, 1, kLevelUpReason);

			Action<int> handler = ReachLevel;
			if (handler != null)
			{
				handler(Level);
			}
		}
	}

	private static string SettingOrDefault(string settingName, string defaultValue)
	{
		ProtoSetting setting = SVProtoDatabase.GetDataByTypeAndId<ProtoSetting>(settingName);
		return (setting == null || string.IsNullOrEmpty(setting.stringValue)) ? defaultValue : setting.stringValue;
	}
}
