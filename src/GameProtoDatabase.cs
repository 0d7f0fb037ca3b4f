using System.Collections.Generic;

/// <summary>
/// Game-specific lookups over SVProtoDatabase: the currency item ids the settings name, and the
/// storage buildings that hold an item.
/// </summary>
public static class GameProtoDatabase
{
	/// <summary>
	/// Item id of the soft currency (coins), from the setting "softCostCurrencyName".
	/// </summary>
	public static string GetSoftCostCurrencyName()
	{
		return SVProtoDatabase.GetSetting("softCostCurrencyName").stringValue;
	}

	/// <summary>
	/// Item id of the hard currency, from the setting "hardCostCurrencyName".
	/// </summary>
	public static string GetHardCostCurrencyName()
	{
		return SVProtoDatabase.GetSetting("hardCostCurrencyName").stringValue;
	}

	/// <summary>
	/// Item id of the goods currency, from the setting "goodsCurrencyName".
	/// </summary>
	public static string GetGoodsCurrencyName()
	{
		return SVProtoDatabase.GetSetting("goodsCurrencyName").stringValue;
	}

	/// <summary>
	/// The storage buildings, by id, whose granted resources or caps include the item.
	/// </summary>
	public static Dictionary<string, ProtoStorage> GetStorageForItem(string itemId)
	{
		Dictionary<string, ProtoStorage> result = new Dictionary<string, ProtoStorage>();
		foreach (KeyValuePair<string, ProtoStorage> entry in SVProtoDatabase.GetDataByType<ProtoStorage>(true))
		{
			if (Grants(entry.Value.grantedResources, itemId) || Grants(entry.Value.grantedResourcesMax, itemId))
			{
				result[entry.Key] = entry.Value;
			}
		}
		return result;
	}

	private static bool Grants(ProtoItemAmount[] amounts, string itemId)
	{
		if (amounts != null)
		{
			for (int i = 0; i < amounts.Length; i++)
			{
				if (amounts[i] != null && amounts[i].item == itemId)
				{
					return true;
				}
			}
		}
		return false;
	}
}
