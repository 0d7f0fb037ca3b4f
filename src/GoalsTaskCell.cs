/*
 * Fills one goal-task row in the UI with a completion checkmark, a task icon, a progress count, a
 * tooltip and a title. Init is the only entry point. It shows or hides the icon and progress label
 * based on task.Completed, then calls SetupTooltip, then sets the title. The title comes from a
 * per-goal override string if one exists; otherwise a builder chosen by taskType reads prototype
 * data via targetModifier and passes counts and name tokens into localization. Every serialized
 * reference is optional and null-checked, and a title that ends up null or empty is logged with
 * the goal id, type, target and modifier.
 */
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

public class GoalsTaskCell : MonoBehaviour
{
    /// <summary>
    /// Package holding the generic "currentOutOfMax" progress string, kept apart from the
    /// goal-specific strings.
    /// </summary>
    private const string DIALOGS_PKG_KEY = "Dialogs";
    /// <summary>
    /// Package used both for direct ZLoc.T2 lookups of task strings and for the per-goal override
    /// keys checked in GetOverrideText.
    /// </summary>
    private const string GOALS_PKG_KEY = "Goals";
    
    /// <summary>
    /// Each serialized reference may be left unassigned; Init skips the part of the row whose
    /// reference is null.
    /// </summary>
    [SerializeField] protected UILabel          _progressLabel     = null;
    [SerializeField] protected UILabel          _taskLabel         = null;
    [SerializeField] protected UISprite         _completeIcon      = null;
    [SerializeField] protected UISprite         _taskIcon          = null;
    /// <summary>
    /// SetupTooltip either configures this spawner directly or adds a separate
    /// SimpleTextTooltipSpawner to its GameObject, depending on the target.
    /// </summary>
    [SerializeField] protected BuildingIconTextTooltipSpawner _tooltipSpawner = null;
    
    
    /// <summary>
    /// task must be non-null: it is dereferenced here before any check, unlike in SetupTooltip.
    /// </summary>
    public void Init(GoalsTask task)
    {
        // Complete icon
        if (_completeIcon != null)
        {
            // The checkmark and the progress label are mutually exclusive: completed tasks show
            // only the checkmark.
            _completeIcon.gameObject.SetActive(task.Completed);
        }

        // Task Icon
        if (_taskIcon != null)
        {
            UIHelper.SetIcon(_taskIcon, task.taskData.icon);
        }
        
        // Progress
        if (_progressLabel != null)
        {
            // Progress text is only written for incomplete tasks; e.g. Progress 3 and Count 5 pass
            // current=3 and max=5 to the shared string.
            _progressLabel.gameObject.SetActive(!task.Completed);
            if (!task.Completed)
            {
                _progressLabel.text = ZLoc.T2(DIALOGS_PKG_KEY, "currentOutOfMax",
                    "current", task.Progress,
                    "max", task.Count);
            }
        }
        
        // Runs before the title and regardless of _taskLabel, since it depends only on
        // _tooltipSpawner and the task data.
        SetupTooltip(task);

        // Task Title
        if (_taskLabel != null)
        {
            // If task has an explicit description then use that
            string taskDesc = GetOverrideText(task);
            // The type-based builders are only consulted when GetOverrideText returned empty, i.e.
            // no override key exists for this goal and task number.
            if (string.IsNullOrEmpty(taskDesc))
            {
                // Otherwise lookup the correct description based on what the get type is
                switch (task.taskData.taskType)
                {
                    // Builders return null when the target string matches none of their cases or a
                    // prototype lookup fails; that null reaches the error log below.
                    case GoalTaskType.HaveResource:
                        taskDesc = GetHaveResourceText(task);
                        break;
                    case GoalTaskType.ResourceUpdate:
                        taskDesc = GetResourceUpdateText(task);
                        break;
                    case GoalTaskType.Harvest:
                        taskDesc = GetFundOrHarvestText(task, "Harvest");
                        break;
                    case GoalTaskType.Fund:
                        taskDesc = GetFundOrHarvestText(task, "Fund");
                        break;
                    case GoalTaskType.EstablishFranchise:
                        taskDesc = GetCreateFranchiseText(task);
                        break;
                    case GoalTaskType.Upgrade:
                        taskDesc = GetUpgradeBuildingText(task);
                        break;
                    case GoalTaskType.HaveBuilding:
                        taskDesc = GetHaveBuildingText(task);
                        break;
                    case GoalTaskType.Expand:
                        taskDesc = GetExpandText(task);
                        break;
                    case GoalTaskType.RoadPlaced:
                        taskDesc = GetRoadPlacedText(task);
                        break;
                    case GoalTaskType.OrderGoods:
                        taskDesc = GetOrderGoodsText(task);
                        break;
                    case GoalTaskType.CollectGoods:
                        taskDesc = GetCollectGoodsText(task);
                        break;
                    case GoalTaskType.HaveSpecialist:
                        taskDesc = GetTrainProText(task);
                        break;
                    case GoalTaskType.NameCity:
						// NameCity and VisitFriend need no target or count, so they use fixed
						// strings.
						taskDesc = ZLoc.T2(GOALS_PKG_KEY, "Goal_Rename_City");
                        break;
                    case GoalTaskType.VisitFriend:
                        taskDesc = ZLoc.T2(GOALS_PKG_KEY, "Goal_Visit_Friend");
                        break;
                    case GoalTaskType.CityProjectCompleted:
                        taskDesc = GetCityProjectText(task);
                        break;
                    case GoalTaskType.HaveExpansion:
                        taskDesc = GetHaveExpansionText(task);
                        break;
                    case GoalTaskType.OpenFestival:
                        taskDesc = GetOpenText(task);
                        break;
                    default:
                        // Any task type not listed yields empty text and therefore triggers the
                        // error log.
                        taskDesc = string.Empty;
                        break;
                }
            }
            
            // Catches both null from a failed builder and empty from the default case; the label
            // is still assigned afterwards.
            if (string.IsNullOrEmpty(taskDesc))
            {
                Debug.LogError("Task for goal " + task.parentGoal.data.id 
                    + " has invalid data.    Type: " + task.taskData.taskType 
                    + "    Target: " + task.taskData.target + "   Mod: " + task.taskData.targetModifier);
            }
            
            // Assigned even when empty, so the label is overwritten rather than left with whatever
            // it showed before.
            _taskLabel.text = taskDesc;
        }
        
    }
    
    
    // Check for an override text that matches id_Task_X (where id is the goal id and X is the task number)
    // e.g. Investor_Goal_05_Task_01
    private string GetOverrideText(GoalsTask task)
    {
        // Empty string is the "no override" signal Init tests for with IsNullOrEmpty.
        string key = string.Empty;
        // The key combines the parent goal's id with the position that parentGoal.GetTaskNumber
        // reports for this task.
        string taskNum = task.parentGoal.data.id + "_Task_" + task.parentGoal.GetTaskNumber(task);
        if (ZLoc.Exists(GOALS_PKG_KEY, taskNum))
        {
            // The override string receives the required count as "count", so it can show the
            // amount like the generated texts do.
            key = ZLoc.T2(GOALS_PKG_KEY, taskNum,
                "count", task.Count);
        }
        
        return key;
    }
    
    
    #region Task type formatting
    
