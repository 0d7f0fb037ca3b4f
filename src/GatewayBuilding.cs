/*
 * Runs the gateway's lock and unlock flow: it persists whether the gateway is unlocked, answers
 * taps with a lock message, fills the core dialog with prerequisites and costs, and starts normal
 * or rushed construction once costs are paid. Construction events from ConstructableBuilding move
 * GatewayAnimationController through the timer, wait-for-tap and unlocked visuals. When
 * construction finishes, the gateway is marked unlocked, its data script is enabled, the static
 * GatewayUnlocked event is raised and a user blob save is requested. Awake expects SVDataScript,
 * ConstructableBuilding, CoreDialogController and GatewayAnimationController on the same object.
 */
using Json = Wellezo.Core.UnityUtil.Json;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

public class GatewayBuilding : SVTouchBehavior, IUserBlobCallbacksBase, IUserBlobCallbacks2 {
	#region Constants
	public const string GATEWAY_DIALOG_NAME = "GatewayDialog";
	#endregion

	#region Event Handlers
	public delegate void GatewayEventHandler(GatewayBuilding gatewayBuilding);
	#endregion
	
	#region Constant Keys
	const string IS_UNLOCKED_KEY = "u";
	#endregion
	
	#region Private Members
	private SVDataScript _dataScript;
	private ProtoGateway _gatewayData;
	private GatewayAnimationController _gatewayAnimationController;
	private CoreDialogController _coreDialogController;
	private ConstructableBuilding _constructableBuilding;

	/// <summary>
	/// Set from the blob in RestoreFromBlobData or by CompleteGateway; nothing in this class sets
	/// it back to false.
	/// </summary>
	private bool _isUnlocked = false;
	#endregion
	
	#region Event Handler Fields
	public static event GatewayEventHandler GatewayUnlocked;
	#endregion
	
	#region Public Members

	public static void RaiseGatewayUnlocked(GatewayBuilding gatewayUnlocked) {
		if (GatewayUnlocked != null) {
			GatewayUnlocked(gatewayUnlocked);
		}
	}

	public bool IsUnlocked
	{
		get{ return _isUnlocked; }
	}
	
	public string GatewayId
	{
		// Null when the data script's Data is not a ProtoGateway, because Awake uses an as cast.
		get{ return (_gatewayData == null)? null : _gatewayData.id; }
	}

	public void Awake() {
		_dataScript = this.GetComponent<SVDataScript>();
		_dataScript.enabled = false; // disable this component until construction has been completed
		_gatewayData = _dataScript.Data as ProtoGateway;

		SVGameManager.Instance.RegisterComponentForUserBlob(this);

		_gatewayAnimationController = GetComponent<GatewayAnimationController>();
		_constructableBuilding = GetComponent<ConstructableBuilding>();
		// These subscriptions are removed in OnDestroy, which must stay in step with this list.
		_constructableBuilding.ConstructionStarted += OnConstructionStarted;
		_constructableBuilding.ConstructionStageEvent += OnConstructionStageStarted;
		_constructableBuilding.ConstructionFinished += OnConstructionFinished;

		_coreDialogController = GetComponent<CoreDialogController>();
		_coreDialogController.CoreDialogOpened += OnCoreDialogOpened;
	}

	private void Start() {
		// A visual state already set by construction events is left as is; otherwise the restored
		// flag chooses LOCKED or UNLOCKED.
		if(_gatewayAnimationController.IsVisualStateInitialized() == false) {
			if(_isUnlocked) {
				_gatewayAnimationController.SetVisualState(GatewayVisualState.UNLOCKED);
				
			} else {
				_gatewayAnimationController.SetVisualState(GatewayVisualState.LOCKED);
			}
		}
		
		if(_isUnlocked) {
			// A gateway restored as unlocked re-enables its data script here, since Awake disabled
			// it.
			CompleteGateway();
		}
	}


	void OnDestroy() {
		_constructableBuilding.ConstructionStarted -= OnConstructionStarted;
		_constructableBuilding.ConstructionStageEvent -= OnConstructionStageStarted;
		_constructableBuilding.ConstructionFinished -= OnConstructionFinished;

		_coreDialogController.CoreDialogOpened -= OnCoreDialogOpened;
	}

	public BlobSaveDictionary GetBlobDataToSave()
	{
		var data = new BlobSaveDictionary();

		// Only an unlocked gateway writes the key, so a locked one saves an empty dictionary and
		// restores through the false default below.
		if(_isUnlocked == true) {
			data.Add( IS_UNLOCKED_KEY, _isUnlocked );
		}

		return data;
	}
	
	public void RestoreFromBlobData(Dictionary<string, object> dict)
	{
		_isUnlocked = dict.GetOrDefaultBoolean(IS_UNLOCKED_KEY, false);
	}

	
	public override bool OnTouch(SVGestureEvent gesture)
	{
		bool retVal = false;

		// Only taps are consumed; the text key is the gateway id plus "_lockText", so id "gw1"
		// reads "gw1_lockText" from the Dialogs table, shown for 3.5 seconds.
		if(gesture is SVTapEvent) {
			string lockText = ZLoc.T2("Dialogs", _gatewayData.id + "_lockText");
			SVFlyOffTextManager.Instance.SpawnTextScreenCenter(lockText, 3.5f);
			retVal = true;
		}

		return retVal;
	}

