/*
 * Defines house data: a building level that pays harvest loot on a timer, grants resources such as
 * population, receives charges and plays ambient animations. The copy constructor runs the
 * upgradeable-building copy first and then copies the house fields. Clone routes through that
 * constructor, so callers get a ProtoHouse. Rent and population helpers sum matching entries in
 * the loot and granted-resource arrays. The marketInvestment getter builds a fresh investment on
 * each call and, when custom costs exist, swaps in the costs for the next house by counting those
 * already owned.
 */
using ProtoBuf;
using UnityEngine;

[ProtoAmbientAnimationsValidator]
[ProtoDerivedFromData(106, typeof(ProtoUpgradeableBuilding))]
[ProtoContract]
[ProtoHouseValidator]
public class ProtoHouse : ProtoUpgradeableBuilding, IProtoAmbientAnimations, IProtoChargeReceiver, IProtoDropTable, IProtoHarvestable, IProtoResourceGranter
{
    public const string GROUP_NAME = "house";

	/// <summary>
	/// Per-count price overrides read by marketInvestment. An entry applies when its buildingIndex
	/// minus one equals the current house count, so buildingIndex is the one-based ordinal of the
	/// house being bought.
	/// </summary>
	[ProtoMember(31, IsRequired = false)]
    public ProtoCustomCost[] customCosts { 
        get; 
        set; 
    }

	/// <summary>
	/// Loot paid on each harvest. GetRent sums its coin entries and needs this array to be
	/// non-null.
	/// </summary>
	[ProtoMember(32, IsRequired = true)]
    public ProtoItemAmount[] harvestLoot { 
        get; 
        set; 
    }
    /// <summary>
    /// GetRentPerHour divides 3600 by this value, so it is read as seconds between harvests.
    /// </summary>
    [ProtoMember(33, IsRequired = true)]
    public int timeBetweenHarvests { 
        get; 
        set; 
    }
    [ProtoMember(34, IsRequired = false)]
    [ProtoIdReferenceValidator(typeof(ProtoDropTable), false, null)]
    public string harvestDropTableId { 
        get; 
        set; 
    }
    /// <summary>
    /// Looked up in the proto database on every read; the result is not cached.
    /// </summary>
    public ProtoDropTable harvestDropTable { 
        get { 
            return SVProtoDatabase.GetDataByTypeAndId<ProtoDropTable>(harvestDropTableId); 
        } 
    }
    [ProtoMember(35, IsRequired = false)]
    [ProtoIdReferenceValidator(typeof(ProtoDropTableMod), false, null)]
    public string dropTableModId_FullPop
    {
        get; 
        set; 
    }
    public ProtoDropTableMod dropTableMod_FullPop { 
        get {
            ProtoDropTableMod result = null;
            // The null check skips the database lookup when no mod id is set; an empty string is
            // still looked up.
            if (this.dropTableModId_FullPop != null)
            {
                result = SVProtoDatabase.GetDataByTypeAndId<ProtoDropTableMod>(this.dropTableModId_FullPop);
            }
            return result;
        } 
    }

    [ProtoMember(36, IsRequired = false)]
    public bool startHarvestable { 
        get; 
        set; 
    }
	/// <summary>
	/// GetStartingPopulation sums the Population entries here and needs the array to be non-null.
	/// </summary>
	[ProtoMember(37, IsRequired = false)]
    [ProtoGrantedResourcesValidator]
    public ProtoItemAmount[] grantedResources { 
        get; 
        set; 
    }
    /// <summary>
    /// Upper limits read by GetMaxPopulation, which also needs this array to be non-null.
    /// </summary>
    [ProtoMember(38, IsRequired = false)]
    [ProtoGrantedResourcesValidator]
    public ProtoItemAmount[] grantedResourcesMax { 
        get; 
        set; 
    }
    /// <summary>
    /// Fixed at false for houses, unlike ProtoStorage, which serializes it. Writes are ignored and
    /// only logged.
    /// </summary>
    public bool grantToCap {
        get { 
            return false; 
        }
        set {
            Debug.LogError("' Set ' operation not supported for ProtoHouse.grantToCap on " + this.id);
        }
    }
    [ProtoMember(39, IsRequired = false)]
    public int chargeCapacity { 
        get; 
        set; 
    }
    /// <summary>
    /// Houses always report business-fund charges; the setter only logs.
    /// </summary>
    public ChargeType chargeType { 
        get {
            return ChargeType.BusinessFund;
        } 
        set {
            Debug.LogError("' Set ' operation not supported for ProtoHouse.chargeType on " + this.id);
        } 
    }
	[ProtoMember(40, IsRequired = false)]
	[ProtoIdReferenceValidator(typeof(ProtoSound), false, null)]
	public string doorbellSound;

    [ProtoMember(41, IsRequired = false)]
    public float[] ambientAnimationChances { 
        get;
        set; 
    }
    [ProtoMember(42, IsRequired = false)]
    public int[] ambientAnimationDurations { 
        get;
        set; 
    }
    [ProtoMember(43, IsRequired = false)]
    public int ambientAnimationInterval { 
        get;
        set; 
    }
    [ProtoMember(44, IsRequired = false)]
    [ProtoIdArrayReferenceValidator(typeof(ProtoSetpieceAnimation),null)]
    public string[] ambientAnimations { 
        get;
        set; 
    }

