/*
 * Turns area-of-effect add and remove notifications from AreaOfEffectManager into building timer
 * events or granted-resource changes. Initialize subscribes and Cleanup unsubscribes the same
 * static handlers, so each Initialize should be paired with one Cleanup, because a second += adds
 * a duplicate handler. BUSINESS_TIMER and TRAINING_TIMER effects only raise a change event for the
 * matching building component. Every other type goes to AdjustItemAmounts, which acts only on
 * POPULATION. The three public Action fields are the hooks that listeners attach to.
 */
using UnityEngine;

public static class AreaOfEffectInventoryTracker
{
    public static System.Action<ResourceGranterBuilding> OnAreaOfEffectResourcesAdded;
    public static System.Action<HarvestableBuilding> OnAreaOfEffectHarvestTimerChanged;
    public static System.Action<ProductionBuilding> OnAreaOfEffectProductionTimerChanged;

    public static void Initialize()
    {
        AreaOfEffectManager.OnAreaOfEffectAddedToTarget += HandleAreaOfEffectAddedToTarget;
        AreaOfEffectManager.OnAreaOfEffectRemovedFromTarget += HandleAreaOfEffectRemovedFromTarget;
    }

    public static void Cleanup()
    {
        AreaOfEffectManager.OnAreaOfEffectAddedToTarget -= HandleAreaOfEffectAddedToTarget;
        AreaOfEffectManager.OnAreaOfEffectRemovedFromTarget -= HandleAreaOfEffectRemovedFromTarget;
    }

    private static void HandleAreaOfEffectAddedToTarget(AreaOfEffect areaOfEffect, SVObstruction obstruction)
    {
        // Adjust Timers callback
        if (areaOfEffect.aoeType == AreaOfEffectType.BUSINESS_TIMER)
        {
            // The early return keeps timer effects from reaching AdjustItemAmounts.
            AdjustHarvestTimerModifiers(obstruction);
            return;
        }
        
        // Adjust Timers callback
        if (areaOfEffect.aoeType == AreaOfEffectType.TRAINING_TIMER)
        {
            AdjustProductionTimerModifiers(obstruction);
            return;
        }

        AdjustItemAmounts(areaOfEffect, obstruction, true);
    }

    private static void HandleAreaOfEffectRemovedFromTarget(AreaOfEffect areaOfEffect, SVObstruction obstruction)
    {
        // Adjust Timers callback
        if (areaOfEffect.aoeType == AreaOfEffectType.BUSINESS_TIMER)
        {
            // Removal raises the same event as addition, so listeners receive no add or remove
            // flag.
            AdjustHarvestTimerModifiers(obstruction);
            return;
        }

        // Adjust Timers callback
        if (areaOfEffect.aoeType == AreaOfEffectType.TRAINING_TIMER)
        {
            AdjustProductionTimerModifiers(obstruction);
            return;
        }

        AdjustItemAmounts(areaOfEffect, obstruction, false);
    }

    public static void AdjustItemAmounts(AreaOfEffect areaOfEffect, SVObstruction obstruction, bool addEffect)
    {
        // Every type except POPULATION is ignored here, including types that
        // GetItemNameForAreaOfEffectType can map.
        if (areaOfEffect.aoeType != AreaOfEffectType.POPULATION)
        {
            return;
        }

        string itemName = GetItemNameForAreaOfEffectType(areaOfEffect.aoeType);

        // The cast truncates; for example, an effectiveness of 2.9 grants 2.
        int clientAmount = (int)areaOfEffect.effectiveness;
        int serverAmount = InventoryHelper.AmountOfItemCanAdd(itemName, clientAmount);

        // The fail message appears only when adding and the inventory reports a different amount
        // than was asked for.
        if (addEffect && clientAmount != serverAmount)
        {
            InventoryHelper.ShowHarvestFailMessage(itemName);
        }

        ResourceGranterBuilding resourceBuilding = obstruction.GetComponent<ResourceGranterBuilding>();
        if (resourceBuilding != null)
        {
            if (addEffect)
            {
                // The building is credited with the full clientAmount even when serverAmount is
                // smaller, and listeners are told only if serverAmount is above zero.
                resourceBuilding.AddGrantedResources(itemName, clientAmount);
                if(serverAmount > 0 && OnAreaOfEffectResourcesAdded != null)
                    OnAreaOfEffectResourcesAdded(resourceBuilding);
            }
            else
            {
                // Removal takes away clientAmount and shows no message.
                resourceBuilding.RemoveGrantedResources(itemName, clientAmount);
            }
        }

    }

    private static void AdjustHarvestTimerModifiers(SVObstruction obstruction)
    {
        HarvestableBuilding hb = obstruction.GetComponent<HarvestableBuilding>();
        // Nothing happens if the obstruction has no HarvestableBuilding or if no one is listening.
        if (hb != null && OnAreaOfEffectHarvestTimerChanged != null)
        {
            OnAreaOfEffectHarvestTimerChanged(hb);
        }
    }

    private static void AdjustProductionTimerModifiers(SVObstruction obstruction)
    {
        ProductionBuilding pb = obstruction.GetComponent<ProductionBuilding>();
        if (pb != null && OnAreaOfEffectProductionTimerChanged != null)
        {
            OnAreaOfEffectProductionTimerChanged(pb);
        }
    }

    /// <summary>
    /// Several types share an item; for example, RESIDENCE, BUSINESS_DECO and FRANCHISE_COINS all
    /// map to coins.
    /// </summary>
    public static string GetItemNameForAreaOfEffectType(AreaOfEffectType aoeType)
    {
        string itemName = null;

        switch (aoeType)
        {
            case AreaOfEffectType.POPULATION:
                itemName = "Population";
                break;

            case AreaOfEffectType.RESIDENCE:
            {
                itemName = InventoryHelper.COINS_ITEM_NAME;
                break;
            }
            case AreaOfEffectType.BUSINESS_DECO:
            {
                itemName = InventoryHelper.COINS_ITEM_NAME;
                break;
            }
            case AreaOfEffectType.FARM_GOODS:
            {
                itemName = InventoryHelper.GOODS_ITEM_NAME;
                break;
            }
            case AreaOfEffectType.TRUCK_GOODS:
            {
                itemName = InventoryHelper.GOODS_ITEM_NAME;
                break;
            }
            case AreaOfEffectType.BUSINESS_TIMER:
            {
                itemName = "Time";
                break;
            }
            case AreaOfEffectType.TRAINING_TIMER:
            {
                itemName = "Time";
                break;
            }
            case AreaOfEffectType.BUILDING_TIMER:
            {
                itemName = "Time";
                break;
            }
            case AreaOfEffectType.HEARTS:
            {
                itemName = "Hearts";
                break;
            }
            case AreaOfEffectType.FRANCHISE_COINS:
            {
                itemName = InventoryHelper.COINS_ITEM_NAME;
                break;
            }
            default:
            {
                // Unmapped types log an error and the method returns null, so callers must handle
                // null.
                Debug.LogError("Not implemented! This AoE Type doesn't have an item associated with it. aoeType=" + aoeType);
                break;
            }
        }

        return itemName;
    }
}