	public bool TryOpenDialog() {
		bool retVal = false;

		// Unlocked gateways never reopen the unlock dialog; this is also the path taken when a
		// payment is cancelled.
		if(_isUnlocked == false && null != _coreDialogController) {
			_coreDialogController.OpenCoreDialog(GatewayBuilding.GATEWAY_DIALOG_NAME);
			retVal = true;
		}

		return retVal;
	}

	#endregion
	
	#region Protected Members
	protected void OnCoreDialogOpened(CoreDialogController source, BaseCoreDialog coreDialog) {
		coreDialog.TitleView.InitWithBuildingData(_gatewayData);

		string details = ZLoc.T("BuildingDetails", _gatewayData.detailsKey);
		coreDialog.CoreDescriptionView.InitWithDescriptionAndIcon(details);

		// The cost view is wired to the purchase and instant-unlock handlers only when the
		// prerequisite view reports that the core dialog is being shown.
		bool currentlyDisplayingCoreDialog = coreDialog.CorePreReqView.InitWithGateway(this, _gatewayData.investmentData.unlockPreReq);
		if (currentlyDisplayingCoreDialog) {
			coreDialog.CoreCostView.InitiatePurchase += InitiateUpgrade;
			coreDialog.CoreCostView.InitiateInstant += InitiateUpgradeWithSkip;
			coreDialog.CoreCostView.InitWithInvestment(_gatewayData.investmentData);
			coreDialog.CoreCostView.SetPurchaseButtonText( LocHelper.TDialog("GatewayUnlock_Button") );
		}

		GatewayAspirationDisplay aspirationDisplay = coreDialog.GetComponent<GatewayAspirationDisplay>();
		aspirationDisplay.ShowAspirationContainer(_gatewayData.aspirationDisplayContainerName);
	}

	private void OnConstructionStarted() {
		_gatewayAnimationController.SetVisualState(GatewayVisualState.TIMER_IN_PROGRESS);
	}

	private void OnConstructionStageStarted(string eventName, ConstructionStage stageStarted) {
		// Only a tap stage on a still-locked gateway switches to the wait-for-tap visuals, then
		// plays the transition effects over them.
		if(stageStarted is TapConstructionStage && _isUnlocked == false) {
			_gatewayAnimationController.SetVisualState(GatewayVisualState.WAIT_FOR_TAP);
			_gatewayAnimationController.PlayWaitForTapTransitionAnimation();
		}
	}

	private void OnConstructionFinished() {
		_gatewayAnimationController.SetVisualState(GatewayVisualState.UNLOCKED);
		_gatewayAnimationController.PlayUnlockAnimation();
		CompleteGateway();

		RaiseGatewayUnlocked(this);
        // The save request follows CompleteGateway so the stored blob includes the unlocked flag.
        SVUserBlobManager.RequestSaveUserBlob();	
	}
	
	private void InitiateUpgrade() {
		CheckRequirementsAndUnlock(_gatewayData.investmentData.costs);
	}
	
	public void InitiateUpgradeWithSkip(int hcCost, ProtoItemAmount[] itemsBought) {
		// On a successful hard-currency spend, construction is rushed and the dialog closed; on
		// failure, the dialog is reopened.
		HardCurrencyHelper.TryRemoveHC(hcCost, "UnlockGateway", 
			()=>{ 
				UnlockGatewayInstantly();
				_coreDialogController.CloseCoreDialog(GATEWAY_DIALOG_NAME);
			}, 
			()=>{ TryOpenDialog(); });
	}

	protected void CheckRequirementsAndUnlock(ProtoItemAmount[] costs) {
		bool silent = true;
		bool forceError = false;
		// With no free builder, OutOfResources is called with forceError set; in both failure
		// paths its success callback reruns this check, so construction starts only once a builder
		// and the items are both available.
		if (BuilderManager.Instance.BuildersAvailable > 0) {
			if (InventoryHelper.CheckItems(costs)) {
				InventoryHelper.RemoveItems(costs, "GatewayUnlockStart", HudResourceUpdateActionType.Instant);
				StartGatewayConstruction();
				_coreDialogController.CloseCoreDialog(GATEWAY_DIALOG_NAME);
			} else {
				InventoryHelper.OutOfResources(costs, silent, forceError, "unlock_gateway",
					(hcSpent, missingItems) => {
						CheckRequirementsAndUnlock(costs);
					}, 
					()=>{ TryOpenDialog(); });
			}
		} else {
			forceError = true;
			InventoryHelper.OutOfResources(costs, silent, forceError, "unlock_gateway",
				(hcSpent, missingItems) => {
					CheckRequirementsAndUnlock(costs);
				}, 
				()=>{ TryOpenDialog(); });
		}
	}

	private void StartGatewayConstruction() {
		_constructableBuilding.StartConstruction(true);
	}

	private void UnlockGatewayInstantly() {
		_constructableBuilding.StartRushedConstruction(true);
	}

	/// <summary>
	/// Called both from Start on restore and on construction finish; it only sets state, so a
	/// second call changes nothing.
	/// </summary>
	private void CompleteGateway() {
		_isUnlocked = true;
		_dataScript.enabled = true; // enable this component now that gateway is unlocked
	}
	#endregion
}