    // HaveResource
    private string GetHaveResourceText(GoalsTask task)
    {
        // Only the exact targets "Item" (ProtoItem) and "Inventory" (ProtoItemInventory) are
        // handled; any other target or a missing prototype returns null.
        string taskDesc = null;
        if (task.taskData.target == "Item")
        {
            // The count is passed into the name token so the item name can agree with the amount;
            // the inventory branch below uses GetItemName without a count.
            ProtoItem itemData      = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(task.taskData.targetModifier);
            if (itemData != null)
            {
                taskDesc            = LocHelper.T2Goals("Task_HaveResource",
                    "item", itemData.GetItemNameToken(task.Count),
                    "count", task.Count.ToString());
            }
        }
        else if (task.taskData.target == "Inventory")
        {
            ProtoItemInventory itemData = SVProtoDatabase.GetDataByTypeAndId<ProtoItemInventory>(task.taskData.targetModifier);
            if (itemData != null)
            {
                taskDesc            = LocHelper.T2Goals("Task_HaveResource",
                    "item", itemData.GetItemName(),
                    "count", task.Count.ToString());
            }
        }
        return taskDesc;
    }
    
    
    /// <summary>
    /// Chooses the tooltip from the target string. Targets ending in "Item" and HaveSpecialist
    /// tasks form one branch. "Id", "Business" and "House" form a second. Anything else is logged.
    /// </summary>
    private void SetupTooltip(GoalsTask task)
    {
        // Without a spawner there is nothing to configure. Null task or taskData also leaves the
        // tooltip untouched.
        if (_tooltipSpawner != null && task != null && task.taskData != null)
        {
            // We need a target/id to set up tooltip
            string targetModifier = task.taskData.targetModifier;
            // Every branch needs the modifier as a prototype or item id.
            if (targetModifier == null)
            {
                return;
            }
            
            // Items and specialist tooltip handling
            if (task.taskData.target.EndsWith("Item") || task.taskData.taskType == GoalTaskType.HaveSpecialist)
            {
                // Reached for any target ending in "Item", e.g. "Item" or "EarnItem", and for
                // HaveSpecialist tasks whatever their target is.
                ProtoItem protoItem = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(targetModifier);
                if (protoItem == null)
                {
                    return;
                }
                
                // Specialist items get a tooltip typed by the prototype class of the building that
                // drops them. An attraction or a craft source gets its own type; any other source
                // falls back to RESOURCE_ITEM. If no dropping building is found, nothing is
                // configured.
                if (protoItem.targetInventory == "Specialists")      // specialist tooltip
                {
                    string buildingId = HarvestableBuilding.GetBuildingIdForItemDrop(protoItem.id);
                    if (buildingId != null)
                    {
                        ProtoBuilding protoItemSource = SVProtoDatabase.GetDataByTypeAndId<ProtoBuilding>(buildingId);
                        if (protoItemSource is ProtoAttraction)
                        {
                            _tooltipSpawner.SetItemIdAndContext(protoItem.id, SimpleTextTooltipSpawner.TooltipType.ATTRACTION_SPECIALIST);
                        }
                        else if (protoItemSource is ProtoCraft)
                        {
                            _tooltipSpawner.SetItemIdAndContext(protoItem.id, SimpleTextTooltipSpawner.TooltipType.CRAFT_SPECIALIST);
                        }
                        else
                        {
                            _tooltipSpawner.SetItemIdAndContext(protoItem.id, SimpleTextTooltipSpawner.TooltipType.RESOURCE_ITEM);
                        }
                        // The prefab display shows the dropping building, not the item itself.
                        _tooltipSpawner.SetPrefabDisplay(buildingId);
                    }
                }
                else        // normal resource
                {
                    // Ordinary items do not use _tooltipSpawner itself; a new
                    // SimpleTextTooltipSpawner component is added to the same GameObject on each
                    // call that reaches here.
                    SimpleTextTooltipSpawner resourceSpawner = _tooltipSpawner.gameObject.AddComponent<SimpleTextTooltipSpawner>();
                    if (resourceSpawner != null)
                    {
                        resourceSpawner.SetItemIdAndContext(protoItem.id, SimpleTextTooltipSpawner.TooltipType.RESOURCE_ITEM);
                    }
                }
            }
            // Building tooltip handling
            else if (task.taskData.target == "Id" || task.taskData.target == "Business" || task.taskData.target == "House")
            {
                // For building targets the modifier is tried first as a building prototype id; if
                // found, the tooltip shows that building's text and prefab.
                ProtoBuilding protoBuilding = SVProtoDatabase.GetDataByTypeAndId<ProtoBuilding>(targetModifier);
                if (protoBuilding != null)
                {
                    _tooltipSpawner.SetItemIdAndContext(protoBuilding.id, SimpleTextTooltipSpawner.TooltipType.BUILDING);
                    _tooltipSpawner.SetPrefabDisplay(protoBuilding.id);
                }
                else
                {   // normal resource
                    // No building prototype matched, so the modifier is treated as a non-building
                    // id on an added text tooltip component.
                    SimpleTextTooltipSpawner resourceSpawner = _tooltipSpawner.gameObject.AddComponent<SimpleTextTooltipSpawner>();
                    if (resourceSpawner != null)
                    {
                        // Order and collect tasks store a production-option id in the modifier.
                        // The tooltip shows that option's fictionName; if the option is missing,
                        // the added component is left unset.
                        if (task.taskData.taskType == GoalTaskType.OrderGoods || task.taskData.taskType == GoalTaskType.CollectGoods)
                        {
                            // Use the fictional name of the production item as the tooltip
                            ProtoProductionOrderOption productionOption = SVProtoDatabase.GetDataByTypeAndId<ProtoProductionOrderOption>(targetModifier);
                            if (productionOption != null)
                            {
                                resourceSpawner.SetItemIdAndContext(productionOption.fictionName, SimpleTextTooltipSpawner.TooltipType.RESULT_PRODUCTION);
                            }
                        }
                        else
                        {
                            // All other task types pass the raw modifier as a resource item id.
                            resourceSpawner.SetItemIdAndContext(targetModifier, SimpleTextTooltipSpawner.TooltipType.RESOURCE_ITEM);
                        }
                    }
                }
            }
            else
            {
                // Covers targets such as "Decoration" or "Inventory", which neither end in "Item"
                // nor name a building category.
                Debug.LogError("Not sure what to do with target=" + task.taskData.target + ", id=" + task.taskData.targetModifier);
            }
        }
    }

