using ProtoBuf;
using UnityEngine;

/// <summary>
/// A production building: the orders it offers and the slots they run in.
/// </summary>
[ProtoDerivedFromData(108, typeof(ProtoUpgradeableBuilding))]
[ProtoContract]
public class ProtoIndustry : ProtoUpgradeableBuilding, IProtoResourceGranter, IProtoCrafter
{
	[ProtoMember(31, IsRequired = false)]
	public string uiOpenSound { get; set; }

	[ProtoMember(33, IsRequired = false)]
	public string[] productionOrderOptionIds { get; set; }

	[ProtoMember(34, IsRequired = false)]
	public ProtoItemAmount[] grantedResources { get; set; }

	[ProtoMember(35, IsRequired = false)]
	public ProtoItemAmount[] grantedResourcesMax { get; set; }

	[ProtoMember(36, IsRequired = false)]
	public int AdditionalSlots { get; set; }

	[ProtoMember(37, IsRequired = false)]
	public int[] InitialSlots { get; set; }

	public ProtoIndustry()
	{
	}

	public ProtoIndustry(ProtoIndustry source) : base(source)
	{
		this.uiOpenSound = source.uiOpenSound;
		this.productionOrderOptionIds = source.productionOrderOptionIds;
		this.grantedResources = source.grantedResources.Copy();
		this.grantedResourcesMax = source.grantedResourcesMax.Copy();
		this.AdditionalSlots = source.AdditionalSlots;
		this.InitialSlots = source.InitialSlots;
	}

	public override string groupName
	{
		get { return "industry"; }
		set { Debug.LogError("' Set ' operation not support for ProtoIndustry.groupName on " + this.id); }
	}

	public override string peepSpawnBehavior
	{
		get { return "industry"; }
	}

	/// <summary>
	/// Industries never cap their grants.
	/// </summary>
	public bool grantToCap
	{
		get { return false; }
	}

	/// <summary>
	/// A farm carries the tag "farm"; its plots all grow at once.
	/// </summary>
	public bool isFarm
	{
		get { return HasTags(FARM_TAGS); }
	}

	/// <summary>
	/// A truck depot carries the tag "truckDepot".
	/// </summary>
	public bool isTruckDepot
	{
		get { return HasTags(TRUCK_DEPOT_TAGS); }
	}

	/// <summary>
	/// Orders wait in a queue and run one after the other, except on farms, where every slot runs
	/// at once.
	/// </summary>
	public bool QueueOrders
	{
		get { return !isFarm; }
	}

	/// <summary>
	/// The item name key of this building, used as the crafting station's name.
	/// </summary>
	public string crafterName
	{
		get { return itemsKey; }
	}

	/// <summary>
	/// Slots a new building starts with: the first InitialSlots entry, or 1 when the data has none.
	/// </summary>
	public int GetInitialSlots()
	{
		return (InitialSlots != null && InitialSlots.Length > 0) ? InitialSlots[0] : 1;
	}

	/// <summary>
	/// Slots the building instance has now: its parallel slots (the initial count until the
	/// manager knows the instance) plus the extra slots bought for it.
	/// </summary>
	public int AdjustedMaxParallelOrders(string instanceId)
	{
		return BaseSlots(instanceId) + ExtraSlots(instanceId);
	}

	/// <summary>
	/// Slots the building instance could have with every additional slot bought.
	/// </summary>
	public int AdjustedPotentialMaxParallelOrders(string instanceId)
	{
		return BaseSlots(instanceId) + AdditionalSlots;
	}

	private int BaseSlots(string instanceId)
	{
		int slots = ProductionBuildingManager.Instance != null ? ProductionBuildingManager.Instance.GetParallelSlots(instanceId) : 0;
		return slots > 0 ? slots : GetInitialSlots();
	}

	private int ExtraSlots(string instanceId)
	{
		return ProductionBuildingManager.Instance != null ? ProductionBuildingManager.Instance.GetExtraSlots(this.id, instanceId) : 0;
	}

	public override ProtoBuilding Clone()
	{
		return new ProtoIndustry(this);
	}

	private static readonly string[] FARM_TAGS = { "farm" };
	private static readonly string[] TRUCK_DEPOT_TAGS = { "truckDepot" };
}
