/*
 * Runs one production building: it holds timed orders, moves each order from in-progress to
 * completed once its finish time has passed, and harvests completed orders into rewards that are
 * spawned as doobers. Orders start in StartProductionOrder, which checks slots and costs, removes
 * the costs and, in queue mode, chains each new order after the last one. Update then polls finish
 * times, and harvesting happens through taps, the simulation or the dialog. The two order lists,
 * the boost modifier and the instance id are saved to and restored from the user blob. Pick icons
 * and idle effects are kept in step with whether orders are completed or the building is idle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(SVDataScript))]
public class ProductionBuilding : SVTouchBehavior, IUserBlobCallbacksBase, IUserBlobCallbacks2, IComponentInterface, ISimulationEntity, IPreserveDataAcrossUpgrades
{
    /// <summary>
    /// Per-building events take only the order; the static events below also carry the building, so
    /// global listeners can tell which building raised them.
    /// </summary>
    public delegate void ProductionOrderEvent(ProductionBuildingOrder order);

    /// <summary>
    /// The extra int is the order's position within one harvest pass, starting at 0.
    /// </summary>
    public delegate void ProductionHarvestOrderEvent(ProductionBuildingOrder order, int orderNumber);

    public static event ProductionBuildingOrderEvent ProductionBuildingOrderStarted;

    public static event ProductionBuildingOrderEvent ProductionBuildingOrderHarvested;

    public static event ProductionBuildingOrderRushEvent ProductionBuildingOrderRushed;

    public event ProductionOrderEvent ProductionOrderStarted;

    public event ProductionOrderEvent ProductionOrderStartAnimationEnded;

    public event ProductionOrderEvent ProductionOrderCompleted;

    public event ProductionHarvestOrderEvent ProductionOrderPartiallyHarvested;

    public event ProductionHarvestOrderEvent ProductionOrderHarvested;

    /// <summary>
    /// Fires the per-instance event first, then the static one, and skips any event that has no
    /// subscribers.
    /// </summary>
    private void RaiseOrderStarted(ProductionBuildingOrder order)
    {
        if (this.ProductionOrderStarted != null)
        {
            this.ProductionOrderStarted(order);
        }
        if (ProductionBuilding.ProductionBuildingOrderStarted != null)
        {
            ProductionBuilding.ProductionBuildingOrderStarted(this, order);
        }
    }

    /// <summary>
    /// Only the instance event receives orderNumber; the static event gets the building and the
    /// order.
    /// </summary>
    private void RaiseOrderHarvested(ProductionBuildingOrder order, int orderNumber)
    {
        if (this.ProductionOrderHarvested != null)
        {
            this.ProductionOrderHarvested(order, orderNumber);
        }
        if (ProductionBuilding.ProductionBuildingOrderHarvested != null)
        {
            ProductionBuilding.ProductionBuildingOrderHarvested(this, order);
        }
    }

    /// <summary>
    /// Only a static event exists for rushes; it reports the hard-currency cost paid and the time
    /// that was skipped.
    /// </summary>
    private void RaiseOrderRushed(ProductionBuildingOrder order, int hcCost, long timeRemaining)
    {
        if (ProductionBuilding.ProductionBuildingOrderRushed != null)
        {
            ProductionBuilding.ProductionBuildingOrderRushed(this, order, hcCost, timeRemaining);
        }
    }

    /// <summary>
    /// Looks up the proto by the SVDataScript instance name on first use and caches it; a null
    /// result is not cached, so the lookup repeats on every access until it succeeds.
    /// </summary>
    public ProtoIndustry Data
    {
        get
        {
            if (this._data == null)
            {
                SVDataScript component = base.gameObject.GetComponent<SVDataScript>();
                this._data = SVProtoDatabase.GetDataByTypeAndId<ProtoIndustry>(component.ProtoInstanceName);
            }
            return this._data;
        }
    }

    public string SourceId
    {
        get { return Data.id; }
    }

    /// <summary>
    /// Lazily asks the manager for an id, passing no previous id; RestoreFromBlobData overwrites it
    /// with one acquired using the saved id. Stays null or empty while the manager or Data is
    /// missing.
    /// </summary>
    public string InstanceId
    {
        get 
        {
            if(string.IsNullOrEmpty(_instanceId) && ProductionBuildingManager.Instance != null && Data != null)
            { 
                _instanceId = ProductionBuildingManager.Instance.AcquireInstanceId(Data.id, null);
            }
            return _instanceId;
        }
    }

    public int NumberOfInprogressOrders
    {
        get
        {
            return this._inProgressOrders.Count;
        }
    }

    public int NumberOfCompletedOrders
    {
        get
        {
            return this._completedOrders.Count;
        }
    }

    /// <summary>
    /// Percentage bonus currently built into in-progress order timers;
    /// ApplyProductionTimeBoostEffects compares new bonuses against it to find the change to apply.
    /// </summary>
    public float ProductionTimeBoostModifier { get; protected set; }

    public virtual void Awake()
    {
        // In visit mode, farms and truck depots are turned into non-interactive props and skip all
        // registration, so the order lists are not created in that branch.
        if (SVVisitModeManager.VisitMode && Data != null && (Data.isFarm || Data.isTruckDepot))
        {
            if (Data.isFarm)
            {
                // Passes the listed component types to DisableAllComponents; farms also get a
                // VisitActionReward, set up right away.
                SVComponentUtil.DisableAllComponents(base.gameObject, new Type[]
                {
                    typeof(BoxCollider),
                    typeof(PickDisplay),
                    typeof(SVDataScript),
                    typeof(MeshMergeableBuilding),
                    typeof(SVEntityId),
                    typeof(SVTouchDelegate),
                    typeof(VertexAnimator),
                    typeof(TouchAnimation)
                });
                VisitActionReward visitActionReward = base.gameObject.AddComponent<VisitActionReward>();
                visitActionReward.Setup();
            }
            else
            {
                SVComponentUtil.DisableAllComponents(base.gameObject, null);
            }
        }
        else
        {
            // Normal mode: registers for blob save and restore, creates the order lists before any
            // restore can fill them, and subscribes to the events that OnDestroy unsubscribes.
            SVGameManager.Instance.RegisterComponentForUserBlob(this);
            this._inProgressOrders = new List<ProductionBuildingOrder>();
            this._completedOrders = new List<ProductionBuildingOrder>();
            this._streetDetector = base.gameObject.GetComponent<StreetDetector>();
            this._centerCameraComp = base.gameObject.GetComponent<CenterOnSelect>();
            AreaOfEffectInventoryTracker.OnAreaOfEffectProductionTimerChanged += HandleAreaOfEffectProductionTimerChanged;

            SVEntityChunkManager.LoadAddedEntitiesComplete += OnAllEntitiesLoaded;
            SVGameState.StateEntered += OnStateEntered;
            SVGameState.StateExited += OnStateExited;
        }
    }

    /// <summary>
    /// Runs after Awake, so the lists exist and any restored orders are in place before picks and
    /// idle effects are updated from them.
    /// </summary>
    public virtual void Start()
    {
        this.UpdatePickState();

        this.ApplyProductionTimeBoostEffects();

        if (ProductionBuildingManager.Instance != null && Data != null)
        {
            // Parallel slot setup is keyed by the proto id and this building's instance id, which
            // forces InstanceId to be acquired here if it is not set yet.
            ProductionBuildingManager.Instance.TryInitializeParallelSlots(Data.id, InstanceId, Data.isFarm);
        }
    }

    /// <summary>
    /// Shows the pick when anything is ready to harvest and the idle effect only when both lists
    /// are empty; with in-progress orders only, neither is added.
    /// </summary>
    public void UpdatePickState()
    {
        if (this._completedOrders.Count > 0)
        {
            this.AddPick();
        }

        if (this._completedOrders.Count <= 0 && this._inProgressOrders.Count <= 0)
        {
            this.AddIdleVfx();
        }
    }

    /// <summary>
    /// Hands the instance id back to the manager so it can be reused, and removes every static
    /// subscription made in Awake so the destroyed object is not called again.
    /// </summary>
    private void OnDestroy()
    {
        SVEntityChunkManager.LoadAddedEntitiesComplete -= OnAllEntitiesLoaded;
        AreaOfEffectInventoryTracker.OnAreaOfEffectProductionTimerChanged -= HandleAreaOfEffectProductionTimerChanged;

        ProductionBuildingManager.Instance.StoreInstanceId(InstanceId);

        SVGameState.StateEntered -= OnStateEntered;
        SVGameState.StateExited -= OnStateExited;

    }

    private void Update()
    {
        this.UpdateOrders();
    }

    private void OnAllEntitiesLoaded()
    {
        this.ApplyProductionTimeBoostEffects();
    }
    
    /// <summary>
    /// The event is global, so each building filters for itself; the bonus is applied at end of
    /// frame rather than at once, and only while the component is active, because coroutines need
    /// an active behaviour.
    /// </summary>
    private void HandleAreaOfEffectProductionTimerChanged(ProductionBuilding building)
    {
        if (this != null && this == building && this.isActiveAndEnabled)
        {
            base.StartCoroutine(DelayApplyProductionBoostEffects());
        }
    }

    private System.Collections.IEnumerator DelayApplyProductionBoostEffects()
    {
        yield return new WaitForEndOfFrame();
        ApplyProductionTimeBoostEffects();
    }

    /// <summary>
    /// The unity null check guards against calls that arrive after the object was destroyed, such
    /// as from the delayed coroutine.
    /// </summary>
    private void ApplyProductionTimeBoostEffects()
    {
        if (this == null)
        {
            return;
        }
        SVObstruction selfObstruction = base.GetComponent<SVObstruction>();
        if (selfObstruction == null)
        { 
            return;

        }

        // The TRAINING_TIMER bonus depends on where the building's obstruction sits; buildings
        // without an SVObstruction keep their previous modifier.
        float boostModifier = AreaOfEffectManager.GetTargetBonus(AreaOfEffectType.TRAINING_TIMER, selfObstruction);
        // Only the change since the last application is passed on, so applying the same bonus
        // twice does not shorten timers twice; for example, moving from 10 to 25 passes 15.
        float diffAmount = boostModifier - ProductionTimeBoostModifier;
        if (diffAmount != 0.0f)
        {
            int timerAdjustment = 0;
            // Each order receives the running total of adjustments made so far, and its return
            // value is added to that total, so queued orders can take earlier orders' shifts into
            // account.
            foreach (ProductionBuildingOrder order in _inProgressOrders)
            {
                timerAdjustment += order.ApplyTimerAdjustment(diffAmount, timerAdjustment);
            }
        }
        ProductionTimeBoostModifier = boostModifier;
    }

    /// <summary>
    /// Scales the option's base time by the current bonus and rounds to whole seconds; for example,
    /// 100 seconds with a modifier of 20 gives 100 × 0.8 = 80.
    /// </summary>
    public int GetBoostedOrderTime(ProtoProductionOrderOption orderOption)
    {
        int productionTime = orderOption.GetProductionTimeSeconds();

        // Modifier is applied like percentage, and is = 1 - TRAINING_TIMER
        float boostModifier = 1.0f - ProductionTimeBoostModifier * 0.01f;

        productionTime = Mathf.RoundToInt(productionTime * boostModifier);
        return productionTime;
    }

    /// <summary>
    /// Completed but unharvested orders still take slots. Within the current limit, the only
    /// failure is CANNOT_AFFORD, which also covers an option with no investment. Beyond it,
    /// NEED_MORE_SLOTS means the potential limit is higher, and OUT_OF_SLOTS means it is not; for
    /// example, with limits 2 and 4, three or more occupied slots give NEED_MORE_SLOTS only at
    /// three, and four gives OUT_OF_SLOTS.
    /// </summary>
    protected bool CanStartProductionOrder(ProtoProductionOrderOption orderOption, out ProductionOrderErrorType errorType)
    {
        errorType = ProductionOrderErrorType.NO_ERROR;
        if (this._inProgressOrders.Count + this._completedOrders.Count < this.Data.AdjustedMaxParallelOrders(InstanceId))
        {
            if (orderOption.investment != null)
            {
                // Null costs count as affordable.
                bool hasMaterials = orderOption.investment.costs == null || InventoryHelper.CheckItems(orderOption.investment.costs);
                if (hasMaterials)
                {
                    return true;
                }
            }
            errorType = ProductionOrderErrorType.CANNOT_AFFORD;
            return false;
        }
        if (this._inProgressOrders.Count + this._completedOrders.Count < this.Data.AdjustedPotentialMaxParallelOrders(InstanceId))
        {
            errorType = ProductionOrderErrorType.NEED_MORE_SLOTS;
            return false;
        }
        errorType = ProductionOrderErrorType.OUT_OF_SLOTS;
        return false;
    }

    /// <summary>
    /// In queue mode only the first completed order is tested, since harvesting goes in order;
    /// otherwise any harvestable order is enough.
    /// </summary>
    public bool CanHarvestAnyProductionOrder()
    {
        bool canHarvest = false;
        for (int i = 0; i < this._completedOrders.Count; i++)
        {
            ProductionOrderErrorType productionOrderErrorType;
            if (this.CanHarvestProductionOrder(this._completedOrders[i], out productionOrderErrorType))
            {
                canHarvest = true;
                break;
            }
            else if (this.Data.QueueOrders)
            {
                break;
            }
        }
        return canHarvest;
    }

    /// <summary>
    /// An order without Data or an investment reports OTHER; one with no rewards can always be
    /// harvested; otherwise CanFinishOrder decides, and a false result is reported as
    /// INVENTORY_FULL.
    /// </summary>
    public bool CanHarvestProductionOrder(ProductionBuildingOrder order, out ProductionOrderErrorType errorType)
    {
        errorType = ProductionOrderErrorType.NO_ERROR;

        if (order != null && order.Data != null && order.Data.investment != null)
        {
            bool hasRewards = order.GetRewards() == null || order.CanFinishOrder();
            if (hasRewards)
            {
                return true;
            }
            errorType = ProductionOrderErrorType.INVENTORY_FULL;
            return false;
        }
        errorType = ProductionOrderErrorType.OTHER;
        return false;
    }

    /// <summary>
    /// Due orders are gathered first and completed in a second loop, because CompleteOrder removes
    /// items from _inProgressOrders and changing a List while enumerating it throws.
    /// </summary>
    private void UpdateOrders()
    {
        if (this._inProgressOrders.Count > 0)
        {
            List<ProductionBuildingOrder> ordersToComplete = new List<ProductionBuildingOrder>();
            using (List<ProductionBuildingOrder>.Enumerator enumerator = this._inProgressOrders.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    ProductionBuildingOrder current = enumerator.Current;
                    // Several orders can finish in the same frame, for example after a rush or a
                    // long pause; all of them are completed together.
                    if (current.FinishTime <= SVTime.CurrentTime)
                    {
                        ordersToComplete.Add(current);
                    }
                }
            }
            using (List<ProductionBuildingOrder>.Enumerator enumerator = ordersToComplete.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    ProductionBuildingOrder current = enumerator.Current;
                    this.CompleteOrder(current);
                }
            }
        }
    }

    /// <summary>
    /// Moves the order into the completed list and shows the pick; the order keeps its place at the
    /// end of the completed list, which queue mode relies on when harvesting from the front.
    /// </summary>
    private void CompleteOrder(ProductionBuildingOrder order)
    {
        this._inProgressOrders.Remove(order);
        this._completedOrders.Add(order);
        this.AddPick();
        if (this.ProductionOrderCompleted != null)
        {
            this.ProductionOrderCompleted(order);
        }
    }

    public virtual ProductionBuildingOrder StartProductionOrder(ProtoProductionOrderOption orderOption, out ProductionOrderErrorType errorType)
    {
        errorType = ProductionOrderErrorType.NO_ERROR;
        if (this.CanStartProductionOrder(orderOption, out errorType))
        {
            if (orderOption.investment != null)
            {
                long productionStartTime = SVTime.CurrentTime;
                // In queue mode a new order starts when the last in-progress one ends; for
                // example, if that one finishes at 1000 and the boosted time is 80, the new order
                // finishes at 1080.
                if (this.Data.QueueOrders && this._inProgressOrders.Count > 0)
                {
                    productionStartTime = this._inProgressOrders[this._inProgressOrders.Count - 1].FinishTime;
                }
                ProductionBuildingOrder productionBuildingOrder = new ProductionBuildingOrder(orderOption, this.GetBoostedOrderTime(orderOption) + productionStartTime, this);
                // Costs are removed only after CanStartProductionOrder has confirmed them, and
                // before the order is added and announced.
                InventoryHelper.RemoveItems(orderOption.investment.costs, "StartProduction", HudResourceUpdateActionType.Instant, string.Empty, null);
                this._inProgressOrders.Add(productionBuildingOrder);
                this.RemoveIdleVfx();
                this.RaiseOrderStarted(productionBuildingOrder);
                SVGameManager.RequestSaveUserBlob();
                return productionBuildingOrder;
            }
            // Reached only by an option whose investment is null, which CanStartProductionOrder
            // has already rejected as CANNOT_AFFORD.
            errorType = ProductionOrderErrorType.OTHER;
        }
        return null;
    }

    /// <summary>
    /// Harvests one order and spawns its rewards at once; orderIndex becomes 1 only when the order
    /// was fully harvested.
    /// </summary>
    public void HarvestCompletedOrder(ProductionBuildingOrder order, out ProductionOrderErrorType errorType)
    {
        List<ProtoItemAmount> totalRewards = new List<ProtoItemAmount>();
        int orderIndex = 0;
        bool fullyHarvested = HarvestCompletedOrder(order, out errorType, ref totalRewards, orderIndex);
        if (fullyHarvested)
        {
            orderIndex++;
        }
        SpawnDoobersForRewards(totalRewards, orderIndex);
    }

    /// <summary>
    /// Rejects orders that are not in the completed list or not Done with ORDER_NOT_READY, then
    /// applies the harvest checks. FinishOrder adds the order's rewards to totalRewards and returns
    /// whether the order is finished; a partial harvest leaves the order in place and raises only
    /// the partial event. A save is requested in both cases.
    /// </summary>
    public virtual bool HarvestCompletedOrder(ProductionBuildingOrder order, out ProductionOrderErrorType errorType, ref List<ProtoItemAmount> totalRewards, int currentHarvestNum)
    {
        errorType = ProductionOrderErrorType.NO_ERROR;
        if (!this._completedOrders.Contains(order) || order.State != ProductionBuildingOrderState.Done)
        {
            errorType = ProductionOrderErrorType.ORDER_NOT_READY;
            return false;
        }

        if (!CanHarvestProductionOrder(order, out errorType))
        {
            return false;
        }

        bool fullyHarvested = true;
        if (order.Data != null && order.Data.investment != null)
        {
            fullyHarvested = order.FinishOrder(ref totalRewards);
        }

        // After a full harvest the pick is removed or refreshed for the next completed order, and
        // the idle effect returns once nothing is left in either list.
        if (fullyHarvested)
        {
            this._completedOrders.Remove(order);
            if (this._completedOrders.Count <= 0)
            {
                this.RemovePick();
            }
            else
            {
                this.AddPick();
            }
            if (this._completedOrders.Count <= 0 && this._inProgressOrders.Count <= 0)
            {
                this.AddIdleVfx();
            }
            RaiseOrderHarvested(order, currentHarvestNum);
        }
        else if (this.ProductionOrderPartiallyHarvested != null)
        {
            this.ProductionOrderPartiallyHarvested(order, currentHarvestNum);
        }
        SVGameManager.RequestSaveUserBlob();
        return fullyHarvested;
    }

    /// <summary>
    /// Orders that are not in progress fail with OTHER and nothing is charged. Free orders cost 0,
    /// but still go through TryRemoveHC; the rush itself only runs in its success callback, so a
    /// failed or declined purchase changes nothing.
    /// </summary>
    public void RushProductionOrder(ProductionBuildingOrder order, out ProductionOrderErrorType errorType)
    {
        errorType = ProductionOrderErrorType.NO_ERROR;
        if (order == null || !this._inProgressOrders.Contains(order))
        {
            errorType = ProductionOrderErrorType.OTHER;
        }
        else
        {
            int rushCost = 0;
            if (!order.IsFree())
            {
                rushCost = order.GetRushCost();
            }
            HardCurrencyHelper.TryRemoveHC(rushCost, "RushProductionOrder", delegate
            {
                // Read before Rush(), which changes the remaining time; this value is also what
                // the queued orders are moved forward by.
                long timeRemaining = order.RemainingTime;
                order.Rush();
                foreach (ProductionBuildingOrder unorderedOrder in _inProgressOrders)
                {
                    // Queued (NotStarted) orders wait behind the rushed one, so they are pulled
                    // forward by the time that was skipped.
                    if (unorderedOrder.State == ProductionBuildingOrderState.NotStarted)
                    {
                        unorderedOrder.Rush(timeRemaining);
                    }
                }

                RaiseOrderRushed(order, rushCost, timeRemaining);
            }, delegate
            {
            }, null, HardCurrencyHelper.RushLocalizer, false, true, "crafting", "rush", Data.id);

        }
    }

    /// <summary>
    /// Returns the live list, not a copy, so callers that change it change the building's state.
    /// </summary>
    public List<ProductionBuildingOrder> GetInProgressOrders()
    {
        return this._inProgressOrders;
    }

    public List<ProductionBuildingOrder> GetCompletedOrders()
    {
        return this._completedOrders;
    }

    /// <summary>
    /// A tap first tries to collect ready orders; the dialog opens only when nothing was harvested
    /// and a dialog id is set.
    /// </summary>
    public override bool OnTouch(SVGestureEvent gesture)
    {
        bool retVal = false;

        if (gesture is SVTapEvent)
        {
            if (this._completedOrders.Count > 0 && CanHarvestAnyProductionOrder())
            {
                retVal = TryHarvestAllProductionOrders();
            }
            if (!retVal && !string.IsNullOrEmpty(DialogId))
            {
                OpenDialog();
                retVal = true;
            }
        }
        return retVal;
    }

    /// <summary>
    /// Outside queue mode, orders are sorted so that the smallest goods rewards are harvested
    /// first. Each pass takes index 0, which moves forward because full harvests remove the order.
    /// The loop stops at the first error, and queue mode stops after one order. Rewards from all
    /// passes are merged by item before doobers spawn.
    /// </summary>
    public bool TryHarvestAllProductionOrders()
    {
        bool harvestedSomething = false;
        if (!Data.QueueOrders)
        {
            _completedOrders.Sort(new Comparison<ProductionBuildingOrder>(CompareAscendingRewardsAmount));
        }

        ProductionOrderErrorType err = ProductionOrderErrorType.NO_ERROR;
        List<ProtoItemAmount> totalRewards = new List<ProtoItemAmount>();
        // Starts at -1 so that the first order is numbered 0 after the increment.
        int orderNumber = -1;
        int numHarvested = 0;
        while (_completedOrders.Count > 0)
        {
            orderNumber++;
            ProductionBuildingOrder order = _completedOrders[0];

            bool fullyHarvested = HarvestCompletedOrder(order, out err, ref totalRewards, orderNumber);
            if (fullyHarvested)
            {
                numHarvested++;
            }

            // The error check comes after a partial harvest has been counted, so
            // harvestedSomething stays false only when the very first order fails.
            if (err != ProductionOrderErrorType.NO_ERROR)
            {
                break;
            }

            harvestedSomething = true;
            if (Data.QueueOrders)
            {
                StatManager.Instance.TrackCount("board", "click", "civic", "collect_pros", Data.id, order.Data.id, 1);
                break;
            }
        }

        totalRewards = ConsolidateRewards(totalRewards);
        SpawnDoobersForRewards(totalRewards, numHarvested);

        return harvestedSomething;
    }

    /// <summary>
    /// Sums amounts per item id, in order of first appearance; for example, [wood 2, stone 1, wood
    /// 3] becomes [wood 5, stone 1]. Each new item gets a new ProtoItemAmount built from its first
    /// occurrence, and later amounts are added to that entry.
    /// </summary>
    private List<ProtoItemAmount> ConsolidateRewards(List<ProtoItemAmount> rewards)
    {
        List<ProtoItemAmount> consolidatedRewards = new List<ProtoItemAmount>();
        foreach (ProtoItemAmount reward in rewards)
        {
            bool foundMatch = false;
            for (int i = 0; i < consolidatedRewards.Count; ++i)
            {
                if (consolidatedRewards[i].item == reward.item)
                {
                    consolidatedRewards[i].amount += reward.amount;
                    foundMatch = true;
                    break;
                }
            }
            if (!foundMatch)
            {
                consolidatedRewards.Add(new ProtoItemAmount(reward));
            }
        }
        return consolidatedRewards;
    }

    /// <summary>
    /// Nothing is spawned while the building is inactive in the hierarchy. The HUD parameters are
    /// fetched again for each reward.
    /// </summary>
    private void SpawnDoobersForRewards(List<ProtoItemAmount> rewards, int numFullyHarvested)
    {
        if (base.gameObject.activeInHierarchy)
        {
            foreach (ProtoItemAmount reward in rewards)
            {
                object[] updateHudParams = GetUpdateHudParams();
                InventoryHelper.SpawnDoober(reward, updateHudParams);
            }
        }
    }

    /// <summary>
    /// By default the doober is given an empty string and this building's GameObject; subclasses
    /// can override this to send other HUD parameters.
    /// </summary>
    protected virtual object[] GetUpdateHudParams()
    {
        return new object[] { string.Empty, base.gameObject };
    }

    /// <summary>
    /// Orders are compared by goods reward amount only, so sorting with it puts smaller rewards
    /// first; for example, amounts 5, 2 and 8 sort to 2, 5, 8.
    /// </summary>
    private int CompareAscendingRewardsAmount(ProductionBuildingOrder first, ProductionBuildingOrder second)
    {
        int firstReward = first.GetGoodsRewardAmount();

        int secondReward = second.GetGoodsRewardAmount();

        if (firstReward > secondReward)
        {
            return 1;
        }
        else if (firstReward < secondReward)
        {
            return -1;
        }
        else
        {
            return 0;
        }
    }

    public string DialogId
    {
        get
        {
            return _dialogId;
        }
    }

    /// <summary>
    /// Does nothing while this building's dialog is already tracked. Otherwise it closes any open
    /// dialog with the same proto id, then opens or queues a new one. The dialog is wired up in the
    /// callback, because it may not exist until the queue reaches it. The camera is centred right
    /// away.
    /// </summary>
    public void OpenDialog()
    {
        if (this.ProductionDialog == null)
        {
            SVDialog previousDialog = SVUIManager.Instance.GetOpenDialog(this.DialogId);
            if (previousDialog != null)
            {
                previousDialog.CloseDialog(false, false);
            }
            
            SVUIManager.Instance.QueueOrOpenDialogByProtoId(this.DialogId, true, delegate(GameObject dialog)
            {
				ProductionDialog = dialog.GetComponent<ProductionBuildingDialog>();
                if (ProductionDialog != null)
                {
                    ProductionDialog.InitWIthProductionBuilding(this, Data);
                    ProductionDialog.NextButtonClicked += OnNextButtonClicked;
                    ProductionDialog.StartOrderIconAnimationFinished += this.OnIconAnimationEnd;
                    SVEngineNotifications.UICloseDialog += OnDialogClosed;
                    SelectedEntityUIManager.Instance.SelectEntity(this.gameObject);
                }
            });

            if (this._centerCameraComp != null)
            {
                this._centerCameraComp.CenterCamera(false, false);
            }
        }
    }

    /// <summary>
    /// The close notification is global and arrives for every dialog, so it is filtered by id and
    /// by the tracked dialog reporting IsClosing. It reverses every subscription made in
    /// OpenDialog, fires the animation-ended event once with a null order, clears the reference and
    /// deselects the building.
    /// </summary>
    void OnDialogClosed(string dialogId)
    {
        if (dialogId == this.DialogId && this.ProductionDialog.IsClosing)
        {
            SVEngineNotifications.UICloseDialog -= OnDialogClosed;
            this.ProductionDialog.NextButtonClicked -= this.OnNextButtonClicked;
            this.ProductionDialog.StartOrderIconAnimationFinished -= this.OnIconAnimationEnd;
            OnIconAnimationEnd();
            ProductionDialog = null;
            if (SelectedEntityUIManager.Instance != null)
            {
                SelectedEntityUIManager.Instance.DeselectEntity(this.gameObject);
            }
        }
    }

    /// <summary>
    /// Set only while this building's dialog is open; OpenDialog and OnDialogClosed both use it to
    /// tell whether one is already open.
    /// </summary>
    [NonSerialized]
    public ProductionBuildingDialog ProductionDialog;

    private void OnNextButtonClicked(ProductionBuildingDialog dialog, bool next)
    {
        NextButtonHelper.SelectNextBuilding(next, Data, base.gameObject);
    }

    /// <summary>
    /// Relays the dialog's start-order animation end as a per-building event; no specific order is
    /// passed.
    /// </summary>
    private void OnIconAnimationEnd()
    {
        if (this.ProductionOrderStartAnimationEnded != null)
        {
            this.ProductionOrderStartAnimationEnded(null);
        }
    }

    /// <summary>
    /// Stores in-progress orders first and completed orders second, in one list under "j". The
    /// boost under "bt" must be saved with the order timers it is already built into, so a restore
    /// does not apply it again.
    /// </summary>
    public BlobSaveDictionary GetBlobDataToSave()
    {
        BlobSaveDictionary blobSaveDictionary = new BlobSaveDictionary();
        blobSaveDictionary.Add("bt", this.ProductionTimeBoostModifier);
        List<ProductionBuildingOrder> inprogressOrders = this.GetInProgressOrders();
        List<ProductionBuildingOrder> completedOrders = this.GetCompletedOrders();
        List<BlobSaveDictionary> list = new List<BlobSaveDictionary>();
        using (List<ProductionBuildingOrder>.Enumerator enumerator = inprogressOrders.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                ProductionBuildingOrder current = enumerator.Current;
                list.Add(current.Save());
            }
        }
        using (List<ProductionBuildingOrder>.Enumerator enumerator2 = completedOrders.GetEnumerator())
        {
            while (enumerator2.MoveNext())
            {
                ProductionBuildingOrder current2 = enumerator2.Current;
                list.Add(current2.Save());
            }
        }
        blobSaveDictionary.Add("j", new BlobSaveList(list.GetEnumerator(), true));
        blobSaveDictionary.Add("k", InstanceId);
        list.Clear();
        list = null;
        return blobSaveDictionary;
    }

    /// <summary>
    /// Restores the boost before the orders, then sorts each saved order by its state. Orders whose
    /// Data cannot be resolved are dropped. The saved instance id is passed to AcquireInstanceId so
    /// the same id can be kept.
    /// </summary>
    public void RestoreFromBlobData(Dictionary<string, object> membersAndValues)
    {
        List<Dictionary<string, object>> list = WellezoUtil.GetList<Dictionary<string, object>>(membersAndValues, "j");
        this.ProductionTimeBoostModifier = WellezoUtil.GetOrDefaultSingle(membersAndValues, "bt", 0.0f);
        using (List<Dictionary<string, object>>.Enumerator enumerator = list.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                Dictionary<string, object> current = enumerator.Current;
                ProductionBuildingOrder productionBuildingOrder = new ProductionBuildingOrder();
                productionBuildingOrder.Load(current, this);
                if (productionBuildingOrder.Data == null)
                {
                    continue;
                }

                if (productionBuildingOrder.State == ProductionBuildingOrderState.Done)
                {
                    this._completedOrders.Add(productionBuildingOrder);
                }
                else
                {
                    // In queue mode only the first non-done order in saved order is force-started,
                    // so the rest stay waiting behind it; without queueing, every in-progress
                    // order is force-started.
                    productionBuildingOrder.ForceStart = ((this._inProgressOrders.Count == 0) || !this.Data.QueueOrders);
                    this._inProgressOrders.Add(productionBuildingOrder);
                }
            }
        }


        string previousInstanceId = WellezoUtil.GetOrDefaultString(membersAndValues, "k", string.Empty);
        if (this.Data == null)
        {
            Debug.LogError("ProductionBuilding " + this.name + ", protoId " + this.gameObject.GetComponent<SVDataScript>().ProtoInstanceName + " is not a ProtoIndustry");
        }
        else
        {
            _instanceId = ProductionBuildingManager.Instance.AcquireInstanceId(Data.id, previousInstanceId);
        }
    }

    /// <summary>
    /// Upgrades use the same format as normal saves, so order state carries over to the upgraded
    /// building unchanged.
    /// </summary>
    public BlobSaveDictionary GetBlobDataToSaveBeforeUpgrade()
    {
        return this.GetBlobDataToSave();
    }

    public void RestoreFromBlobDataAfterUpgrade(Dictionary<string, object> membersAndValues)
    {
        this.RestoreFromBlobData(membersAndValues);
    }

    /// <summary>
    /// Picks appear only once the FTUE is complete or the PRODUCTION_PICK_ENABLED flag is set; the
    /// PickDisplay is fetched on first use.
    /// </summary>
    private void AddPick()
    {
        if (GoalsManager.Instance.FTUEComplete() || FlagsHelper.IsFlagSet(PRODUCTION_PICK_ENABLED))
        {
            if (this._pickDisplay == null)
            {
                this._pickDisplay = base.gameObject.GetComponent<PickDisplay>();
            }

            InternalAddPick();

            this._pickDisplay.SetStateEnabled(BuildingState.PRODUCTION_FINISHED, true);
        }
    }

    /// <summary>
    /// Reuses the pick already attached under _goodsReadyPickName, or spawns one from the named
    /// prefab data and registers it. A UnifiedPick then shows the icon of the first reward item of
    /// the first completed order whose item exists in the database.
    /// </summary>
    protected virtual SVGuitarPick InternalAddPick()
    {
        SVGuitarPick pick = null;
        PickData pickData = _pickDisplay.GetPick(_goodsReadyPickName);


        if (pickData == null)
        {
            pickData = PickDisplayManager.Instance.GetPickDataByName(_goodsReadyPickName);
            pick = SVGuitarPickManager.Instance.SpawnCustomPick(_pickDisplay.gameObject.transform,
                10f, null, pickData.pick.gameObject, true);
            pickData.pick = pick;
            _pickDisplay.AddPickData(pickData);
        }
        else
        {
            pick = pickData.pick;
        }

        UnifiedPick unifiedPick = pick as UnifiedPick;
        if (unifiedPick != null)
        {
            foreach (ProductionBuildingOrder order in _completedOrders)
            {
                var rewards = order.GetRewards();
                var item = rewards == null ? null : rewards.FirstOrDefault();
                if (item == null)
                {
                    continue;
                }
                var data = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(item.item);
                if (data != null)
                {
                    unifiedPick.SelectItem(data.icon);
                    break;
                }

            }
        }

        return pick;
    }

    /// <summary>
    /// Safe to call before any pick was added, because the display is only cached by AddPick.
    /// </summary>
    private void RemovePick()
    {
        if (_pickDisplay != null)
        {
            this._pickDisplay.RemovePickData(_pickDisplay.GetPick(_goodsReadyPickName));
            this._pickDisplay.SetStateEnabled(BuildingState.PRODUCTION_FINISHED, false);
        }
    }

    /// <summary>
    /// Each call creates a new effect instance parented at the pick offset. It starts visible only
    /// while the game is in PlayState, and road adjacency is not checked here.
    /// </summary>
    private void AddIdleVfx()
    {
        if (this.idleVfxPrefab != null)
        {
            this._vfxObject = UnityEngine.Object.Instantiate<GameObject>(this.idleVfxPrefab);
            Transform transform = this._vfxObject.transform;
            transform.parent = base.gameObject.transform;
            transform.localPosition = SVGuitarPickManager.GetPickOffset(base.gameObject.transform);
            transform.localRotation = Quaternion.identity;
            bool activeSelf = SVGameStateManager.Instance.CurrentState() == PlayState.Instance;
            this._vfxObject.SetActive(activeSelf);
        }
    }

    private void RemoveIdleVfx()
    {
        if (this._vfxObject != null)
        {
            UnityEngine.Object.Destroy(this._vfxObject);
        }
    }

    private void HideIdleVfx()
    {
        if (this._vfxObject != null)
        {
            this._vfxObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the effect only when there is no StreetDetector or the building touches a road.
    /// </summary>
    private void UnhideIdleVfx()
    {
        if (this._vfxObject != null && (this._streetDetector == null || this._streetDetector.IsAdjacentToRoads))
        {
            this._vfxObject.SetActive(true);
        }
    }

    public void ToggleIdleVfx(bool hide)
    {
        if (hide)
        {
            this.HideIdleVfx();
        }
        else
        {
            this.UnhideIdleVfx();
        }
    }

    /// <summary>
    /// Effects follow the play state: they are hidden when leaving PlayState and shown again,
    /// subject to the road check, when returning to it.
    /// </summary>
    private void OnStateEntered(object sender, SVGameState.GameStateEventArgs e)
    {
        if (sender is PlayState)
        {
            this.UnhideIdleVfx();
        }
    }

    private void OnStateExited(object sender, SVGameState.GameStateEventArgs e)
    {
        if (sender is PlayState)
        {
            this.HideIdleVfx();
        }
    }

    /// <summary>
    /// Offers nothing while the building is feature-locked, expansion-locked or being built.
    /// Otherwise it offers at most one harvest action, chosen by whether Data is a ProtoCraft. It
    /// then offers one start action for each configured option that has a free slot and is
    /// affordable.
    /// </summary>
    public void SimulationBuildActions(CitySimulationActionFactory factory)
    {
        bool locked = false;
        // check if the building is locked due to FTUX or conventional gold key
        FeatureLock lockComponent = base.GetComponent<FeatureLock>();
        if (lockComponent != null)
        {
            locked = lockComponent.IsLocked();
        }


        bool expansionLocked = false;
        FeatureLockByExpansion lockByExpansionComponent = GetComponent<FeatureLockByExpansion>();
        if (lockByExpansionComponent != null)
        {
            expansionLocked = lockByExpansionComponent.IsLocked();
        }

        ConstructableBuilding component = base.gameObject.GetComponent <ConstructableBuilding>();
        bool inConstruction = component != null && component.Active;

        if (locked || expansionLocked || inConstruction)
        {
            return;
        }

        // Reused as the out value for every check below; its final value is not read.
        ProductionOrderErrorType err = ProductionOrderErrorType.NO_ERROR;

        // Harvestable goods or specialists?
        foreach (ProductionBuildingOrder order in _completedOrders)
        {
            if (CanHarvestProductionOrder(order, out err) && (order.State == ProductionBuildingOrderState.Done))
            {
                if (this.Data is ProtoCraft)
                {
                    factory.CreateHarvestSpecialistsAction(this);
                }
                else
                {
                    factory.CreateHarvestGoodsAction(this);
                }
                break;
            }
        }

    
        // If there are slots available, keep craft or productive buildings busy.
        if (_inProgressOrders.Count + _completedOrders.Count < Data.AdjustedMaxParallelOrders(InstanceId)
            && Data.productionOrderOptionIds != null)
        {
            foreach (string orderId in Data.productionOrderOptionIds)
            {
                ProtoProductionOrderOption option = SVProtoDatabase.GetDataByTypeAndId<ProtoProductionOrderOption>(orderId);
                if (option != null && CanStartProductionOrder(option, out err))
                {
                    if (this.Data is ProtoCraft)
                    {
                        factory.CreateCraftSpecialistsAction(this, option);
                    }
                    else
                    {
                        factory.CreateOrderProductionAction(this, option);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Harvests all ready orders the same way a tap does; userData is ignored and no object is
    /// returned.
    /// </summary>
    public GameObject SimulationExecuteAction(int userData = 0)
    {
        TryHarvestAllProductionOrders();

        return null;
    }

    public int GetSecondsTilNextInteraction()
    {
        return -1;
    }

    [SerializeField]
    [ProtoIdReference(typeof(ProtoUIManagerData))]
    protected string _dialogId;
    /// <summary>
    /// Flag that enables production picks before the FTUE is complete; used by AddPick.
    /// </summary>
    public const string PRODUCTION_PICK_ENABLED = "ProductionPickEnabled";
    private ProtoIndustry _data;
    /// <summary>
    /// These key names match the string literals used in GetBlobDataToSave and RestoreFromBlobData;
    /// changing one without the other breaks loading of existing saves.
    /// </summary>
    private const string JOBS_KEY = "j";
    private const string BOOST_ORDER_TIME_KEY = "bt";
    private const string INSTANCE_ID_KEY = "k";
    [SerializeField]
    protected ProductionAnimationController _animationController;
    private string _instanceId;
    private List<ProductionBuildingOrder> _inProgressOrders;
    private List<ProductionBuildingOrder> _completedOrders;
    /// <summary>
    /// Pick name used to look up, create and remove the goods-ready pick; it must match an entry
    /// known to PickDisplayManager.
    /// </summary>
    public string _goodsReadyPickName = "collectGoods";
    protected PickDisplay _pickDisplay;
    protected StreetDetector _streetDetector;
    protected CenterOnSelect _centerCameraComp;
    /// <summary>
    /// Optional; when it is not set, no idle effect is shown and the hide and show calls do
    /// nothing.
    /// </summary>
    public GameObject idleVfxPrefab;
    private GameObject _vfxObject;

}