    /// <summary>
    /// The target string combines a verb prefix (Earn, Train, Spend) with a suffix (Item or
    /// Inventory). For example, "SpendItem" looks up a ProtoItem and uses Task_ResourceUpdate_Spend
    /// with a count-aware name token. Any other combination, or a missing prototype, returns null.
    /// </summary>
    private string GetResourceUpdateText(GoalsTask task)
    {
        string taskDesc = null;
        // The three prefixes are distinct, so the order of these checks does not change the
        // result.
        if (task.taskData.target.StartsWith("Earn"))
        {
            if (task.taskData.target.EndsWith("Item"))
            {
                ProtoItem itemData      = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(task.taskData.targetModifier);
                if (itemData != null)
                {
                    taskDesc            = LocHelper.T2Goals("Task_ResourceUpdate_Earn",
                        "count", task.Count.ToString(),
                        "item", itemData.GetItemNameToken(task.Count));
                }
            }
            else if (task.taskData.target.EndsWith("Inventory"))
            {
                ProtoItemInventory itemData = SVProtoDatabase.GetDataByTypeAndId<ProtoItemInventory>(task.taskData.targetModifier);
                if (itemData != null)
                {
                    taskDesc            = LocHelper.T2Goals("Task_ResourceUpdate_Earn",
                        "count", task.Count.ToString(),
                        "item", itemData.GetItemName());
                }
            }
        }
        
        else if (task.taskData.target.StartsWith("Train"))
        {
            // Same Item/Inventory split as the Earn case, differing only in the localization key.
            if (task.taskData.target.EndsWith("Item"))
            {
                ProtoItem itemData      = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(task.taskData.targetModifier);
                if (itemData != null)
                {
                    taskDesc            = LocHelper.T2Goals("Task_ResourceUpdate_Train",
                        "count", task.Count.ToString(),
                        "item", itemData.GetItemNameToken(task.Count));
                }
            }
            else if (task.taskData.target.EndsWith("Inventory"))
            {
                ProtoItemInventory itemData = SVProtoDatabase.GetDataByTypeAndId<ProtoItemInventory>(task.taskData.targetModifier);
                if (itemData != null)
                {
                    taskDesc            = LocHelper.T2Goals("Task_ResourceUpdate_Train",
                        "count", task.Count.ToString(),
                        "item", itemData.GetItemName());
                }
            }
        }
        else if (task.taskData.target.StartsWith("Spend"))
        {
            // Same Item/Inventory split again, with the Spend key.
            if (task.taskData.target.EndsWith("Item"))
            {
                ProtoItem itemData      = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(task.taskData.targetModifier);
                if (itemData != null)
                {
                    taskDesc            = LocHelper.T2Goals("Task_ResourceUpdate_Spend",
                        "count", task.Count.ToString(),
                        "item", itemData.GetItemNameToken(task.Count));
                }
            }
            else if (task.taskData.target.EndsWith("Inventory"))
            {
                ProtoItemInventory itemData = SVProtoDatabase.GetDataByTypeAndId<ProtoItemInventory>(task.taskData.targetModifier);
                if (itemData != null)
                {
                    taskDesc            = LocHelper.T2Goals("Task_ResourceUpdate_Spend",
                        "count", task.Count.ToString(),
                        "item", itemData.GetItemName());
                }
            }
        }
        return taskDesc;
    }
    
    
    // Harvest and Fund
    private string GetFundOrHarvestText(GoalsTask task, string key)
    {
        // key is spliced into the string ids, so callers pass "Harvest" or "Fund". For example,
        // key "Fund" with target "Id" and a level-3 building gives "Task_Fund_ID_2" with level
        // "3", while level 1 gives "Task_Fund_ID".
        string taskDesc = null;
        if (task.taskData.target == "Id")
        {
            // An "Id" target must resolve as an upgradeable building; other building prototypes
            // return null here.
            ProtoUpgradeableBuilding buildingData = SVProtoDatabase.GetDataByTypeAndId<ProtoUpgradeableBuilding>(task.taskData.targetModifier);
            if (buildingData != null)
            {
                if (buildingData.level == 1)
                {
                    // The building name token is requested with 1 here, not task.Count.
                    taskDesc = LocHelper.T2Goals("Task_" + key + "_ID",
                        "building", buildingData.GetItemNameToken(1));
                }
                else
                {
                    taskDesc = LocHelper.T2Goals("Task_" + key + "_ID_2",
                        "building", buildingData.GetItemNameToken(1),
                        "level", buildingData.level.ToString());
                }
            }
        }
        else if (task.taskData.target == "Business")
        {
            // Category targets use fixed strings with no count or name argument.
            taskDesc = ZLoc.T2(GOALS_PKG_KEY, "Task_" + key + "_Business");
        }
        else if (task.taskData.target == "Decoration")
        {
            taskDesc = ZLoc.T2(GOALS_PKG_KEY, "Task_" + key + "_Decoration");
        }
        else if (task.taskData.target == "House")
        {
            taskDesc = ZLoc.T2(GOALS_PKG_KEY, "Task_" + key + "_House");
        }
        else if (task.taskData.target == "Item")
        {
            ProtoItem itemData = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(task.taskData.targetModifier);
            if (itemData != null)
            {
                // Unlike the "Id" case, the item name token is sized by task.Count.
                taskDesc = ZLoc.T2(GOALS_PKG_KEY, "Task_" + key + "_Item",
                    "item", itemData.GetItemNameToken(task.Count));
            }
        }
        return taskDesc;
    }
    
