/*
 * Puts a rush button on the object's action bar, keeps its hard currency price current every
 * frame, and on click pays that price and rushes the linked IRushable. Start subscribes to
 * ActionBarSpawned, and each spawn schedules coAddRushButton, which is delayed briefly after a
 * recent funding. Rush disables the button while the purchase runs, and its cancel handler
 * re-enables the button or respawns the bar. A successful purchase raises the instance Rushed
 * event and then the static BuildingRushed event.
 */
using System.Collections;
using UnityEngine;

public class RushableBuilding : MonoBehaviour
{
	public delegate void RushedHandler();
	public delegate void BuildingRushedHandler( RushableBuilding rushedBuilding, int timeRemainingSeconds, int amountHCSpent );

	public static event BuildingRushedHandler BuildingRushed;
	public event RushedHandler Rushed;

	public Rushable rushableBuilding;

	private const ActionBar.ButtonPosition ACTION_BAR_BUTTON_POSITION = ActionBar.ButtonPosition.Right;
	private const float DELAY_AFTER_FUND = 1f;

	private ActionBarAmountButton _actionBarButton;
	private ActionBarController _actionBarController;

	private bool _actionBarWaitingToAddButton;

	private void RaiseRushed( int secondsRemaining, int amountHCSpent )
	{
		if( Rushed != null )
			Rushed();

		if( BuildingRushed != null )
			BuildingRushed( this, secondsRemaining, amountHCSpent);
	}

	public int RushCost
	{
		get
		{
			// An invalid rushable is priced as zero seconds left.
			int timeLeft = 0;
			if (rushableBuilding.IsValid)
			{
				timeLeft = rushableBuilding.TimeLeft();
			}

			BuilderConsumerBuilding builderConsumerBuilding = rushableBuilding.gameObject.GetComponent<BuilderConsumerBuilding>();

			ExpansionEntity expansion = rushableBuilding.gameObject.GetComponent<ExpansionEntity>();
			// && binds tighter than ||, so any ExpansionEntity counts as using a builder whatever
			// the builder state.
			bool usingBuilder = ( builderConsumerBuilding != null && builderConsumerBuilding.isBuilderInUse || expansion != null );
			return HardCurrencyHelper.GetHCCostForTime( timeLeft, usingBuilder );
		}
	}

	private void Start()
	{
		_actionBarController = this.gameObject.GetComponent<ActionBarController>();

		if( _actionBarController != null )
		{
			_actionBarController.ActionBarSpawned += OnActionBarRefreshed;
		}
	}

	private void OnDestroy()
	{
		if( _actionBarController != null )
			_actionBarController.ActionBarSpawned -= OnActionBarRefreshed;
	}
			
	private void OnActionBarRefreshed( ActionBarController source, ActionBar actionBar )
	{
		// Ignores further spawns while a delayed add is pending, so a second button is not added.
		if( _actionBarWaitingToAddButton )
			return;

		float delay = 0f;
		FundableBuilding fundableBuilding = GetComponent<FundableBuilding>();
		if( fundableBuilding != null )
		{
			// Time left until one second after the last funding: funded at 10.0 and now 10.4 gives
			// 0.6. If more than a second has passed, the value is negative and no wait happens.
			delay = 1.0f - Time.time + fundableBuilding.LastFundTime;
			_actionBarWaitingToAddButton = true;
		}
		StartCoroutine( coAddRushButton( actionBar, delay ) );
	}
			
	private IEnumerator coAddRushButton( ActionBar actionBar, float delay = 0f )
	{
		// The wait is skipped until GoalsManager reports the FTUE complete.
		if( delay > 0.0f && GoalsManager.Instance.FTUEComplete() )
			yield return new WaitForSeconds( delay );

		_actionBarWaitingToAddButton = false;
		
		// The component, bar and rushable are checked again because the wait may have changed any
		// of them.
		if( (this != null) && (actionBar != null) && rushableBuilding.IsValid && rushableBuilding.CanRush() )
		{
			_actionBarButton = actionBar.AddButton<ActionBarAmountButton>( UIPrefabHelper.RushActionBarButtonPrefab(), ACTION_BAR_BUTTON_POSITION );
			_actionBarButton.Clicked += (_s, _e) => { Rush(); };
			actionBar.RefreshGrid();
	
			StartCoroutine(UpdateBarButtonCost());
		}
	}

	/// <summary>
	/// Runs once per frame while the button exists, and shows the localized Free_Cost text when the
	/// price is zero or less.
	/// </summary>
	private IEnumerator UpdateBarButtonCost()
	{
		while( _actionBarButton != null )
		{
			int rushCost = RushCost;
			_actionBarButton.SetText( rushCost <= 0 ? LocHelper.TDialog("Free_Cost") : rushCost.ToString() );
			yield return new WaitForEndOfFrame();
		}
	}
	
	public void Rush()
	{
		// If the bar is still open the button becomes clickable again; otherwise respawning the
		// bar re-adds the button through OnActionBarRefreshed.
		HCRemoveCancelHandler cancelHandler = () =>
		{
			if ( _actionBarController != null  )
			{
				if ( _actionBarController.IsOpen )
				{
					_actionBarButton.SetColliderEnabled(true);
				}
				else
				{
					_actionBarController.SpawnActionBar();
				}
			}
		};
		Rush( cancelHandler );
	}

	public void Rush(HCRemoveCancelHandler resetCallback)
	{
		if( rushableBuilding.IsValid )
		{
			if( rushableBuilding.CanRush() )
			{
				bool actionBarButtonAvailable = (_actionBarController != null);

				// get the rush cost before anything else
				int rushCost = RushCost;
				
				HardCurrencyHelper.TryRemoveHC( rushCost, "RushBuilding",
				() => // success
				{
					// Read before Rush, since rushing changes the time left.
					int secondsRemaining = rushableBuilding.TimeLeft();
					// Here we actually rush the building
					rushableBuilding.Rush();
					RaiseRushed( secondsRemaining, rushCost );
				},
				resetCallback, resetCallback,
				HardCurrencyHelper.RushLocalizer, !actionBarButtonAvailable, actionBarButtonAvailable,
				"purchase");
				
				// Blocks repeat clicks until the reset callback re-enables the collider.
				if( _actionBarButton != null )
					_actionBarButton.SetColliderEnabled(false);
			}		
		}
		else
		{
			Debug.LogError("The IRushable which is trying to be rushed is null!");
		}
	}
}
