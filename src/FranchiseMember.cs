/*
 * Links one placed building to a franchise, identified by a franchise id and the owning player's
 * id, and keeps that link in step with the franchise data manager. The link arrives from the saved
 * blob, from data carried across an upgrade, or from a FranchiseCreated event whose entity id
 * matches this building, and each route ends in InitFranchise. InitFranchise subscribes to
 * manager, blob-loading and building events. UpdateData then resolves this player's member record
 * once the owner's blob is loaded, and either confirms membership (upgrading the building to the
 * franchise proto when they differ) or removes the link through CleanupFranchise. While linked,
 * the action bar shows the franchise name plus remind and remove buttons for a member or a manage
 * button for the owner. The link is cleared by nulling both ids, which makes HasFranchiseReference
 * false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FranchiseMember : MonoBehaviour, IUserBlobCallbacksBase, IUserBlobCallbacks2, IPreserveDataAcrossUpgrades
{
	public delegate void MemberDataDelegate(bool isFranchiseMember);
	public event FranchiseMember.MemberDataDelegate FranchiseDataUpdated;

	public bool IsFranchise { get; private set; }
	public string FranchiseId { get; private set; }
	public string FranchiseOwnerPid { get; private set; }
	public FranchiseMemberDataModel MemberData { get; private set; }
	public FranchiseDataModel FranchiseData { get { return MemberData == null ? null : MemberData.ParentFranchise; } }
	public string FranchiseName { get { return MemberData == null ? _cachedFranchiseName : MemberData.ParentFranchise.Name; } }
	public bool PlayerOwnsFranchise { get { return FranchiseOwnerPid == SVGameManager.PlayerIDString; } }

	private string _cachedFranchiseName = null;
	private ActionBarController _actionBarController;
	private HarvestableBuilding _harvestableBuilding;
	private UpgradeableBuilding _upgradeableBuilding;
	private string _entityId;
	private ActionBarRemindButton _remindButton;
	private bool _franchiseDataFailedToLoad = false;
	private bool _upgradeQueued = false;

    public void Awake()
    {
        SVGameManager.Instance.RegisterComponentForUserBlob(this);

        // Force the franchise name to regenerate after load.
        _cachedFranchiseName = null;
    }

    /// <summary>
    /// Only a building with no franchise link yet listens for new franchises, and it caches its
    /// entity id because OnFranchiseCreated matches on that id.
    /// </summary>
    private void Start()
    {
        // register to get notified if new franchise object created with matching building id
        if (!HasFranchiseReference())
        {
            FranchiseStats.FranchiseCreated += OnFranchiseCreated;

            SVEntityId entityId = gameObject.GetComponent<SVEntityId>();
            _entityId = entityId.Id;
        }
    }

	private void OnDestroy()
	{
		// Removing a handler that was never added to a C# event does nothing, so every
		// subscription is dropped here whatever state the link reached.
		SVEntityChunkManager.LoadAddedEntitiesComplete -= InitializeManager;

		if (_actionBarController != null)
		{
			_actionBarController.ActionBarSpawned -= OnActionBarSpawned;
			_actionBarController.ActionBarDismissed -= OnActionBarDismissed;
		}

		if (_upgradeableBuilding != null)
		{
			_upgradeableBuilding.AllowUpgrade -= ShouldAllowUpgrade;
			_upgradeableBuilding.UpgradedSingleBuildingEvent -= OnBuildingUpgraded;
		}

		// The event is static: the handler is removed even when the manager is already gone.
		FranchiseDataManager.PlayerFranchisesUpdated -= OnPlayerFranchisesUpdated;

		FranchiseBlobLoadingManager.BlobLoaded -= OnBlobLoaded;

		FranchiseStats.FranchiseCreated -= OnFranchiseCreated;
	}

	/// <summary>
	/// Initializes the franchise data manager only after every entity chunk has loaded; until then
	/// it re-subscribes and retries. Removing the handler before adding it keeps at most one copy
	/// on the event, however often this runs.
	/// </summary>
	private void InitializeManager()
	{
		if (SVEntityChunkManager.AllEntitiesLoaded)
		{
			SVEntityChunkManager.LoadAddedEntitiesComplete -= InitializeManager;
			FranchiseDataManager.Instance.Initialize(true);
		}
		else
		{
			// this gets called a second time when we load any franchise buildings
			SVEntityChunkManager.LoadAddedEntitiesComplete -= InitializeManager;
			SVEntityChunkManager.LoadAddedEntitiesComplete += InitializeManager;
		}
	}

	private void OnFranchiseCreated(object sender, FranchiseStatEventArgs e)
	{
		// Only a player-owned franchise built on this exact entity links it; InitFranchise then
		// stops listening for further creations.
		if (e.FranchiseData.IsOwnedByPlayer() && _entityId == e.FranchiseData.EntityId)
		{
			InitFranchise(e.FranchiseData.Id, e.FranchiseData.PlayerId);
		}
	}

	#region SAVING/LOADING

	public BlobSaveDictionary GetBlobDataToSave()
	{
		// Stays null when there is no franchise link.
		BlobSaveDictionary dict = null;

		if (HasFranchiseReference())
		{
			dict = new BlobSaveDictionary();
			dict.Add("fid", FranchiseId);
			dict.Add("pid", FranchiseOwnerPid);
			dict.Add("n", _cachedFranchiseName); // save because may be wrong name if OwnerPid blob not loaded yet
		}

		return dict;
	}

    public void RestoreFromBlobData(Dictionary<string, object> membersAndValues)
    {
        string franchiseId = membersAndValues.GetOrDefaultString("fid", string.Empty);
        string franchiseOwnerPid = membersAndValues.GetOrDefaultString("pid", string.Empty);
        // Missing ids become empty strings, so HasFranchiseReference stays false and InitFranchise
        // only stores them; a missing name falls back to "Franchise Name".
        _cachedFranchiseName = membersAndValues.GetOrDefaultString("n", "Franchise Name"); // load saved name

        InitFranchise(franchiseId, franchiseOwnerPid);
    }
	#endregion

	public void InitFranchise(string franchiseId, string franchiseOwnerPid)
	{
		// The ids are stored even when empty or in visit mode; in those cases nothing below runs
		// except dropping the FranchiseCreated subscription.
		FranchiseId = franchiseId;
		FranchiseOwnerPid = franchiseOwnerPid;

		// Don't do anything if you don't have franchise related data.
		if (HasFranchiseReference() && !SVVisitModeManager.VisitMode)
		{
			FranchiseDataManager.Instance.AddFranchiseFriend(FranchiseOwnerPid, false);
			InitializeManager();

			// SetupListeners must run before AddFranchiseWorldObject, because that call reads
			// _upgradeableBuilding, which SetupListeners fetches.
			SetupListeners();

			if (FranchiseDataManager.Instance != null)
			{
				FranchiseDataManager.PlayerFranchisesUpdated += OnPlayerFranchisesUpdated;

				// send reminder count for decay handling
				if (!PlayerOwnsFranchise)
				{
					FranchiseDataManager.Instance.AddFranchiseWorldObject(this, _upgradeableBuilding.BuildingData.id);
				}
			}

			// A building the player doesn't own adds one FranchiseEmptyLot to both the total and
			// the active counts; CleanupFranchise subtracts the same one.
			if (!PlayerOwnsFranchise)
			{
				// Displayed on stat page. 
				HandleEmptyLotCount(true, SVDataScript.TotalCountPerProtoId);
				HandleEmptyLotCount(true, SVDataScript.ActiveCountPerProtoId);
			}

			// Lets a failed load of the owner's blob set _franchiseDataFailedToLoad; UpdateData
			// removes this handler once membership is confirmed.
			FranchiseBlobLoadingManager.BlobLoaded += OnBlobLoaded;

			// If this returns early, it runs again from OnPlayerFranchisesUpdated when an update
			// for the owner's id arrives.
			UpdateData();
		}

		FranchiseStats.FranchiseCreated -= OnFranchiseCreated;
	}

	/// <summary>
	/// Cooldown is LastUpdateTime plus Franchises_RemindDelay, e.g. 1000 + 600 = 1600.
	/// _remindButton must already exist, so this expects the action bar to be open.
	/// </summary>
	public void RemindAndNotify()
	{
		if (FranchiseDataManager.Instance.RemindFranchiseMember(FranchiseId, SVGameManager.PlayerIDString, SVTime.CurrentTime, true))
		{
			long lastUpdate = MemberData.LastUpdateTime;
			long reminderDelay = (long)SVProtoDatabase.GetSetting("Franchises_RemindDelay");
			long cooldown = lastUpdate + reminderDelay;
			_remindButton.ShowCooldown(cooldown, FranchiseOwnerPid, false);

			FranchiseStats.RaiseFranchiseOwnerReminded(FranchiseData, this);
            FranchiseHelper.FranchiseeRemindFranchisorPushNotif(FranchiseData, FranchiseOwnerPid);
        }
	}

	/// <summary>
	/// Hides the action bar while a confirmation dialog is shown. Cancelling or a failed removal
	/// respawns the bar; a successful removal replaces the building with an empty lot.
	/// </summary>
	public void RemoveAndNotify()
	{
		var replacements = new Dictionary<string, object>
		{
			{ "playerName", SocialManager.Instance.AnonymousPlayerName },
			{ "playerCityName", PlayerManager.Instance.CityName },
			{ "franchiseName", FranchiseName }
		};

		Action dialogCancel = () => _actionBarController.SpawnActionBar();

		Action[] dialogOptions = new Action[2];
		dialogOptions[0] = () =>
		{
			if (FranchiseDataManager.Instance.RemoveFranchiseMember(FranchiseId, SVGameManager.PlayerIDString, SVTime.CurrentTime, true))
			{
				FranchiseStats.RaiseFranchiseOwnerRemoved(FranchiseData, this);

				CleanupFranchise(true);
			}
			else
			{
				_actionBarController.SpawnActionBar();
			}
		};
		dialogOptions[1] = dialogCancel;

		string[] dialogButtonText = new string[] { "Franchises_Remove_ConfirmAction", "Franchises_Remove_CancelAction" };
		SVGenericDialog.OpenLocalizedWithReplacements("Franchises_Remove_Title", "Franchises_Remove_Body", dialogButtonText, replacements, dialogOptions, dialogCancel);

		_actionBarController.DismissActionBar(false);
	}

	private void UpdateData()
	{
		if (!HasFranchiseReference())
		{
			return;
		}

		// We must have their blob loaded to check if we are still part of their franchise.
		if (!FranchiseBlobLoadingManager.Instance.IsBlobLoadedForPlayerId(FranchiseOwnerPid))
		{
			return;
		}

		FranchiseDataModel franchiseData = null;
		if (FranchiseDataManager.Instance.TryGetFranchiseById(FranchiseId, out franchiseData))
		{
			// MemberData is null when this player isn't a member; the owner still counts as a
			// franchise.
			MemberData = franchiseData.GetMemberByPid(SVGameManager.PlayerIDString);
			IsFranchise = MemberData != null || PlayerOwnsFranchise;

			if (FranchiseDataUpdated != null)
			{
				FranchiseDataUpdated(IsFranchise);
			}

			if (IsFranchise)
			{
				// Cached so GetBlobDataToSave can write the name when MemberData is unavailable.
				_cachedFranchiseName = franchiseData.Name;

				SetupListeners();

				FranchiseBlobLoadingManager.BlobLoaded -= OnBlobLoaded;

				// update franchise building while still not owner
				if (!PlayerOwnsFranchise)
				{
					CheckForAndStartUpgrade();				
				}
			}
			else
			{
				// Neither member nor owner: the link is dropped and the building becomes an empty
				// lot.
				CleanupFranchise(true);
			}	
		}
		else
		{
			// The manager doesn't know this franchise id; the flag makes the action bar offer a
			// remove button to non-owners.
			_franchiseDataFailedToLoad = true;
		}
	}

	public bool HasFranchiseReference()
	{
		// Both ids must be non-empty; CleanupFranchise sets both to null.
		bool value = !string.IsNullOrEmpty(FranchiseId) && !string.IsNullOrEmpty(FranchiseOwnerPid);
		return value;
	}

	/// <summary>
	/// Each component is looked up only while its field is null, so repeated calls from
	/// InitFranchise and UpdateData don't subscribe twice.
	/// </summary>
	private void SetupListeners()
	{
		if (_actionBarController == null)
		{
			_actionBarController = gameObject.GetComponent<ActionBarController>();
			if (_actionBarController != null)
			{
				_actionBarController.ActionBarSpawned += OnActionBarSpawned;
				_actionBarController.ActionBarDismissed += OnActionBarDismissed;
			}
		}

		if (_harvestableBuilding == null)
		{
			_harvestableBuilding = gameObject.GetComponent<HarvestableBuilding>();
		}

		if (_upgradeableBuilding == null)
		{
			_upgradeableBuilding = gameObject.GetComponent<UpgradeableBuilding>();
			_upgradeableBuilding.AllowUpgrade += ShouldAllowUpgrade;

			if (PlayerOwnsFranchise)
			{
				// Whether to follow upgrades is decided at the first lookup; only the owner
				// reports upgrades to the manager.
				_upgradeableBuilding.UpgradedSingleBuildingEvent += OnBuildingUpgraded;
			}
		}
	}

	/// <summary>
	/// Only ever sets the flag to false, so a non-owner cannot upgrade a linked building by hand;
	/// it changes only through ForceUpgrade.
	/// </summary>
	private void ShouldAllowUpgrade(ref bool canUpgrade)
	{
		if (HasFranchiseReference() && !PlayerOwnsFranchise)
		{
			canUpgrade = false;
		}
	}

	/// <summary>
	/// The world object and empty-lot counts are handled before the fields are nulled, because they
	/// read _upgradeableBuilding and PlayerOwnsFranchise still depends on FranchiseOwnerPid.
	/// MemberData is not cleared here.
	/// </summary>
	private void CleanupFranchise(bool replaceWithEmptyLot)
	{
		// unregister
		if (FranchiseDataManager.Instance != null)
		{
			FranchiseDataManager.PlayerFranchisesUpdated -= OnPlayerFranchisesUpdated;
		}

		FranchiseBlobLoadingManager.BlobLoaded -= OnBlobLoaded;


		if (_actionBarController != null)
		{
			_actionBarController.ActionBarSpawned -= OnActionBarSpawned;
			_actionBarController.ActionBarDismissed -= OnActionBarDismissed;

			_actionBarController.DismissActionBar(true);
		}

		if (_upgradeableBuilding != null)
		{
			_upgradeableBuilding.AllowUpgrade -= ShouldAllowUpgrade;
		}

		if (this != null && !PlayerOwnsFranchise)
		{
			FranchiseDataManager.Instance.RemoveFranchiseWorldObject(this, _upgradeableBuilding.BuildingData.id);

			// Displayed on stat page.
			HandleEmptyLotCount(false, SVDataScript.TotalCountPerProtoId);
			HandleEmptyLotCount(false, SVDataScript.ActiveCountPerProtoId);

			if (replaceWithEmptyLot)
			{
				PlacementModeDelegator.Instance.ReplaceBuildingWithEmptyLot(gameObject);
			}
		}

		_actionBarController = null;
		_harvestableBuilding = null;
		_upgradeableBuilding = null;
        FranchiseId = null;
        FranchiseOwnerPid = null;
}

	private void HandleEmptyLotCount(bool add, Dictionary<string, int> countDictionary)
	{
		int protoIdCount;
		// A missing key reads as 0, so the first add stores 1; removing from 2 stores 1.
		countDictionary.TryGetValue("FranchiseEmptyLot", out protoIdCount);

		int multiplier = add ? 1 : -1;
		protoIdCount = protoIdCount + multiplier;
		countDictionary["FranchiseEmptyLot"] = protoIdCount;
	}

	private void OnPlayerFranchisesUpdated(object sender, FranchiseUpdateEventArgs e)
	{
		// The link is already gone, so the rest of the franchise state is torn down.
		if (!HasFranchiseReference())
		{
			CleanupFranchise(true);
		}
		// else the Franchise may have updated. Get the newest changes.
		else if (e.PlayerId == FranchiseOwnerPid)
		{
			// The state is captured before UpdateData so the open action bar is refreshed only
			// when the member state actually changes; with no earlier record it compares against
			// Invalid.
			FranchiseMemberState preState = FranchiseMemberState.Invalid;
			if (MemberData != null)
			{
				preState = MemberData.State;
			}

			UpdateData();

			if (MemberData != null && _actionBarController != null && _actionBarController.IsOpen && preState != MemberData.State)
			{
				_actionBarController.RefreshActionBar();
			}
		}
	}

	private void OnBlobLoaded(object sender, FranchiseBlobEventArgs e)
	{
		// Only failures for the owner's blob matter, and only to a non-owner.
		if (!e.Success && e.PlayerId == FranchiseOwnerPid && !PlayerOwnsFranchise)
		{
			_franchiseDataFailedToLoad = true;
		}
	}

	private void OnActionBarSpawned(ActionBarController source, ActionBar actionBar)
	{
		// The level shown comes from the proto of the harvestable building's source id.
		IProtoUpgradeable protoUpgradeable = SVProtoDatabase.GetDataByTypeAndId<IProtoUpgradeable>(_harvestableBuilding.SourceId); 
		actionBar.SetNameAndLevel(FranchiseName, protoUpgradeable.level);

		if (IsFranchise)
		{
			actionBar.SetPlayerInfo(FranchiseOwnerPid);

			if (PlayerOwnsFranchise == false)
			{
				AddRemindAndRemoveButtons(actionBar);
			}
			else
			{
				var badgedButton = actionBar.AddButton<ActionBarBadgedButton>(UIPrefabHelper.FranchiseManageBarButtonPrefab(), ActionBar.ButtonPosition.Center);

				System.EventHandler handler = null;
				// The handler removes itself after one click, so a second click on the same button
				// does nothing.
				handler = (object sender, System.EventArgs e) => 
				{
					_actionBarController.DismissActionBar(false);
					FranchiseHelper.OpenFranchiseHQDialog(FranchiseId, true);
					badgedButton.Clicked -= handler;

					if (StatManager.Instance != null)
					{
						StatManager.Instance.TrackCount("board", "click", _upgradeableBuilding.BuildingData.groupName, "manage_franchise", _upgradeableBuilding.BuildingData.id, "action_bar", 1);
					}
				};
				badgedButton.Clicked += handler;

				FranchiseDataModel franchiseData;
				if (FranchiseDataManager.Instance.TryGetFranchiseById(FranchiseId, out franchiseData))
				{
					badgedButton.SetBadgeCount(franchiseData.GetBadgeCount());
				}
			}
		}
		else if (_harvestableBuilding != null)
		{
			// Membership isn't confirmed yet, so a loading status is shown instead of franchise
			// buttons.
			actionBar.SetStatus(LocHelper.TDialog("Franchises_ActionBar_Loading", null));
		}

		// The reason it needs to be here is the SetStatus up above sets 
		// the size of the body and our button will get cut off.
		if (_franchiseDataFailedToLoad && !PlayerOwnsFranchise)
		{
			ActionBarButton removeButton = actionBar.AddButton<ActionBarButton>(UIPrefabHelper.FranchiseRemoveBarButtonPrefab(), ActionBar.ButtonPosition.MoreLeft);
			System.EventHandler handler = null;
			handler = (object sender, System.EventArgs e) => 
			{
				CleanupFranchise(true);
				removeButton.Clicked -= handler;
			};
			removeButton.Clicked += handler;
		}
	}

	private void AddRemindAndRemoveButtons(ActionBar actionBar)
	{
		// don't show UI till accepted
		if (MemberData.State == FranchiseMemberState.Accepted)
		{
			long lastUpdate = MemberData.LastUpdateTime;
			long remindDelay = (long)SVProtoDatabase.GetSetting("Franchises_RemindDelay");
			long removeDelay = (long)SVProtoDatabase.GetSetting("Franchises_RemoveDelay");

			long cooldown = lastUpdate + remindDelay;
			// Example: LastUpdateTime 1000, delay 600, now 1300, RemindCounter 1 gives cooldown
			// 1600 > 1300, so a countdown without a click handler is shown. With RemindCounter 0
			// the button is clickable even inside the delay.
			if (cooldown > SVTime.CurrentTime && MemberData.RemindCounter > 0)
			{
				_remindButton = actionBar.AddButton<ActionBarRemindButton>(UIPrefabHelper.FranchiseRemindBarButtonPrefab(), ActionBar.ButtonPosition.Center);
				_remindButton.ShowCooldown(cooldown, FranchiseOwnerPid, false);
			}
			else
			{
				_remindButton = actionBar.AddButton<ActionBarRemindButton>(UIPrefabHelper.FranchiseRemindBarButtonPrefab(), ActionBar.ButtonPosition.Center);
				_remindButton.Clicked += OnRemindButtonClicked;
				_remindButton.ShowRemind(FranchiseOwnerPid);
			}

			// Removal needs an inactive building and a purchase time older than
			// Franchises_RemoveDelay, e.g. 500 + 1000 < 1600.
			bool removable = !_harvestableBuilding.IsActive && (MemberData.OwnerPurchaseTime + removeDelay < SVTime.CurrentTime);
			if (removable)
			{
				ActionBarButton removeButton = actionBar.AddButton<ActionBarButton>(UIPrefabHelper.FranchiseRemoveBarButtonPrefab(), ActionBar.ButtonPosition.MoreLeft);
				System.EventHandler handler = null;
				handler = (object sender, System.EventArgs e) => 
				{
					RemoveAndNotify();
					removeButton.Clicked -= handler;
				};
				removeButton.Clicked += handler;
			}
		}
	}

	private void OnRemindButtonClicked(object sender, System.EventArgs e)
	{
		RemindAndNotify();
		// Unsubscribing after one reminder keeps a repeat click on the same button from sending
		// another.
		_remindButton.Clicked -= OnRemindButtonClicked;

        FranchiseStats.RaiseActionBarFranchiseOwnerReminded(FranchiseData, this);
    }

	private void OnActionBarDismissed(ActionBarController source, ActionBar actionBar)
	{
		// The button belonged to the dismissed bar, so the reference is dropped.
		_remindButton = null;
	}

	#region IPreserveDataAcrossUpgrades

	public BlobSaveDictionary GetBlobDataToSaveBeforeUpgrade()
	{
		return GetBlobDataToSave();
	}

	public void RestoreFromBlobDataAfterUpgrade(Dictionary<string, object> membersAndValues)
	{
		// Null when the building had no link, since GetBlobDataToSave returns null then.
		if (membersAndValues != null)
		{
			// apply data after upgrade has occurred
			RestoreFromBlobData(membersAndValues);
		}
	}

	private void OnBuildingUpgraded(UpgradeableBuilding building, int upgradeLevel)
	{
		// Subscribed only for the owner, so only the owner's upgrades reach the manager.
		FranchiseDataManager.Instance.UpgradeFranchise(FranchiseId, _upgradeableBuilding);
	}

	/// <summary>
	/// Upgrades when the franchise proto differs from this building's. It upgrades right away if
	/// the building is fundable and not under construction. Otherwise it waits for BecameFundable
	/// or ConstructionFinished, and each handler removes itself after one call. Only one such
	/// handler is added, however often the franchise updates meanwhile.
	/// </summary>
	private void CheckForAndStartUpgrade()
	{
		// FranchiseData is non-null here: UpdateData calls this only for a non-owner whose
		// MemberData was found.
		if (FranchiseData.ProtoId != _upgradeableBuilding.BuildingData.id && !_upgradeQueued)
		{
			ConstructableBuilding constructableBuilding = gameObject.GetComponent<ConstructableBuilding>();
			
			// not under construction, only upgrade if we can fund
			if (constructableBuilding.Active == false)
			{
				// if can already fund than hook right into the upgrading process
				if (_harvestableBuilding.CanFund())
				{
					ForceUpgrade();
				}
				else
				{
					FundableHandler fundableHandler = null;
					fundableHandler = () =>
					{
						_harvestableBuilding.BecameFundable -= fundableHandler;
						ForceUpgrade();
					};
					_harvestableBuilding.BecameFundable += fundableHandler;
					_upgradeQueued = true;
				}
			}
			// building is under construction, wait for it to finish before upgrading
			else
			{
				ConstructableBuilding.ConstructionEventHandler constructionHandler = null;
				constructionHandler = () =>
				{
					constructableBuilding.ConstructionFinished -= constructionHandler;
					ForceUpgrade();
				};
				constructableBuilding.ConstructionFinished += constructionHandler;
				_upgradeQueued = true;
			}
		}
	}

	private void ForceUpgrade()
	{
		// don't show any dialogs or open store since you'll fund once complete.
		if (_actionBarController != null)
		{
			_actionBarController.DismissActionBar(true);
		}

		// Passing false keeps the building in place so it can be replaced by the franchise proto
		// below.
		CleanupFranchise(false);

		PlacementModeDelegator.Instance.ReplaceBuilding(gameObject, FranchiseData.ProtoId, false, building =>
		{
			// continue on to set the upgraded issue
			FranchiseMember member = building.GetComponent<FranchiseMember>();
			if (member != null)
			{
				// MemberData survives CleanupFranchise, so FranchiseData still resolves in this
				// callback although both ids were nulled.
				member.InitFranchise(FranchiseData.Id, FranchiseData.PlayerId);
			}
		});
	}

	#endregion IPreserveDataAcrossUpgrades
}