    // Establish Franchise
    private string GetCreateFranchiseText(GoalsTask task)
    {
        string taskDesc = null;
        // Only the count varies; the target and modifier are ignored for franchises.
        taskDesc        = ZLoc.T2(GOALS_PKG_KEY, "Task_Franchise",
            "count", task.Count);
        return taskDesc;
    }
    
    
    // HaveBuildings
    private string GetHaveBuildingText(GoalsTask task)
    {
        // "Id" targets name one specific building. "House", "Decoration" and "Business" share one
        // general key that differs only in the category token, sized by task.Count. Other targets
        // return null.
        string taskDesc = null;
        if (task.taskData.target == "Id")
        {
            taskDesc = GetHaveBuildingTextBasedOnBuildingLevel(task);
        }
        else if (task.taskData.target == "House")
        {
            taskDesc = LocHelper.T2Goals("Task_HaveBuilding_General",
                "count", task.Count,
                "buildingType", LocHelper.GetHouseToken(task.Count));
        }
        else if (task.taskData.target == "Decoration")
        {
            taskDesc = LocHelper.T2Goals("Task_HaveBuilding_General",
                "count", task.Count,
                "buildingType", LocHelper.GetDecorationToken(task.Count));
        }
        else if (task.taskData.target == "Business")
        {
            taskDesc = LocHelper.T2Goals("Task_HaveBuilding_General",
                "count", task.Count,
                "buildingType", LocHelper.GetBusinessToken(task.Count));
        }
        return taskDesc;
    }
    
    
    private string GetHaveBuildingTextBasedOnBuildingLevel(GoalsTask task)
    {
        string taskDesc = null;
        // Looked up as the base ProtoBuilding so that non-upgradeable buildings also resolve;
        // their level stays 0.
        ProtoBuilding buildingData = SVProtoDatabase.GetDataByTypeAndId<ProtoBuilding>(task.taskData.targetModifier);
        if (buildingData != null)
        {
            int desiredBuildingLevel = 0;
            if (buildingData is IProtoUpgradeable)
            {
                desiredBuildingLevel = (buildingData as IProtoUpgradeable).level;
            }
            int numNeeded = task.Count;
            // Calls the three-argument overload below, chosen by argument types, not the
            // task-based method of the same name.
            taskDesc = GetHaveBuildingText(buildingData.GetItemNameToken(numNeeded), desiredBuildingLevel, numNeeded);
        }
        return taskDesc;
    }
    

