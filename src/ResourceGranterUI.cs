using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A class to manage showing area-of-effect resource granters.
/// </summary>
public class ResourceGranterUI : MonoBehaviour
{

  [SerializeField]
  protected Transform _populationTooltipPrefab;

  private SVObstruction _currentObstruction;
  private GameObject _currentBuilding;
  private SVDataScript _dataScript;
  /// <summary>
  /// Holds at most one tooltip per target building. An entry is removed when its tooltip raises
  /// Destroyed.
  /// </summary>
  private Dictionary<GameObject, ProgressTooltip> _activeTooltips = new Dictionary<GameObject, ProgressTooltip>();

  #region Unity Methods

  /// <summary>
  /// Standard Unity Start method. Register to events.
  /// </summary>
  private void Start()
  {
    ActionBarController.ActionBarDialogOpened += HandleActionBarOpened;
    ActionBarController.ActionBarDialogClosed += HandleActionBarClosed;
    SVEngineNotifications.PlacementStarted += HandlePlacementStarted;
    SVEngineNotifications.EntityMoveIntoNewCell += HandleEntityMoveIntoNewCell;
    AreaOfEffectInventoryTracker.OnAreaOfEffectResourcesAdded += HandleAreaOfEffectResourcesAdded;
    AreaOfEffectManager.OnAreaOfEffectTargetAddedToSelection += HandleAreaOfEffectTargetAddedToSelection;
    AreaOfEffectManager.OnAreaOfEffectTargetRemovedFromSelection += HandleAreaOfEffectTargetRemovedFromSelection;
    SVEngineNotifications.PlacementDone += HandlePlacementDone;
    AreaOfEffectManager.OnAreaOfEffectPlacementDone += HandleAoEPlacementDone;
  }

  /// <summary>
  /// Standard Unity OnDestroy method. Unregister from events.
  /// </summary>
  private void OnDestroy()
  {
    ActionBarController.ActionBarDialogOpened -= HandleActionBarOpened;
    ActionBarController.ActionBarDialogClosed -= HandleActionBarClosed;
    SVEngineNotifications.PlacementStarted -= HandlePlacementStarted;
    SVEngineNotifications.EntityMoveIntoNewCell -= HandleEntityMoveIntoNewCell;
    AreaOfEffectInventoryTracker.OnAreaOfEffectResourcesAdded -= HandleAreaOfEffectResourcesAdded;
    AreaOfEffectManager.OnAreaOfEffectTargetAddedToSelection -= HandleAreaOfEffectTargetAddedToSelection;
    AreaOfEffectManager.OnAreaOfEffectTargetRemovedFromSelection -= HandleAreaOfEffectTargetRemovedFromSelection;
    SVEngineNotifications.PlacementDone -= HandlePlacementDone;
    AreaOfEffectManager.OnAreaOfEffectPlacementDone -= HandleAoEPlacementDone;
  }

  #endregion

  #region Event Handlers

  /// <summary>
  /// Event handler for an Action Bar opened event. Selects an Aoe source if building has one.
  /// </summary>
  /// <param name="source">The ActionBarController source.</param>
  /// <param name="actionBar">The ActionBar that was opened.</param>
  public void HandleActionBarOpened(ActionBarController source, ActionBar actionBar)
  {
    SelectAoeSource(source.Target);
  }

  /// <summary>
  /// Event handler for an Action Bar closed event. Unselects an Aoe source if previously selected.
  /// </summary>
  /// <param name="source">The ActionBarController source.</param>
  /// <param name="actionBar">The ActionBar that was closed.</param>
  public void HandleActionBarClosed(ActionBarController source, ActionBar actionBar)
  {
    // Closing the action bar takes the placement-done path, which clears the selection and closes
    // all tooltips.
    HandlePlacementDone(source.Target, true);
  }

  /// <summary>
  /// Event handler for an item placement started event. Selects an Aoe source if building has one.
  /// </summary>
  /// <param name="movedItem">The item that is being placed.</param>
  private void HandlePlacementStarted(GameObject movedItem)
  {
    SelectAoeSource(movedItem);
  }

