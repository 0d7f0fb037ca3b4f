/*
 * Spawns a tappable construction pick on the stage's PickDisplay. The stage finishes when the pick
 * is clicked, the object is tapped, the action bar's finish button is pressed, or construction is
 * rushed. Finishing removes the pick, grants the building's rewards when _grantRewardsOnFinish is
 * set, dismisses the action bar and disables HoldToEdit on the parent. ShouldSaveState reports
 * true for this stage.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>A construction stage that gives the player the ability to tap on a static pick and receive rewards.</summary>
public class TapConstructionStage : ConstructionStage
{
	private const string CONSTRUCTION_PICK_NAME = "constructionTap";

	[SerializeField] protected BoxDropConstructionStage _boxDropStage;
	[SerializeField] protected bool _grantRewardsOnFinish = true;
	private PickDisplay _pickDisplay;

	private ActionBarController _actionBarController;

	public override bool ShouldSaveState
	{
		get
		{
			return true;
		}
	}

	protected override void OnRun( Dictionary<string, object> runData )
	{
		// drop in the tap pick
		_pickDisplay = this.GetStageComponent<PickDisplay>();
		PickData pickData = PickDisplayManager.Instance.GetPickDataByName( CONSTRUCTION_PICK_NAME );
		SVGuitarPick instPick = SVGuitarPickManager.Instance.SpawnCustomPick(
			_pickDisplay.gameObject.transform,
			10f,
			string.Empty,
			pickData.pick.gameObject,
			true);

		// The pick data is pointed at the spawned instance rather than the prefab before it is
		// added to the display.
		pickData.pick = instPick;
		instPick.ClickHandler += Finish;
		_pickDisplay.AddPickData( pickData );

		// When construction was rushed no action bar is hooked up, and OnFinish then finds
		// _actionBarController null.
		if ( !ConstructionRushed )
		{
			// Spawn a build progress indicator on a delay.
			_actionBarController = this.GetStageComponent<ActionBarController>();
			if ( _actionBarController != null )
			{
				_actionBarController.ActionBarSpawned += OnActionBarSpawned;
				_actionBarController.RefreshActionBar();
			}
		}

		// add this things to the list of tap behaviors.
		SVTouchDelegate touchDelegate = this.GetStageComponent<SVTouchDelegate>();
		// Inserting at index 0 puts this stage ahead of the existing touch behaviors, so OnTouch
		// sees taps first.
		touchDelegate.TouchBehaviors.Insert(0, this);
		
		if ( _boxDropStage != null && _boxDropStage.BoxInstance != null )
		{
			Scaffolding scaf = _boxDropStage.BoxInstance.GetComponent<Scaffolding>( );
			if ( scaf != null )
			{
				scaf.MakePeepsOnScaffoldingTurnAndWaveAtCamera( );
			}
		}
	}

	protected override void OnFinish()
	{
		if ( _pickDisplay != null )
		{
			_pickDisplay.RemovePickData( _pickDisplay.GetPick( CONSTRUCTION_PICK_NAME ) );
		}

		if ( _grantRewardsOnFinish )
		{
			constructableBuilding.GrantRewards();
		}

		if ( _actionBarController != null )
		{
			_actionBarController.DismissActionBar( false );
		}

		// Disable hold to edit
		if ( this.transform.parent != null && this.transform.parent.GetComponent<HoldToEdit>( ) != null )
		{
			this.transform.parent.GetComponent<HoldToEdit>( ).enabled = false;
		}
	}

	protected override void OnRush()
	{
		Finish();
	}
	
	public override bool OnTouch(SVGestureEvent gesture)
	{
		bool touchHandled = false;
		SVTapEvent tapGesture = gesture as SVTapEvent;
		if (tapGesture != null)
		{
			Finish();
			touchHandled = true;
		}

		return touchHandled;
	}

	private void OnDestroy()
	{
		if ( _actionBarController != null )
		{
			// Unsubscribing stops the action bar from calling back into a destroyed stage.
			_actionBarController.ActionBarSpawned -= OnActionBarSpawned;
		}
	}

	private void OnActionBarSpawned( ActionBarController source, ActionBar actionBar )
	{
		actionBar.SetStatus( string.Empty );

		ActionBarButton collectButton = actionBar.AddButton<ActionBarButton>( UIPrefabHelper.FinishActionBarButtonPrefab(), ActionBar.ButtonPosition.Center );
		// This handler is a lambda, so OnDestroy does not remove it.
		collectButton.Clicked += ( object s, System.EventArgs e ) => { Finish(); };
	}
}