    private string GetHaveBuildingText(ILocalizerToken buildingToken, int desiredLevel, int numNeeded)
    {
        string taskDesc = null;

        // Levels 0 and 1 both use the plain wording. For example, an upgradeable prototype at
        // level 2 gives the Upgradeable key with level 2.
        if (desiredLevel <= 1)
        {
             taskDesc = LocHelper.T2Goals("Task_HaveBuilding_ID",
                 "count", numNeeded,
                 "building", buildingToken);
        }
        else
        {
             taskDesc = LocHelper.T2Goals("Task_HaveBuilding_Upgradeable",
                 "count", numNeeded,
                 "building", buildingToken,
                 "level", desiredLevel);
        }
        return taskDesc;
    }

    // UpgradeBuildings
    private string GetUpgradeBuildingText(GoalsTask task)
    {
        // Same target split as GetHaveBuildingText, but with upgrade keys.
        string taskDesc = null;
        if (task.taskData.target == "Id")
        {
            taskDesc = GetUpgradeTextBasedOnBuildingLevel(task);
        }
        else if (task.taskData.target == "House")
        {
            taskDesc = LocHelper.T2Goals("Task_UpgradeBuilding_General",
                "buildingType", LocHelper.GetHouseToken(task.Count),
                "count", task.Count);
        }
        else if (task.taskData.target == "Decoration")
        {
            taskDesc = LocHelper.T2Goals("Task_UpgradeBuilding_General",
                "buildingType", LocHelper.GetDecorationToken(task.Count),
                "count", task.Count);
        }
        else if (task.taskData.target == "Business")
        {
            taskDesc = LocHelper.T2Goals("Task_UpgradeBuilding_General",
                "buildingType", LocHelper.GetBusinessToken(task.Count),
                "count", task.Count);
        }
        return taskDesc;
    }