  /// <summary>
  /// _dataScript is overwritten for every item. For items that are not houses or decorations, the
  /// previous obstruction and building stay selected.
  /// </summary>
  private void SelectAoeSource(GameObject movedItem)
  {
    _dataScript = movedItem.GetComponent<SVDataScript>();

    if (_dataScript != null && (_dataScript.Data is ProtoHouse || _dataScript.Data is ProtoDecoration))
    {
      SVObstruction obstruction = movedItem.GetComponent<SVObstruction>();

      _currentObstruction = obstruction;

      if (_currentObstruction != null)
      {
        _currentBuilding = _currentObstruction.gameObject;
      }
    }
  }

  private void UnselectAoeSource()
  {
    _currentBuilding = null;

    // Loops over a copy because HandleTooltipDestroyed removes dictionary entries, which would
    // break enumeration if it ran during the loop.
    List<ProgressTooltip> tooltips = new List<ProgressTooltip>(_activeTooltips.Values);
    for (int i = 0; i < tooltips.Count; i++)
    {
      ProgressTooltip tooltip = tooltips[i];
      if (tooltip != null)
      {
        tooltip.CloseIfNotClosing();
      }
    }
  }

  /// <summary>
  /// Event handler for an item moving into a new cell event. Closes any active tooltips if the item moves.
  /// </summary>
  /// <param name="movedItem">The item that was moved.</param>
  /// <param name="oldPosition">The old position of the item that was moved.</param>
  private void HandleEntityMoveIntoNewCell(GameObject movedItem, Vector3 oldPosition)
  {
    // Any entity moving to a new cell closes only the selected building's tooltip, whichever item
    // moved.
    if (_currentBuilding != null &&
        _activeTooltips.ContainsKey(_currentBuilding))
    {
      _activeTooltips[_currentBuilding].CloseIfNotClosing(true);
    }
  }

  /// <summary>
  /// Event handler for an AoE resources added event. Completes an Aoe tooltip if the tooltip exists.
  /// </summary>
  /// <param name="resourceGranterBuilding">The building that was AoE targeted.</param>
  private void HandleAreaOfEffectResourcesAdded(ResourceGranterBuilding resourceGranterBuilding)
  {
    if (resourceGranterBuilding != null &&
        _activeTooltips.ContainsKey(resourceGranterBuilding.gameObject))
    {
      _activeTooltips[resourceGranterBuilding.gameObject].Complete();
    }
  }

  /// <summary>
  /// Event handler for an AoE target added event. Determines if conditions are met to create a tooltip.
  /// </summary>
  /// <param name="areaOfEffect">The AoE source.</param>
  /// <param name="obstruction">The building that has been added.</param>
  /// <param name="addTarget">True if the target is adding, false otherwise.</param>
  private void HandleAreaOfEffectTargetAddedToSelection(AreaOfEffect areaOfEffect, SVObstruction obstruction, bool addTarget)
  {
    // Unknown and RESIDENCE effects never produce tooltips, and the target must also pass the
    // eligibility check.
    if (areaOfEffect.aoeType != AreaOfEffectType.Unknown &&
        areaOfEffect.aoeType != AreaOfEffectType.RESIDENCE &&
        AreaOfEffectManager.IsAreaOfEffectEligible(obstruction, true, areaOfEffect))
    {
      // addTarget is passed as modifyCurrentAmount, not as addEffect. Adds always count as adding,
      // and a false addTarget only leaves effectiveness out of the shown amount.
      AddChangeTooltip(areaOfEffect, obstruction, true, addTarget);
    }
  }

  /// <summary>
  /// Event handler for an AoE target removed event. Determines if conditions are met to create a tooltip.
  /// </summary>
  /// <param name="areaOfEffect">The AoE source.</param>
  /// <param name="obstruction">The building that has been added.</param>
  private void HandleAreaOfEffectTargetRemovedFromSelection(AreaOfEffect areaOfEffect, SVObstruction obstruction)
  {
    if (areaOfEffect.aoeType != AreaOfEffectType.Unknown &&
        areaOfEffect.aoeType != AreaOfEffectType.RESIDENCE &&
        AreaOfEffectManager.IsAreaOfEffectEligible(obstruction, true, areaOfEffect))
    {
      // Removal passes addEffect false, so the tooltip is destroyed after playing once.
      AddChangeTooltip(areaOfEffect, obstruction, false);
    }
  }

