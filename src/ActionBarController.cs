/*
 * Opens an "ActionBar" dialog for a target object when the owner is tapped or one of the
 * SpawnActionBar overloads is called, and tears it down again. Spawning highlights the target
 * through PickDisplay and the pick mode, queues the dialog, and fills the bar once the dialog
 * instance arrives. After that, touches on the gameboard or on entities dismiss the bar. The
 * dialog's closing event clears the highlight, removes the subscriptions and raises the dismissed
 * events. A static field records which controller currently owns the bar, so a new spawn can clear
 * the previous target's highlight.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Wellezo.Core.Util;
using Wellezo.Dravalin.Services.Analytics;

public class ActionBarController : SVTouchBehavior
{
	public delegate void ActionBarEventHandler(ActionBarController source, ActionBar actionBar);
	
	public event ActionBarEventHandler ActionBarSpawned ;
	public event ActionBarEventHandler ActionBarDismissed ;
	
	
	/// <summary>
	/// Static, so listeners hear the bar opening and closing for every controller, while
	/// ActionBarSpawned and ActionBarDismissed belong to one instance.
	/// </summary>
	public static event ActionBarEventHandler ActionBarDialogOpened ;
	public static event ActionBarEventHandler ActionBarDialogClosed ;

	public ActionBar ActiveActionBar	{ get; private set; }
	/// <summary>
	/// Set by each spawn, and cleared by DismissActionBar only while it still points at that
	/// controller.
	/// </summary>
	public static ActionBarController ActiveActionBarController { get; private set; }
	
	public bool IsOpen					{ get; private set; }
	
	private SVDataScript 	_dataScript ;
	private UpgradeableBuilding _upgradeableBuilding ;
	
	private GameObject _target ;
	/// <summary>
	/// Falls back to this controller's own GameObject while unset, and assigning null brings the
	/// fallback back.
	/// </summary>
	public GameObject Target			{ get { return _target ?? this.gameObject ; } set { _target = value ; } }
	
	/// <summary>
	/// The closing flag blocks refreshes and repeat dismissals once this bar's dialog is closing,
	/// and a new bar's callback resets it.
	/// </summary>
	private bool _dialogIsClosing;
	/// <summary>
	/// Set from the moment the dialog is queued until its callback runs, so repeat spawns during
	/// that wait are ignored.
	/// </summary>
	private bool _dialogIsOpening;
	
	private void Start()
	{
		_dataScript = this.gameObject.GetComponent<SVDataScript>();
		_upgradeableBuilding = this.gameObject.GetComponent<UpgradeableBuilding>();
	}
		
	/// <summary>
	/// Only taps count; other gestures return false.
	/// </summary>
	public override bool OnTouch(SVGestureEvent gesture)
	{
		bool success = false ;
		
		if (gesture is SVTapEvent) 
		{
			this.SpawnActionBar(false);
			success = true ;
		}
		
		return success ;
	}
	
	public void SpawnActionBar()
	{
		SpawnActionBar(false) ;
	}
	
	public void SpawnActionBar(GameObject target)
	{
		this.Target = target ;
		SpawnActionBar(false) ;
	}
	
	/// <summary>
	/// With checkForOthers false, which the tap path and the other overloads pass, the condition
	/// below reduces to this controller having no bar. With checkForOthers true, it also needs
	/// ActionBarCheck to be false.
	/// </summary>
	public void SpawnActionBar(bool checkForOthers)
	{
		if (_dialogIsOpening)
			return;
		
		// True when no dialog is open, or when the only open dialog is an ActionBar.
		bool didCheck = ActionBarCheck() ;
		if (this.ActiveActionBar == null && !(checkForOthers && didCheck))
		{
			// Another controller's bar may be the one open, so its target highlight is cleared
			// before this target is highlighted.
			if (didCheck && ActiveActionBarController != null)
				ActiveActionBarController.ResetTargetPick() ;
			if (!checkForOthers) {
				if(didCheck) {
					// Closes the open ActionBar without waiting for the queued one, so two bars
					// are never shown together from this path.
					SVDialog actionBarOpen = SVUIManager.Instance.GetOpenDialog("ActionBar");
					if(actionBarOpen != null) {
						actionBarOpen.CloseDialog(false, false);						
					}
				}
			}
			this.ActivatePickState() ;
			ActiveActionBarController = this ;
			this.ActiveActionBar = null ;
			_dialogIsOpening = true;
			// Runs later, when the UI manager creates the dialog. Every step that needs the
			// ActionBar component waits until this point.
			SVUIManager.Instance.QueueDialogByProtoId("ActionBar", delegate(GameObject dialogInstance) {
				_dialogIsOpening = false;
				this.ActiveActionBar = dialogInstance.GetComponent<ActionBar>();
				ActionBarController.InitActionBarForTarget(this.Target, this.ActiveActionBar, ref _upgradeableBuilding, ref _dataScript) ;
				this.IsOpen = true ;
				_dialogIsClosing = false;
				if (this.ActionBarSpawned != null) { this.ActionBarSpawned(this, this.ActiveActionBar) ; }
				if (ActionBarController.ActionBarDialogOpened != null) { ActionBarController.ActionBarDialogOpened(this, this.ActiveActionBar) ; }
				this.ActiveActionBar.RefreshGrid() ;
				// Runs on the UI manager, not on this behaviour, so the coroutine can outlive this
				// object. ListenToEvents checks for that.
				SVUIManager.Instance.StartCoroutine(ListenToEvents());
				
				SVDialog.DialogClosing += OnDialogClosing;
				
				// Checked again at open time, so the sound plays only when no other dialog is open
				// alongside the bar.
				if(ActionBarController.ActionBarCheck())
					SVEngineNotifications.RaiseSound("sndUIDashboardUp");
			});
		}
	}

	private IEnumerator ListenToEvents()
	{
		yield return new WaitForEndOfFrame();

		// Subscribing after the end of the frame keeps touches already sent this frame away from
		// the dismiss handlers. The check skips subscribing if this component was destroyed or the
		// bar closed in the meantime.
		if (this != null && IsOpen)
		{
			SVGameNotifications.TouchedEntity 		+= OnTouchedEntity ;
			SVGameNotifications.TouchedGameboard 	+= OnTouchedGameboard ;	
		}
	}
	
	public void SpawnActionBar(bool checkForOthers, GameObject target)
	{
		this.Target = target;
		SpawnActionBar(checkForOthers);
	}
	
	public void RefreshActionBar()
	{
		if (this.ActiveActionBar != null && !_dialogIsClosing)
		{
			// Clears status and buttons first. Raising ActionBarSpawned again then hands
			// subscribers an empty bar to fill before the grid is rebuilt.
			this.ActiveActionBar.SetStatus(string.Empty) ;
			this.ActiveActionBar.RemoveAllButtons() ;

			ConstructableBuilding constructableBuilding = this.Target.GetComponent<ConstructableBuilding>() ;
			if (constructableBuilding != null && constructableBuilding.Active)
			{
				this.ActiveActionBar.SetStatus(Wellezo.Dravalin.ZLocalization.ZLoc.T("Dialogs", "ActionBar_UnderConstruction")) ;
			}
			if (this.ActionBarSpawned != null) { this.ActionBarSpawned(this, this.ActiveActionBar) ; }
			this.ActiveActionBar.RefreshGrid() ;
		}
	}
	
	private void OnDialogClosing(SVDialog dialog, bool cancelled)
	{
		// DialogClosing is static and fires for every dialog, so only this controller's own bar
		// triggers cleanup.
		if (dialog == this.ActiveActionBar)
		{
			this.ResetPickState() ;
			_dialogIsClosing = true;
			// All three subscriptions made during spawning are removed here, so a later spawn can
			// add them again without duplicates.
			SVDialog.DialogClosing -= OnDialogClosing;
			SVGameNotifications.TouchedEntity 		-= OnTouchedEntity ;
			SVGameNotifications.TouchedGameboard 	-= OnTouchedGameboard ;
			this.IsOpen = false ;
			if (this.ActionBarDismissed != null) { this.ActionBarDismissed(this, this.ActiveActionBar) ; }
			if (ActionBarController.ActionBarDialogClosed != null) { ActionBarController.ActionBarDialogClosed(this, this.ActiveActionBar) ; }
		}
	}
	
	/// <summary>
	/// A building under construction gets the construction selection. Any other target gets the
	/// ACTION_BAR_TARGET highlight and a pick mode chosen by its proto type. Proto types not listed
	/// leave the pick mode unchanged.
	/// </summary>
	private void ActivatePickState()
	{
		if(this.Target != null)
		{
			ConstructableBuilding constructableBuilding = this.Target.GetComponent<ConstructableBuilding>() ;
			if (constructableBuilding == null || constructableBuilding.Active == false)
			{
				PickDisplay pickedDisplay = this.Target.GetComponent<PickDisplay>() ;
				if (pickedDisplay != null)
				{
					pickedDisplay.SetStateEnabled(BuildingState.ACTION_BAR_TARGET, true) ;
				}
				SVDataScript dataScript = this.Target.GetComponent<SVDataScript>() ;
				if (dataScript != null)
				{
					if (dataScript.Data is ProtoBusiness)
						PickDisplayManager.Instance.SetPickMode(PickDisplay.MODE.SELECT_BUSINESS) ;
					else if (dataScript.Data is ProtoHouse)
						PickDisplayManager.Instance.SetPickMode(PickDisplay.MODE.SELECT_HOUSE) ;
					else if (dataScript.Data is ProtoDecoration || dataScript.Data is ProtoStorage || dataScript.Data is ProtoGuildBuilding)
						PickDisplayManager.Instance.SetPickMode(PickDisplay.MODE.SELECT_DECO) ;
				}
			}
			else
			{
				constructableBuilding.SetSelectedState(true);
				PickDisplayManager.Instance.SetPickMode(PickDisplay.MODE.SELECT_CONSTRUCTION) ;
			}
		}
	}
	
	private void ResetTargetPick()
	{
		if(this.Target != null)
		{
			ConstructableBuilding constructableBuilding = this.Target.GetComponent<ConstructableBuilding>() ;
			if (constructableBuilding != null)
			{
				constructableBuilding.SetSelectedState(false) ;
			}
			PickDisplay pickedDisplay = this.Target.GetComponent<PickDisplay>() ;
			if (pickedDisplay != null)
			{
				pickedDisplay.SetStateEnabled(BuildingState.ACTION_BAR_TARGET, false) ;
			}
		}
	}
	
	/// <summary>
	/// Clears the target highlight and also puts the global pick mode back to DEFAULT.
	/// ResetTargetPick alone leaves the mode unchanged.
	/// </summary>
	private void ResetPickState()
	{
		this.ResetTargetPick() ;
		PickDisplayManager.Instance.SetPickMode(PickDisplay.MODE.DEFAULT) ;
	}

	private void OnTouchedGameboard(SVGestureEvent gesture)
	{
		TryDismissActionBar(null);
	}
	
	private void OnTouchedEntity(SVGestureEvent gesture, GameObject swallowedBy)
	{		
		TryDismissActionBar(swallowedBy);
	}
	
	/// <summary>
	/// Called for gameboard and entity touches alike. The closing flag keeps a second touch during
	/// the close animation from closing again.
	/// </summary>
	private void TryDismissActionBar(GameObject touchSwallowedBy)
	{
		if (!_dialogIsClosing)
		{
			this.DismissActionBar(false);
		}
	}
	
	public void DismissActionBar(bool immediately = false)
	{
		if (this.ActiveActionBar != null)
		{
			// Turning off button colliders stops presses on buttons while the close runs.
			foreach (var button in this.ActiveActionBar.AllButtons())
			{
				var bc = button.GetComponentInChildren<BoxCollider>();
				if (bc != null)
				{
					bc.enabled = false;
				}
			}

			if (ActiveActionBarController == this)
			{
				ActiveActionBarController = null;
			}
			
			// A visible tooltip is reset through the HUD tween, and otherwise the drop-table
			// tooltip is hidden at once.
			if(this.ActiveActionBar.IsTooltipShown())
			{
				HUDTweenManager.RaiseReset(HUDTweenType.DialogCenterTop);
			}
			else
			{
				this.ActiveActionBar.HideDropTableTooltipImmediately();
			}

			this.ActiveActionBar.SwallowTouchesDuringClose = true;
			// Closing raises DialogClosing, and OnDialogClosing then does the rest of the cleanup.
			this.ActiveActionBar.CloseDialog(false, immediately);
		}
	}
	
	/// <summary>
	/// The ref parameters are the caller's cached components. They are filled only when null, so
	/// once set they are reused for later targets. A null target logs an error and leaves the bar
	/// untouched.
	/// </summary>
	public static void InitActionBarForTarget(GameObject target, ActionBar actionBar, ref UpgradeableBuilding upgradeableBuilding, ref SVDataScript dataScript)
	{
		string itemName = "NO NAME";
		int buildingLevel = 0;

		if (target == null)
		{
			Debug.LogError("Null target provided. Aborting action bar!");
			return;
		}

		upgradeableBuilding = upgradeableBuilding ?? target.GetComponent<UpgradeableBuilding>();
		dataScript = dataScript ?? target.GetComponent<SVDataScript>();
		if (upgradeableBuilding != null && dataScript != null)
		{
			// A level is shown only when the target has both components and its proto instance
			// resolves as IProtoUpgradeable. Otherwise it stays 0.
			IProtoUpgradeable protoUpgradeable = SVProtoDatabase.GetDataByTypeAndId<IProtoUpgradeable>(dataScript.ProtoInstanceName);
			if (protoUpgradeable != null)
			{
				buildingLevel = protoUpgradeable.level;
			}
		}
		
		if (dataScript != null)
			itemName = dataScript.Data.GetItemName();
		else
			itemName = null;
		
		if (!string.IsNullOrEmpty(itemName)) 
		{
			// Attractions always show level 0. An empty item name gives an empty name and level 0.
			if (dataScript != null && dataScript.Data is ProtoAttraction)
				actionBar.SetNameAndLevel(itemName, 0);
			else
				actionBar.SetNameAndLevel(itemName, buildingLevel);
		}
		else actionBar.SetNameAndLevel(string.Empty, 0);
		
		ConstructableBuilding constructableBuilding = target.GetComponent<ConstructableBuilding>() ;
		if (constructableBuilding != null && constructableBuilding.Active)
		{
			actionBar.SetStatus(Wellezo.Dravalin.ZLocalization.ZLoc.T("Dialogs", "ActionBar_UnderConstruction")) ;
		}
		return;
	}
	
	public bool IsUnderConstruction()
	{
		if (this.Target == null)
		{
			return false;
		}

		ConstructableBuilding constructableBuilding = this.Target.GetComponent<ConstructableBuilding>();
		return constructableBuilding != null && constructableBuilding.Active;
	}

	/// <summary>
	/// &amp;&amp; binds tighter than ||, so this is true for no open dialogs, or for exactly one
	/// open dialog that is the ActionBar.
	/// </summary>
	public static bool ActionBarCheck()
	{
		return SVUIManager.Instance.AnyOpenDialogs() == false || SVUIManager.Instance.GetOpenDialogs().Count() == 1 && SVUIManager.Instance.IsDialogOpen("ActionBar");
	}
	
	/// <summary>
	/// Removing handlers that were never added leaves a C# event unchanged, so this is correct
	/// whether or not a bar was open.
	/// </summary>
	public void OnDestroy()
	{
		SVGameNotifications.TouchedEntity -= OnTouchedEntity;
		SVGameNotifications.TouchedGameboard -= OnTouchedGameboard;
		SVDialog.DialogClosing -= OnDialogClosing;
	}
}