    private string GetUpgradeTextBasedOnBuildingLevel(GoalsTask task)
    {
        string taskDesc = null;
        // Only upgradeable prototypes get the upgrade wording.
        ProtoUpgradeableBuilding buildingData = SVProtoDatabase.GetDataByTypeAndId<ProtoUpgradeableBuilding>(task.taskData.targetModifier);
        if (buildingData != null)
        {
            // The text names the next level: a prototype at level 2 asks for an upgrade to level
            // 3.
            int desiredBuildingLevel = buildingData.level + 1;
            int numNeeded = task.Count;
            taskDesc = GetUpgradeBuildingText(buildingData.GetItemNameToken(numNeeded), desiredBuildingLevel, numNeeded);
        }
        else
        {
            // A modifier that is not upgradeable falls back to the have-building wording, which
            // also returns null if no building matches.
            taskDesc = GetHaveBuildingTextBasedOnBuildingLevel(task);
        }
        return taskDesc;
    }

    /// <summary>
    /// Uses the placeholder "buildingName" where the have-building strings use "building".
    /// </summary>
    private string GetUpgradeBuildingText(ILocalizerToken buildingToken, int desiredBuildingLevel, int numNeeded)
    {
         string taskDesc = LocHelper.T2Goals("Task_UpgradeBuilding_ID",
            "count", numNeeded,
            "buildingName", buildingToken,
            "level", desiredBuildingLevel);
        
        return taskDesc;
    }
    
    // Expand
    private string GetExpandText(GoalsTask task)
    {
        string taskDesc = null;
        // An empty target means any expansion. Otherwise the target is an expansion id resolved
        // through LandExpansionManager.Instance, and an unknown id returns null.
        if (string.IsNullOrEmpty(task.taskData.target))
        {
            taskDesc = ZLoc.T2(GOALS_PKG_KEY, "Task_Expand_Any");
        }
        else
        {
            ExpansionEntity expansion = LandExpansionManager.Instance.GetExpansionEntity(task.taskData.target);
            if (expansion != null)
            {
                // Reuses the expansion's own dialog headline, built from its LocalizationKey, from
                // the expansion package instead of a goals string.
                taskDesc = ZLoc.T2(ExpansionEntity.LOC_PACKAGE, "LandExpansion_" + expansion.LocalizationKey + "_dialog_headline");
            }
        }
        return taskDesc;
    }
    