  /// <summary>
  /// Event handler for a placement done event for the placing building. Unselects an Aoe source if one is selected.
  /// </summary>
  private void HandlePlacementDone(GameObject item, bool result)
  {
    UnselectAoeSource();
  }

  /// <summary>
  /// Event handler for an AoE placement done event for the source building. Unselects an Aoe source if one is selected.
  /// </summary>
  private void HandleAoEPlacementDone(SVObstruction obstruction)
  {
    UnselectAoeSource();
  }

  /// <summary>
  /// Event handler for an AoE resources added event, which comes from directly adding resources.
  /// This handler determines if a tooltip should created.
  /// </summary>
  /// <param name="resourceGranterBuilding">The building that resources were added to.</param>
  /// <param name="itemName">The item that the resources are.</param>
  /// <param name="addedAmount">The amount that was added.</param>
  private void HandleResourcesAdded(ResourceGranterBuilding resourceGranterBuilding, string itemName, int addedAmount)
  {
    int maxAmount = resourceGranterBuilding.GetMaxItemCount(itemName);
    if (maxAmount > 0)
    {
      AddTooltip(resourceGranterBuilding.gameObject, addedAmount, resourceGranterBuilding.GetItemCount(itemName), resourceGranterBuilding.GetMaxItemCount(itemName), true, true, itemName);
    }
  }

  /// <summary>
  /// Event handler for a tooltip destroyed event. Removes tooltip from list.
  /// </summary>
  /// <param name="obj">The instance that is being removed.</param>
  private void HandleTooltipDestroyed(GameObject obj)
  {
    _activeTooltips.Remove(obj);
  }

  #endregion

  #region Private Methods

