using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Added to a market tab (MarketCategory.Init); says which records the tab sells. The building
/// storage tab lists what is in building storage; every other tab lists the market records of
/// its category id, cheapest unlock first (those without a purchase prerequisite, then by the
/// prerequisite's count), keeping the data's order among equals.
/// </summary>
public class MarketControllerForCategoryBase : MonoBehaviour
{
	public virtual IEnumerable<IProtoMarketInfo> GetMarketInfosForCategory(MarketCategory category)
	{
		if (category == null)
		{
			return new List<IProtoMarketInfo>();
		}
		if (MarketDialog.IsStorageTab(category.categoryId))
		{
			return BuildingStorageManager.Instance.GetMarketInfosForCategory(category);
		}

		List<IProtoMarketInfo> infos = new List<IProtoMarketInfo>();
		foreach (IProtoMarketInfo info in SVProtoDatabase.GetDataByType<IProtoMarketInfo>(true).Values)
		{
			if (info != null && category.ContainsMarketInfo(info))
			{
				infos.Add(info);
			}
		}
		// A stable sort: List.Sort is not, so the original index breaks ties.
		List<KeyValuePair<int, IProtoMarketInfo>> indexed = new List<KeyValuePair<int, IProtoMarketInfo>>();
		for (int i = 0; i < infos.Count; i++)
		{
			indexed.Add(new KeyValuePair<int, IProtoMarketInfo>(i, infos[i]));
		}
		indexed.Sort((a, b) =>
		{
			int byUnlock = UnlockCount(a.Value).CompareTo(UnlockCount(b.Value));
			return byUnlock != 0 ? byUnlock : a.Key.CompareTo(b.Key);
		});
		List<IProtoMarketInfo> sorted = new List<IProtoMarketInfo>();
		foreach (KeyValuePair<int, IProtoMarketInfo> entry in indexed)
		{
			sorted.Add(entry.Value);
		}
		return sorted;
	}

	private static int UnlockCount(IProtoMarketInfo info)
	{
		return info.purchasePreReq == null ? 0 : info.purchasePreReq.Count;
	}
}
