/*
 * Moves placed buildings into and out of an inventory named BuildingStorage and reports what is
 * stored. StoreBuilding checks capacity and adds one of the building's proto id to that inventory.
 * It then flies a 3D copy of the building to the storage HUD display, destroys the scene object
 * and removes the stats the building granted. UnstoreBuilding reverses the inventory and stats
 * steps for a building placed back. IsBuildingStorable decides whether a building may be stored,
 * and the counting methods read the same inventory through InventoryHelper.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuildingStorageManager : MonoBehaviour
{
    /// <summary>
    /// Shared by the path and scale tweens, so the icon arrives and finishes shrinking together.
    /// </summary>
    private const float STORE_ANIMATION_DURATION = 0.8f;

    /// <summary>
    /// Inventory id for stored buildings, also used to find its HUD display and to buy more
    /// capacity.
    /// </summary>
    public const string BUILDING_STORAGE_INVENTORY_NAME = "BuildingStorage";

    public static BuildingStorageManager Instance
    {
        get { return SVSingleton<BuildingStorageManager>.Get(); }
    }

    private void Awake()
    {
        SVEngineNotifications.GameDidLoad += HandleGameDidLoad;
    }

    private void HandleGameDidLoad()
    {
        SVEngineNotifications.GameDidLoad -= HandleGameDidLoad;
    }

    /// <summary>
    /// Any blocking condition returns false at once, and a missing component skips its check.
    /// Passing every check is not enough: the building must also have data implementing
    /// IProtoStorable with storable set. Null input returns false.
    /// </summary>
    public bool IsBuildingStorable(GameObject building)
    {
        if (building != null)
        {
            ProductionBuilding prodBuilding = building.GetComponent<ProductionBuilding>();
            if (prodBuilding != null)
            {
                if (prodBuilding.NumberOfInprogressOrders > 0 || prodBuilding.NumberOfCompletedOrders > 0)
                {
                    //disallow storing building with any orders
                    return false;
                }
            }

            HarvestableBuilding harvestableBuilding = building.GetComponent<HarvestableBuilding>();
            if (harvestableBuilding != null)
            {
                if (harvestableBuilding.IsActive)
                {
                    return false;
                }
            }

            FranchiseMember franchiseMember = building.GetComponent<FranchiseMember>();
            if (franchiseMember != null)
            {
                if (franchiseMember.HasFranchiseReference())
                {
                    return false;
                }
            }

            PushbackEventTarget pushbackTarget = building.GetComponent<PushbackEventTarget>();
            if (pushbackTarget != null)
            {
                if (pushbackTarget.IsLockedOut)
                {
                    return false;
                }
            }

            LandmarkBuilding landmarkBuilding = building.GetComponent<LandmarkBuilding>();
            if (landmarkBuilding != null)
            {
                if (!landmarkBuilding.IsUnlocked)
                {
                    return false;
                }
            }

            SVDataScript dataScript = building.GetComponent<SVDataScript>();
            if (dataScript != null)
            {
                if (dataScript.Data != null && dataScript.Data is IProtoStorable)
                {
                    if ((dataScript.Data as IProtoStorable).storable)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Full once the count reaches the cap, for example 10 of 10. A cap of 0 makes storage full
    /// while it is empty.
    /// </summary>
    public bool BuildingStorageFull
    {
        get { return CurrentCount >= CurrentCap; }
    }

    public int CurrentCount
    {
        get { return InventoryHelper.GetInventoryCount(BUILDING_STORAGE_INVENTORY_NAME); }
    }

    public int CurrentCap
    {
        get { return InventoryHelper.GetInventoryCap(BUILDING_STORAGE_INVENTORY_NAME); }
    }

    /// <summary>
    /// Sums the counts of exactly matching keys. With includeUpgradedBuildings it repeats for each
    /// next level id until GetNextLevelProtoID returns null. For example, if A has 2 stored and its
    /// next level B has 1, the result is 3, or 2 without the flag. A null id gives 0.
    /// </summary>
    public int GetNumStoredBuildingsById(string id, bool includeUpgradedBuildings = false)
    {
        int storedCount = 0;
        while (id != null)
        {
            foreach (KeyValuePair<string, int> stored in InventoryHelper.BuildingStorage.Items)
            {
                if (stored.Key == id)
                {
                    storedCount += stored.Value;
                }
            }
            if (!includeUpgradedBuildings)
            {
                break;
            }
            id = GameExpression.GetNextLevelProtoID(id);
        }
        return storedCount;
    }

    /// <summary>
    /// Ids with no ProtoBuilding entry are skipped rather than counted.
    /// </summary>
    public int GetNumStoredBuildingsByMarketCategory(string categoryId)
    {
        int storedCount = 0;
        List<string> buildingIds = InventoryHelper.BuildingStorage.GetAllItems();
        foreach (string buildingId in buildingIds)
        {
            ProtoBuilding protoBuilding = SVProtoDatabase.GetDataByTypeAndId<ProtoBuilding>(buildingId);
            if (protoBuilding != null && protoBuilding.marketCategoryId == categoryId)
            {
                storedCount += InventoryHelper.BuildingStorage.GetCount(buildingId);
            }
        }
        return storedCount;
    }

    public int GetNumStoredBuildingsByGroupName(string groupName)
    {
        int storedCount = 0;
        List<string> buildingIds = InventoryHelper.BuildingStorage.GetAllItems();
        foreach (string buildingId in buildingIds)
        {
            ProtoBuilding protoBuilding = SVProtoDatabase.GetDataByTypeAndId<ProtoBuilding>(buildingId);
            if (protoBuilding != null && protoBuilding.groupName == groupName)
            {
                storedCount += InventoryHelper.BuildingStorage.GetCount(buildingId);
            }
        }

        return storedCount;
    }

    /// <summary>
    /// With a set, each building counts once per level-stripped id, whatever its level or quantity.
    /// For example, three of level 1 and one of level 2 of the same building give 1. The set is
    /// filled as a side effect, so sharing one set across calls keeps a building from being counted
    /// twice. Without a set this matches the single-argument overload.
    /// </summary>
    public int GetNumStoredBuildingsByGroupName(string groupName, HashSet<string> uniqueIds)
    {
        int storedCount = 0;
        List<string> buildingIds = InventoryHelper.BuildingStorage.GetAllItems();
        foreach (string buildingId in buildingIds)
        {
            ProtoBuilding protoBuilding = SVProtoDatabase.GetDataByTypeAndId<ProtoBuilding>(buildingId);
            if (protoBuilding != null && protoBuilding.groupName == groupName)
            {
                if (uniqueIds != null)
                {
                    string strippedId = protoBuilding.StripLevelFromProtoID();
                    if (uniqueIds.Contains(strippedId))
                        continue;

                    uniqueIds.Add(strippedId);
                }

                storedCount += uniqueIds == null ? InventoryHelper.BuildingStorage.GetCount(buildingId) : 1;
            }
        }

        return storedCount;
    }

    /// <summary>
    /// Adds one building to inventory, then awards only the XP entries among the building's
    /// adjustable rewards. These are matched case-insensitively against the configured XP currency
    /// name. Returns true in every case.
    /// </summary>
    public bool GrantBuilding(string buildingProtoId)
    {
        InventoryHelper.ForceAddItem(buildingProtoId, 1, "Grant Building", HudResourceUpdateActionType.None, string.Empty, null);

        string xpId = SVProtoDatabase.GetSetting("xpCurrencyName").stringValue.ToLower();
            
        List<ProtoItemAmount> XPstats = InventoryHelper.GetRewardsToAdjustForBuilding(buildingProtoId, false);
        foreach (ProtoItemAmount stat in XPstats)
        {
            if (stat.item.ToLower() == xpId)
            {
                InventoryHelper.AddItem(stat, "Freely Granted Building", HudResourceUpdateActionType.Instant, string.Empty, null);
                Debug.LogError("Granting XP From Granted Buildings");
            }
        }

        return true;
    }

    /// <summary>
    /// Returns false after logging for null input, full storage or missing data, and in those cases
    /// nothing is changed.
    /// </summary>
    public bool StoreBuilding(GameObject building, System.Action callback = null)
    {
        if (building == null)
        {
            Debug.LogError("Building is null");
            return false;
        }

        if (BuildingStorageFull)
        {
            Debug.LogError("Building storage is full");
            return false;
        }

        SVDataScript dataScript = building.GetComponent<SVDataScript>();
        if (dataScript == null || dataScript.Data == null)
        {
            Debug.LogError("Appropriate building data not found");
            return false;
        }

        string buildingId = dataScript.Data.id;
        InventoryHelper.AddItem(buildingId, 1, "Store Building", HudResourceUpdateActionType.None, string.Empty, null);

        // Runs before Destroy because it reads the building's data and position. The callback
        // fires only when the icon animation finishes, so it is never called if the building's
        // data is not a ProtoBuilding.
        PlayBuildingStorageAnimation(building, callback);
        UnityEngine.Object.Destroy(building);

        // Uses the reward query with its flag set, the same one RestoreStatsForBuilding adds back.
        RemoveStatsForBuilding(buildingId);

        return true;
    }

    /// <summary>
    /// Performs no capacity or count checks. The passed object anchors the stat fly-outs.
    /// </summary>
    public void UnstoreBuilding(string buildingId, GameObject buildingObject)
    {
        InventoryHelper.RemoveItem(buildingId, 1, "Unstore Building", HudResourceUpdateActionType.None, string.Empty, null);
        RestoreStatsForBuilding(buildingId, buildingObject);
    }

    private void PlayBuildingStorageAnimation(GameObject building, System.Action callback)
    {
        string buildingPrefab = null;
        SVDataScript dataScript = building.GetComponent<SVDataScript>();
        if (dataScript.Data is ProtoBuilding)
        {
            ProtoBuilding buildingData = dataScript.Data as ProtoBuilding;
            buildingPrefab = buildingData.prefab;
        }
        else
        {
            Debug.LogError("Couldn't find prefab path for building");
            return;
        }

        // parent for 3D models
        UIPanel parent = NGUITools.AddChild<UIPanel>(SVUIManager.Instance.Root.gameObject);
        parent.depth = -1; // ensure everything is behind other UI

        GameObject buildingIcon = UI3DModel.GenerateModelForPrefabWithParentAndSize(buildingPrefab, parent.gameObject, 400, true);

        // turn off construction type prefab states.
        MarketBoughtBuildingAnimation.StartIdleAnimation(buildingPrefab, buildingIcon, dataScript.Data);

        // position it atop the model
        Vector3 modelWorldPosition = UIHelper.WorldToScreenPoint(building.transform.position);
        // Fixed depth that the whole flight keeps, since the destination's z is set to the
        // start's.
        modelWorldPosition.z = -500;
        buildingIcon.transform.localPosition = modelWorldPosition;

        AnimateBuildingIconToStorage(buildingIcon, callback);
    }

    /// <summary>
    /// Flies the icon to the BuildingStorage display on the loaded PlayState HUD. Its scale ends at
    /// 60% in X and Z and 10% in Y, for example (1, 1, 1) to (0.6, 0.1, 0.6).
    /// </summary>
    public void AnimateBuildingIconToStorage(GameObject buildingIcon, System.Action callback)
    {
        Vector3 start = buildingIcon.transform.position;

        SVHud hud = SVUIManager.Instance.GetLoadedHUDForState<PlayState>(PlayState.Instance);

        SVHudResourceDisplay storageDisplay = hud.FindDisplayForResource(BUILDING_STORAGE_INVENTORY_NAME);
        Vector3 destination = storageDisplay.gameObject.transform.position;
        destination.z = start.z; // put it at the same plane as the animation

        Vector3[] curve = UIHelper.GetCurvedPath(start, destination);

        Vector3 targetScale = buildingIcon.transform.localScale;
        targetScale.x *= 0.6f;
        targetScale.y *= 0.1f;
        targetScale.z *= 0.6f;

        ZTween.Sequence sequence = ZTween.CreateSequence(true);
        ZTween.Group sequenceGroup = sequence.AddGroup();

        sequenceGroup.PathTo(buildingIcon, curve, STORE_ANIMATION_DURATION, ZTween.Ease.Linear);
        sequenceGroup.ScaleTo(buildingIcon, targetScale, STORE_ANIMATION_DURATION, ZTween.Ease.Linear);

        // after the tweens, destroy the object
        sequence.WaitFor(0.0f, delegate(object data)
        {
            UnityEngine.Object.Destroy(buildingIcon);
            if (callback != null)
            {
                callback();
            }
        });
    }

    /// <summary>
    /// Must use the same query flag as RestoreStatsForBuilding, so storing and unstoring adjust the
    /// same items.
    /// </summary>
    private void RemoveStatsForBuilding(string buildingId)
    {
        List<ProtoItemAmount> stats = InventoryHelper.GetRewardsToAdjustForBuilding(buildingId, true); 
        InventoryHelper.RemoveItems(stats, "Building Store", HudResourceUpdateActionType.Instant, string.Empty, null);
    }

    private void RestoreStatsForBuilding(string buildingId, GameObject buildingObject)
    {
        List<ProtoItemAmount> stats = InventoryHelper.GetRewardsToAdjustForBuilding(buildingId, true);
        InventoryHelper.AddItems(stats, "Building Unstore", HudResourceUpdateActionType.Doober, "s", buildingObject);
    }

    /// <summary>
    /// Builds one entry per stored id from a clone of its proto. The clone's build time and every
    /// cost amount are set to zero, so stored buildings appear free to place. Ids with no proto are
    /// logged and left out.
    /// </summary>
    public IEnumerable<IProtoMarketInfo> GetMarketInfosForCategory(MarketCategory category)
    {
        List<string> bIds = InventoryHelper.BuildingStorage.GetAllItems();
        List<IProtoMarketInfo> buildingMarketInfos = new List<IProtoMarketInfo>();

        foreach (string bId in bIds)
        {
            ProtoBuilding building = SVProtoDatabase.GetDataByTypeAndId<ProtoBuilding>(bId);
            if (building != null)
            {
                ProtoBuilding freeBuilding = (ProtoBuilding) building.Clone();
                freeBuilding.investmentData.timeInSeconds = 0;
                
                foreach (ProtoItemAmount protoItemAmount in freeBuilding.investmentData.costs)
                {
                    protoItemAmount.amount = 0;
                }
				buildingMarketInfos.Add(freeBuilding);
            }
            else
            {
                Debug.LogError("Failed to get building data for building string : " + bId);
            }
        }

        return buildingMarketInfos;
    }

    /// <summary>
    /// Delegates to the shared storage upgrade flow with this inventory and fixed text reference
    /// codes.
    /// </summary>
    public void AttemptBuyMoreBuildingStorage(OORSuccessHandler successCallback, OORCancelHandler cancelCallback)
    {
        string missingStorageName = "BuildingStorage_MaxedOut_FlyUp";
        string titleReferenceCode = "PurchaseMoreBuildingStorage_title";
        string descReferenceCode = "PurchaseMoreBuildingStorage_text";
        InventoryUpgradeManager.Instance.AttemptBuyMoreStorage(BUILDING_STORAGE_INVENTORY_NAME,
            missingStorageName,
            titleReferenceCode,
            descReferenceCode,
            null,
            successCallback,
            cancelCallback,
            null,
            null);
    }
}
