/*
 * Lets a building be funded by spending a configured amount of one item, and keeps its action-bar
 * supply button, its pick icon and its animation state in step with whether it can be funded.
 * Awake reads the funding item and amount from the building's proto data. Start hooks the action
 * bar, resource-change and became-fundable events, which OnDestroy unhooks. TryFund either funds
 * for free through the franchise building, spends the item and funds, or opens the
 * out-of-resources purchase flow, which calls TryFund again on success. A funding sequence stays
 * in progress until OnCompleteFundingSequence is raised for this building, or until a fallback
 * coroutine raises it itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Core.UI;
using Wellezo.Hsga.Persistence;
using Wellezo.Dravalin;
using Wellezo.Dravalin.Services.Rpc;
using Wellezo.Dravalin.Services.Timer;
using Wellezo.Dravalin.ZLocalization;

public class FundableBuilding : MonoBehaviour, IComponentInterface, IStateAnimated, ISimulationEntity
{
    /// <summary>
    /// The fallback coroutine compares this against SVTime.CurrentTime and checks once a second, so
    /// completion is forced after roughly six to seven seconds.
    /// </summary>
    private const long FUNDING_SEQUENCE_FALLBACK_TIME_SECONDS = 6;
    
    public Fundable fundableBuilding;
    private PickDisplayManager _pickDisplayManager;

    private AnimationStateControllerBase _animationStateController;

    private PickDisplay _pickDisplay;
    protected FeatureLock _featureLock;
    /// <summary>
    /// Set by OnResourceChanged and cleared in Update, so any number of funding-item changes within
    /// a frame cause a single pick refresh.
    /// </summary>
    private bool _resourcesChanged;
    private ActionBarController _actionBarController;
    private FranchiseFundableBuilding _franchiseBuilding;
    /// <summary>
    /// Time.time of the most recent StartFundingSequence; it stays 0 until then and TryFundNoUI
    /// does not update it.
    /// </summary>
    private float _lastFundTime = 0f;

    const string PICK_ICON = "HUD_icon_goods_u1";
    /// <summary>
    /// Used both to check whether the PickDisplay already has this pick and to look up its PickData
    /// by name.
    /// </summary>
    const string PICK_FUNDABLE_DATA_NAME = "fundWithGoods";
    const ActionBar.ButtonPosition ACTION_BAR_POSITION = ActionBar.ButtonPosition.Right;

    // Event handler variables and definitions
    public delegate void FundableBuildingResourcesPurchasedHandler(int hcSpent, List<ProtoItemAmount> resourcesBought, FundableBuilding fundableBuilding);

    public delegate void FundHarvestBuildingHandler(FundableBuilding building);

    /// <summary>
    /// These events are static and shared by every instance, so handlers receive the building and
    /// must filter on it themselves.
    /// </summary>
    public static event FundableBuildingResourcesPurchasedHandler FundableBuildingResourcesPurchased;
    public static event FundHarvestBuildingHandler OnStartFundingSequence;
    public static event FundHarvestBuildingHandler OnCompleteFundingSequence;
    public static event FundHarvestBuildingHandler OnFund;
    public static event FundHarvestBuildingHandler OnDefund;

    public ProtoItem FundingItem { get; private set; }
    public int FundingAmount { get; private set; }

    public SVDataScript DataScript { get; private set; }

    public float LastFundTime
    {
        get { return _lastFundTime; }
    }

    public static void RaiseFundableBuildingResourcesPurchased(int hcSpent, List<ProtoItemAmount> resourcesBought,
        FundableBuilding fundableBuilding)
    {
        if (FundableBuildingResourcesPurchased != null)
            FundableBuildingResourcesPurchased(hcSpent, resourcesBought, fundableBuilding);
    }

    /// <summary>
    /// Funding is configured only when the proto implements IProtoFundedHarvest; otherwise
    /// FundingItem stays null, and IsFundable then reports false.
    /// </summary>
    public void Awake()
    {
        _pickDisplayManager = PickDisplayManager.Instance;

        DataScript = this.gameObject.GetComponent<SVDataScript>();
        if (DataScript != null)
        {
            ProtoData protoInfo = SVProtoDatabase.GetDataByTypeAndId<ProtoData>(DataScript.ProtoInstanceName);
            if (protoInfo is IProtoFundedHarvest)
            {
                IProtoFundedHarvest protoFundedBuilding = protoInfo as IProtoFundedHarvest;
                this.Init(protoFundedBuilding.fundingItemName, protoFundedBuilding.fundingItemAmount);
            }
            else
            {
                Debug.LogError("Building does not implement any of the supported funding interfaces");
            }
        }
    }

    /// <summary>
    /// AddPickData runs before HandlePick so that the pick exists when its enabled states are first
    /// applied.
    /// </summary>
    private void Start()
    {
        _actionBarController = GetComponent<ActionBarController>();

        _animationStateController = this.gameObject.GetComponent<AnimationStateControllerBase>();

        _featureLock = GetComponent<FeatureLock>();
        if (_actionBarController != null)
        {
            _actionBarController.ActionBarSpawned += OnActionBarSpawned;
            _actionBarController.ActionBarDismissed += OnActionBarDismissed;
        }
        _franchiseBuilding = gameObject.GetComponent<FranchiseFundableBuilding>();

        // Add pick stuff
        AddPickData();

        SVEngineNotifications.ResourceChanged += OnResourceChanged;
        // Refreshes the pick when the building becomes fundable again, for example after a
        // harvest.
        fundableBuilding.BecameFundable += OnHarvested;

        HandlePick();
    }

    void Update()
    {
        if (_resourcesChanged)
        {
            _resourcesChanged = false;
            HandlePick();
        }
    }

    void OnDestroy()
    {
        SVEngineNotifications.ResourceChanged -= OnResourceChanged;
        // BecameFundable is unsubscribed only while the Fundable is valid; the other handlers are
        // removed unconditionally.
        if (fundableBuilding.IsValid)
        {
            fundableBuilding.BecameFundable -= OnHarvested;
        }

        if (_actionBarController != null)
        {
            _actionBarController.ActionBarSpawned -= OnActionBarSpawned;
            _actionBarController.ActionBarDismissed -= OnActionBarDismissed;
        }
    }

    /// <summary>
    /// Only changes to the funding item mark the pick dirty; with no FundingItem configured, every
    /// change is ignored.
    /// </summary>
    void OnResourceChanged(string inventoryName, string itemName, int amount, int delta, string reason)
    {
        if (FundingItem != null && itemName == FundingItem.id)
        {
            _resourcesChanged = true;
        }
    }

    /// <summary>
    /// The supply button is added only while the building can be funded and no funding sequence is
    /// running, but the pick is refreshed whenever CanFund holds. A franchise that can fund shows a
    /// free cost and the owner's player info; otherwise the button shows FundingAmount.
    /// </summary>
    private void OnActionBarSpawned(ActionBarController source, ActionBar actionBar)
    {
        if (fundableBuilding.CanFund())
        {
            if (!IsFundingSequenceInProgress)
            {
                var actionButtonPrefab = UIPrefabHelper.SupplyActionBarButtonPrefab();

                var supplyButton = actionBar.AddButton<ActionBarAmountTimeButton>(actionButtonPrefab, ActionBar.ButtonPosition.Right);
                supplyButton.Clicked += (s, e) => { TryFund(); };
                bool isFrachiseFunded = _franchiseBuilding != null && _franchiseBuilding.CanFranchiseFund();
                if (isFrachiseFunded)
                {
                    supplyButton.SetText(LocHelper.TDialog("Free_Cost"));
                    supplyButton.SetPlayerInfo(_franchiseBuilding.FranchiseMember.FranchiseOwnerPid);
                }
                else
                {
                    supplyButton.SetText(FundingAmount.ToString());
                }
                supplyButton.SetTime(fundableBuilding.GetFundingTime());
                supplyButton.SetFictionItem(FundingItem.icon);

                string locKey = "ActionBarBtn_Supply_Default";
                supplyButton.SetActionText(ZLoc.T("Dialogs", locKey, null));
            }
            HandlePick();
        }
    }

    void OnActionBarDismissed(ActionBarController source, ActionBar actionBar)
    {
        HandlePick();
    }

    /// <summary>
    /// Spends the item and calls DoFund directly. It skips the CanFund and franchise checks, the
    /// funding sequence, sounds and LastFundTime. It returns false with no side effects when the
    /// inventory is short.
    /// </summary>
    public bool TryFundNoUI()
    {
        var fundCost = new ProtoItemAmount[] { new ProtoItemAmount(FundingItem.id, FundingAmount) };
        bool fundingStarted = false;
        if (InventoryHelper.CheckItems(fundCost))
        {
            InventoryHelper.RemoveItem(FundingItem.id,
                FundingAmount,
                "Fund Building",
                HudResourceUpdateActionType.Instant,
                string.Empty);

            SpawnFlyoffText();
            DoFund();
            fundingStarted = true;
        }
        return fundingStarted;
    }

    public void TryFund()
    {
        TryFund(0, true);
    }

    public void TryFundWithData(int userData)
    {
        TryFund(userData, true);
    }

    
    /// <summary>
    /// Does nothing unless the Fundable is valid and can be funded, but ForceUISwallowedTouch is
    /// called on every path.
    /// </summary>
    public void TryFund(int userData, bool showUI)
	{
        if (fundableBuilding.IsValid && fundableBuilding.CanFund())
        {
            // fundCost stays null, meaning funding is free, when a franchise building exists and
            // either it can franchise-fund or a simulation is running and it is already
            // franchise-funded. Without a FranchiseFundableBuilding component, the item is always
            // charged.
            ProtoItemAmount[] fundCost = null;
            // check to see if this building is important enough for a friend to fund
            if (_franchiseBuilding == null || (!(_franchiseBuilding.CanFranchiseFund() || (CitySimulationManager.Instance.IsSimulating && _franchiseBuilding.IsFranchiseFunded))))
            {
                fundCost = new ProtoItemAmount[] {new ProtoItemAmount(FundingItem.id, FundingAmount)};
            }

            // A null cost skips the inventory check and spends nothing.
            if (fundCost == null)
            {
                StartFundingSequence();
            }
            else if (InventoryHelper.CheckItems(fundCost))
            {

                InventoryHelper.RemoveItem(FundingItem.id,
                    FundingAmount,
                    "Fund Building",
                    HudResourceUpdateActionType.Instant,
                    string.Empty);

                SpawnFlyoffText();
                StartFundingSequence();
            }
            else
            {
                // handler to take to fund page to purchase resource
                OORSuccessHandler purchaseDone =
                    (hcSpent, missingItems) =>
                    {
                        RaiseFundableBuildingResourcesPurchased(hcSpent, missingItems, this);
                        TryFund();
						if (_actionBarController != null)
						{
							_actionBarController.SpawnActionBar();
						}
                    };
				
				// handler to take to refresh the action bar when purchase dialog is dismissed
				OORCancelHandler purchaseCancel = () =>
				{
					if (_actionBarController != null)
					{
						_actionBarController.SpawnActionBar();
					}
				};
					
                InventoryHelper.OutOfResources(fundCost, false, false, "fund_business", purchaseDone, purchaseCancel, null, "order", "coins", DataScript.ProtoInstanceName);

            }
        }
        // Applied whether funding started, was deferred to a purchase, or was refused.
        GeneralGameEventsUIManager.ForceUISwallowedTouch();
    }

    /// <summary>
    /// True from StartFundingSequence until this building's completion callback; while true, the
    /// supply button and the pick stay hidden.
    /// </summary>
    public bool IsFundingSequenceInProgress { get; private set; }
    private Coroutine _fallbackForFundingSequence;

    /// <summary>
    /// The flag is set and the completion callback subscribed before the start event is raised, so
    /// completion raised by start listeners is observed. DoFund runs last, after the fallback timer
    /// has started.
    /// </summary>
    private void StartFundingSequence()
    {
        IsFundingSequenceInProgress = true;
        OnCompleteFundingSequence += OnCompleteFundingSequenceCallback;
        RaiseOnStartFundingSequence();
        SVSoundManager.Instance.PlaySoundEvent("sndFundBusiness", gameObject, 0);
        SVSoundManager.Instance.PlaySoundEvent("sndPeep_Coffe_WallaLP", gameObject, 5f);
        _fallbackForFundingSequence = this.StartCoroutine(FallbackForFundingSequence());
        _lastFundTime = Time.time;
        DoFund();
    }

    /// <summary>
    /// Example: starting at SVTime 100 gives endTime 106; the loop keeps waiting while time is 106
    /// or less, so it exits once time reads 107. Completion is raised only if no one completed the
    /// sequence meanwhile.
    /// </summary>
    private IEnumerator FallbackForFundingSequence()
    {
        long endTime = SVTime.CurrentTime + FUNDING_SEQUENCE_FALLBACK_TIME_SECONDS;
        while (SVTime.CurrentTime <= endTime)
        {
            yield return new WaitForSeconds(1);
        }
        if (IsFundingSequenceInProgress)
        {
            // explicitly call OnCompleteFundingSequence if animations don't get handled in 6 seconds
            RaiseOnCompleteFundingSequence(this);
        }
    }

    /// <summary>
    /// Because the event is static, completions for other buildings arrive here too and are
    /// ignored. On a match, it unsubscribes, stops the fallback timer, clears the flag and
    /// refreshes the bar.
    /// </summary>
    private void OnCompleteFundingSequenceCallback(FundableBuilding fundableBuilding)
    {
        if (fundableBuilding == this)
        {
            OnCompleteFundingSequence -= OnCompleteFundingSequenceCallback;
            this.StopCoroutine(_fallbackForFundingSequence);
            IsFundingSequenceInProgress = false;
            _actionBarController.RefreshActionBar();
        }
    }

    /// <summary>
    /// Funds the model first so that the bar refresh, the OnFund listeners and the pick state all
    /// see the funded state. It then pushes pick updates and tells CityProjectsManager a business
    /// was funded.
    /// </summary>
    public void DoFund()
    {
        fundableBuilding.Fund();
        if (null != _actionBarController)
        {
            _actionBarController.RefreshActionBar();
        }
        RaiseOnFund();
        HandlePick();

        _pickDisplayManager.RaisePickUpdates();
        CityProjectsManager.Instance.BusinessWasFunded();
        GeneralGameEventsUIManager.ForceUISwallowedTouch();
    }

    private void OnHarvested()
    {
        HandlePick();
    }

    /// <summary>
    /// Does work only while _pickDisplay is null; if the building has no PickDisplay, the lookup is
    /// retried on each HandlePick. Clicking the pick opens the action bar, and visibility is
    /// decided by ShouldShowFundablePick.
    /// </summary>
    void AddPickData()
    {
        if (_pickDisplay == null)
        {
            _pickDisplay = GetComponent<PickDisplay>();
            if (_pickDisplay != null && !_pickDisplay.HasPick(PICK_FUNDABLE_DATA_NAME))
            {
                PickData fundWithItem = PickDisplayManager.Instance.GetPickDataByName(PICK_FUNDABLE_DATA_NAME);
                SVGuitarPick pick = fundWithItem.SpawnPick(_pickDisplay);
                pick.autoAnimate = false;
                pick.ClickHandler += () => { _actionBarController.SpawnActionBar(); };
                fundWithItem.shouldShowPick += ShouldShowFundablePick;
            }
        }
    }

    /// <summary>
    /// The pick shows only when the building can be funded, has a funding item, is not
    /// feature-locked, has no sequence running, and its action bar is absent or closed.
    /// </summary>
    private bool ShouldShowFundablePick(SVGuitarPick pick)
    {
        return fundableBuilding.CanFund() && IsFundable() && !IsFundingSequenceInProgress &&
               (_actionBarController == null || !_actionBarController.IsOpen);
    }

    /// <summary>
    /// Enables the pick only in the three funding states and lets the animation controller re-query
    /// GetCurrentAnimationState.
    /// </summary>
    void HandlePick()
    {
        AddPickData();
        if (_pickDisplay != null)
        {
            _pickDisplay.SetEnabledAndDisabledStates(GetCurrentAnimationState(),
                BuildingState.FUNDING_IDLE | BuildingState.FUNDING_FUNDABLE | BuildingState.FUNDING_FUNDED);
        }

        if (_animationStateController != null)
        {
            _animationStateController.UpdateAnimationState();
        }
    }

    /// <summary>
    /// Projects the building's world position through the main camera into viewport space, then
    /// into world space on the HUD camera at its far clip plane.
    /// </summary>
    void SpawnFlyoffText()
    {
        var screenPosition = Camera.main.WorldToViewportPoint(gameObject.transform.position);
        screenPosition = SVUIManager.Instance.HudCamera.ViewportToWorldPoint(screenPosition);
        screenPosition.z = SVUIManager.Instance.HudCamera.farClipPlane;

        // The amount is negated to show a cost. For example, FundingAmount 5 gives -5, which
        // selects "doober_negative" with count 5, and the item name is pluralised by -5.
        var noumber = -FundingAmount;
        var flyOffText = ZLoc.T2("App", noumber >= 0 ? "doober_positive" : "doober_negative", new object[] {"count", Mathf.Abs(noumber), "thing", ZLoc.TK("Item", FundingItem.id + "_name", string.Empty, noumber)});

        SVFlyOffTextManager.Instance.SpawnText(flyOffText, screenPosition, 1f, Color.white, true, true, false, 0.1f);
    }

    public void Init(string fundItem, int fundAmount)
    {
        SetFundingItemAmount(fundItem, fundAmount);
    }

    /// <summary>
    /// An empty item name logs an error and leaves FundingItem unchanged, but FundingAmount is
    /// stored either way.
    /// </summary>
    void SetFundingItemAmount(string fundItem, int fundAmount)
    {
        if (!string.IsNullOrEmpty(fundItem))
        {
            FundingItem = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(fundItem);
        }
        else
        {
            UnityEngine.Debug.LogError("No item specified for funding " + name);
        }

        FundingAmount = fundAmount;
    }

    /// <summary>
    /// A building without a FeatureLock counts as unlocked.
    /// </summary>
    bool IsFundable()
    {
        var isFundable = false;

        if (FundingItem != null)
        {
            var itemRequirementsMet = fundableBuilding.CanFund();

            var isUnlocked = _featureLock == null || !_featureLock.IsLocked();

            if (isUnlocked && itemRequirementsMet)
            {
                isFundable = true;
            }
        }

        return isFundable;
    }

    public void RaiseOnStartFundingSequence()
    {
        if (OnStartFundingSequence != null)
        {
            OnStartFundingSequence(this);
        }
    }

    public static void RaiseOnCompleteFundingSequence(FundableBuilding fundableBuilding)
    {
        if (OnCompleteFundingSequence != null)
        {
            OnCompleteFundingSequence(fundableBuilding);
        }
    }

    public void RaiseOnFund()
    {
        if (OnFund != null)
        {
            OnFund(this);
        }
    }

    public void RaiseOnDefund()
    {
        if (OnDefund != null)
        {
            OnDefund(this);
        }
    }

    #region IStateAnimated Implementation

    /// <summary>
    /// Checks run in order: a building that cannot be funded reports FUNDED; one that is fundable
    /// reports FUNDABLE; one that could be funded but is locked or has no item reports IDLE.
    /// </summary>
    public BuildingState GetCurrentAnimationState()
    {
        if (!fundableBuilding.CanFund())
        {
            return BuildingState.FUNDING_FUNDED;
        }

        if (IsFundable())
        {
            return BuildingState.FUNDING_FUNDABLE;
        }

        return BuildingState.FUNDING_IDLE;
    }

    #endregion

    #region ISimulationEntity Implementation

    /// <summary>
    /// Fund actions are queued only for active buildings that can be funded. Franchise-funded
    /// buildings are flagged as free; others are queued only when the inventory covers the cost.
    /// </summary>
    public void SimulationBuildActions(CitySimulationActionFactory factory)
    {

        if (fundableBuilding.CanFund() && gameObject.activeInHierarchy)
        {
            if (_franchiseBuilding != null && _franchiseBuilding.IsFranchiseFunded)
            {
                factory.CreateFundActions(this, true);
            }
            else
            {
                var fundCost = new ProtoItemAmount[] {new ProtoItemAmount(FundingItem.id, FundingAmount)};
                if (InventoryHelper.CheckItems(fundCost))
                {
                    factory.CreateFundActions(this, false);
                }
            }
        }
    }

    /// <summary>
    /// Funds through TryFund, then also runs the franchise building's simulation action when it is
    /// franchise-funded. It always returns null.
    /// </summary>
    public GameObject SimulationExecuteAction(int userData = 0)
    {
        TryFund(userData, false);
        if (_franchiseBuilding != null && _franchiseBuilding.IsFranchiseFunded)
        {
            _franchiseBuilding.SimulationExecuteAction(userData);
        }
        return null;
    }

    /// <summary>
    /// Always -1; no timed interaction is reported for this entity.
    /// </summary>
    public int GetSecondsTilNextInteraction()
    {
        return -1;
    }
    #endregion
}
