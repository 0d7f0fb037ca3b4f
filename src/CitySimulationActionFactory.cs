/*
 * Turns candidate moves found by the simulation into action objects and queues each one on the
 * manager given to the constructor. Every Create method builds one action from its arguments and
 * passes it to StorePotentialAction. The exception is CreateUpgradeAction, which queues nothing
 * while the manager's upgradeBuildings flag is false. CreateBuildAction is the only method that
 * decides anything: it picks an ActionType and a PlacementStyle from the market group name. It
 * reads the placement styles from the CitySimulationManager singleton, not the stored manager. The
 * factory keeps no state beyond that reference, so its methods can be called in any order.
 */
using UnityEngine;

/// <summary>
/// A class for holding methods that create CitySimulationActionXXX objects and
/// add them to the simulator's potentialActions container.
/// </summary>
public class CitySimulationActionFactory
{
    #region members --------------------------------------------------------------------
    
    // Members
    private CitySimulationManager _simManager = null;
    #endregion
    #region construction ---------------------------------------------------------------
    /// <summary>
    /// The constructor takes in a reference to the parent simulationManager.
    /// </summary>
    /// <param name="simManager">Manager that is the parent of the scripts that call the action </param>
    public CitySimulationActionFactory(CitySimulationManager simManager)
    {
        // Every Create method stores its action through this reference, so it must be non-null
        // before any of them is called, or each call throws at StorePotentialAction.
        _simManager = simManager;
    }
    #endregion
    #region Public Methods -------------------------------------------------------------

    /// <summary>
    /// Queues a coin-harvest action for the entity as given; the factory itself makes no check on
    /// the entity before queuing.
    /// </summary>
    public void CreateHarvestCoinsAction(ISimulationEntity iEntity)
    {
        CitySimulationActionHarvestCoins bestAction = new CitySimulationActionHarvestCoins(iEntity);
        _simManager.StorePotentialAction(bestAction);
    }

    public void CreateHarvestSpecialistsAction(ISimulationEntity iEntity)
    {
        CitySimulationActionHarvestSpecialists bestAction = new CitySimulationActionHarvestSpecialists(iEntity);
        _simManager.StorePotentialAction(bestAction);
    }

    public void CreateHarvestGoodsAction(ISimulationEntity iEntity)
    {
        CitySimulationActionHarvestGoods bestAction = new CitySimulationActionHarvestGoods(iEntity);
        _simManager.StorePotentialAction(bestAction);
    }

    /// <summary>
    /// franchiseFunded is passed unchanged to the supply action, and despite the plural name, each
    /// call queues a single action.
    /// </summary>
    public void CreateFundActions(FundableBuilding iEntity, bool franchiseFunded)
    {
        CitySimulationActionSupply bestAction = new CitySimulationActionSupply(iEntity, franchiseFunded);
        _simManager.StorePotentialAction(bestAction);
    }

    /// <summary>
    /// Picks the action type and placement from marketInfo.groupName by exact, case-sensitive
    /// comparison. A name not listed, such as "House" with a capital letter, keeps
    /// ActionType.Invalid and PlacementStyle.First.
    /// </summary>
    public void CreateBuildAction(IProtoMarketInfo marketInfo)
    {
        // Give some help to the simulation
        ActionType actionType = ActionType.Invalid;
        // First is the fallback; it stays in effect for franchise, production, storage, attraction
        // and civic, which set no style of their own.
        PlacementStyle placementStyle = PlacementStyle.First;

        switch (marketInfo.groupName)
        {
            case "house": 
                actionType = ActionType.BuyHouse;
                // Styles are read from the singleton at the moment the action is built, so they
                // follow whatever the automator last wrote into these fields when a test was
                // applied.
                placementStyle = CitySimulationManager.Instance.housePlacementStyle;
                break;
            case "business":
                actionType = ActionType.BuyBusiness;
                placementStyle = CitySimulationManager.Instance.businessPlacementStyle;
                break;
            case "decoration":
                actionType = ActionType.BuyDecoration;
                placementStyle = CitySimulationManager.Instance.decoPlacementStyle;
                break;
            case "franchise":
                // don't assign a placement style here, because it isn't used.
                actionType = ActionType.BuyFranchise; 
                break;
            // "building" yields BuyFranchise, the same type as "franchise", but unlike "franchise"
            // it also takes businessPlacementStyle.
            case "building":
                actionType = ActionType.BuyFranchise;
                placementStyle = CitySimulationManager.Instance.businessPlacementStyle;
                break;
            case "production":
                // don't assign a placement style here, because it isn't used.
                actionType = ActionType.BuyProduction; 
                break;
            case "storage":
                // don't assign a placement style here, because it isn't used.
                actionType = ActionType.BuyStorage; 
                break;
            case "attraction":
                // don't assign a placement style here, because it isn't used.
                actionType = ActionType.BuyAttraction; 
                break;
            case "civic":
                // don't assign a placement style here, because it isn't used.
                actionType = ActionType.BuyCivic; 
                break;
        }

        // The action is built and stored even when no case matched and actionType is still
        // Invalid.
        CitySimulationActionBuild buildAction = new CitySimulationActionBuild(marketInfo, actionType, placementStyle);
        _simManager.StorePotentialAction(buildAction);
    }