    private string GetHaveExpansionText(GoalsTask task)
    {
        string taskDesc = null;
        if (string.IsNullOrEmpty(task.taskData.target))
        {
            // With no specific expansion, the text gives the count plus a "time_name" item token
            // sized by that count.
            var timeNameToken = LocHelper.TKItem("time_name", task.Count);
            taskDesc = LocHelper.T2Goals("Task_Expand_Have_Any",
                "count", task.Count,
                "item", timeNameToken);
        }
        else
        {
            ExpansionEntity expansion = LandExpansionManager.Instance.GetExpansionEntity(task.taskData.target);
            if (expansion != null)
            {
                // A named expansion shows the same headline as an Expand task for that expansion.
                taskDesc = ZLoc.T2(ExpansionEntity.LOC_PACKAGE, "LandExpansion_" + expansion.LocalizationKey + "_dialog_headline");
            }
        }
        return taskDesc;
    }
    
    private string GetCityProjectText(GoalsTask task)
    {
        // Exactly 1 uses the singular key; every other count, including 0, uses the plural key.
        if (task.Count == 1)
        {
            return LocHelper.T2Goals("Task_CityProject",
                    "count", task.Count);
        }
        else
        {
            return LocHelper.T2Goals("Task_CityProjects",
                "count", task.Count);
        }
    }

    // Place Road
    private string GetRoadPlacedText(GoalsTask task)
    {
        // The road name token is sized by the count so it can agree with the number of roads.
        var item = LocHelper.TKItem("Road_name", task.Count);
        var taskDesc = LocHelper.T2Goals("Task_RoadPlaced",
                "count", task.Count,
                "item", item);

        return taskDesc;
    }
    
    // Order Goods
    private string GetOrderGoodsText(GoalsTask task)
    {
        // The modifier must name an existing production option; its id and fictionName are read
        // without a null check.
        ProtoProductionOrderOption option = SVProtoDatabase.GetDataByTypeAndId<ProtoProductionOrderOption>(task.taskData.targetModifier);
        // The key depends on whether the option id contains "Farm", matched case-sensitively.
        string key = option.id.Contains("Farm") ? "Task_OrderGoods_Farm" : "Task_OrderGoods_Other";
        string str = task.Count.ToString();
        // The option's fictionName serves as the item key for the name token.
        var item = LocHelper.TKItem(option.fictionName, task.Count);
        string taskDesc = LocHelper.T2Goals(key,
            "count", str,
            "item", item);
        return taskDesc;
    }
    
    // Task: Collect Goods
    private string GetCollectGoodsText(GoalsTask task)
    {
        // Same production-option lookup as GetOrderGoodsText, but with a single key for every
        // option.
        ProtoProductionOrderOption option = SVProtoDatabase.GetDataByTypeAndId<ProtoProductionOrderOption>(task.taskData.targetModifier);
        string str = task.Count.ToString();
        var item = LocHelper.TKItem(option.fictionName, task.Count);
        string taskDesc = LocHelper.T2Goals("Task_CollectGoods",
            "count", str,
            "item", item);
        return taskDesc;
    }
    
    // TrainPro and CollectProduceDrops
    private string GetTrainProText(GoalsTask task)
    {
        // For HaveSpecialist tasks the modifier is an item id, and its name key is that id plus
        // "_name".
        string str          = task.Count.ToString();
        string itemId       = task.taskData.targetModifier;
        var    item         = LocHelper.TKItem(itemId + "_name", task.Count);
        
        // Determine if building is a craft or attraction
        string buildingId   = HarvestableBuilding.GetBuildingIdForItemDrop(itemId);
        // The specialist wording is used only when the item drops from an attraction or a craft
        // building. Otherwise the text falls through to the collect-goods key, the one
        // GetCollectGoodsText uses.
        if (buildingId != null)
        {
            var building = SVProtoDatabase.GetDataByTypeAndId<ProtoBuilding>(buildingId);
            if (building != null)
            {
                var att     = building as ProtoAttraction;
                var craft   = building as ProtoCraft;
                if (att != null || craft != null)
                {
                    return LocHelper.T2Goals("Task_HaveSpecialist",
                            "count", str,
                            "item", item);
                }
            }
        }
        
        // CollectProducts
        return LocHelper.T2Goals("Task_CollectGoods",
                "count", str,
                "item", item);
    }
    
    private string GetOpenText(GoalsTask task)
    {

        // Looked up as the base ProtoData, so any prototype type can be the opened target.
        string id = task.taskData.targetModifier;
        ProtoData data = SVProtoDatabase.GetDataByTypeAndId<ProtoData>(id);
        // The name token is requested with 1, since the text names a single opened item.
        ILocalizerToken item = data.GetItemNameToken(1);

        string taskDesc = LocHelper.T2Goals("Task_Open",
            "item", item);

        return taskDesc;
    }
    #endregion
}
