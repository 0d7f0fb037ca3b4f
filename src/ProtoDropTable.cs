using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

/// <summary>
/// A weighted table of drops. Each roll picks at most one drop item by its dropRate; when the rates
/// add up to less than 1 the rest of the chance drops nothing.
/// </summary>
[ProtoDerivedFromData(152, typeof(ProtoData))]
[ProtoContract]
public class ProtoDropTable : ProtoData
{
	[ProtoMember(1, IsRequired = false)]
	public ProtoDropItem[] dropItems { get; set; }

	public float GetTotalDropRate()
	{
		float total = 0f;
		if (dropItems != null)
		{
			for (int i = 0; i < dropItems.Length; i++)
			{
				total += dropItems[i].dropRate;
			}
		}
		return total;
	}

	/// <summary>
	/// Rolls once and appends copies of the chosen drop item's rewards to drops. building is the
	/// building that rolls; the table itself decides the result.
	/// </summary>
	public void RollForItems(GameObject building, ref List<ProtoItemAmount> drops)
	{
		if (drops == null)
		{
			drops = new List<ProtoItemAmount>();
		}
		if (dropItems == null || dropItems.Length == 0)
		{
			return;
		}
		float roll = Random.Range(0f, Mathf.Max(1f, GetTotalDropRate()));
		for (int i = 0; i < dropItems.Length; i++)
		{
			ProtoDropItem dropItem = dropItems[i];
			if (dropItem.dropRate <= 0f)
			{
				continue;
			}
			if (roll < dropItem.dropRate)
			{
				if (dropItem.rewards != null)
				{
					drops.AddRange(dropItem.rewards.Copy());
				}
				return;
			}
			roll -= dropItem.dropRate;
		}
	}

	/// <summary>
	/// Whether any drop item can give the item.
	/// </summary>
	public bool HasDropItem(string itemId)
	{
		if (dropItems != null)
		{
			for (int i = 0; i < dropItems.Length; i++)
			{
				if (dropItems[i].rewards != null && dropItems[i].rewards.ContainsItem(itemId))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// For each item the table can give, its chance as localized text (Dialogs "DropChance_Percent"
	/// with "percent"), by item id.
	/// </summary>
	public Dictionary<string, string> GetLocalizedDropStrings()
	{
		Dictionary<string, string> result = new Dictionary<string, string>();
		float total = Mathf.Max(1f, GetTotalDropRate());
		if (dropItems != null)
		{
			for (int i = 0; i < dropItems.Length; i++)
			{
				ProtoDropItem dropItem = dropItems[i];
				if (dropItem.dropRate <= 0f || dropItem.rewards == null)
				{
					continue;
				}
				int percent = Mathf.RoundToInt(dropItem.dropRate / total * 100f);
				for (int j = 0; j < dropItem.rewards.Length; j++)
				{
					string item = dropItem.rewards[j].item;
					if (!result.ContainsKey(item))
					{
						result[item] = ZLoc.T2("Dialogs", "DropChance_Percent", "percent", percent);
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// The items the building that owns this table (and its later levels) can drop, each with the
	/// building level it first drops at. Without building data, the items of this table at level 1.
	/// </summary>
	public Dictionary<string, int> GetUniqueDropListFromBuildingAndUpgrades(GameObject building)
	{
		SVDataScript dataScript = building != null ? building.GetComponent<SVDataScript>() : null;
		ProtoBuilding buildingData = dataScript != null ? dataScript.Data as ProtoBuilding : null;
		if (buildingData != null)
		{
			return buildingData.GetUniqueDropListFromBuildingAndUpgrades();
		}
		Dictionary<string, int> result = new Dictionary<string, int>();
		AddDrops(result, 1);
		return result;
	}

	/// <summary>
	/// Adds every item this table can give that result does not hold yet, with the given level.
	/// </summary>
	public void AddDrops(Dictionary<string, int> result, int level)
	{
		if (dropItems == null)
		{
			return;
		}
		for (int i = 0; i < dropItems.Length; i++)
		{
			if (dropItems[i].dropRate <= 0f || dropItems[i].rewards == null)
			{
				continue;
			}
			for (int j = 0; j < dropItems[i].rewards.Length; j++)
			{
				string item = dropItems[i].rewards[j].item;
				if (!result.ContainsKey(item))
				{
					result[item] = level;
				}
			}
		}
	}
}
