/*
 * Starts a given production order on a building and leaves it collectible, making room first if
 * needed. OnStart tries to start the order. When the building is out of slots, it grants hard
 * currency matching the first in-progress order's remaining time and rushes that order.
 * CheckOrderStatus then runs at the end of the frame. On success it moves the matching completed
 * order to the front and clears inventory space. On failure it harvests the oldest completed
 * order, starts the order again and runs itself again as started.
 */
using UnityEngine;
using System.Collections;
using SVSpaceDLL;
using System.Collections.Generic;

public class SEStartProductionOrder : SVSequenceEffect
{

    /// <summary>
    /// Proto id of a ProtoProductionOrderOption. Validation fails if it does not resolve.
    /// </summary>
    [SerializeField, ProtoIdReference(typeof(ProtoProductionOrderOption))] protected string _goodsOrderId;
    [SerializeField, Tooltip("Finder to get the game object the ProductionBuilding component is on")] protected GameObjectFinder _productionBuildingFinder;
    protected override void OnValidateTask()
    {
        //Make sure we can get a game object to look for a ProductionBuilding component on
        if (!_productionBuildingFinder.ValidateFinder())
        {
            Fail("No production building finder is specified!");
            return;
        }

        ProtoProductionOrderOption optionData = SVProtoDatabase.GetDataByTypeAndId<ProtoProductionOrderOption>(_goodsOrderId);
        if (optionData == null)
        {
            Fail("Invalid goods order id!");
            return;
        }
    }

    protected override void OnStart()
    {
        //Find our building
        GameObject foundGO = null;
        if (!_productionBuildingFinder.TryGetTarget(out foundGO))
        {
            Fail("Couldn't find the game object specified by the finder!");
            return;
        }

        ProductionBuilding productionBuilding = foundGO.GetComponent<ProductionBuilding>();
        if (productionBuilding == null)
        {
            Fail("The found building " + foundGO.name + " doesn't have a ProductionBuilding component on it!");
            return;
        }

        ProtoProductionOrderOption data = SVProtoDatabase.GetDataByTypeAndId<ProtoProductionOrderOption>(_goodsOrderId);

        ProductionOrderErrorType orderError = ProductionOrderErrorType.NO_ERROR;
        productionBuilding.StartProductionOrder(data, out orderError);
        // This is recorded before any rush, so an OUT_OF_SLOTS result is still passed on as not
        // started after the rush below.
        bool sucessful = orderError == ProductionOrderErrorType.NO_ERROR;

        if (orderError == ProductionOrderErrorType.OUT_OF_SLOTS && productionBuilding.NumberOfInprogressOrders > 0)
        {
            ProductionBuildingOrder prodOrder = productionBuilding.GetInProgressOrders()[0];
            // The currency added is GetHCCostForTime of the order's remaining time, truncated to
            // an int. It is added just before that same order is rushed.
            int cost = HardCurrencyHelper.GetHCCostForTime((int)prodOrder.RemainingTime, false);
            HardCurrencyHelper.AddHC(cost, "FTUEStartOrder");
            productionBuilding.RushProductionOrder(prodOrder, out orderError);
        }

        StartCoroutine(CheckOrderStatus(sucessful, data, productionBuilding));
    }

    private IEnumerator CheckOrderStatus(bool started, ProtoProductionOrderOption data, ProductionBuilding prodBuilding)
    {
        // Completed orders are read only at the end of the frame, after the work started in
        // OnStart.
        yield return new WaitForEndOfFrame();
        
        if (started)
        {
            List<ProductionBuildingOrder> completedOrders = prodBuilding.GetCompletedOrders();

            // Find our now rushed order and insert it at the front of the completed orders list to be sure we grab it
            // for tapping;
            for (int i = 1; i < completedOrders.Count; i++)
            {
                // The comparison is by reference, so only the same proto object counts as a match.
                if ((object)completedOrders[i].Data == (object)data)
                {
                    completedOrders.Insert(0, completedOrders[i]);
                    completedOrders.RemoveAt(i + 1);
                    break;
                }
            }

            // guarantee we can manually collect the items
            EnsureCanCollect(data);

            Finish();
        }
        else
        {
            // Reached when the first start failed, including the out-of-slots case after a rush.
            // The oldest completed order is harvested to free a slot.
            List<ProductionBuildingOrder> completedOrders = prodBuilding.GetCompletedOrders();
            ProductionBuildingOrder oldestOrder = completedOrders[0];

            // guarantee we can manually collect the items
            EnsureCanCollect(oldestOrder.Data);
            
            ProductionOrderErrorType oType = ProductionOrderErrorType.NO_ERROR;
            prodBuilding.HarvestCompletedOrder(oldestOrder, out oType);

            if (oType != ProductionOrderErrorType.NO_ERROR)
            {
                Fail("Couldn't harvest a completed order to make space for the sequence order! Error : " + oType + " !");
                yield break;
            }


            prodBuilding.StartProductionOrder(data, out oType);
            if (oType != ProductionOrderErrorType.NO_ERROR)
            {
                Fail("Fatal Error attempting to start production order " + data.id + " !");
            }
            else
            {
                // Recursively check completion.
                StartCoroutine(CheckOrderStatus( true, data, prodBuilding));
            }
        }
    }

    /// <summary>
    /// Makes room for the full amount of the order's first reward. Example: a reward of 5 with room
    /// for 3 removes 2 of that item. When the room equals the amount, nothing is removed.
    /// </summary>
    private void EnsureCanCollect(ProtoProductionOrderOption data)
    {
        ProtoItemAmount orderOutput = data.investment.rewards[0];
        int space = InventoryHelper.AmountOfItemCanAdd(orderOutput);
        if (space != orderOutput.amount)
        {
            int amountToRemove = orderOutput.amount - space;
            InventoryHelper.RemoveItem(orderOutput.item, amountToRemove, "FTUEEnsureSpace", HudResourceUpdateActionType.Instant, string.Empty, null);
        }
    }
}
