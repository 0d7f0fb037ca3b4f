/*
 * Tracks the one upgrade level applied to each inventory and keeps that inventory's capacity in
 * step with it. Purchases go through AttemptBuyMoreStorage or PurchaseInventoryUpgrade. Each one
 * charges the cost and then swaps upgrades by calling RevertUpgrade before
 * AddActiveInventoryUpgrade. That order is required, because AddActiveInventoryUpgrade refuses any
 * inventory that still has an entry. _appliedIncreases records the cap that was actually added, so
 * a revert removes exactly that amount. Start seeds level-1 upgrades, a blob restore swaps in the
 * saved upgrade ids, and experiment override changes rebuild the caps of capped inventories.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class InventoryUpgradeManager : MonoBehaviour, IUserBlobCallbacksBase, IUserBlobCallbacks2
{
	/// <summary>
	/// Reports the hard currency spent and the missing resources bought so that an upgrade could be
	/// afforded.
	/// </summary>
	public delegate void InventoryUpgradeResourcePurchasedHandler(int hcSpent, List<ProtoItemAmount> resourcesBought, ProtoInventoryUpgrade protoInventoryUpgade);
	public static event InventoryUpgradeResourcePurchasedHandler InventoryUpgradeResourcePurchased;

	/// <summary>
	/// Key under which the list of active upgrade ids is stored in the user blob.
	/// </summary>
	private const string ACTIVE_LIST_BLOB_DATA = "al";

	/// <summary>
	/// At most one active upgrade per inventory, keyed by that upgrade's inventoryName.
	/// </summary>
	private Dictionary<string,ProtoInventoryUpgrade> _currentUpgrades;
	/// <summary>
	/// Cap actually added for each inventory, which can be less than the proto's increase after
	/// clamping. It is written only for upgrades with a positive inventorySizeIncrease.
	/// </summary>
	private Dictionary<string,int> _appliedIncreases = new Dictionary<string,int>();

	/// <summary>
	/// Set by AttemptBuyMoreStorage and closed by CloseUpgradeDialog after a successful purchase.
	/// The second field is used only for the "Specialists" inventory.
	/// </summary>
	private GenericPrereqPurchaseDialog _activeUpgradeDialog;
	private CityInventoryUpgradeDialog _activeUpgradeDialog2;
	
	public static InventoryUpgradeManager Instance
	{
		get { return SVSingleton<InventoryUpgradeManager>.Get(); }
	}

	/// <summary>
	/// Raised only from the out-of-resources success path in PurchaseInventoryUpgrade, just before
	/// the purchase is retried.
	/// </summary>
	public static void RaiseInventoryUpgradeResourcePurchased(int hcSpent, List<ProtoItemAmount> resourcesBought, ProtoInventoryUpgrade protoInventoryUpgade)
	{
		if (InventoryUpgradeResourcePurchased != null)
		{
			InventoryUpgradeResourcePurchased(hcSpent, resourcesBought, protoInventoryUpgade);
		}
	}
	
	/// <summary>
	/// Creates the dictionary before registering for the user blob, because RestoreFromBlobData
	/// writes into it.
	/// </summary>
	public void Awake()
	{
		_currentUpgrades = new Dictionary<string, ProtoInventoryUpgrade>();
		
		_activeUpgradeDialog = null;
		_activeUpgradeDialog2 = null;

		//Register for user blob stuff here
		SVGameManager.Instance.RegisterComponentForUserBlob(this);
    }

	private void Start()
	{
		// In visit mode nothing is seeded and no override subscription is made.
		// RestoreFromBlobData also returns early in visit mode.
		if (SVVisitModeManager.VisitMode)
		{
			return;
		}

		// Adds level-1 upgrades only for inventories that have no entry, so an upgrade that is
		// already present is kept.
		InitializeUpgrades();

		SVExperimentManagerBase.OnNewExperimentOverrides += OnNewExperimentOverrides;
    }

	void OnDestroy()
	{
		SVExperimentManagerBase.OnNewExperimentOverrides -= OnNewExperimentOverrides;
	}

	/// <summary>
	/// For each active upgrade on a CappedInventory, this drops the entry, moves the total cap back
	/// to CapData.initialTotalCap and re-adds the same upgrade on top of it. For example, with an
	/// initial cap of 50 and a current cap of 70, it calls DecreaseItemCap(20) and then re-applies
	/// the increase. The ToList snapshot is needed because the loop removes and adds dictionary
	/// entries.
	/// </summary>
	private void OnNewExperimentOverrides()
	{
		foreach (var upgradeProto in _currentUpgrades.Values.ToList())
		{
			var cappedInventory = SVInventoryManager.Instance.GetInventory(upgradeProto.inventoryName) as CappedInventory;
			// Inventories that are not capped keep their entry and their cap unchanged.
			if (cappedInventory == null) continue;
			_currentUpgrades.Remove(upgradeProto.inventoryName);
			var initalCap = cappedInventory.CapData.initialTotalCap;
			var currentCap = cappedInventory.GetTotalCap();
			//lets get the current cap, compare against the _initialTotalCap
			if (currentCap != initalCap)
			{
				//modified cap, so lets change it back to the inital value
				if (initalCap > currentCap)
					InventoryHelper.IncreaseItemCap(upgradeProto.inventoryName, initalCap - currentCap);
				else
					InventoryHelper.DecreaseItemCap(upgradeProto.inventoryName, currentCap - initalCap);
			}
			AddActiveInventoryUpgrade(upgradeProto);
			cappedInventory.UpdateTotalCap(0);
		}

    }

    // Get the next upgrade that needs to be purchased for the given inventory.
    // Returns null if there is not another upgrade above the current upgrade for the given inventory.
	public ProtoInventoryUpgrade GetNextUpgradeForInventory(string inventoryName)
	{
	    // Returns null when the inventory has no active entry, when nextLevelId is empty, or when
	    // a CappedInventory rejects the next level through IsUpgradeAllowed. An inventory that is
	    // not capped gets the next proto without that check.
	    if (_currentUpgrades.ContainsKey(inventoryName))
	    {
	        var currentUpgrade = _currentUpgrades[inventoryName];
	        if (!string.IsNullOrEmpty(currentUpgrade.nextLevelId))
	        {
	            ProtoInventoryUpgrade nextUpgrade =
	                SVProtoDatabase.GetDataByTypeAndId<ProtoInventoryUpgrade>(currentUpgrade.nextLevelId);
	            // If the next upgrade is for the watchtower, then return the upgrade only if we are not exceeding
	            // the maximum number of watchtowers.
	            var inventory = SVInventoryManager.Instance.GetInventory(inventoryName) as CappedInventory;
	            if (inventory == null || inventory.IsUpgradeAllowed(nextUpgrade))
	                return nextUpgrade;
	        }
	    }
	    return null;
	}

	/// <summary>
	/// Charges the costs, or skips them when makeItFree is set, then swaps in the upgrade and calls
	/// successCallback with 0 and null. When resources are short, it hands off to the
	/// out-of-resources flow. A null proto or an unmet prerequisite logs an error and calls
	/// cancelCallback.
	/// </summary>
	public void PurchaseInventoryUpgrade(ProtoInventoryUpgrade protoToUpgrade, bool makeItFree = false, OORSuccessHandler successCallback = null, OORCancelHandler cancelCallback = null)
	{
		if (protoToUpgrade != null)
		{
			if (protoToUpgrade.investmentData.IsUnlocked())
			{
				ProtoItemAmount[] upgradeCosts = protoToUpgrade.investmentData.costs;

				//If we have enough resources for this sizeIncrease upgrade, or we are ment to make it free, do the increase and revert and add the current upgrade
				if ((InventoryHelper.CheckItems(upgradeCosts) || makeItFree))
				{
					if (!makeItFree)
						InventoryHelper.RemoveItems(upgradeCosts, "inventory_upgrade", HudResourceUpdateActionType.Instant);

					// The revert must come first; otherwise AddActiveInventoryUpgrade finds the
					// old entry, logs an error and applies nothing.
					RevertUpgrade(protoToUpgrade.inventoryName);
					AddActiveInventoryUpgrade(protoToUpgrade);

					CloseUpgradeDialog();

					if (successCallback != null)
					{
						successCallback(0, null);
					}
				}
				//Otherwise we don't have enough resources...
				else
				{
					// The Specialists cap is passed to OutOfResources as its last string argument.
					int specCap = InventoryHelper.GetInventoryCap("Specialists");
					// On success, the purchase event is raised and the method calls itself again,
					// which re-runs CheckItems. If resources are still short, another
					// out-of-resources prompt follows. Both other handlers only forward to
					// cancelCallback.
					InventoryHelper.OutOfResources(upgradeCosts, true, false, "inventory_upgrade", delegate (int hcSpent, List<ProtoItemAmount> missingItems)
					{
						InventoryUpgradeManager.RaiseInventoryUpgradeResourcePurchased(hcSpent, missingItems, protoToUpgrade);
						PurchaseInventoryUpgrade(protoToUpgrade, makeItFree, successCallback, cancelCallback);
					},
					delegate()
					{
						if (cancelCallback != null)
						{
							cancelCallback();
						}
					},
					delegate ()
					{
						if (cancelCallback != null)
						{
							cancelCallback();
						}
					}, "upgrade", "pro_inventory",
					specCap.ToString());
				}
			}
			else
			{
				Debug.LogError("Failed to purchase inventory upgrade : " + protoToUpgrade.id + " because it's pre-req hasn't been met!");
				if (cancelCallback != null)
				{
					cancelCallback();
				}
			}
		}
		else
		{
			Debug.LogError("Failed to purchase inventory upgrade because proto data is null!");
			if (cancelCallback != null)
			{
				cancelCallback();
			}
		}
	}

	/// <summary>
	/// Closes whichever upgrade dialogs are still open and clears their fields, so a later call
	/// does not close them again.
	/// </summary>
	private void CloseUpgradeDialog()
	{
		if (_activeUpgradeDialog  != null)
		{
			_activeUpgradeDialog.CloseDialog (true, false);
			_activeUpgradeDialog = null;
		}
		if (_activeUpgradeDialog2 != null)
		{
			_activeUpgradeDialog2.CloseDialog(true, false);
			_activeUpgradeDialog2 = null;
		}
	}
	
	/// <summary>
	/// Takes one of three paths: a fly-off message when there is no next upgrade, an HC
	/// confirmation when the cost is hard currency only, or a cost dialog otherwise. It returns
	/// costs[0].amount only on the HC path, before the player confirms, and 0 on the other paths.
	/// </summary>
	public int AttemptBuyMoreStorage(string inventoryName, string noUpgradeKey, string dialogKey, string bodyKey, HardCurrencyHelper.HCConfirmDialogLocalizer localizer, OORSuccessHandler successCallback, OORCancelHandler cancelCallback, OORCancelHandler resetCallback = null, string statPhylum = null)
	{
		//Show the "are you sure you want to buy more" dialog
		int amountOfHcSpent = 0;

		//Get the current investment level data for this inventory
		ProtoInventoryUpgrade nextUpgrade = GetNextUpgradeForInventory(inventoryName);

		//If we have no upgrade, lets just say so
		if (nextUpgrade == null)
		{
			// No callback runs on this path; the player only sees the fly-off text.
			string noMoreSpace = LocHelper.TDialog(noUpgradeKey);
			SVFlyOffTextManager.Instance.SpawnTextScreenCenter(noMoreSpace, 3f, Color.white, true, true, false);
		}
		//If the only cost is HC, lets handle the HC confirmation dialog, showing how much HC we are about to spend
		else if (nextUpgrade.investmentData.costs.IsHardCurrencyItemAmount())
		{
			// The swap happens only inside the success handler given to TryRemoveHC, so a cancel
			// or reset leaves the current upgrade in place.
			HCRemoveSuccessHandler successAction = delegate ()
			{
				RevertUpgrade(nextUpgrade.inventoryName);
				AddActiveInventoryUpgrade(nextUpgrade);

				//Run supplied callback if you got one
				if (successCallback != null)
				{
					successCallback(nextUpgrade.investmentData.costs[0].amount, null);
				}
			};

			HCRemoveCancelHandler resetAction = delegate ()
			{
				//Always undo something if you are about to cancel
				if (resetCallback != null)
				{
					resetCallback();
				}
			};
			
			HCRemoveCancelHandler cancelAction = delegate ()
			{
				//Run supplied callback if you got one
				if (cancelCallback != null)
				{
					cancelCallback();
				}
			};

			amountOfHcSpent = nextUpgrade.investmentData.costs[0].amount;

			if (!string.IsNullOrEmpty(statPhylum))
			{
				StatManager.Instance.TrackCount("dialog", "view", statPhylum, amountOfHcSpent);
			}

			HardCurrencyHelper.TryRemoveHC(amountOfHcSpent, "ExpandStorage", successAction, resetAction, cancelAction, localizer, statClass: "purchase");
		}
		//Otherwise lets show the general object costs dialog for buying more storage
		else
		{
			string dialogTitle = LocHelper.TDialog(dialogKey);
			
			// An entry exists here, because a non-null next upgrade implies one. The body shows
			// the difference between the two levels, for example 40 - 25 = 15.
			ProtoInventoryUpgrade activeUpgrade = _currentUpgrades[inventoryName];
			int increase = nextUpgrade.inventorySizeIncrease - activeUpgrade.inventorySizeIncrease;
			string dialogBody = Wellezo.Dravalin.ZLocalization.ZLoc.T2("Dialogs", bodyKey, new object[]{"increase", increase});
			
			// Routes through PurchaseInventoryUpgrade, so the cost check and the out-of-resources
			// flow still apply after confirmation.
			System.Action confirmAction = delegate()
			{
				PurchaseInventoryUpgrade(nextUpgrade, false, successCallback, cancelCallback);
			};
			
			System.Action closeAction = delegate ()
			{
				//Run supplied callback if you got one
				if(cancelCallback != null)
				{
					cancelCallback();
				}
			};

			// Specialists get the city dialog, which is given both upgrade levels; every other
			// inventory gets the generic dialog with costs and the unlock prerequisite.
			if (inventoryName == "Specialists")
			{
				_activeUpgradeDialog2 = CityInventoryUpgradeDialog.OpenUpgradeDialog();
				_activeUpgradeDialog2.Setup(dialogBody, dialogTitle, activeUpgrade, nextUpgrade, gameObject, confirmAction, closeAction);
			}
			else
			{
				_activeUpgradeDialog = GenericPrereqPurchaseDialog.OpenGenericPrereqPurchaseDialog();
				_activeUpgradeDialog.Setup(dialogBody, dialogTitle, nextUpgrade.investmentData.costs, nextUpgrade.investmentData.unlockPreReq, gameObject, confirmAction, closeAction);
			}
		}

		return amountOfHcSpent;
	}

	/// <summary>
	/// When several level-1 protos share an inventory, only the first one iterated is added.
	/// </summary>
	private void InitializeUpgrades()
	{
		Dictionary<string, ProtoInventoryUpgrade> allInvUpgrades
			= SVProtoDatabase.GetDataByType<ProtoInventoryUpgrade>();
		
		foreach(ProtoInventoryUpgrade invUpgrade in allInvUpgrades.Values)
		{
		    if (!_currentUpgrades.ContainsKey(invUpgrade.inventoryName) && invUpgrade.level == 1)
			{
				AddActiveInventoryUpgrade(invUpgrade);
			}
		}
	}

	/// <summary>
	/// Adds the entry, requests a blob save, and raises the cap by the size increase. When the
	/// CappedInventory disallows the upgrade, the increase is clamped to the room left under
	/// maxTotalCap; for example, max 10, total 8 and an increase of 5 add only 2. The added amount
	/// is recorded so that RevertUpgrade can undo it.
	/// </summary>
	private void AddActiveInventoryUpgrade(ProtoInventoryUpgrade inventoryUpgrade)
	{
		if (inventoryUpgrade != null)
		{
			if (!_currentUpgrades.ContainsKey(inventoryUpgrade.inventoryName))
			{
				_currentUpgrades.Add(inventoryUpgrade.inventoryName, inventoryUpgrade);

				//If you are buying this, lets make sure to flag the blob to save!
				SVGameManager.RequestSaveUserBlob();

				if (inventoryUpgrade.inventorySizeIncrease > 0)
				{
				    int sizeIncrease = inventoryUpgrade.inventorySizeIncrease;
				    // If this is a buildable that is limited by the number of instances, then limit
				    // the cap increase to be within the maximum number of instances.
				    var cappedInventory = SVInventoryManager.Instance.GetInventory(inventoryUpgrade.inventoryName) as CappedInventory;
				    if (cappedInventory != null && !cappedInventory.IsUpgradeAllowed(inventoryUpgrade))
				    {
				        sizeIncrease = cappedInventory.CapData.maxTotalCap - cappedInventory.GetTotalCap();
				    }
				    if (sizeIncrease > 0)
				    {
				        InventoryHelper.IncreaseItemCap(inventoryUpgrade.inventoryName, sizeIncrease);
				    }
				    // Mathf.Max records 0 instead of a negative value when the total cap is
				    // already above the maximum.
				    _appliedIncreases[inventoryUpgrade.inventoryName] = Mathf.Max(sizeIncrease, 0);
				}
			}
			else
			{
				ProtoInventoryUpgrade upgrade = _currentUpgrades[inventoryUpgrade.inventoryName];
				Debug.LogError("Inventory "+inventoryUpgrade.inventoryName +" already has an active upgrade : "+ upgrade.id + " ! Revert the upgrade before applying this one : "+ inventoryUpgrade.id + " !");
			}
		}
		else
		{
			Debug.LogError("Got a null ProtoInventoryUpgrade when trying to add an upgrade");
		}
	}

	/// <summary>
	/// Does nothing when the inventory has no entry, so a first purchase can call it safely.
	/// </summary>
	private void RevertUpgrade(string inventoryName)
	{
		if (_currentUpgrades.ContainsKey(inventoryName))
		{
			RevertUpgrade(_currentUpgrades[inventoryName]);
		}
	}

	/// <summary>
	/// Removes the recorded applied increase. It falls back to the proto's full
	/// inventorySizeIncrease when nothing was recorded, and decreases nothing when the recorded
	/// value is 0.
	/// </summary>
	private void RevertUpgrade(ProtoInventoryUpgrade inventoryUpgrade)
	{
		if (inventoryUpgrade != null)
		{
			if (_currentUpgrades.ContainsKey(inventoryUpgrade.inventoryName))
			{
				_currentUpgrades.Remove(inventoryUpgrade.inventoryName);
				if (inventoryUpgrade.inventorySizeIncrease > 0)
				{
					int appliedIncrease;
					if (!_appliedIncreases.TryGetValue(inventoryUpgrade.inventoryName, out appliedIncrease))
						appliedIncrease = inventoryUpgrade.inventorySizeIncrease;
					_appliedIncreases.Remove(inventoryUpgrade.inventoryName);
					if (appliedIncrease > 0)
						InventoryHelper.DecreaseItemCap(inventoryUpgrade.inventoryName, appliedIncrease);
				}
			}
			else
			{
				Debug.LogError("Inventory "+inventoryUpgrade.inventoryName +" does not have an active upgrade! Add an upgrade before reverting this one : "+ inventoryUpgrade.id + " !");
			}
		}
		else
		{
			Debug.LogError("Got a null ProtoInventoryUpgrade when trying to revert an upgrade");
		}
	}
	
	#region User Blob Stuff

	/// <summary>
	/// Only the upgrade ids are saved; the caps are rebuilt from them when
	/// AddActiveInventoryUpgrade runs on restore.
	/// </summary>
	public BlobSaveDictionary GetBlobDataToSave()
	{
		BlobSaveDictionary retVal = new BlobSaveDictionary();
		BlobSaveList currentUpgradesList = new BlobSaveList();

		foreach (ProtoInventoryUpgrade protoUpgrade in _currentUpgrades.Values)
		{
			currentUpgradesList.Add(protoUpgrade.id);
		}

		retVal.Add(ACTIVE_LIST_BLOB_DATA, currentUpgradesList);

		return retVal;
	}

	/// <summary>
	/// For each saved id found in the proto database, this reverts whatever is active for that
	/// inventory, such as a seeded level-1 upgrade, and applies the saved one. Unknown ids are
	/// skipped.
	/// </summary>
	public void RestoreFromBlobData(Dictionary<string, object> membersAndValues)
	{
		if (SVVisitModeManager.VisitMode)
		{
			return;
		}

		object currentUpgradesTemp = null;
		if (membersAndValues.TryGetValue(ACTIVE_LIST_BLOB_DATA, out currentUpgradesTemp))
		{
			foreach (string curProtoId in (currentUpgradesTemp as List<object>))
			{
				ProtoInventoryUpgrade protoUpgrade = SVProtoDatabase.GetDataByTypeAndId<ProtoInventoryUpgrade>(curProtoId);
				if (protoUpgrade == null)
				{
					continue;
				}
				
				RevertUpgrade(protoUpgrade.inventoryName);
				AddActiveInventoryUpgrade(protoUpgrade);

            }
		}
    }

    #endregion User Blob Stuff
	
}