  /// <summary>
  /// Adds or changes a tooltip. This function finds out the parameters for creating a tooltip for AoE.
  /// </summary>
  /// <param name="areaOfEffect">The AoE source.</param>
  /// <param name="obstruction">The targeted building.</param>
  /// <param name="addEffect">True if the tooltip is change is adding, false for removing.</param>
  /// <param name="modifyCurrentAmount">True if the current amount should include the change.</param>
  private void AddChangeTooltip(AreaOfEffect areaOfEffect, SVObstruction obstruction, bool addEffect, bool modifyCurrentAmount = true)
  {
    // There are two paths. Targets with no ResourceGranterBuilding, or whose data is a business,
    // show percentage values. Other targets show stored amounts against their max.
    string resourceKey = AreaOfEffectInventoryTracker.GetItemNameForAreaOfEffectType(areaOfEffect.aoeType);
    int resourceAmount = GetAoeTooltipValue(areaOfEffect, obstruction, modifyCurrentAmount);

    ResourceGranterBuilding resourceGranterBuilding = obstruction.GetComponent<ResourceGranterBuilding>();

    // This is a check for whether or not we're highlighted in the world for AOE business boost
    if (resourceGranterBuilding == null || 
      (resourceGranterBuilding != null && resourceGranterBuilding.GetComponent<SVDataScript>() != null && resourceGranterBuilding.GetComponent<SVDataScript>().Data is ProtoBusiness))
    {
      // This allows the AoE resource tooltip logic to proceed for businesses since this is a system based on given AOE amounts rather than max-storage values in the GranterBuildings
      SVDataScript dataScript = obstruction.gameObject.GetComponent<SVDataScript>();
      ProtoData dataInfo = dataScript != null ? dataScript.Data : null;
      
      // These become the tooltip's change, current and max values in that order. Outside
      // BUSINESS_DECO the max stays 0.
      int tooltipCeilValue = resourceAmount; 
      int tooltipAmount = tooltipCeilValue;
      int ocueBonus = 0;

      if (areaOfEffect.aoeType == AreaOfEffectType.BUSINESS_DECO)
      {
        if (dataInfo != null && dataInfo is IProtoHarvestableCapped)
        {
          IProtoHarvestableCapped capProto = dataInfo as IProtoHarvestableCapped;

          if (capProto.harvestLootMax != null && capProto.harvestLootMax.Length > 0)
          {
            // Only the first loot entry is read, and harvestLoot is assumed to have an entry
            // whenever harvestLootMax does. The shown current is the loot percent, capped by
            // resourceAmount.
            tooltipCeilValue = (int)areaOfEffect.effectiveness;

            float maxLootAmount = capProto.harvestLootMax[0];
            float currentLoot = capProto.harvestLoot[0].amount;

            ocueBonus = ResourceGranterBuilding.GetPercent(currentLoot, maxLootAmount);
            tooltipAmount = Mathf.Min(ocueBonus, Mathf.CeilToInt(resourceAmount));
          }
        }
      }
      else if (areaOfEffect.aoeType == AreaOfEffectType.BUSINESS_TIMER)
      {
        HarvestableBuilding harvestableBuilding = obstruction.GetComponent<HarvestableBuilding>();
        if (harvestableBuilding != null)
        {
          tooltipAmount = (int)harvestableBuilding.HarvestTimeBoostModifier * -1;
        }

        // The cast applies before the negation, so an effectiveness of 20.7 shows as -20.
        tooltipCeilValue = (int)areaOfEffect.effectiveness * -1; // percentage reduction
      }
      else if (areaOfEffect.aoeType == AreaOfEffectType.TRAINING_TIMER)
      {
        tooltipCeilValue = (int)areaOfEffect.effectiveness * -1; // percentage reduction
      }

      // Removed effects play once and are destroyed, while added effects keep looping. The tooltip
      // always animates as potential here.
      AddTooltip(obstruction.gameObject, tooltipCeilValue, tooltipAmount, ocueBonus, !addEffect, false, resourceKey);
      return;
    }

    float baseAmount = resourceGranterBuilding.GetBaseItemCount(resourceKey);

    int changeAmount = resourceAmount;

    if (ShouldCheckCap(areaOfEffect))
    {
      changeAmount = addEffect ? resourceGranterBuilding.GetAmountCanAdd(resourceKey, changeAmount) : -resourceGranterBuilding.GetAmountCanAdd(resourceKey, changeAmount);
    }

    float currentAmount = resourceGranterBuilding.GetItemCount(resourceKey);
    float maxAmount = resourceGranterBuilding.GetMaxItemCount(resourceKey);
    if (areaOfEffect.aoeType == AreaOfEffectType.POPULATION)
    {
      // For population, current is the building's percent bonus and max is base as a percentage.
      // Current is clamped so it never shows above max.
      currentAmount = resourceGranterBuilding.GetPercentBonus("Population");

      if (modifyCurrentAmount)
      {
        currentAmount += changeAmount;
      }

      maxAmount = ResourceGranterBuilding.GetPercent(baseAmount, maxAmount);
      currentAmount = Mathf.Min(currentAmount, maxAmount);
      AddTooltip(obstruction.gameObject, Mathf.CeilToInt(changeAmount), Mathf.CeilToInt(currentAmount), Mathf.CeilToInt(maxAmount), !addEffect, false, resourceKey);
    }
    else
    {
      if (modifyCurrentAmount)
      {
        currentAmount += changeAmount;
      }

      AddTooltip(obstruction.gameObject, Mathf.CeilToInt(changeAmount), Mathf.CeilToInt(currentAmount), Mathf.CeilToInt(maxAmount), !addEffect, false, resourceKey);
    }
  }

  private bool ShouldCheckCap(AreaOfEffect aoe)
  {
    return false;
  }

  /// <summary>
  /// Adds a tooltip or changes one if a tooltip already exists for this object.
  /// </summary>
  /// <param name="changeAmount">The amount to change the tooltip by.</param>
  /// <param name="setProgress">True if the tooltip should animate from zero to the final "current" amount. False if the tooltip should animate from the "current" to "current plus change" amounts.</param>
  private void AddTooltip(GameObject obj, int changeAmount, int currentAmount, int maxAmount, bool destroyAfterTween, bool setProgress, string resource = null)
  {
    // A second call for the same object updates the existing tooltip in place instead of stacking
    // a new one.
    if (!_activeTooltips.ContainsKey(obj))
    {
      ProgressTooltip newTooltip = CreateNewTooltip(obj, changeAmount, currentAmount, maxAmount, destroyAfterTween, setProgress, resource);
      _activeTooltips.Add(obj, newTooltip);
    }
    else
    {
      // We already have a tooltip showing. Change the values of this tooltip.
      if (setProgress)
      {
        _activeTooltips[obj].SetProgress(changeAmount, currentAmount, maxAmount);
      }
      else
      {
        _activeTooltips[obj].SetPotential(changeAmount, currentAmount, maxAmount, destroyAfterTween);
      }
    }
  }

