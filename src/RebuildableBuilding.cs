using UnityEngine;
using System.Collections.Generic;
using Wellezo.Core.Util;
using Wellezo.Dravalin.ZLocalization;

/// <summary>
/// Damaged building the player repairs by paying resources. It drives the action-bar buttons and
/// the progress or tap pick, and reports builder usage.
/// </summary>
public class RebuildableBuilding : MonoBehaviour, IComponentInterface, IBuilderConsumer, IRushable
{
	private const string CONSTRUCTION_PICK_NAME_PROGRESS = "rushableProgress";
	private const string CONSTRUCTION_PICK_NAME_TAP = "constructionTap";
	private const ActionBar.ButtonPosition ACTION_BAR_POSITION = ActionBar.ButtonPosition.Right;

	public Rebuildable rebuildableBuilding;

	public event BuilderConsumerUpdateHandler StartedUsingBuilder = delegate { };
	public event BuilderConsumerUpdateHandler FinishedUsingBuilder = delegate { };

	private PickDisplay _pickDisplay;
	private GuitarPickRushable _pick = null;

	private ActionBarController _actionBarController;
	
	private IProtoBuildable _data;
	
	public delegate void RebuildableBuildingResourcesPurchasedHandler(int hcSpent, List<ProtoItemAmount> resourcesBought, RebuildableBuilding fundableBuilding);
	
	public static event RebuildableBuildingResourcesPurchasedHandler RebuildableBuildingResourcesPurchased = delegate { };
	public static event BuildingRebuiltHandler BuildingRebuilt = delegate { };
	
	public static void RaiseRebuildableBuildingResourcesPurchased(int hcSpent, List<ProtoItemAmount> resourcesBought, RebuildableBuilding rebuildableBuilding)
	{
		RebuildableBuildingResourcesPurchased(hcSpent, resourcesBought, rebuildableBuilding);
	}
	
	/// <summary>
	/// Callback for when a building is resumed
	/// Used in festival so far
	/// 
	/// NOTE: this is not for when it's constructed, this is
	/// for a currently existing building being resumed for the first time
	/// </summary>
	/// <param name="costs">the costs the building needed</param>
	/// <param name="time">the build time for the building</param>
	public delegate void BuildingRebuiltHandler(RebuildableBuilding rebuiltBuilding, ProtoItemAmount[] costs , int time);
	
	private void RaiseRebuilt(ProtoItemAmount[] costs, int time)
	{
		BuildingRebuilt(this, costs, time);
	}
	
	/// <summary>
	/// Conveniently grabs the first cost of the rebuild list of building costs
	/// </summary>
	private ProtoItemAmount FirstRebuildCost
	{
		get 
		{
			if (rebuildableBuilding.IsValid && rebuildableBuilding.RebuildCosts != null && rebuildableBuilding.RebuildCosts.Length > 0)
			{
				return rebuildableBuilding.RebuildCosts[0];
			}
			else
			{
				return new ProtoItemAmount(InventoryHelper.COINS_ITEM_NAME, 0);
			}
		}
	}

	#region Monobehaviour Methods
	private void Start()
	{
		_actionBarController = GetComponent<ActionBarController>();

		if (_actionBarController != null)
		{
			_actionBarController.ActionBarSpawned += OnActionBarSpawned;
			_actionBarController.ActionBarDismissed += OnActionBarDismissed;
		}

		AddPick();
	}

	private void OnDestroy()
	{
		if (_actionBarController != null)
		{
			_actionBarController.ActionBarSpawned -= OnActionBarSpawned;
			_actionBarController.ActionBarDismissed -= OnActionBarDismissed;
		}
	}

	/// <summary>
	/// Watches the progress pick. When the timer hits zero, the builder is released and the pick is
	/// swapped for the tap pick. The swap happens once, because the progress pick is then gone.
	/// </summary>
	private void Update()
	{
		if (_pickDisplay != null && _pickDisplay.HasPick(CONSTRUCTION_PICK_NAME_PROGRESS))
		{
			if (rebuildableBuilding.IsValid && rebuildableBuilding.RebuildTimeLeft <= 0)
			{
				if(FinishedUsingBuilder != null)
					FinishedUsingBuilder();

				RemovePick();
				AddPick();
				
				if (_actionBarController != null)
				{
					_actionBarController.RefreshActionBar();
				}
			}
		}
	}
	#endregion