    public void CreateExpansionAction(ExpansionEntity entity)
    {
        CitySimulationActionBuyExpansion action = new CitySimulationActionBuyExpansion(entity);
        _simManager.StorePotentialAction(action);
    }

    /// <summary>
    /// Targets a raw GameObject rather than an ISimulationEntity, like
    /// CreateBuildFranchiseBusinessAction below.
    /// </summary>
    public void CreateScrapAction(GameObject targetObj)
    {
        CitySimulationActionScrapHouse bestAction = new CitySimulationActionScrapHouse(targetObj);
        _simManager.StorePotentialAction(bestAction);
    }

    public void CreateUpgradeAction(ISimulationEntity iEntity)
    {
        // The flag is checked when the action would be created; when it is false the call returns
        // without queuing anything.
        if(_simManager.upgradeBuildings == true)
        {
            CitySimulationActionUpgradeBuilding bestAction = new CitySimulationActionUpgradeBuilding(iEntity);
            _simManager.StorePotentialAction(bestAction);
        }
    }


    /// <summary>
    /// Craft and order-production actions take the same building and order option and differ only
    /// in the action class queued.
    /// </summary>
    public void CreateCraftSpecialistsAction(ProductionBuilding productionComponent, ProtoProductionOrderOption orderType)
    {
        CitySimulationActionCraftSpecialists craftAction = new CitySimulationActionCraftSpecialists(productionComponent, orderType);
        _simManager.StorePotentialAction(craftAction);
    }

    public void CreateOrderProductionAction(ProductionBuilding productionComponent, ProtoProductionOrderOption orderType)
    {
        CitySimulationActionOrderProduction orderAction = new CitySimulationActionOrderProduction(productionComponent, orderType);
        _simManager.StorePotentialAction(orderAction);
    }

    public void CreateUpgradeSpecialistInventoryAction(ProtoInventoryUpgrade protoToUpgrade)
    {
        CitySimulationActionUpgradeSpecialistStorage upgradeSpecialistStorageAction = new CitySimulationActionUpgradeSpecialistStorage(protoToUpgrade);
        _simManager.StorePotentialAction(upgradeSpecialistStorageAction);
    }

    public void CreateCompleteConstructionAction(ConstructableBuilding building)
    {
        CitySimulationActionCompleteConstruction completeConstructionAction = new CitySimulationActionCompleteConstruction(building);
        _simManager.StorePotentialAction(completeConstructionAction);
    }

    public void CreateStartCityProjectAction(CityProject project)
    {
        CitySimulationActionStartCityProject startAction = new CitySimulationActionStartCityProject(project);
        _simManager.StorePotentialAction(startAction);
    }

    /// <summary>
    /// Takes no target, so each call builds a fresh targetless action and hands it on, as
    /// CreateCollectJobBoardAction does.
    /// </summary>
    public void CreateVisitFriendsAction()
    {
        CitySimulationActionVisitFriends visitFriendsAction = new CitySimulationActionVisitFriends();
        _simManager.StorePotentialAction(visitFriendsAction);
    }

    public void CreateBuildFranchiseBusinessAction(GameObject target)
    {
        CitySimulationActionBuildFranchiseBusiness buildFranchiseAction = new CitySimulationActionBuildFranchiseBusiness(target);
        _simManager.StorePotentialAction(buildFranchiseAction);
    }

    /// <summary>
    /// The festival-grounds and festival-order methods all target an ISimulationEntity and queue
    /// one action each.
    /// </summary>
    public void CreateRepairFestivalGroundsAction(ISimulationEntity target)
    {
        CitySimulationActionRepairFestivalGrounds repairFestivalAction = new CitySimulationActionRepairFestivalGrounds(target);
        _simManager.StorePotentialAction(repairFestivalAction);
    }

    public void CreateCompleteFestivalGroundsAction(ISimulationEntity target)
    {
        CitySimulationActionCompleteFestivalGrounds completeFestivalAction = new CitySimulationActionCompleteFestivalGrounds(target);
        _simManager.StorePotentialAction(completeFestivalAction);
    }

    public void CreateCompleteFestivalOrderAction(ISimulationEntity target)
    {
        CitySimulationActionCompleteFestivalOrder completeFestivalOrderAction = new CitySimulationActionCompleteFestivalOrder(target);
        _simManager.StorePotentialAction(completeFestivalOrderAction);
    }
    
    public void CreateCollectJobBoardAction()
    {
        CitySimulationActionCollectJobBoard collectJobBoardAction = new CitySimulationActionCollectJobBoard();
        _simManager.StorePotentialAction(collectJobBoardAction);
    }

    #endregion
}
