/*
 * Describes a business building as protobuf-serialized data. Its members carry funding, franchise,
 * charge range, area of effect, capped harvest loot and ambient animation settings, and the copy
 * constructor backs Clone. groupName and peepSpawnBehavior are fixed to "business", and chargeType
 * is always BusinessFund.
 */
using ProtoBuf;
using UnityEngine;

/// <summary>
/// A business: funded with an item, harvested for loot, charging nearby houses and playing ambient animations.
/// </summary>
[ProtoDerivedFromData(109, typeof(ProtoUpgradeableBuilding))]
[ProtoContract]
public class ProtoBusiness : ProtoUpgradeableBuilding, IProtoAreaOfEffect, IProtoCharger, IProtoFundedHarvest, IProtoHarvestableCapped, IProtoAmbientAnimations
{
	/// <summary>
	/// Field numbers start at 25 and skip 28; they identify fields in the serialized data, so
	/// renumbering one stops existing data from reading into it.
	/// </summary>
	[ProtoMember(25, IsRequired = false)]
	public string fundingItemName { get; set; }

	[ProtoMember(26, IsRequired = false)]
	public int fundingItemAmount { get; set; }

	[ProtoMember(27, IsRequired = false)]
	public string franchiseDefId { get; set; }

	[ProtoMember(29, IsRequired = false)]
	public string dropTableModId { get; set; }

	[ProtoMember(30, IsRequired = false)]
	public float minChargeAmount { get; set; }

	[ProtoMember(31, IsRequired = false)]
	public float maxChargeAmount { get; set; }

	[ProtoMember(32, IsRequired = false)]
	public string fundSoundName { get; set; }

	[ProtoMember(33, IsRequired = false)]
	public string[] chargeBonusProtoIDs { get; set; }

	[ProtoMember(34, IsRequired = false)]
	public ProtoAreaOfEffect areaOfEffect { get; set; }

	[ProtoMember(35, IsRequired = false)]
	public ProtoItemAmount[] harvestLoot { get; set; }

	[ProtoMember(36, IsRequired = false)]
	public int[] harvestLootMax { get; set; }

	[ProtoMember(37, IsRequired = false)]
	public int timeBetweenHarvests { get; set; }

	[ProtoMember(38, IsRequired = false)]
	public bool startHarvestable { get; set; }

	[ProtoMember(39, IsRequired = false)]
	public float[] ambientAnimationChances { get; set; }

	[ProtoMember(40, IsRequired = false)]
	public int[] ambientAnimationDurations { get; set; }

	[ProtoMember(41, IsRequired = false)]
	public int ambientAnimationInterval { get; set; }

	[ProtoMember(42, IsRequired = false)]
	public string[] ambientAnimations { get; set; }

	public ProtoBusiness()
	{
	}

	public ProtoBusiness(ProtoBusiness source) : base(source)
	{
		this.fundingItemName = source.fundingItemName;
		this.fundingItemAmount = source.fundingItemAmount;
		this.franchiseDefId = source.franchiseDefId;
		this.dropTableModId = source.dropTableModId;
		this.minChargeAmount = source.minChargeAmount;
		this.maxChargeAmount = source.maxChargeAmount;
		this.fundSoundName = source.fundSoundName;
		this.chargeBonusProtoIDs = source.chargeBonusProtoIDs;
		this.areaOfEffect = source.areaOfEffect;
		// harvestLoot goes through Copy; the other arrays and areaOfEffect are assigned directly,
		// so the clone shares those objects with its source.
		this.harvestLoot = source.harvestLoot.Copy();
		this.harvestLootMax = source.harvestLootMax;
		this.timeBetweenHarvests = source.timeBetweenHarvests;
		this.startHarvestable = source.startHarvestable;
		this.ambientAnimationChances = source.ambientAnimationChances;
		this.ambientAnimationDurations = source.ambientAnimationDurations;
		this.ambientAnimationInterval = source.ambientAnimationInterval;
		this.ambientAnimations = source.ambientAnimations;
	}

	public override string groupName
	{
		get { return "business"; }
		// Setting is refused: it only logs an error with the id, and the getter keeps returning
		// "business".
		set { Debug.LogError("' Set ' operation not support for ProtoBusiness.groupName on " + this.id); }
	}

	public override string peepSpawnBehavior
	{
		get { return "business"; }
	}

	/// <summary>
	/// Businesses hand out business-fund charges.
	/// </summary>
	public ChargeType chargeType
	{
		get { return ChargeType.BusinessFund; }
	}

	/// <summary>
	/// Returns a new instance through the copy constructor, which runs the base copy first.
	/// </summary>
	public override ProtoBuilding Clone()
	{
		return new ProtoBusiness(this);
	}
}