	private void OnActionBarSpawned(ActionBarController source, ActionBar actionBar)
	{
		if (!rebuildableBuilding.IsValid)
		{
			return;
		}

		// A repairable building gets the cost button. A repair whose timer has run out gets the
		// finish button instead.
		if (rebuildableBuilding.CanRebuild())
		{
			//Show an up arrow action bar so they can build. It includes the build amount and costs
			ActionBarAmountTimeButton button = UIPrefabHelper.SupplyActionBarButtonPrefab();
			ActionBarAmountTimeButton t = actionBar.AddButton<ActionBarAmountTimeButton>(button, ActionBar.ButtonPosition.Right);

			t.Clicked += ((s, e) => TryRebuild());

			t.SetText(FirstRebuildCost.amount.ToString());
			t.SetTime(rebuildableBuilding.RebuildTime);

			ProtoItem protoItem = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(FirstRebuildCost.item);
			if ( protoItem != null )
			{
				t.SetFictionItem ( protoItem.icon );
			}

			string action_text = "ActionBarBtn_Rebuild";
			t.SetActionText(ZLoc.T("Dialogs", action_text, null));
		}
		else if (rebuildableBuilding.IsRebuilding() && rebuildableBuilding.RebuildTimeLeft <= 0)
		{
			//Show a finish action bar so they can rush after building with coins
			ActionBarButton actionBarButton = actionBar.AddButton<ActionBarButton>(UIPrefabHelper.FinishActionBarButtonPrefab(), ActionBar.ButtonPosition.Center);
			actionBarButton.Clicked += ((s, e) => this.FinishRebuilding());
		}
	}

	private void OnActionBarDismissed(ActionBarController source, ActionBar actionBar)
	{

	}

	public void AddPick()
	{
		if (_pickDisplay == null)
		{
			_pickDisplay = GetComponent<PickDisplay>();
		}

		// While the timer is running, the progress pick is shown. Once repair has started and the
		// timer is done, the tap pick is shown. Each is added only if it is missing, so repeated
		// calls add nothing.
		if (rebuildableBuilding.IsRebuilding() && rebuildableBuilding.RebuildTimeLeft > 0 && !_pickDisplay.HasPick(CONSTRUCTION_PICK_NAME_PROGRESS))
		{
			//Don't have the rebuilding pick, add it
			PickData data = PickDisplayManager.Instance.GetPickDataByName(CONSTRUCTION_PICK_NAME_PROGRESS);

			SVGuitarPick pick = data.SpawnPick(_pickDisplay);
	
			_pick = pick.GetComponent<GuitarPickRushable>();
			_pick.Init(this);

			pick.ClickHandler += () =>
			{
				if (_actionBarController != null)
				{
					_actionBarController.SpawnActionBar();
				}
			};		

			// With no action-bar controller the pick always shows as selected.
			SetSelectedState(_actionBarController == null || _actionBarController.IsOpen);
			
			//Raise the builder caring event
			if (StartedUsingBuilder != null)
				StartedUsingBuilder();
		}
		else if (rebuildableBuilding.IsRebuilding() && !_pickDisplay.HasPick(CONSTRUCTION_PICK_NAME_TAP))
		{
			//Building is done, 
			//We already used a pick to build the building, set the 'construction-complete' pick
			PickData constructionData = PickDisplayManager.Instance.GetPickDataByName(CONSTRUCTION_PICK_NAME_TAP);
			
			// The tap pick is spawned as a custom pick and written back into this copy of the PickData
			// before it is registered.
			SVGuitarPick pick = SVGuitarPickManager.Instance.SpawnCustomPick(_pickDisplay.gameObject.transform, 10f, string.Empty, constructionData.pick.gameObject, true);
			constructionData.pick = pick;
			constructionData.pick.ClickHandler += FinishRebuilding;
			
			_pickDisplay.AddPickData(constructionData);
		}
	}

	private void RemovePick()
	{
		if (_pickDisplay != null)
		{
			if (_pickDisplay.HasPick(CONSTRUCTION_PICK_NAME_PROGRESS))
			{
				_pickDisplay.RemovePickData(_pickDisplay.GetPick(CONSTRUCTION_PICK_NAME_PROGRESS));
			}

			if (_pickDisplay.HasPick(CONSTRUCTION_PICK_NAME_TAP))
			{
				_pickDisplay.RemovePickData(_pickDisplay.GetPick(CONSTRUCTION_PICK_NAME_TAP));
			}

			// This is cleared so AddPick looks the PickDisplay up again.
			_pickDisplay = null;
		}
	}

	public void SetSelectedState(bool selected)
	{
		if (_pickDisplay != null)
		{
			_pickDisplay.SetStateEnabled(BuildingState.ACTION_BAR_TARGET, selected);
		}
	}

	/// <summary>
	/// Completes the repair through Rush, then closes the bar and drops all picks.
	/// </summary>
	public void FinishRebuilding()
	{
		rebuildableBuilding.Rush();
		
		if (_actionBarController != null)
		{
			_actionBarController.DismissActionBar(false);
		}

		RemovePick();
	}


