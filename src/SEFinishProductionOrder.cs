/*
 * Instantly completes every in-progress order of a production building and finishes in the same
 * call. The target object comes from a finder and must carry a ProductionBuilding. Each order
 * returned by GetInProgressOrders is rushed, then the building's pick state is refreshed.
 */
using UnityEngine;
using System.Collections.Generic;
using SVSpaceDLL;

public class SEFinishProductionOrder : SVSequenceEffect {

    [SerializeField,Tooltip("Finder to get the game object the ProductionBuilding component is on")] protected GameObjectFinder _productionBuildingFinder;

    protected override void OnValidateTask()
    {
        //Make sure we can get a game object to look for a ProductionBuilding component on
        if (!_productionBuildingFinder.ValidateFinder())
        {
            Fail("No production building finder is specified!");
            return;
        }
    }

    protected override void OnStart()
    {
        GameObject targetObject = null;
        if (!_productionBuildingFinder.TryGetTarget(out targetObject))
        {
            Fail("Couldn't find the game object specified by the finder!");
            return;
        }
        
        ProductionBuilding prodBuilding = targetObject.GetComponent<ProductionBuilding>();
        if (prodBuilding == null)
        {
            Fail("The found building " + targetObject.name + " doesn't have a ProductionBuilding component on it!");
            return;
        }

        List<ProductionBuildingOrder> inprogressOrders = prodBuilding.GetInProgressOrders();

        // Finish the orders using free time rush;
        for(int i = 0, count = inprogressOrders.Count; i < count; i++)
        {
            inprogressOrders[i].Rush();
        }
        // This runs after all the rushes, so the pick state sees every order already finished.
        prodBuilding.UpdatePickState();

        Finish();

    }
}
