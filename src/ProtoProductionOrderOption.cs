using UnityEngine;
using ProtoBuf;

/// <summary>
/// A production order a building offers: its investment, unlock and the fiction it shows while working.
/// </summary>
[ProtoDerivedFromData(167, typeof(ProtoData))]
[ProtoContract]
public class ProtoProductionOrderOption : ProtoData, IProtoShowWorkingFiction
{
	[ProtoMember(2, IsRequired = false)]
	public ProtoInvestment investment { get; set; }

	[ProtoMember(3, IsRequired = false)]
	public string fictionIcon { get; set; }

	[ProtoMember(4, IsRequired = false)]
	public string fictionName { get; set; }

	[ProtoMember(5, IsRequired = false)]
	public ProtoPreReqInfo unlockPrereq { get; set; }

	[ProtoMember(6, IsRequired = false)]
	public string fictionPrefab { get; set; }

	[ProtoMember(7, IsRequired = false)]
	public float experimentTimeMultiplier { get; set; }

	[ProtoMember(8, IsRequired = false)]
	public float experimentGoodsMultiplier { get; set; }

	/// <summary>
	/// The order's time: the investment's time scaled by experimentTimeMultiplier (a multiplier of 0,
	/// as when the data leaves it out, counts as 1).
	/// </summary>
	public int GetProductionTimeSeconds()
	{
		int time = investment != null ? investment.timeInSeconds : 0;
		return Mathf.RoundToInt(time * Multiplier(experimentTimeMultiplier));
	}

	/// <summary>
	/// The goods the order gives, scaled by experimentGoodsMultiplier (0 counts as 1).
	/// </summary>
	public int GetGoodsRewardAmount()
	{
		int goods = (investment != null && investment.rewards != null) ? investment.rewards.GetItemCount(InventoryHelper.GOODS_ITEM_NAME) : 0;
		return Mathf.RoundToInt(goods * Multiplier(experimentGoodsMultiplier));
	}

	/// <summary>
	/// Amount of the first reward; throws when the order has none.
	/// </summary>
	public int GetFirstRewardAmount()
	{
		return investment.rewards[0].amount;
	}

	private static float Multiplier(float value)
	{
		return value > 0f ? value : 1f;
	}
}