	/// <summary>
	/// Try to rebuild the (result) building. First checks to see if they have the resources for the 
	/// building's (cost) If not, it will show an outofresources view. If they do, it will set the building's
	/// rebuild and counter and close the panel to start the building process (for however long the time is)
	/// </summary>
	public void TryRebuild()
	{
		// The repair is only started when a builder is free and every cost can be paid. The items
		// are removed before Rebuild runs.
		if (rebuildableBuilding.CanRebuild())
		{
			StatManager.Instance.TrackCount ("board", "click", "festival", "repair_festival");

			ProtoItemAmount[] costs = null;

			costs = rebuildableBuilding.RebuildCosts;

			//Check to see if there is a builder available and they have the required resources
			if (BuilderManager.Instance.IsBuilderAvailable(BuildableData) && InventoryHelper.CheckItems(costs))
			{
				//builder is not being used and they have the required amount of resources for the building
				//remove the resources and close the panel		
				InventoryHelper.RemoveItems(costs, "Rebuild Building", HudResourceUpdateActionType.Instant);
				
				//Spawn flyoff text before the view is changed
				SpawnFlyoffText();

				rebuildableBuilding.Rebuild();
				RaiseRebuilt(costs, rebuildableBuilding.RebuildTime);

				if (_actionBarController != null)
				{
					_actionBarController.SpawnActionBar();
					_actionBarController.RefreshActionBar();
				}

				// Runs after Rebuild so that IsRebuilding is true and the progress pick gets
				// added.
				AddPick();
			}
			else
			{
				//Builder is being used or they do NOT have the required amount. Check both and present a specific dialog to the player
				InventoryHelper.OutOfResources(costs, true, !BuilderManager.Instance.IsBuilderAvailable(BuildableData), "rebuild_building", (hcSpent, missingItems) => {
					RebuildableBuilding.RaiseRebuildableBuildingResourcesPurchased(hcSpent, missingItems, this);
					TryRebuild();
				}, () => TryRebuild(), null, "festival", "festival_repair");

			}
		}
		
		// Runs even when the building cannot be repaired, so the tap is never passed through to
		// the board.
		GeneralGameEventsUIManager.ForceUISwallowedTouch();

	}
	
	private void SpawnFlyoffText()
	{
		// Maps the building's world position onto the HUD camera's far plane. It goes through
		// viewport space, so it works whatever the two cameras' setups are.
		Vector3 textWorldPosition = Camera.main.WorldToViewportPoint(gameObject.transform.position);
		textWorldPosition = SVUIManager.Instance.HudCamera.ViewportToWorldPoint(textWorldPosition);
		textWorldPosition.z = SVUIManager.Instance.HudCamera.farClipPlane;

		// This is negative because the cost is spent: a cost of 50 shows as a loss of 50 with the
		// negative string.
		int diff = -FirstRebuildCost.amount;
		string message = ZLoc.T2("App", diff >= 0 ? "doober_positive" : "doober_negative", new object[] { "count", Mathf.Abs(diff), "thing", ZLoc.TK("Item", FirstRebuildCost.item + "_name", string.Empty, diff) });

		SVFlyOffTextManager.Instance.SpawnText(message, textWorldPosition, 1f, Color.white, true, true, false, 0.1f);
	}
	
	/// <summary>
	/// When leaving visit mode while the building is rebuilding, re-adds its pick
	/// </summary>
	/// <param name="visitMode">If set to <c>true</c> visit mode.</param>
	private void OnVisitModeChanged(bool visitMode)
	{
		if (!visitMode)
		{
			if (rebuildableBuilding.IsRebuilding())
			{
				//Remove and readd the pick
				RemovePick();
				AddPick();
			}
		}
	}

	public IProtoBuildable BuildableData
	{
		get
		{
			// Loaded lazily once. It needs an SVDataScript on the same object.
			if (_data == null )
			{
				SVDataScript _dataScript = gameObject.GetComponent<SVDataScript>();
				_data = SVProtoDatabase.GetDataByTypeAndId<IProtoBuildable>(_dataScript.ProtoInstanceName);
			}
			return _data;
		}
	}

	#region IRushable methods
	/// <summary>
	/// Check to see if the building can be rushed
	/// NOTE: if it's not rebuilding or done with rebuilding, it can't rush
	/// </summary>
	/// <returns></returns>
	public bool CanRush()
	{
		// Zero or less means not rebuilding or already done.
		return rebuildableBuilding.RebuildTimeLeft > 0;
	}

	public int TimeLeft()
	{
		return rebuildableBuilding.RebuildTimeLeft;
	}

	public int TotalTime()
	{
		return rebuildableBuilding.RebuildTime;
	}

	/// <summary>
	/// Frees the builder before finishing, since FinishRebuilding removes the progress pick that
	/// Update would otherwise use to raise the event.
	/// </summary>
	public void Rush()
	{
		if(FinishedUsingBuilder != null)
			FinishedUsingBuilder();

		FinishRebuilding();
	}
	#endregion
}
