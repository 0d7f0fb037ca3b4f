/*
 * Lets a placed building advance to its next level. On Awake it reads its level data; on Start it
 * registers for the next level's requirements, which then drive an upgrade pick and an action-bar
 * button. Clicking opens the shared core dialog, whose purchase and instant events lead to
 * InitiateUpgrade or InitiateUpgradeWithSkip. Either path ends in Upgrade, which spawns the
 * next-level entity at the same position, copies rotation and preserved component data, starts its
 * construction, and destroys this object. Construction start and finish above level 1 are
 * announced through static and per-instance events, and the simulation can trigger the same
 * purchase path through ISimulationEntity.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Wellezo.Dravalin.ZLocalization;

[RequireComponent(typeof(SVDataScript))]
[AddComponentMenu("CityVille/Upgradeable/Upgradeable Building")]
public class UpgradeableBuilding : MonoBehaviour, IUserBlobCallbacks2, ISimulationEntity
{
	#region data

	const string UPGRADE_DIALOG_NAME    	= "CoreDialog";
	/// <summary>
	/// Flag read when the action-bar button is clicked; while it is not set, the dialog opens in
	/// blocked mode.
	/// </summary>
	const string BLOCK_UPGRADE_FLAG			= "HUD_Inventory";
	/// <summary>
	/// Used both to fetch the pick template from PickDisplayManager and to test whether this
	/// building already carries its pick.
	/// </summary>
	const string PICK_NAME 					= "upgradeArrow";
	const ActionBar.ButtonPosition ACTION_BAR_POSITION	= ActionBar.ButtonPosition.Center;
	public const string LEVEL_KEY 			= "l";

	protected ProtoUpgradeableBuilding        _buildingData            = null;
	protected ConstructableBuilding           _constructableBuilding   = null;
	protected TouchAnimation                  _touchAnimationComp      = null;

	private BuildingRotation                  _buildingRotation        = null;
	private ActionBarController               _actionBarController     = null;
	private CoreDialogController              _coreDialogController    = null;
	private PickDisplay                       _pickDisplay             = null;
	private UpgradeButtonBuilding             _upgradeButton           = null;
	/// <summary>
	/// Once set by ForceUpgradeable, InitiateUpgrade uses it instead of the next level's
	/// investment, and SetupCostViewData shows its costs.
	/// </summary>
	private ProtoInvestment                   _forcedUpgradeInvestment = null;
	private HarvestableBuilding               _harvestableBuilding     = null;

	/// <summary>
	/// Set on each TryOpenDialog call and read in OnCoreDialogOpened, so the dialog's buttons
	/// follow the most recent open request.
	/// </summary>
	private bool							_blockUpgrade;
	private string							_blockUpgradeMsg = string.Empty;

	/// <summary>
	/// Raised from UpgradePreReqChanged with whether the next level's prerequisites are met.
	/// </summary>
	public event Action<bool> OnUpgradeStatusChanged;

	#endregion

	#region UpgradableBuilding handlers

	public static event UpgradeBuildingFinishedEventHandler UpgradeBuildingFinished;
	public static event UpgradeBuildingStartedEventHandler UpgradedBuildingStarted;
	/// <summary>
	/// Per-instance counterpart of UpgradeBuildingFinished, raised together with it in
	/// ConstructionFinished.
	/// </summary>
	public event UpgradeBuildingFinishedEventHandler UpgradedSingleBuildingEvent;
	public static event GlobalUpgradeDialogOpenedHandler GlobalUpgradeDialogOpened;
	public static event UpgradeableBuildingResourcesPurchasedHandler UpgradeableBuildingResourcesPurchased;
	public event AllowUpgradeHandler AllowUpgrade;
	/// <summary>
	/// CanUpgrade invokes this only when the data already allows upgrading, so a handler can veto
	/// by setting false but never turns a refusal into permission.
	/// </summary>
	public delegate void AllowUpgradeHandler(ref bool canUpgrade);
	public delegate void GlobalUpgradeDialogOpenedHandler(ProtoUpgradeableBuilding buildingData);
	public delegate void UpgradeBuildingFinishedEventHandler(UpgradeableBuilding building, int upgradeLevel);
	public delegate void UpgradeBuildingStartedEventHandler(UpgradeableBuilding building, int upgradeLevel, bool isSkip);
	public delegate void UpgradeableBuildingResourcesPurchasedHandler(int hcSpent, ProtoItemAmount[] resourcesBought, UpgradeableBuilding upgradeableBuilding, bool instant);

	public ProtoUpgradeableBuilding BuildingData { get { return this._buildingData; } }

	/// <summary>
	/// True only after Start has found a PickDisplay and its state contains every bit of
	/// UPGRADE_AVAILABLE, which UpgradePreReqChanged and ForceUpgradeable set.
	/// </summary>
	public bool CanUpgradeRightNow()
	{
		return _pickDisplay != null && ( _pickDisplay.State & BuildingState.UPGRADE_AVAILABLE ) == BuildingState.UPGRADE_AVAILABLE;
	}

	public static void RaiseGlobalUpgradeDialogOpened(ProtoUpgradeableBuilding buildingData)
	{
		// Copying the event to a local keeps the null check and the call on the same handler list
		// even if a handler unsubscribes in between.
		var handler = GlobalUpgradeDialogOpened;
		if (handler != null) handler(buildingData);
	}

	public static void RaiseUpgradeableBuildingResourcesPurchased(int hcSpent, ProtoItemAmount[] resourcesBought, UpgradeableBuilding upgradeableBuilding, bool instant)
	{
		var handler = UpgradeableBuildingResourcesPurchased;
		if (handler != null) handler(hcSpent, resourcesBought, upgradeableBuilding, instant);
	}

	#endregion

	#region MonoBehaviour

	/// <summary>
	/// Runs before Start, so _buildingData is resolved here from the SVDataScript instance name.
	/// Subscribing to ConstructionFinished here lets a freshly created next-level building catch
	/// its own construction finishing.
	/// </summary>
	public virtual void Awake()
	{
		_harvestableBuilding = GetComponent<HarvestableBuilding>();
		SVGameManager.Instance.RegisterComponentForUserBlob(this);
		_constructableBuilding = this.gameObject.GetComponent<ConstructableBuilding>();
		if (_constructableBuilding != null)
		{
			_constructableBuilding.ConstructionFinished += ConstructionFinished;
		}

		SVDataScript dataScript		  = this.gameObject.GetComponent<SVDataScript>();
		// A null result is logged; CanUpgrade then returns false, so no pick, button or dialog
		// appears through the normal path.
		_buildingData                 = SVProtoDatabase.GetDataByTypeAndId<ProtoUpgradeableBuilding>(dataScript.ProtoInstanceName);
		if(_buildingData == null)
		{
			Debug.LogError("Could not find data for building " + dataScript.ProtoInstanceName + " on game object " + gameObject.name);
		}
	}

	public virtual void Start()
	{
		_touchAnimationComp = gameObject.GetComponent<TouchAnimation>();
		_buildingRotation   = gameObject.GetComponent<BuildingRotation>();
		_actionBarController= gameObject.GetComponent<ActionBarController>();
		_coreDialogController = gameObject.GetComponent<CoreDialogController>();
		_pickDisplay        = gameObject.GetComponent<PickDisplay>();
		if(_actionBarController != null)
		{
			_actionBarController.ActionBarSpawned += OnActionBarSpawned;
		}
		if(_coreDialogController != null)
		{
			_coreDialogController.CoreDialogOpened += OnCoreDialogOpened;
		}
		// Requirements for the next level are registered under this level's id;
		// UpgradePreReqChanged receives their met state, and OnDestroy removes the entry with the
		// same key.
		if(CanUpgrade())
		{
			var buildingData = SVProtoDatabase.GetDataByTypeAndId<IProtoBuildable>(_buildingData.nextLevelId);
			BuildingReqManager.Instance.AddRequirementWithKey(_buildingData.id,
														buildingData,
														new BuildingReqManager.RequirementValueChangedHandler(UpgradePreReqChanged));
		}
	}

	/// <summary>
	/// Called by BuildingReqManager when the next level's prerequisites change. When met, the pick
	/// is created on first need; UPGRADE_AVAILABLE is switched only if the pick exists, so an unmet
	/// result before any pick was added leaves the display untouched. The button and
	/// OnUpgradeStatusChanged listeners are updated regardless of CanUpgrade.
	/// </summary>
	private void UpgradePreReqChanged(string key, bool preReqMet)
	{
		if(_pickDisplay != null && CanUpgrade())
		{
			if(preReqMet)
			{
				AddPick();
			}

			if(_pickDisplay.HasPick(PICK_NAME))
			{
				if(preReqMet)
				{
					_pickDisplay.SetStateEnabled(BuildingState.UPGRADE_AVAILABLE, true);
				}
				else
				{
					_pickDisplay.SetStateEnabled(BuildingState.UPGRADE_AVAILABLE, false);
				}
			}
		}

        if ( _upgradeButton != null )
        {
            _upgradeButton.SetState( preReqMet );
        }

		if(OnUpgradeStatusChanged != null)
		{
			OnUpgradeStatusChanged(preReqMet);
		}
	}

	/// <summary>
	/// HasPick keeps repeated callbacks from spawning a second pick, so each building gets at most
	/// one.
	/// </summary>
	private void AddPick()
	{
		if(!_pickDisplay.HasPick(PICK_NAME))
		{
			PickData pickData = PickDisplayManager.Instance.GetPickDataByName (PICK_NAME);
			//Add a special skinned pick
			SVGuitarPick myPick = SVGuitarPickManager.Instance.SpawnCustomPick(
				gameObject.transform,
				10f,
				null,
				pickData.pick.gameObject,
				true);
			// The pick starts hidden, and shouldShowPick is wired to CanShowPick for later
			// visibility decisions.
			myPick.gameObject.SetActive(false);
			// The pick data now refers to the newly spawned pick rather than the template it was
			// created from.
			pickData.pick = myPick;
			pickData.shouldShowPick += CanShowPick;
			_pickDisplay.AddPickData(pickData);
		}
	}

	/// <summary>
	/// Hidden while a PushbackEventTarget is locked out; otherwise shown only when upgrading is
	/// allowed, at least one builder is free, and any harvestable component is inactive or ready.
	/// Example: active but not yet harvestable gives false even with builders free.
	/// </summary>
	private bool CanShowPick(SVGuitarPick pick)
	{
		PushbackEventTarget pet = this.gameObject.GetComponent<PushbackEventTarget>();
		if(pet != null && pet.IsLockedOut)
		{
			return false;
		}

		bool canShow = this.CanUpgrade() && (BuilderManager.Instance.BuildersAvailable > 0);
		if(_harvestableBuilding != null)
		{
			canShow = canShow && (!_harvestableBuilding.IsActive || _harvestableBuilding.IsHarvestable);
		}
		
		return canShow;
	}

	/// <summary>
	/// Combines the data rule with AllowUpgrade vetoes; the pick, button, dialog, cost lookup and
	/// eligibility checks all go through it.
	/// </summary>
	private bool CanUpgrade()
	{
		bool canUpgrade = _buildingData != null && _buildingData.CanUpgrade();
		if(canUpgrade && AllowUpgrade != null)
		{
			AllowUpgrade(ref canUpgrade);
		}

		return canUpgrade;
	}

	#endregion

	#region public functions

	/// <summary>
	/// A forced investment is used even when CanUpgrade is false; otherwise the next level's
	/// investment is used. Purchase proceeds only if granted resources would fit, and a missing
	/// investment is only logged.
	/// </summary>
	public virtual void InitiateUpgrade()
	{
		ProtoInvestment investment = null;

		if(_forcedUpgradeInvestment != null)
		{
			investment = _forcedUpgradeInvestment;
		}
		else if(_buildingData != null && CanUpgrade())
		{
			var protoForThisUpgrade = SVProtoDatabase.GetDataByTypeAndId<IProtoBuildable>(_buildingData.nextLevelId);
			investment = protoForThisUpgrade.investmentData;
		}

		if(investment != null)
		{
			if (CheckGrantedResources())
			{
				this.CheckRequirementsAndUpgrade(investment.costs);
			}
		}
        else
		{
			Debug.LogError("No investment found when trying to upgrade to level " + (_buildingData.level + 1) + " on building " + this.gameObject.name);
		}
	}

	/// <summary>
	/// Only next levels that grant resources are checked. Example: grantToCap set passes without an
	/// inventory check; otherwise CanAddItems must succeed, and on failure its message is shown and
	/// false stops the upgrade. A next level that grants nothing passes.
	/// </summary>
	protected bool CheckGrantedResources()
	{
		var resourceGranterData = SVProtoDatabase.GetDataByTypeAndId<IProtoResourceGranter>(_buildingData.nextLevelId);

		if (null != resourceGranterData)
		{
			String failMessage = string.Empty;

			if (resourceGranterData.grantToCap || InventoryHelper.CanAddItems(resourceGranterData.grantedResources, out failMessage))
			{
				return true;
			}
			else
			{
				InventoryHelper.ShowHarvestFailMessage(failMessage);
				return false;
			}
		}
		else
		{
			return true;
		}

	}

	/// <summary>
	/// Returns the Coins amount from the next level's costs, or 0 with a logged error when there is
	/// no investment or no Coins entry.
	/// </summary>
	public int GetCoinCostOfUpgrade()
	{
		int coinsCost = 0;
		ProtoInvestment investment = GetCostOfUpgrade();
		if(investment != null && investment.costs.ContainsItem("Coins"))
		{
			var coinCostData = investment.costs.FindItemAmount("Coins");
			coinsCost = coinCostData.amount;
		}
		else
		{
			Debug.LogError("No investment cost found when trying to get cost of upgrade to level " + (_buildingData.level + 1) + " on building " + this.gameObject.name);
		}

		return coinsCost;
	}

	public ProtoInvestment GetCostOfUpgrade()
	{
		ProtoInvestment investment = null;
		if(_buildingData != null && CanUpgrade())
		{
			var protoForThisUpgrade = SVProtoDatabase.GetDataByTypeAndId<IProtoBuildable>(_buildingData.nextLevelId);
			investment = protoForThisUpgrade.investmentData;
		}

		return investment;
	}

	/// <summary>
	/// Three outcomes: missing next-level data is logged; a lack of builders goes to the
	/// out-of-resources flow; otherwise items are checked and either spent to start the upgrade or
	/// offered for purchase. Both flows retry this method on success and reopen the dialog on
	/// cancel.
	/// </summary>
	protected void CheckRequirementsAndUpgrade(ProtoItemAmount[] costs)
	{
		var upgradeBuildData = SVProtoDatabase.GetDataByTypeAndId<IProtoBuildable>(_buildingData.nextLevelId);
		if(upgradeBuildData == null)
		{
			Debug.LogError("Failed trying to upgrade to building with id " + _buildingData.nextLevelId + " since it is not of type IProtoBuildable!");
		}
		else if(!BuilderManager.Instance.IsBuilderAvailable(upgradeBuildData))
		{
			// The success callback reruns this method, so the builder check is repeated before
			// anything is spent on the upgrade itself.
			InventoryHelper.OutOfResources(costs, true, true, "upgrade_building", (hcSpent, missingItems) => {
				this.CheckRequirementsAndUpgrade(costs);
			}, () => {
				this.TryOpenDialog(false, null);
			}, null, "upgrade", _buildingData.groupName, _buildingData.id);
		}
		else
		{
			if(InventoryHelper.CheckItems(costs))
			{
				// Costs are removed before the new building is created; the core dialog closes
				// only after Upgrade has run.
				InventoryHelper.RemoveItems(costs, "UpgradeStart");
				this.Upgrade(false);
				
				if (null != _coreDialogController) 
				{
					_coreDialogController.CloseCoreDialog();
				}
			}
			else
			{
				InventoryHelper.OutOfResources (
				costs,
				true,
				false,
				"upgrade_building",
				(hcSpent, missingItems) => {
					// Reports the hard currency spent and the items bought as a non-instant
					// purchase, then retries; the retry should now find the items and take the
					// spending branch.
					RaiseUpgradeableBuildingResourcesPurchased(hcSpent, missingItems.ToArray(), this, false);
					this.CheckRequirementsAndUpgrade (costs);
				},
				() => {
					this.TryOpenDialog(false, null);

				}, null, "upgrade", _buildingData.groupName, _buildingData.id);
			}
		}

	}

	/// <summary>
	/// Instant path: after the granted-resource check, hard currency is removed; on success the
	/// purchase is reported as instant, construction starts rushed and the dialog closes, while on
	/// failure the dialog reopens. A failed granted-resource check does nothing.
	/// </summary>
	public void InitiateUpgradeWithSkip(int hcCost, ProtoItemAmount[] itemsBought)
	{
		if (CheckGrantedResources())
		HardCurrencyHelper.TryRemoveHC(hcCost, "RushBuildingUpgrade", () => { 
			RaiseUpgradeableBuildingResourcesPurchased(hcCost, itemsBought, this, true);
			this.Upgrade(true);
			if (null != this._coreDialogController) 
			{
				this._coreDialogController.CloseCoreDialog();
			}
		
		
		}, () => { 
			
			this.TryOpenDialog(false, null);

		});
		


	}

	/// <summary>
	/// Replaces this building with the next level: the new entity is created at this position,
	/// rotation state copied, and the old obstruction removed. Construction then starts with this
	/// level's id as the source. Preserved component data is copied before Destroy, which Unity
	/// carries out at the end of the frame.
	/// </summary>
	private void Upgrade(bool withSkip)
	{
		ProtoUpgradeableBuilding nextUpgradeableBuilding = SVProtoDatabase.GetDataByTypeAndId<ProtoUpgradeableBuilding>(_buildingData.nextLevelId);

		GameObject newBuilding = SVEntitiesManager.CreateEntity (nextUpgradeableBuilding, this.transform.position).GameObject;
		SVEntitiesManager.Instance.MoveEntity (newBuilding);
		
		BuildingRotation rotationComp = newBuilding.GetComponent<BuildingRotation>();
		if(rotationComp != null && _buildingRotation != null)
		{
			rotationComp.SetState(_buildingRotation.State);
		}
		
		SVObstruction oldObstruction = this.GetComponent<SVObstruction>();
		if(oldObstruction != null)
		{
			oldObstruction.Remove();
		}
		
		UpgradeableBuilding upgradingBuilding = newBuilding.GetComponent<UpgradeableBuilding>();
		// Runs on the new building, so its ConstructionStarted reports the new level rather than
		// this one.
		upgradingBuilding.StartUpgradeConstruction(withSkip, _buildingData.id);
		
		//Reset resource granter building
		ResourceGranterBuilding resourceGranter = this.gameObject.GetComponent<ResourceGranterBuilding>();
		if(resourceGranter != null)
		{
			resourceGranter.Reset();
		}
		
		// Remove building slots getting rid of the old building
		ProductionBuilding pb = this.gameObject.GetComponent<ProductionBuilding>();
		if(pb != null)
		{
			// Parallel production slots are keyed by the old building's instance id and cleared
			// here.
			ProductionBuildingManager.Instance.ClearParallelSlotsEntry(pb.InstanceId);
		}
		
		//Play upgrade sound
		if (!String.IsNullOrEmpty(nextUpgradeableBuilding.upgradeSound))
		{
			SVSoundManager.Instance.PlaySoundEvent(nextUpgradeableBuilding.upgradeSound, this.gameObject, 0f);
		}

		// Copy IPreserveDataAcrossUpgrades data from this building to the new one.
		PersistDataAcrossUpgrades (this.gameObject, newBuilding);

		//Destroy building
		Destroy(this.gameObject);
	}
	/// <summary>
	/// Two passes keyed by concrete component type: each IPreserveDataAcrossUpgrades component on
	/// the old object returns a BlobSaveDictionary, stored as a plain dictionary; then the
	/// component of the same type on the new object restores from it. Null results are skipped, and
	/// a second component of one type overwrites the first entry.
	/// </summary>
	private static void PersistDataAcrossUpgrades(GameObject previousBuilding, GameObject nextBuilding)
	{
		Dictionary<Type, Dictionary<string, object>> retainedBlobData = new Dictionary<Type, Dictionary<string, object>>();
		
		// Get copies of all the blob data from old building that we want
		// to persist across the upgrade boundary.
		List<IPreserveDataAcrossUpgrades> previousBuildingRetainBlobComponents = new List<IPreserveDataAcrossUpgrades>();
		Component[] allComponentsOnPreviousBuilding = previousBuilding.GetComponents (typeof(Component));
		foreach (Component c in allComponentsOnPreviousBuilding)
		{
			if (c is IPreserveDataAcrossUpgrades)
			{
				previousBuildingRetainBlobComponents.Add (c as IPreserveDataAcrossUpgrades);
			}
		}
		if (null != previousBuildingRetainBlobComponents)
		{
			foreach (IPreserveDataAcrossUpgrades o in previousBuildingRetainBlobComponents)
			{
				BlobSaveDictionary retainedData = o.GetBlobDataToSaveBeforeUpgrade ();
				if (null != retainedData)
				{
					retainedBlobData[o.GetType()] = BlobSaveCollectionsUtil.ConvertBlobSaveDictionaryToDictionary (retainedData);
				}
			}
		}
		
		// Now apply any blob data we retained to the new building before we actually
		// destroy the old one.
		if (null != retainedBlobData)
		{
			foreach (Type t in retainedBlobData.Keys)
			{
				Dictionary<string, object> blobData = null;
				if (retainedBlobData.TryGetValue (t, out blobData))
				{
					IPreserveDataAcrossUpgrades componentToRestore = nextBuilding.GetComponent(t) as IPreserveDataAcrossUpgrades;
					componentToRestore.RestoreFromBlobDataAfterUpgrade(blobData);
				}
			}
		}
	}

	/// <summary>
	/// Starts rushed or normal construction on this newly created building, tracks a click stat
	/// labelled instant or purchase, then raises the start event through ConstructionStarted.
	/// </summary>
	private void StartUpgradeConstruction(bool withSkip, string fromBuildingId)
	{
		if(withSkip)
		{
            _constructableBuilding.StartRushedConstruction(true, fromBuildingId);
            StatManager.Instance.TrackCount("dialog", "click", "upgrade_building", "instant", _buildingData.groupName, _buildingData.id, 1);
		}
		else
		{
            _constructableBuilding.StartConstruction(true, fromBuildingId);
            StatManager.Instance.TrackCount("dialog", "click", "upgrade_building", "purchase", _buildingData.groupName, _buildingData.id, 1);
		}
		
		ConstructionStarted(withSkip);
	}

	/// <summary>
	/// Eligible when upgrading is allowed and the next level has no investment, no unlock
	/// prerequisite, or one that Met(true) reports satisfied.
	/// </summary>
	public virtual bool IsUpgradeEligible()
	{
		bool eligible = false;
		if(_buildingData != null && CanUpgrade())
		{
			var protoForThisUpgrade = SVProtoDatabase.GetDataByTypeAndId<IProtoBuildable>(_buildingData.nextLevelId);
			ProtoInvestment unlockPreReq = protoForThisUpgrade.investmentData;
			if(unlockPreReq == null || unlockPreReq.unlockPreReq == null || unlockPreReq.unlockPreReq.Met(true))
			{
				eligible = true;
			}
			
		}
		return eligible;
	}
	
	public bool HasAvailableUpgradeLevel()
	{
		return _buildingData != null && CanUpgrade();
	}

	#endregion

	#region protected functions

	/// <summary>
	/// Level 1 is excluded, so a first construction is not reported as an upgrade; level 2 and
	/// above raise the event with the skip flag.
	/// </summary>
	protected virtual void ConstructionStarted(bool skip)
	{
		if (null != UpgradedBuildingStarted)
		{
			if(_buildingData.level > 1)
			{
				UpgradedBuildingStarted(this, _buildingData.level, skip);
			}
		}		
	}

	/// <summary>
	/// Same level rule as ConstructionStarted; the handler removes itself, so each building reports
	/// finishing once.
	/// </summary>
	protected virtual void ConstructionFinished()
	{
		if(_buildingData.level > 1)
		{
			if (null != UpgradeBuildingFinished)
			{
				UpgradeBuildingFinished(this, _buildingData.level);
			}

			if (null != UpgradedSingleBuildingEvent)
			{
				UpgradedSingleBuildingEvent(this, _buildingData.level);
			}
		}
		_constructableBuilding.ConstructionFinished -= ConstructionFinished;
	}

	/// <summary>
	/// Unregisters with the same key used in Start, only while the manager instance still exists.
	/// </summary>
	protected virtual void OnDestroy()
	{
		if(_actionBarController != null)
		{
			_actionBarController.ActionBarSpawned -= OnActionBarSpawned;
		}

		if (BuildingReqManager.Instance != null && _buildingData != null)
		{
			BuildingReqManager.Instance.RemoveRequirementWithKey(_buildingData.id, UpgradePreReqChanged);
		}
	}

	#endregion

	#region action bar

	/// <summary>
	/// Bypasses prerequisite callbacks: the pick is added and marked available at once, and the
	/// given investment replaces the data-driven cost. Needs the PickDisplay found in Start.
	/// </summary>
	public void ForceUpgradeable(ProtoInvestment forcedInvestment)
	{
		this._forcedUpgradeInvestment = forcedInvestment;
		AddPick();
		_pickDisplay.SetStateEnabled(BuildingState.UPGRADE_AVAILABLE, true);
	}

	/// <summary>
	/// Adds the button only when CanUpgrade is true; its first look comes from the pick's
	/// UPGRADE_AVAILABLE state, and UpgradePreReqChanged updates it later.
	/// </summary>
	private void OnActionBarSpawned(ActionBarController source, ActionBar actionBar )
	{
        bool canUpgrade = CanUpgrade();
        if ( canUpgrade )
        {
			var upgradeButton = actionBar.AddButton<ActionBarButton>(
				UIPrefabHelper.UpgradeActionBarButtonPrefab(),
				ACTION_BAR_POSITION
			);

            _upgradeButton = upgradeButton.gameObject.GetComponentInChildren<UpgradeButtonBuilding>();
            if ( _upgradeButton != null )
            {
                _upgradeButton.SetState( CanUpgradeRightNow() );
            }
			upgradeButton.Clicked += ( object sender, EventArgs ev ) => {
				// Inverted on purpose: blocked mode applies until the flag is set, showing the
				// localized message instead of purchasing.
				bool blockUpgrade = !FlagsHelper.IsFlagSet(BLOCK_UPGRADE_FLAG);
				TryOpenDialog(blockUpgrade, LocHelper.TDialog("CoreDialog_FTUE_Block_Upgrade"));
			};
		}
	}

	public void OnUpgradeDialogSwitch()
	{
		TryOpenDialog(false, null);
	}

	/// <summary>
	/// Stores the block settings first so they are in place when the dialog opens; nothing opens if
	/// upgrading is not allowed or there is no dialog controller.
	/// </summary>
	public void TryOpenDialog(bool blockUpgrade, string blockUpgradeMsg = null)
	{
		_blockUpgrade = blockUpgrade;
		_blockUpgradeMsg = blockUpgradeMsg;
		if (CanUpgrade() && null != _coreDialogController)
		{
			_coreDialogController.OpenCoreDialog();
			RaiseGlobalUpgradeDialogOpened(_buildingData);
		}
	}

	protected void OnCoreDialogOpened(CoreDialogController source, BaseCoreDialog coreDialog)
	{
		coreDialog.TitleView.InitWithBuildingData(_buildingData);
		// Subheader names the next level, computed as level plus one: a level 3 building shows 4.
		coreDialog.TitleView.SetSubheader(ZLoc.T2("Dialogs", "UpgradeDialog_Description", new object[] {"nextLevel", (_buildingData.level+1).ToString()}));
		this.SetupCostViewData(coreDialog);
		
		if(null != coreDialog.CoreDialogBuildingVisualView)
		{		
			coreDialog.CoreDialogBuildingVisualView.InitWithUpgradeData(_buildingData);
			coreDialog.CoreDialogBuildingVisualView.SetViewActive(true);
		}

		// Unblocked: the purchase button pulses only if a cost exists, a builder is free and the
		// items are in stock, and both buttons are wired to the real upgrade methods.
		if(!_blockUpgrade)
		{
			bool upgradeEnabled = false;
			ProtoInvestment upgradeCost = this.GetCostOfUpgrade();
			if(upgradeCost != null)
			{
				var upgradeBuildData = SVProtoDatabase.GetDataByTypeAndId<IProtoBuildable>(_buildingData.nextLevelId);
				if(BuilderManager.Instance.IsBuilderAvailable(upgradeBuildData) &&
				   InventoryHelper.CheckItems(upgradeCost.costs))
				{
					upgradeEnabled = true;
				}
			}
			if(coreDialog.CoreCostView.purchaseButtonPulse != null)
			{
				coreDialog.CoreCostView.purchaseButtonPulse.enabled = upgradeEnabled;	
			}
			
			coreDialog.CoreCostView.InitiatePurchase += this.InitiateUpgrade;
			coreDialog.CoreCostView.InitiateInstant += this.InitiateUpgradeWithSkip;
		}
		else
		{
			// Blocked: both buttons just show the stored message for 3.5 seconds and close the
			// dialog.
			coreDialog.CoreCostView.InitiatePurchase += delegate()
			{
				SVFlyOffTextManager.Instance.SpawnTextScreenCenter(_blockUpgradeMsg, 3.5f, Color.white, false, true, false, 0.1f);
				coreDialog.CloseDialog(false, false);
			};

			coreDialog.CoreCostView.InitiateInstant += delegate(int hcCost, ProtoItemAmount[] itemsBought)
			{
				SVFlyOffTextManager.Instance.SpawnTextScreenCenter(_blockUpgradeMsg, 3.5f, Color.white, false, true, false, 0.1f);
				coreDialog.CloseDialog(false, false);
			};
		}

		coreDialog.CloseDelegate += OnCoreDialogClosed;
		coreDialog.CoreCostView.SetPurchaseButtonText(LocHelper.TDialog("UpgradeDialog_UpgradeButton"));
	}

	private void OnCoreDialogClosed()
	{
        if ( _buildingData != null )
        {
            StatManager.Instance.TrackCount( "dialog", "click", "upgrade_building", "close", _buildingData.groupName, _buildingData.id, 1 );
        }
	}

	/// <summary>
	/// Forced investments show only their cost list and time; otherwise the cost and prerequisite
	/// views are built from the upgrade data.
	/// </summary>
	protected virtual void SetupCostViewData(BaseCoreDialog coreDialog)
	{
		if(_forcedUpgradeInvestment == null)
		{
			coreDialog.CoreCostView.InitWithUpgradeData(_buildingData);
			coreDialog.CorePreReqView.InitWithUpgradeData(_buildingData);
		}
		else
		{
			coreDialog.CoreCostView.InitWithCostList(_forcedUpgradeInvestment.costs, _forcedUpgradeInvestment.timeInSeconds);
		}
	}

	#endregion
	/// <summary>
	/// Returns the id before its last "_L", e.g. "Farm_L3" gives "Farm"; ids without "_L" give
	/// null.
	/// </summary>
	public static string GetBuildingTypeName(string protoId)
	{
		int levelIndex = protoId.LastIndexOf("_L");
		
		if (levelIndex >= 0)
		{
			return protoId.Substring(0, levelIndex);
		}
		
		return null;
	}
	
	/// <summary>
	/// Walks levels upward from 1 on the building's base id, e.g. "Farm_L3" checks Farm_L1, Farm_L2
	/// and Farm_L3, returning false at the first unmet unlock prerequisite. It stops at a missing
	/// level or at the building's own id; a building without data or "_L" counts as unlocked.
	/// </summary>
	public static bool IsUnlockedDuringVisit(GameObject building)
	{
		bool unlocked = true;
		SVDataScript dataScript = building.GetComponent<SVDataScript>();
		if (dataScript!=null)
		{    	
			// Check all levels.
			IProtoBuildable proto = SVProtoDatabase.GetDataByTypeAndId<IProtoBuildable>(dataScript.ProtoInstanceName);
			if (proto != null)
			{
				int levelSplit = proto.id.LastIndexOf("_L");
				if (levelSplit >= 0)
				{
					int level = 1;
					while (true)
					{
						string id = proto.id.Substring(0, levelSplit) + "_L" + level;
						IProtoBuildable protoBuilding = SVProtoDatabase.GetDataByTypeAndId<IProtoBuildable>(id);
						if (protoBuilding == null)
						{
							break;
						}
						
						if ((protoBuilding != null) && (protoBuilding.investmentData != null) && 
						    (protoBuilding.investmentData.unlockPreReq != null) && 
						    !protoBuilding.investmentData.unlockPreReq.Met(true))
						{
							unlocked = false;
							break;
						}
						
						if (id == proto.id)
						{
							break;
						}
						
						level++;
					}
				}
			}            
		}		
		
		return unlocked;
	}
	
	#region IUserBlobCallbacks2 member functions
	/// <summary>
	/// Saves nothing here and restores nothing below; subclasses may override both.
	/// </summary>
	public virtual BlobSaveDictionary GetBlobDataToSave()
	{
		return null;
	}

	public virtual void RestoreFromBlobData(Dictionary<string, object> membersAndValues)
	{
	}


    #endregion

    #region ISimulationEntity member functions

    /// <summary>
    /// Offers an upgrade action only when no construction is running, the building is eligible, a
    /// builder is available for the current level's data, and the upgrade costs are in stock.
    /// </summary>
    public void SimulationBuildActions( CitySimulationActionFactory factory )
    {
		if(_constructableBuilding.Active)
		{
			return;
		}

        if( IsUpgradeEligible() && 
			BuilderManager.Instance.IsBuilderAvailable(_buildingData))
        {
            ProtoInvestment upgradeInvestment = this.GetCostOfUpgrade();
            ProtoItemAmount[] cost = upgradeInvestment != null ? upgradeInvestment.costs : null;
            if(cost != null && InventoryHelper.CheckItems(cost))
            {
                factory.CreateUpgradeAction(this);
            }
        }
	}

	/// <summary>
	/// Runs the normal purchase path with the next level's costs and returns no object.
	/// </summary>
	public GameObject SimulationExecuteAction( int userData = 0 )
	{
		CheckRequirementsAndUpgrade(this.GetCostOfUpgrade().costs);

		return null;
	}

	public int GetSecondsTilNextInteraction()
	{
		return -1;
	}
	
	#endregion
}
