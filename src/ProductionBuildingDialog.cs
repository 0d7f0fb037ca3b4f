/*
 * Shows a production building's order options and production slots, and lets the player start,
 * rush and harvest orders, buy extra slots, or jump to the upgrade dialog. Awake creates the empty
 * lists, then InitWIthProductionBuilding stores the building and its ProtoIndustry data, builds
 * the option grid and slot row, and subscribes to the building's order events; DialogStart
 * afterwards subscribes to board and entity touches so that a touch closes the dialog. Slot UIs
 * are rebuilt by InitSlots whenever the set of orders changes, or are patched in place by the
 * building event handlers. A static field records which dialog dispersed the HUD, so only that
 * dialog restores it. OnDestroy undoes the subscriptions and the HUD and pick-mode changes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Wellezo.Dravalin.ZLocalization;

public class ProductionBuildingDialog : CityUIDialog 
{   
        [SerializeField] protected UILabel _titleLabel;
        [SerializeField] protected UILabel _buildingLevelLabel;
        /// <summary>
        /// Width and height multiplier applied to the flying icon that PlayIconAnimation spawns
        /// when an order starts.
        /// </summary>
        [SerializeField] protected float _startOrderAnimScaleMultiplier = 1.5f;
        /// <summary>
        /// Local y position of the top of the flying icon's arc, in this dialog's coordinate space.
        /// </summary>
        [SerializeField] protected float _startOrderAnimArchHeight = 200f;
        /// <summary>
        /// Total time the flying icon takes to travel its path to the dialog origin.
        /// </summary>
        [SerializeField] protected float _startOrderAnimLengthSec = .6f;
        /// <summary>
        /// Time the icon waits before it starts shrinking; the shrink lasts
        /// _startOrderAnimLengthSec minus this, so the defaults of 0.6 and 0.3 give 0.3 seconds of
        /// shrink that ends with the path.
        /// </summary>
        [SerializeField] protected float _startOrderShrinkDelaySec = .3f;

        /// <summary>
        /// Instantiated once for each order option placed in _orderOptionsGrid, unlocked or locked.
        /// </summary>
        [SerializeField] protected ProductionOrderOptionUI _productionOrderOptionPrefab;
        /// <summary>
        /// Instantiated by CreateSlot whenever InitSlots needs more slot objects than _slots holds.
        /// </summary>
        [SerializeField] protected ProductionSlotUI _productionSlotPrefab;
        
        [SerializeField] protected UIScrollView _orderOptionsScrollView;
        [SerializeField] public UIDragScrollView orderOptionsDragScrollView;
        /// <summary>
        /// Snapped back to index 0 at the end of InitOrderOptionsGrid, so the first option shows
        /// when the dialog opens.
        /// </summary>
        [SerializeField] protected UISnappedDraggablePanel _orderOptionsSnappedDraggablePanel;
        [SerializeField] protected CityUIGrid _orderOptionsGrid;
        [SerializeField] protected CityUIGrid _slotsGrid;
        
        /// <summary>
        /// Shown when the building can upgrade right now; OnUpgradeStatusChanged always sets this
        /// group and _canNotUpgradeGroup to opposite states.
        /// </summary>
        [SerializeField] protected GameObject _canUpgradeGroup;
        [SerializeField] protected GameObject _canNotUpgradeGroup;
        
        [SerializeField] protected SVButtonCallDelegate _upgradeButtonCallDelegate;
        [SerializeField] protected SVButtonCallDelegate _infoButtonCallDelegate;
        /// <summary>
        /// The next and previous buttons both raise NextButtonClicked, with true for next and false
        /// for previous.
        /// </summary>
        [SerializeField] protected SVButtonCallDelegate _nextButtonCallDelegate;
        [SerializeField] protected SVButtonCallDelegate _prevButtonCallDelegate;

        /// <summary>
        /// Played by HandleError when an order fails with INVENTORY_FULL.
        /// </summary>
        [SerializeField] protected UISimpleTweenerGroup _inventoryFullTweener;
        
        /// <summary>
        /// The next flag is true for the next button and false for the previous button.
        /// </summary>
        public delegate void NextButtonClickedHandler(ProductionBuildingDialog dialog, bool next);
        public event NextButtonClickedHandler NextButtonClicked;

        /// <summary>
        /// Static, so listeners can hear about buy-throughs without holding a dialog; it is raised
        /// after the out-of-resources purchase succeeds and before the order is retried.
        /// </summary>
        public delegate void ProductionOrderBuyThroughHandler(string buildingId, string buildingGroupName, string orderId, int hcSpent, List<ProtoItemAmount> itemsBought);
        public static event ProductionOrderBuyThroughHandler ProductionOrderBuyThrough;

        /// <summary>
        /// Raised after hard currency is removed and the extra slot has been added and the slots
        /// rebuilt.
        /// </summary>
        public delegate void ProductionBuildingExtraSlotPurchasedHandler(int cost, string buildingGroupName, string buildingId, int slotIndex);
        public static event ProductionBuildingExtraSlotPurchasedHandler ProductionBuildingExtraSlotPurchased;

        /// <summary>
        /// The dialog that last dispersed the HUD; RestoreHUD resets the HUD only while this still
        /// points at the closing dialog, so a dialog opened on top keeps its HUD state when an
        /// older one closes.
        /// </summary>
        private static ProductionBuildingDialog _S_currentOpenDialog;
        
        /// <summary>
        /// Toggled by the info button; option UIs read it via ShowInfo when they refresh.
        /// </summary>
        private bool _showInfo = false;
        /// <summary>
        /// Kept as the base type and read through Data, which casts it to ProtoIndustry.
        /// </summary>
        private ProtoData _sourceData;
        private ProductionBuilding _productionComponent;
        /// <summary>
        /// Indexed in display order: element i is the slot whose Init was given slot index i by
        /// InitSlots.
        /// </summary>
        private List<ProductionSlotUI> _slots;
        private List<ProductionOrderOptionUI> _options;
        /// <summary>
        /// Column count of the slot grid the first time InitSlots sees it; later rebuilds widen the
        /// grid to maxSlots but never make it narrower than this.
        /// </summary>
        private float? originalColumns = null;
                
        /// <summary>
        /// Raised once for each flying icon, when its path tween ends and the icon is destroyed.
        /// </summary>
        public event Action StartOrderIconAnimationFinished;
        
        /// <summary>
        /// Only the info button changes this; the setter refreshes every option UI so they redraw
        /// with the new flag.
        /// </summary>
        public bool ShowInfo
        {
            get
            {
                return _showInfo;
            }

            private set
            {
                _showInfo = value;
                
                if (_options != null)
                {
                    // i caches the count; j walks the options in order.
                    for (int i = _options.Count, j = 0; j < i; j++)
                    {
                        _options[j].UpdateUI();
                    }
                }
            }
        }

        /// <summary>
        /// Null when the source data is not a ProtoIndustry; InitWIthProductionBuilding logs an
        /// error and stops in that case.
        /// </summary>
        private ProtoIndustry Data
        {
            get
            {
                return _sourceData as ProtoIndustry;
            }
        }

        /// <summary>
        /// Exposes the live list, so callers see slots added or removed by later InitSlots calls.
        /// </summary>
        public List<ProductionSlotUI> Slots
        {
            get
            {
                return _slots;
            }
        }
        
        protected override void Awake()
        {
            base.Awake();
            // Created here so InitWIthProductionBuilding and the event handlers can add to or loop
            // over the lists without null checks.
            _slots = new List<ProductionSlotUI>();
            _options = new List<ProductionOrderOptionUI>();
        }

        /// <summary>
        /// Reads Data without a null check, so _sourceData must already hold a ProtoIndustry when
        /// the dialog starts.
        /// </summary>
        protected override void DialogStart()
        {
            ShowInfo = false;

            // If there was an openSoundEvent specified, play it
            if (!string.IsNullOrEmpty(Data.uiOpenSound))
            {
                SVSoundManager.Instance.PlaySoundEvent(Data.uiOpenSound, gameObject, 0);
            }

            // Any touch on an entity or on the board closes the dialog while it is visible;
            // OnDestroy removes both handlers.
            SVGameNotifications.TouchedEntity += OnTouchedEntity;
            SVGameNotifications.TouchedGameboard += OnTouchedGameboard;

            PickDisplayManager.Instance.SetPickMode(PickDisplay.MODE.SELECT_FARM);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            SVGameNotifications.TouchedEntity -= OnTouchedEntity;
            SVGameNotifications.TouchedGameboard -= OnTouchedGameboard;
            // Gives back the HUD state that SetupHUDForDialog took, before the building
            // subscriptions are removed.
            RestoreHUD();
            if (PickDisplayManager.Instance != null)
            {
                PickDisplayManager.Instance.SetPickMode(PickDisplay.MODE.DEFAULT);
            }
            
            // _productionComponent stays null if InitWIthProductionBuilding returned early, so
            // every unsubscribe from it is guarded.
            UpgradeableBuilding upgradeableBuilding = _productionComponent != null ? _productionComponent.gameObject.GetComponent<UpgradeableBuilding>() : null;
            if (upgradeableBuilding != null)
            {
                upgradeableBuilding.OnUpgradeStatusChanged -= OnUpgradeStatusChanged;
            }

            if (_productionComponent != null)
            {
                _productionComponent.ProductionOrderStarted -= HandleProductionOrderStarted;
                _productionComponent.ProductionOrderHarvested -= HandleProductionOrderHarvested;
                _productionComponent.ProductionOrderPartiallyHarvested -= HandleProductionOrderPartiallyHarvested;
            }

            if (_upgradeButtonCallDelegate != null)
            {
                _upgradeButtonCallDelegate.Clicked -= HandleUpgradeButtonClicked;
            }

            if (_infoButtonCallDelegate != null)
            {
                _infoButtonCallDelegate.Clicked -= HandleInfoButtonClicked;
            }

            _nextButtonCallDelegate.Clicked -= HandleNextButtonClicked;

            if(_prevButtonCallDelegate != null)
            { 
                _prevButtonCallDelegate.Clicked -= HandleNextButtonClicked;
            }
        }

        /// <summary>
        /// Marks this dialog as the HUD owner, disperses the HUD and turns off HUD tweening until
        /// RestoreHUD turns it back on.
        /// </summary>
        private void SetupHUDForDialog()
        {
            _S_currentOpenDialog = this;
            HUDTweenManager.RaiseTweenIfNotOnStack(HUDTweenType.DisperseAll);

            HUDTweenManager.tweeningEnabled = false;
        }

        /// <summary>
        /// Tweening is turned back on whatever the owner is, but the disperse is reset only when
        /// this dialog is still the owner.
        /// </summary>
        private void RestoreHUD()
        {
            HUDTweenManager.tweeningEnabled = true;
            //if a dialog on top of us is open, do not raise or reset ourselves because new dialogs will handle it
            if (_S_currentOpenDialog == this)
            {
                HUDTweenManager.RaiseReset(HUDTweenType.DisperseAll);
                _S_currentOpenDialog = null;
            }
        }

        /// <summary>
        /// Entry point after Awake; the call order matters: the HUD is claimed first, options and
        /// slots are built before any building event is subscribed, so the handlers always find a
        /// filled _slots list.
        /// </summary>
        public void InitWIthProductionBuilding(ProductionBuilding productionComponent, ProtoData data)
        {
            SetupHUDForDialog();
            
            _sourceData = data;
            
            // On this early return the dialog keeps the dispersed HUD but has no building, options
            // or slots; OnDestroy still restores the HUD.
            if (productionComponent == null || Data == null)
            {
                Debug.LogError("ProductionComponent and ProtoIndustry data can't be null");
                return;
            }
            
            _productionComponent = productionComponent;
            
            if (Data != null && _titleLabel != null)
            {
                _titleLabel.text = Data.GetItemName();

                if (_buildingLevelLabel != null)
                {
                    // Fills the level placeholder of the localized text with the data's level.
                    _buildingLevelLabel.text = ZLoc.T2("Dialogs", "BuildingLevelToShow", new object[] { "level", Data.level });
                }
            }    

            InitOrderOptionsGrid();
            InitSlots();

            // Report the first completed order that can't be harvested
            List<ProductionBuildingOrder> completedOrders = _productionComponent.GetCompletedOrders();
            if (completedOrders.Count > 0)
            {
                ProductionOrderErrorType errorType;
                for (int i = 0; i < completedOrders.Count; i++)
                {
                    if (!_productionComponent.CanHarvestProductionOrder(completedOrders[i], out errorType))
                    {
                        HandleError(errorType);
                        break;
                    }
                }
            }
                       
            // Subscribed after InitSlots, so HandleProductionOrderStarted and the harvest handlers
            // work on slots that already exist.
            _productionComponent.ProductionOrderStarted += HandleProductionOrderStarted;
            _productionComponent.ProductionOrderHarvested += HandleProductionOrderHarvested;
            _productionComponent.ProductionOrderPartiallyHarvested += HandleProductionOrderPartiallyHarvested;

            UpgradeableBuilding upgradeableBuilding = _productionComponent != null ? _productionComponent.gameObject.GetComponent<UpgradeableBuilding>() : null;
            if (upgradeableBuilding != null)
            {
                upgradeableBuilding.OnUpgradeStatusChanged += OnUpgradeStatusChanged;
                // Called once directly so the upgrade groups match the current state before any
                // status change event arrives.
                OnUpgradeStatusChanged(upgradeableBuilding.CanUpgradeRightNow());
            }
            else
            {
                OnUpgradeStatusChanged(false);
            }
            
            if (_upgradeButtonCallDelegate != null)
            {
                // The upgrade handler is attached only when the button is shown, so a hidden
                // button adds no subscription.
                if (ShouldShowUpgradeButton())
                {
                    _upgradeButtonCallDelegate.Clicked += HandleUpgradeButtonClicked;
                    _upgradeButtonCallDelegate.gameObject.SetActive(true);
                }
                else
                {
                    _upgradeButtonCallDelegate.gameObject.SetActive(false);
                }
            }

            if (_infoButtonCallDelegate != null)
            {
                _infoButtonCallDelegate.Clicked += HandleInfoButtonClicked;
            }

            // The previous button follows the next button: it is shown and wired only when the
            // next button is.
            if (ShouldShowNextButton())
            {
                _nextButtonCallDelegate.Clicked += HandleNextButtonClicked;
                _nextButtonCallDelegate.gameObject.SetActive(true);

                if (_prevButtonCallDelegate != null)
                {
                    _prevButtonCallDelegate.Clicked += HandlePrevButtonClicked;
                    _prevButtonCallDelegate.gameObject.SetActive(true);
                }
            }
            else
            {
                _nextButtonCallDelegate.gameObject.SetActive(false);

                if (_prevButtonCallDelegate != null)
                {
                    _prevButtonCallDelegate.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Builds the option grid in three passes: unlocked options of this level in their data
        /// order, then at most one locked option of this level, then options that appear only at
        /// higher levels, shown locked with the level that adds them.
        /// </summary>
        private void InitOrderOptionsGrid()
        {
            if (Data != null && Data.productionOrderOptionIds != null)
            {
                SVObstruction obstruction;

                GameObject go;
                ProductionOrderOptionUI productionOrderOptionUI;
                ProtoProductionOrderOption productionOrderOption;

                // Starts at 1 and adds an area-of-effect bonus given in percent; a farm with a
                // bonus of 25 gets 1 + 25 * 0.01 = 1.25.
                float bonusMultiplier = 1;

                if (_productionComponent != null && _productionComponent.Data.isFarm)
                {
                    obstruction = _productionComponent.GetComponent<SVObstruction>();
                    if (obstruction != null)
                    {
                        bonusMultiplier += (AreaOfEffectManager.GetTargetBonus(AreaOfEffectType.FARM_GOODS, obstruction) * .01f);
                    }
                }
                else if (_productionComponent != null && _productionComponent.Data.isTruckDepot)
                {
                    SVObstruction truckDepotObstruction = _productionComponent.GetComponent<SVObstruction>();
                    if (truckDepotObstruction != null)
                    {
                        bonusMultiplier += (AreaOfEffectManager.GetTargetBonus(AreaOfEffectType.TRUCK_GOODS, truckDepotObstruction) * .01f);
                    }
                }

                // Locked options are held back so every unlocked option comes first in the grid.
                List<ProtoProductionOrderOption> lockedOptions = new List<ProtoProductionOrderOption>(0);

                foreach (string productionOrderOptionId in Data.productionOrderOptionIds)
                {
                    productionOrderOption = SVProtoDatabase.GetDataByTypeAndId<ProtoProductionOrderOption>(productionOrderOptionId);
                    if (productionOrderOption != null)
                    {
                        // Check against locked options
                        if (productionOrderOption.unlockPrereq != null && !productionOrderOption.unlockPrereq.Met(true))
                        {
                            // Stash and handle later
                            lockedOptions.Add(productionOrderOption);
                            continue;
                        }

                        // Not locked? Build and insert the option.
                        go = NGUITools.AddChild(_orderOptionsGrid.gameObject, _productionOrderOptionPrefab.gameObject);
                        _orderOptionsGrid.AddChild(go.transform);
            
                        productionOrderOptionUI = go.GetComponent<ProductionOrderOptionUI>();
                        _options.Add(productionOrderOptionUI);
                        // Passes the order time after building boosts and the bonus multiplier
                        // worked out above.
                        productionOrderOptionUI.InitUnlocked(productionOrderOption, HandleProductionOrderOptionSelected, this, _productionComponent.GetBoostedOrderTime(productionOrderOption), bonusMultiplier);
                    }
                }

                // Handle locked ones later.
                foreach (ProtoProductionOrderOption lockedOption in lockedOptions)
                {
                    // Create a locked order option
                    go = NGUITools.AddChild(_orderOptionsGrid.gameObject, _productionOrderOptionPrefab.gameObject);
                    _orderOptionsGrid.AddChild(go.transform);
        
                    productionOrderOptionUI = go.GetComponent<ProductionOrderOptionUI>();
                    _options.Add(productionOrderOptionUI);
                    // No click callback is given, so clicking this option does nothing in this
                    // dialog; the option gets the unmet prerequisite instead of a level.
                    productionOrderOptionUI.InitLocked(lockedOption, null, this, lockedOption.unlockPrereq);
                    // Only show the next one after a locked order!
                    break;
                }

                // Iterate through other buildings to see if there's some locked options
                {
                    ProtoIndustry data = Data;
                    ProtoIndustry previousDialogdata = null;

                    while (!string.IsNullOrEmpty(data.nextLevelId))
                    {
                        previousDialogdata = SVProtoDatabase.GetDataByTypeAndId<ProtoIndustry>(data.nextLevelId);
                        if (previousDialogdata != null)
                        {
                            // Treats the extra ids at the end of the higher level's list as new:
                            // if this level has 3 ids and the next has 5, ids at indices 3 and 4
                            // are added locked with the next level's number. A count of zero or
                            // less adds nothing.
                            int numBuildings = previousDialogdata.productionOrderOptionIds.Length - data.productionOrderOptionIds.Length;
                            int startIndex = data.productionOrderOptionIds.Length;

                            for (int ii = 0; ii < numBuildings; ii++)
                            {
                                productionOrderOption = SVProtoDatabase.GetDataByTypeAndId<ProtoProductionOrderOption>(previousDialogdata.productionOrderOptionIds[startIndex + ii]);
                                if (productionOrderOption != null)
                                {
                                    // Create a locked order option
                                    go = NGUITools.AddChild(_orderOptionsGrid.gameObject, _productionOrderOptionPrefab.gameObject);
                                    _orderOptionsGrid.AddChild(go.transform);

                                    productionOrderOptionUI = go.GetComponent<ProductionOrderOptionUI>();
                                    _options.Add(productionOrderOptionUI);
                                    // Clicking one of these options goes to
                                    // HandleLockedOptionClicked, which may open the upgrade flow.
                                    productionOrderOptionUI.InitLocked(productionOrderOption, HandleLockedOptionClicked, this, previousDialogdata.level);
                                }
                            }

                            // Moves up one level so the next pass compares that level against the
                            // level above it.
                            data = previousDialogdata;
                            previousDialogdata = null;
                        }
                        else
                        {
                            break;
                        }
                    }
                    // Laid out once after all three passes have added their children.
                    _orderOptionsGrid.Reposition();

                    go = null;
                    productionOrderOptionUI = null;
                    previousDialogdata = null;
                    productionOrderOption = null;
                }
            }

            // Runs even when the data has no option ids, leaving the panel at its first index.
            _orderOptionsSnappedDraggablePanel.SnapToIndexWithMomentum(0);
        }

        /// <summary>
        /// Turns an order error into a localized fly-off text whose key is a per-error prefix plus
        /// the group name or level-stripped id; CANNOT_AFFORD, ORDER_NOT_READY and any value
        /// without a case leave the message null, so nothing is shown.
        /// </summary>
        void HandleError(ProductionOrderErrorType errorType)
        {
            string errorMessage = null;
            float? delay = null;
            switch (errorType)
            {
                case ProductionOrderErrorType.NEED_MORE_SLOTS:
                    errorMessage = ZLoc.T2("Dialogs", "NeedMoreSlots_" + Data.groupName);
                    // Pulses only the first extra slot and delays the text by 0.8 seconds; when no
                    // slot is extra, the delay stays null.
                    foreach (var productionSlotUI in _slots)
                    {
                        if (productionSlotUI.IsExtra)
                        {
                            delay = 0.8f;
                            productionSlotUI.Pulse();
                            break;
                        }
                    }
                    break;
                case ProductionOrderErrorType.OUT_OF_SLOTS:
                    // Prefers a key made from the level-stripped id, and falls back to the group
                    // name key when no such key exists.
                    if (ZLoc.Exists("Dialogs", "OutOfSlots_" + Data.StripLevelFromProtoID()))
                    {
                        errorMessage = ZLoc.T2("Dialogs", "OutOfSlots_" + Data.StripLevelFromProtoID());
                    }
                    else
                    {
                        errorMessage = ZLoc.T2("Dialogs", "OutOfSlots_" + Data.groupName);
                    }
                    break;
                case ProductionOrderErrorType.INVENTORY_FULL:
                    errorMessage = ZLoc.T2("Dialogs", "InventoryFull_" + Data.groupName);
                    // The stat is sent only for queue buildings, with the current Specialists
                    // inventory cap as its value.
                    if (Data.QueueOrders)
                    {
                        StatManager.Instance.TrackCount("dialog",
                                "view",
                                "out_of_resources",
                                "upgrade",
                                "pro_inventory",
                                 InventoryHelper.GetInventoryCap("Specialists").ToString(), 1);
                    }
                    if (_inventoryFullTweener != null)
                    {
                        _inventoryFullTweener.DoTween();
                    }
                    break;
                case ProductionOrderErrorType.CANNOT_AFFORD:
                    break;
                case ProductionOrderErrorType.ORDER_NOT_READY:
                    break;
            }

            // The text stays for 3.5 seconds and starts after the pulse delay of 0.8 seconds when
            // one was set, otherwise after 0.1 seconds.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                if (delay != null)
                {
                    SVFlyOffTextManager.Instance.SpawnTextScreenCenter(errorMessage, 3.5f, Color.white, false, true, false, (delay == null) ? 0.1f : delay.Value);
                }
                else
                {
                    SVFlyOffTextManager.Instance.SpawnTextScreenCenter(errorMessage, 3.5f, Color.white, false, true, false, 0.1f);
                }
            }
        }

        /// <summary>
        /// Rebuilds the slot row from the building's orders: it sizes _slots, lays out the grid,
        /// then calls Init on every slot in the order in-progress, empty (queue buildings),
        /// completed, empty (slot buildings), purchasable and locked. With tween, slots whose order
        /// moved slide from their old position.
        /// </summary>
        private void InitSlots(bool tween = true)
        {
            // Unity's overloaded null check, true once this component has been destroyed, such as
            // when the call comes in after the dialog closed.
            if (this == null)
            {
                // no need to update the the ui if my components are deleted already
                return;
            }

            var productionBuilding = this._productionComponent;

            ProtoIndustry data = null;
            if (!string.IsNullOrEmpty(Data.nextLevelId))
            {
                data = SVProtoDatabase.GetDataByTypeAndId<ProtoIndustry>(Data.nextLevelId);
            }

            // Get max slots for entire list of orders 
            int maxSlots = Mathf.Min(Data.AdjustedMaxParallelOrders(productionBuilding.InstanceId) + 1, Data.AdjustedPotentialMaxParallelOrders(productionBuilding.InstanceId));
            if(data != null)
            {
                maxSlots = Mathf.Max(maxSlots, Mathf.Min(data.AdjustedMaxParallelOrders(productionBuilding.InstanceId) + 1, data.AdjustedPotentialMaxParallelOrders(productionBuilding.InstanceId)));
            }

            List<ProductionBuildingOrder> completedOrders = productionBuilding.GetCompletedOrders();
            List<ProductionBuildingOrder> inProgressOrders = productionBuilding.GetInProgressOrders();

            // Empty slots still free at the current level; with an adjusted max of 2 and one order
            // in progress this is 2 - 0 - 1 = 1, and it is never below zero.
            int slotsNeeded = Mathf.Max(0, Data.AdjustedMaxParallelOrders(productionBuilding.InstanceId) - completedOrders.Count - inProgressOrders.Count);
            // Guarantees a slot for every existing order and every free slot even when the counts
            // above come out smaller.
            maxSlots = Mathf.Max(maxSlots, inProgressOrders.Count + completedOrders.Count + slotsNeeded);

            // Old positions are keyed by the order object, so an order that lands in a different
            // slot after the rebuild can slide from where it was.
            Dictionary<ProductionBuildingOrder, Vector3> previousLocations = new Dictionary<ProductionBuildingOrder, Vector3>();
            List<Vector3> prevEmptyLocations = new List<Vector3>(0);

            // Without tween no positions are recorded, so no slot slides and no new in-progress
            // slot plays Spawn.
            if (tween)
            {
                for (int i = 0; i < _slots.Count; i++)
                {
                    ProductionSlotUI slot = _slots[i];
                    if (slot.Order != null)
                    {
                        previousLocations[slot.Order] = slot.transform.position;
                    }
                    else
                    {
                        prevEmptyLocations.Add(slot.transform.position);
                    }
                }
            }

            // Clamp the slot count to max
            while (_slots.Count > maxSlots)
            {
                _slots[0].transform.parent = null;
                Destroy(_slots[0].gameObject);
                _slots.RemoveAt(0);
            }

            // Extend the slot count to min
            while (_slots.Count < maxSlots)
            {
                CreateSlot();
            }

            // Widens the grid to one column per slot so the whole row stays on a single line,
            // never fewer than the column count first seen.
            UIGridWidget slotsPanel = _slotsGrid.gameObject.GetComponent<UIGridWidget>();
            if (slotsPanel != null)
            {
                if (!originalColumns.HasValue)
                {
                    originalColumns = slotsPanel.Columns;
                }
                slotsPanel.Columns = Mathf.Max(originalColumns ?? 6, (float)maxSlots);
                slotsPanel.Reposition();
            }
            _slotsGrid.Reposition();

            int slotIndex = 0;
            ProductionSlotUI productionSlotUI;
            Vector3 location;

            // Add in-progress slots
            foreach (ProductionBuildingOrder order in inProgressOrders)
            {
                productionSlotUI = _slots[slotIndex];
                // In-progress slots get click, rush and done callbacks, so the player can rush
                // them and the dialog hears when they finish.
                productionSlotUI.Init(slotIndex, order, false, HandleProductionSlotClicked, HandleProductionOrderRushed, HandleProductionOrderDone, null, null);
                if (previousLocations.TryGetValue(order, out location))
                {
                    productionSlotUI.TweenFrom(location);
                }
                else if (tween)
                {
                    // An in-progress order with no recorded position is new to the row and plays
                    // its spawn animation instead of sliding.
                    productionSlotUI.Spawn();
                }
                slotIndex++;
            }

            // Add empty slots
            if (Data.QueueOrders)
            {
                for (int i = 0; i < slotsNeeded; i++)
                {
                    productionSlotUI = _slots[slotIndex];
                    productionSlotUI.Init(slotIndex, null, false, null, null, null, null, null);
                    if (i < prevEmptyLocations.Count)
                    {
                        productionSlotUI.TweenFrom(prevEmptyLocations[i]);
                    }
                    slotIndex++;
                }
            }

            // Add completed slots
            foreach (ProductionBuildingOrder order in completedOrders)
            {
                productionSlotUI = _slots[slotIndex];
                // Completed slots get no rush or done callback but get CanCollect, so the slot can
                // tell whether it may be collected now.
                productionSlotUI.Init(slotIndex, order, false, HandleProductionSlotClicked, null, null, CanCollect, null);
                if (previousLocations.TryGetValue(order, out location))
                {
                    productionSlotUI.TweenFrom(location);
                }

                slotIndex++;
            }

            // Slot buildings place their empty slots after the completed ones.
            if (!Data.QueueOrders)
            {
                for (int i = 0; i < slotsNeeded; i++)
                {
                    productionSlotUI = _slots[slotIndex];
                    productionSlotUI.Init(slotIndex, null, false, null, null, null, null, null);
                    if (i < prevEmptyLocations.Count)
                    {
                        productionSlotUI.TweenFrom(prevEmptyLocations[i]);
                    }

                    slotIndex++;
                }
            }

            // Add purchasable extra slots
            for (int i = slotIndex; i < Math.Min(maxSlots, Data.AdjustedPotentialMaxParallelOrders(productionBuilding.InstanceId)); i++)
            {
                productionSlotUI = _slots[slotIndex];
                productionSlotUI.Init(slotIndex, null, true, HandleExtraSlotClicked, null, null, null, GetExtraSlotCost);
                slotIndex++;
            }

            // Add locked slots
            for (int i = slotIndex; i < maxSlots; i++)
            {
                productionSlotUI = _slots[i];
                productionSlotUI.Init(slotIndex, null, true, HandleLockedSlotClicked, null, null, null, null);
                slotIndex++;
            }

            data = null;
            completedOrders = null;
            inProgressOrders = null;
        }

        /// <summary>
        /// Instantiates a slot under the slot grid, registers it with the grid and appends it to
        /// _slots; InitSlots sets it up afterwards.
        /// </summary>
        private ProductionSlotUI CreateSlot()
        {
            // Spawn a slot and set its parameters to empty.
            var go = NGUITools.AddChild(_slotsGrid.gameObject, _productionSlotPrefab.gameObject);
            
            _slotsGrid.AddChild(go.transform);
            
            ProductionSlotUI productionSlotUI = go.GetComponent<ProductionSlotUI>();                             
            _slots.Add(productionSlotUI);
            
            return productionSlotUI;
        }

        /// <summary>
        /// Tries to start the order at once; when the player cannot afford it, opens the
        /// out-of-resources flow, whose success handler retries the start after the purchase. An OK
        /// start plays the flying icon, slot errors are tracked with the current extra slot cost,
        /// and every result goes through HandleError.
        /// </summary>
        private void HandleProductionOrderOptionSelected(ProductionOrderOptionUI orderOptionUI)
        {
            if (Data.QueueOrders)
            {
                StatManager.Instance.TrackCount("board",
                        "click",
                        "civic",
                        "train_pros",
                        Data.id,
                        orderOptionUI.Data.id, 1);
            }

            ProtoProductionOrderOption orderOption = orderOptionUI.Data;
            if (orderOption != null && _productionComponent != null)
            {
                // Start a production order
                ProductionOrderErrorType errorType;
                _productionComponent.StartProductionOrder(orderOption, out errorType);

                // OOR check
                if (errorType == ProductionOrderErrorType.CANNOT_AFFORD)
                {
                    // Only costs with a positive amount are passed to the out-of-resources flow.
                    List<ProtoItemAmount> itemCosts = new List<ProtoItemAmount>(0);
                    foreach (var cost in orderOption.investment.costs)
                    {
                        if (cost != null && cost.amount > 0)
                        {
                            itemCosts.Add(cost);
                        }
                    }

                    // True when more than one cost entry remains after the filter.
                    bool multiIngredientRequest = itemCosts.Count > 1;

                    //Stat Tracking - out_of_resources dialog view
                    string action = null, item = null, dialog = null, category = null;
                    // Craft buildings send one view stat for each item still missing, with the
                    // hard currency cost of the missing amount; other buildings instead pass
                    // category, item and action on to the out-of-resources flow.
                    if (Data is ProtoCraft)
                    {
                        List<ProtoItemAmount> remainingItemCosts = InventoryHelper.GetRemainingItemList(itemCosts);
                        foreach (ProtoItemAmount rItem in remainingItemCosts)
                        {
                            int hcForCurrency = HardCurrencyHelper.GetHCCostForAmountOfItem(rItem.item, rItem.amount);
                            StatManager.Instance.TrackCount("dialog",
                                "view",
                                "out_of_resources",
                                "train",
                                rItem.item,
                                Data.id, hcForCurrency);
                        }

                        dialog = "pro_training";
                    }
                    else
                    {
                        dialog = "goods_production";
                        category = "order";
                        item = "goods";
                        action = Data.id;
                    }

                    ProtoItemAmount[] costsArr = itemCosts.ToArray();
                    bool multRequest = multiIngredientRequest;
                    bool freeLibraryButton_NonFunctional = false;
                    string dialogName = dialog;

                    // Runs after the player buys the missing resources: it raises
                    // ProductionOrderBuyThrough, tracks click stats for craft buildings, then
                    // starts the same order again and reports that result.
                    OORSuccessHandler buyResourcesSuccessHandler = delegate (int hcSpent, List<ProtoItemAmount> itemsBought)
                    {
                        if (ProductionOrderBuyThrough != null && _productionComponent != null)
                        {
                            string buildingId = _productionComponent.Data.id;
                            string buildingGroupName = _productionComponent.Data.groupName;
                            ProductionOrderBuyThrough(buildingId, buildingGroupName, orderOptionUI.Data.id, hcSpent, itemsBought);
                        }

                        if (Data is ProtoCraft)
                        {
                            foreach (ProtoItemAmount rItem in itemsBought)
                            {
                                int hcForCurrency = HardCurrencyHelper.GetHCCostForAmountOfItem(rItem.item, rItem.amount);
                                StatManager.Instance.TrackCount("dialog",
                                    "click",
                                    "out_of_resources",
                                    "train",
                                    rItem.item,
                                    Data.id, hcForCurrency);
                            }
                        }
                        _productionComponent.StartProductionOrder(orderOption, out errorType);
                        if (errorType == ProductionOrderErrorType.OK)
                        {
                            PlayIconAnimation(orderOption.fictionIcon, orderOptionUI.FictionIcon);
                        }

                        HandleError(errorType);
                    };

                    // Cancelling the purchase does nothing; the CANNOT_AFFORD result has already
                    // gone through HandleError, which shows no text for it.
                    OORCancelHandler buyResourcesCancelHandler = delegate ()
                    {
                    };

                    InventoryHelper.OutOfResources(costsArr, multRequest,
                        freeLibraryButton_NonFunctional, dialogName,
                        buyResourcesSuccessHandler, buyResourcesCancelHandler,
                        null, category, item, action);
                }

                if (errorType == ProductionOrderErrorType.OK)
                {
                    PlayIconAnimation(orderOption.fictionIcon, orderOptionUI.FictionIcon);
                }
                else if (errorType == ProductionOrderErrorType.NEED_MORE_SLOTS ||
                    errorType == ProductionOrderErrorType.OUT_OF_SLOTS)
                {
                    // The stat's value is what the next extra slot would cost, or 0 when none can
                    // be bought.
                    StatManager.Instance.TrackCount("dialog",
                        "view",
                        "out_of_resources",
                        "queue",
                        orderOptionUI.Data.id,
                        Data.id, GetExtraSlotCost());
                }

                HandleError(errorType);
            }
        }

        /// <summary>
        /// Locked options added from higher levels lead to the upgrade dialog, but only while the
        /// data says the building can upgrade.
        /// </summary>
        private void HandleLockedOptionClicked(ProductionOrderOptionUI order)
        {
            // For locked buildings we will show a lock underneath
            // Right now, the only way to lock an option is to select a larger active building
            if (ShouldShowUpgradeButton())
            {
                // If we are allowed to, and there is a locked option underneath/around the current active one, we will upgrade to it
                HandleUpgradeButtonClicked(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Harvests the clicked order when CanCollect allows it; a blocked harvest is reported as
        /// ORDER_NOT_READY, which HandleError shows no text for.
        /// </summary>
        private void HandleProductionSlotClicked(ProductionBuildingOrder order)
        {
            if (order != null)
            {
                ProductionOrderErrorType errorType;
                bool orderCanBeHarvested =  CanCollect(order);

                if( orderCanBeHarvested )
                {
                    if (Data.QueueOrders)
                    {
                        StatManager.Instance.TrackCount("board",
                            "click",
                            "civic",
                            "collect_pros",
                            Data.id,
                            order.Data.id, 1);
                    }

                    _productionComponent.HarvestCompletedOrder(order, out errorType);
                    if (errorType == ProductionOrderErrorType.OK)
                    {
                        if (Data.QueueOrders)
                        {
                            // If this is a queue building, we need to reposition all the slots and players, to account for shifting orders
                            InitSlots(false);
                        }
                        else
                        {
                            // if this is a slot buildings, we don't need to reposition - just reset this slot
                            int slotIndex = 0;
                            // Searches for the slot holding the harvested order; if none holds it,
                            // slotIndex ends at Count and nothing is reconfigured.
                            while (slotIndex < _slots.Count && _slots[slotIndex].Order != order)
                            {
                                slotIndex++;
                            }

                            // Reconfigures every slot after the harvested one; slots before it are
                            // left as they are.
                            for (int nextSlotIndex = slotIndex + 1; nextSlotIndex < _slots.Count; nextSlotIndex++)
                            {
                                _slots[nextSlotIndex].Reconfigure();
                            }
                        }
                    }
                }
                else //confirmed, the order is not ready to be harvested
                {
                    errorType = ProductionOrderErrorType.ORDER_NOT_READY;
                }

                HandleError(errorType);
            }
        }
        
         /// <summary>
         /// Counts a rush stat for queue buildings, rushes the order and reports the result through
         /// HandleError.
         /// </summary>
         private void HandleProductionOrderRushed(ProductionBuildingOrder order)
         {
            if (order != null)
            {
                if (Data.QueueOrders)
                {
                    StatManager.Instance.TrackCount("board",
                            "click",
                            "civic",
                            "rush_pros",
                            Data.id,
                            order.Data.id, 1);
                }

                 ProductionOrderErrorType errorType;
                _productionComponent.RushProductionOrder(order, out errorType);
                HandleError(errorType);
            }
         }

        /// <summary>
        /// Only queue buildings rebuild, with tween, so the finished order slides into its place
        /// among the completed orders.
        /// </summary>
        private void HandleProductionOrderDone(ProductionBuildingOrder order)
        {
            if (Data.QueueOrders)
            {
                InitSlots(true);
            }
        }

        /// <summary>
        /// Slot buildings can collect any order; queue buildings can collect only the first
        /// completed order, by reference, so with completed orders [A, B] clicking B is refused
        /// until A has been collected.
        /// </summary>
        private bool CanCollect(ProductionBuildingOrder order)
        {
            if (order == null) return false;
            if (!Data.QueueOrders) return true;

            List<ProductionBuildingOrder> completedOrders = _productionComponent.GetCompletedOrders();

            if (completedOrders.Count <= 0) return false;
            
             return ReferenceEquals(completedOrders[0], order);
        }

         private static int ExtraSlotFactor
         {
             // A numeric proto database setting, truncated to an int.
             get { return (int) SVProtoDatabase.GetSetting("ProductionSlotCostFactor"); }
         }

        /// <summary>
        /// The next extra slot costs the count of slots already bought plus one, times
        /// ExtraSlotFactor. With 2 initial slots, an adjusted max of 3 and a factor of 10 this is
        /// (1 + 1) * 10 = 20; it is 0 when the count is negative or every additional slot is
        /// already bought.
        /// </summary>
        private int GetExtraSlotCost()
        {
            if (Data == null)
            {
                return 0;
            }

             var ammountOfSlotsPurchased = Data.AdjustedMaxParallelOrders(_productionComponent.InstanceId) - Data.GetInitialSlots();
             if (ammountOfSlotsPurchased < 0 || ammountOfSlotsPurchased >= Data.AdditionalSlots)
             {
                 return 0;
             }
             
             return (ammountOfSlotsPurchased + 1) * ExtraSlotFactor;
        }

        /// <summary>
        /// Runs only while fewer extra slots have been bought than the data's AdditionalSlots; it
        /// picks the first locked slot, charges the cost in hard currency and adds the slot only
        /// when the payment succeeds.
        /// </summary>
        private void HandleExtraSlotClicked(ProductionBuildingOrder order)
        {
            if (ProductionBuildingManager.Instance != null &&
                Data.AdditionalSlots > ProductionBuildingManager.Instance.GetExtraSlots(Data.id, _productionComponent.InstanceId))
            {
                if (Data.QueueOrders)
                {
                    StatManager.Instance.TrackCount("board",
                        "click",
                        "civic",
                        "add_queue",
                        Data.id,
                        Data.AdjustedMaxParallelOrders(_productionComponent.InstanceId).ToString(), 1);
                }

                ProductionSlotUI emptySlot = null;
                int slotIndex = 0;

                // The chosen index is only reported through ProductionBuildingExtraSlotPurchased;
                // the slot itself is set up again by InitSlots.
                for (int i = 0, l = _slots.Count; i < l; i++)
                {
                    ProductionSlotUI productionSlotUI = _slots[i];
                    if (productionSlotUI.IsLocked)
                    {
                        emptySlot = productionSlotUI;
                        slotIndex = i;
                        break;
                    }
                }

                if (emptySlot != null)
                {
                    // The cost is read before the slot is added, so the event reports the price
                    // actually paid rather than the next slot's price.
                    int cost = GetExtraSlotCost();
                    System.Action complete = () =>
                    {
                        ProductionBuildingManager.Instance.AddExtraSlot(Data.id, _productionComponent.InstanceId);
                        InitSlots(!ProductionSlotUI.whichMode);
                        if (ProductionBuildingExtraSlotPurchased != null)
                        {
                            ProductionBuildingExtraSlotPurchased(cost, Data.groupName, Data.id, slotIndex);
                        }
                    };

                    //Stat Tracking - hc_remove order_slot
                    HardCurrencyHelper.TryRemoveHC(cost,
                        "ExtraProductionSlot",
                        delegate
                        {
                            complete();
                        }, 
                        delegate
                        {

                        },
                        null, null, false, false, "crafting", "queue", Data.id);
                }
            }
        }

        /// <summary>
        /// Locked slots lead to the upgrade dialog, but only while the data says the building can
        /// upgrade.
        /// </summary>
        private void HandleLockedSlotClicked(ProductionBuildingOrder order)
        {
            // For locked slots we will see if there is an upgrade available
            if (ShouldShowUpgradeButton())
            {
                HandleUpgradeButtonClicked(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Closes this dialog first and then asks the building's UpgradeableBuilding component to
        /// open its own dialog; a building without that component only logs an error and the dialog
        /// stays open.
        /// </summary>
        private void HandleUpgradeButtonClicked(object sender, EventArgs e)
        {
            UpgradeableBuilding ub = _productionComponent.gameObject.GetComponent<UpgradeableBuilding>();
            if (ub != null)
            {
                // Upgradeable buildings handle their own dialog closings.
                CloseDialog(false, false);
                ub.TryOpenDialog(false);
            }
            else
            {
                Debug.LogError("Is not an upgradeable building");
            }
        }

        private void HandleInfoButtonClicked(object sender, EventArgs e)
        {
            // The ShowInfo setter refreshes every option UI.
            ShowInfo = !ShowInfo;
        }

        /// <summary>
        /// Listeners switch to the next building; the dialog itself does nothing more.
        /// </summary>
        private void HandleNextButtonClicked(object sender, EventArgs e)
        {
            if (NextButtonClicked != null)
            {
                NextButtonClicked(this, true);
            }
        }

        /// <summary>
        /// Raises the same event as the next button, with false to ask for the previous building.
        /// </summary>
        private void HandlePrevButtonClicked(object sender, EventArgs e)
        {
            if(NextButtonClicked != null)
            {
                NextButtonClicked(this, false);
            }
        }

        private bool ShouldShowNextButton()
        {
            // Needs _productionComponent, so it is only called after InitWIthProductionBuilding
            // has passed its null check.
            return NextButtonHelper.ShouldShowNextButton(Data, _productionComponent.gameObject);
        }

        private bool ShouldShowUpgradeButton()
        {
            // Used by the upgrade button, locked option clicks and locked slot clicks.
            return Data.CanUpgrade();
        }

        /// <summary>
        /// Building event for a newly started order: the order fills the first slot without an
        /// order and plays its spawn animation. If no such slot exists, it logs an error and the
        /// order gets no slot until the next InitSlots.
        /// </summary>
        private void HandleProductionOrderStarted(ProductionBuildingOrder order)
        {
            ProductionSlotUI emptySlot = null;
            int slotIdx = 0;
            for (int i = 0, l = _slots.Count; i < l; i++)
            {
                ProductionSlotUI productionSlotUI = _slots[i];
                if (productionSlotUI.Order == null)
                {
                    emptySlot = productionSlotUI;
                    slotIdx = i;
                    break;
                }
            }

            if (emptySlot == null)
            {
                Debug.LogError("Couldn't find an empty slot. How did this happen?");
                return;
            }

            if (order != null)
            {
                // Gets the same callbacks InitSlots gives in-progress slots, so rush, done and
                // click all work on it.
                emptySlot.Init(slotIdx, order, false, HandleProductionSlotClicked, HandleProductionOrderRushed, HandleProductionOrderDone, null, null);
                emptySlot.Spawn();
            }
        }

        /// <summary>
        /// Slot buildings clear the harvested slot in place; queue buildings leave it, as
        /// HandleProductionSlotClicked rebuilds their whole row.
        /// </summary>
        private void HandleProductionOrderHarvested(ProductionBuildingOrder order, int harvestNum)
        {
            ProductionSlotUI slotUI = FindSlotUiForOrder(order);
            if (slotUI == null)
            {
                Debug.LogError("Couldn't find any slot for this order. How did this happen?");
                return;
            }

            if (!Data.QueueOrders)
            {
                // Reset the slot
                slotUI.ResetToEmpty();
            }
        }

        /// <summary>
        /// A partial harvest keeps the order in its slot, so only the reward text is refreshed.
        /// </summary>
        private void HandleProductionOrderPartiallyHarvested(ProductionBuildingOrder order, int harvestNum)
        {
            ProductionSlotUI slotUI = FindSlotUiForOrder(order);
            if (slotUI == null)
            {
                Debug.LogError("Couldn't find any slot for this order. How did this happen?");
                return;
            }

            // Update rewards
            slotUI.UpdateRewardText();
        }

        /// <summary>
        /// Returns the first slot whose Order equals the given order, or null when none matches.
        /// </summary>
        private ProductionSlotUI FindSlotUiForOrder(ProductionBuildingOrder order)
        {
            ProductionSlotUI foundSlotUI = null;
            foreach (ProductionSlotUI slotUI in _slots)
            {
                if (slotUI.Order == order)
                {
                    foundSlotUI = slotUI;
                    break;
                }
            }

            return foundSlotUI;
        }

        /// <summary>
        /// Spawns a temporary copy of the option's icon at 1.5 times its size by default, and moves
        /// it along a six-point curve from the option to this dialog's origin while it shrinks to
        /// nothing; OnIconAnimationEnd destroys it.
        /// </summary>
        private void PlayIconAnimation(string iconName, UISprite startIcon)
        {
            Transform startPos = startIcon.transform;

            GameObject iconSprite = NGUITools.AddChild(gameObject);
            UISprite sprite = iconSprite.AddComponent<UISprite>();
            UIHelper.SetIcon(sprite, iconName);
            sprite.depth = startIcon.depth;

            sprite.width = (int)(startIcon.width * _startOrderAnimScaleMultiplier);
            sprite.height = (int)(startIcon.height * _startOrderAnimScaleMultiplier);

            ZTween.Sequence sequence =
                ZTween.CreateSequence(true);

            Vector3[] nodes = new Vector3[6];

            // The path nodes are local to this dialog, so the icon's world position is converted
            // into that space.
            Vector3 startTweenPos = transform.InverseTransformPoint(startPos.position);
            iconSprite.transform.localPosition = startTweenPos;
            // First rises straight up by one and a half icon heights; a 100-high icon at (-300, 0)
            // goes to (-300, 150).
            Vector3 lowerArcPos = new Vector3(startTweenPos.x, startTweenPos.y + (startIcon.height * 1.5f), startTweenPos.z);

            nodes[0] = startTweenPos;
            nodes[1] = lowerArcPos;

            // Apex halfway between the start x and the origin, at the configured arch height:
            // (-150, 200) for that example.
            Vector3 higherArc = new Vector3(startTweenPos.x * .5f, _startOrderAnimArchHeight, 0);

            Vector3 ctrlPos1 = new Vector3(higherArc.x, lowerArcPos.y, lowerArcPos.z);
            Vector3 ctrlPos2 = new Vector3(lowerArcPos.x, higherArc.y, lowerArcPos.z);

            float ctrlFactor = 0.25f;
            // Takes 25 percent of the way from (-300, 200) to (-150, 150), giving (-262.5, 187.5)
            // for the example, which rounds the climb toward the apex.
            nodes[2] = Vector3.Lerp(ctrlPos2, ctrlPos1, ctrlFactor);
            nodes[3] = higherArc;

            ctrlPos1 = new Vector3(0, higherArc.y, lowerArcPos.z);
            ctrlPos2 = new Vector3(higherArc.x, 0, lowerArcPos.z);

            // Takes 25 percent of the way from (0, 200) to (-150, 0), giving (-37.5, 150) for the
            // example, a point on the drop toward the origin.
            nodes[4] = Vector3.Lerp(ctrlPos1, ctrlPos2, ctrlFactor);
            nodes[5] = Vector3.zero;

            ZTween.SequenceGroupInterface tweenSequence = sequence.AddGroup();
            
            float shrinkDelay = _startOrderShrinkDelaySec;

            //// Tween the thingies.
            float dur = _startOrderAnimLengthSec;
            tweenSequence.LocalPathTo(iconSprite,
                nodes,
                dur,
                ZTween.Ease.EaseOutCubic,
                0f,
                (data) =>
                {
                    // Skips the end handler when this dialog was destroyed before the tween
                    // finished.
                    if(this != null)
                    {
                        OnIconAnimationEnd(iconSprite);
                    }
                });

            // The shrink passes shrinkDelay as its last argument and lasts dur minus that, so with
            // the defaults both add up to the 0.6 second path.
            tweenSequence.ScaleTo(iconSprite, Vector3.zero, dur - shrinkDelay, ZTween.Ease.EaseOutQuad, shrinkDelay);
        }

        /// <summary>
        /// Destroys the flying icon, then tells listeners that the start animation is over.
        /// </summary>
        private void OnIconAnimationEnd(GameObject iconSprite)
        {
            Destroy(iconSprite);
            if (StartOrderIconAnimationFinished != null)
            {
                StartOrderIconAnimationFinished();
            }
        }

        /// <summary>
        /// Closes only while the SVDialog on this object exists and is not hidden.
        /// </summary>
        private void OnTouchedGameboard(SVGestureEvent gesture)
        {
            SVDialog dialog = gameObject.GetComponent<SVDialog>();
            if (dialog != null && !dialog.IsHidden())
            {
                CloseDialog();
            }
        }

        /// <summary>
        /// Same rule as the board touch: a touched entity closes the dialog only while it is
        /// visible.
        /// </summary>
        private void OnTouchedEntity(SVGestureEvent gesture, GameObject swallowedBy)
        {
            SVDialog dialog = gameObject.GetComponent<SVDialog>();
            if (dialog != null && !dialog.IsHidden())
            {
                CloseDialog();
            }
        }

        /// <summary>
        /// Fired by the UpgradeableBuilding and also called directly during setup; shows exactly
        /// one of the two upgrade groups.
        /// </summary>
        private void OnUpgradeStatusChanged(bool preReqMet)
        {
            // if the dialog is removed between initialization and full load the OnUpgradeStatusChanged will be fired
            // but the dialog will be null
            if (this == null)
            {
                return;
            }

            if (_canUpgradeGroup != null)
            {
                _canUpgradeGroup.SetActive(preReqMet);
            }

            if (_canNotUpgradeGroup != null)
            {
                _canNotUpgradeGroup.SetActive(!preReqMet);
            }
        }
}