  /// <summary>
  /// Create a new tooltip for a resource. Copies the prefab, sets up the values, and plays it.
  /// </summary>
  /// <param name="obj">The object to hold the resources.</param>
  /// <param name="changeAmount">The amount that will change.</param>
  /// <param name="currentAmount">The current amount that this object has.</param>
  /// <param name="maxAmount">The max amount that this object can hold.</param>
  /// <param name="destroyAfterTween">True if this tooltip should be destroyed after playing once, false if it should remain looping forever.</param>
  /// <param name="setProgress">True if the tooltip should animate from zero to the final "current" amount. False if the tooltip should animate from the "current" to "current plus change" amounts.</param>
  /// <param name="resource">The resource that is being shown.</param>
  /// <returns>The new tooltip.</returns>
  private ProgressTooltip CreateNewTooltip(GameObject obj, int changeAmount, int currentAmount, int maxAmount, bool destroyAfterTween, bool setProgress, string resource)
  {
    GameObject tooltipGameObject = NGUITools.AddChild(SVUIManager.Instance.Root.gameObject, _populationTooltipPrefab.gameObject);
    // Placed at the target's screen position first, then kept following the target.
    tooltipGameObject.transform.localPosition = UIHelper.WorldToScreenPoint(obj.transform.position);

    ProgressTooltip tooltip = tooltipGameObject.GetComponent<ProgressTooltip>();
    tooltip.SetFollowTarget(obj.transform);

    // Resources other than coins, goods and "Time" keep the prefab's sprite.
    if (resource == InventoryHelper.COINS_ITEM_NAME)
    {
      tooltip.sprite.spriteName = "icon_coin";
    }
    else if (resource == InventoryHelper.GOODS_ITEM_NAME)
    {
      tooltip.sprite.spriteName = "HUD_icon_goods_u1";
    }
    else if (resource == "Time")
    {
      tooltip.sprite.spriteName = "icon_clock";
    }

    if (setProgress)
    {
      tooltip.SetProgress(changeAmount, currentAmount, maxAmount);
    }
    else
    {
      tooltip.SetPotential(changeAmount, currentAmount, maxAmount, destroyAfterTween);
    }

    // Captures obj so the matching dictionary entry is removed when this tooltip goes away.
    tooltip.Destroyed += (() => HandleTooltipDestroyed(obj));

    return tooltip;
  }

  /// <summary>
  /// Gets the amount that a tooltip should show for the value.
  /// </summary>
  /// <param name="aoe">The AoE source.</param>
  /// <param name="obstruction">The building.</param>
  /// <param name="modifyCurrentAmount">True if amount should apply the current bonus on top of the effectiveness.</param>
  /// <returns>The amount to show for the tooltip.</returns>
  private int GetAoeTooltipValue(AreaOfEffect aoe, SVObstruction obstruction, bool modifyCurrentAmount = true)
  {
    // Only BUSINESS_DECO uses the flag. With effectiveness 4.2 and a target bonus of 10.1 it
    // returns 5 + 11 = 16, or 11 when the flag is false. Other types always return the rounded-up
    // effectiveness.
    int effectiveness = modifyCurrentAmount ? Mathf.CeilToInt(aoe.effectiveness) : 0;

    switch (aoe.aoeType)
    {
      case AreaOfEffectType.BUSINESS_DECO:
        int percentBonus = Mathf.CeilToInt(AreaOfEffectManager.GetTargetBonus(aoe.aoeType, obstruction));

        return (effectiveness + percentBonus);
      default:
        return Mathf.CeilToInt(aoe.effectiveness);
    }
  }

  #endregion
}