    /// <summary>
    /// Returns the house group constant in place of the base building group.
    /// </summary>
    public override string groupName {
        get {
            return GROUP_NAME; 
        }
        set {
            Debug.LogError("' Set ' operation not support for ProtoHouse.groupName on " + this.id);
        }
    }

    /// <summary>
    /// Only the getter is overridden, so writes still reach the inherited setter, which logs an
    /// error naming ProtoUpgradeableBuilding.
    /// </summary>
    public override string peepSpawnBehavior {
        get {
            return "residence";
        }
    }

    public ProtoHouse(){}

    public ProtoHouse(ProtoHouse source) : base(source) 
    {
           // Replaces the investment copy the base constructor already made with another fresh
           // deep copy.
           this.investmentData = new ProtoInvestment(source.investmentData);
           // Copy keeps null arrays null and builds a new ProtoItemAmount for each entry.
           this.harvestLoot = source.harvestLoot.Copy();
           this.grantedResources = source.grantedResources.Copy();
           this.grantedResourcesMax = source.grantedResourcesMax.Copy();
           this.chargeCapacity = source.chargeCapacity;

           this.timeBetweenHarvests = source.timeBetweenHarvests;
           this.harvestDropTableId = source.harvestDropTableId;
           this.startHarvestable = source.startHarvestable; 
           this.dropTableModId_FullPop = source.dropTableModId_FullPop;
           this.doorbellSound = source.doorbellSound;
           this.ambientAnimationInterval = source.ambientAnimationInterval;
           // The animation value arrays are cloned, so tuning edits on the copy leave the source
           // untouched.
           this.ambientAnimationChances = source.ambientAnimationChances != null ? (float[])source.ambientAnimationChances.Clone() : null;
           this.ambientAnimationDurations = source.ambientAnimationDurations != null ? (int[])source.ambientAnimationDurations.Clone() : null;
           this.ambientAnimations = source.ambientAnimations != null ? (string[])source.ambientAnimations.Clone() : null;

           // This is a shallow array clone: the ProtoCustomCost entries stay shared with the
           // source, so changing one entry's costs affects both.
           if (source.customCosts != null) {
                this.customCosts = (ProtoCustomCost[])source.customCosts.Clone();
           }
    }

    /// <summary>
    /// Every Population entry is added, so duplicates accumulate. For example, Population 3 and
    /// Population 2 give 5.
    /// </summary>
    public int GetStartingPopulation()
    {
        int population = 0;
        for (int i = 0; i < this.grantedResources.Length; i++)
        {
            if (this.grantedResources[i].item == "Population")
            {
                population += this.grantedResources[i].amount;
            }
        }
        return population;
    }

    public int GetMaxPopulation()
    {
        int population = 0;
        for (int i = 0; i < this.grantedResourcesMax.Length; i++)
        {
            if (this.grantedResourcesMax[i].item == "Population")
            {
                population += this.grantedResourcesMax[i].amount;
            }
        }
        return population;
    }

    /// <summary>
    /// Only coin entries count; other loot items are ignored.
    /// </summary>
    public int GetRent()
    {
        int result = 0;
        for (int i = 0; i < this.harvestLoot.Length; i++)
        {
            if (this.harvestLoot[i].item == InventoryHelper.COINS_ITEM_NAME)
            {
                result += this.harvestLoot[i].amount;
            }
        }
        return result;
    }

    /// <summary>
    /// For example, rent 50 with timeBetweenHarvests 1200 gives 3600 / 1200 = 3 harvests per hour,
    /// so 150.
    /// </summary>
    public float GetRentPerHour()
    {
        var rent = this.GetRent();
        float numberOfHarvestsPerHour = 3600f / (float)this.timeBetweenHarvests;

        return (rent * (numberOfHarvestsPerHour));
    }

	public override  ProtoBuilding Clone()
	{
		return new ProtoHouse(this);
	}

    public override ProtoInvestment marketInvestment {
        get {
            // A new investment is built on every read, so callers can change the returned costs
            // without touching investmentData.
            ProtoInvestment result = new ProtoInvestment(this.investmentData);
            if (this.customCosts != null) {
                // Get current world house count
                var pbId = id;
                // The count combines the houses of this id in the world with the stored ones.
                var houseCount = GameExpression.GetWorldIdCount(pbId, false, true);
                houseCount += BuildingStorageManager.Instance.GetNumStoredBuildingsById(pbId, true);
                // When the market's pending info is this same house id, that one is taken off the
                // count.
                if (MarketController.Instance.PendingInfoData != null && MarketController.Instance.PendingInfoData.id == pbId) {
                    houseCount -= 1;
                }
                // Look up entry with building count == appropriate number
                foreach (var customCost in this.customCosts) {
                    if (customCost != null && customCost.costs != null && customCost.buildingIndex - 1 == houseCount) {
                        result.costs = customCost.costs.Copy();
                    }
                }
            }
            return result;
        }
        set {
            // doing a Set generally indicates some sort of data updating being done by the editor
            // this should not happen for runtime proto editing, so we give an error to make sure
            // we are made aware of it at the moment.
            Debug.LogError("' Set ' operation not support for ProtoBuilding.marketInvestment on " + this.id);
        }
    }
}
