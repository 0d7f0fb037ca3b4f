/*
 * Game state for visiting another player's city. When visit mode is on and the visited player is a
 * known friend, OnEnterState records the target, collects buildings that carry VisitActionReward
 * or VisitActionFestival, and resets the HUD. ShowGuitarPicks then toggles each building's pick
 * marker. UseVisitActionTap hides the markers once the target has no taps left. OnExitState hides
 * them and clears the cached lists and target. Reset events from NeighborVisitManager redraw the
 * markers only while this state is current.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class VisitState : SVGameState 
{
	public bool ReturnHome = true;
	
	private List<VisitActionBuilding> _visitBuildings;
	private List<VisitActionBuilding> _visitFestivals;
	private VisitHUD _visitHud;
	
	public static VisitState Instance
	{
		get { return SVSingleton<VisitState>.Get(); }
	}
	
	public bool VisitTapsAllowed 
	{
		get
		{
			// False whenever the reward building list is null or empty, before the manager or
			// social checks are reached.
			return _visitBuildings != null 
				&& _visitBuildings.Count > 0 
						&& NeighborVisitManager.Instance.AreVisitTapsAllowed(TargetPlayerID)
							&& !SocialManager.Instance.IsBlockedDuringVisit();
		}
	}
	
	
	public bool VisitBonusGiven
	{
		get; set;
	}
	
	public string TargetPlayerID
	{
		get; set;
	}
	
	public string TargetPlayerName
	{
		get; set;
	}
	
	public Friend TargetFriend
	{
		get; set;
	}

	public bool VisitFriendVisit
	{
		get; set;
	}

	private void Awake()
	{
		NeighborVisitManager.OnResetVisitActions += HandleOnResetVisitActions;
	}
	
	private void OnDestroy()
	{
		NeighborVisitManager.OnResetVisitActions -= HandleOnResetVisitActions;
	}
	
	private void HandleOnResetVisitActions()
	{
		// The event is static and can fire while another state is active, so the markers are
		// redrawn only when this state is current.
		if (SVGameStateManager.Instance.CurrentState() == this)
		{
			ShowGuitarPicks(true);
		}
	}
	
	public override void Setup()
	{
		AddListener(EntityTouchController.Instance);
		AddListener(CityCameraController.MainGameCamera);
	}
	
	public void UpdateFollow()
	{
		VisitHUD visitHUD = SVUIManager.Instance.CurrentHud.GetComponent<VisitHUD>();
		if (visitHUD != null)
		{
			visitHUD.PlayerInfo.UpdateFollow();
		}
	}
	
	public override void OnEnterState()
	{
		base.OnEnterState();
		
		if (!SVVisitModeManager.VisitMode)
		{
			return;
		}
		
		Friend visitedFriend = SocialManager.Instance.GetFriendByPID(SVVisitModeManager.VisitModePlayerId);
		if (visitedFriend == null)
		{
			// Returning here skips all setup, so the building lists stay null unless an earlier
			// visit left them set. OnExitState clears them.
			return;
		}
		TargetPlayerID = visitedFriend.PlayerID;
		TargetPlayerName = visitedFriend.Name;
		TargetFriend = visitedFriend;
		VisitBonusGiven = false;
		
		
		HashSet<GameObject> entities = SVEntitiesManager.GetWorldEntitiesByComponent<VisitActionReward>();
		// GetComponent can yield null for entities without VisitActionBuilding; ShowGuitarPicks
		// skips null entries.
		_visitBuildings = entities.Select(x => x.GetComponent<VisitActionBuilding>()).ToList();
		
		entities = SVEntitiesManager.GetWorldEntitiesByComponent<VisitActionFestival>();
		// Festival entities are also read as VisitActionBuilding, but their markers ignore tap
		// limits.
		_visitFestivals = entities.Select(x => x.GetComponent<VisitActionBuilding>()).ToList();
		
		_visitHud = SVUIManager.Instance.CurrentHud.GetComponent<VisitHUD>();
		if (_visitHud != null)
		{
			_visitHud.PlayerInfo.Setup();
			_visitHud.RewardBadge.SetActive(false);
			UITweener tween = _visitHud.ExitVisitStateButton.GetComponent<UITweener>();
			if (tween != null)
			{
				tween.ResetToBeginning();
				tween.enabled = false;
			}
		}
		
		ShowGuitarPicks(true);
		
		SVRTSCameraController controller = Camera.main.GetComponent<SVRTSCameraController>();
		if (controller != null)
		{
			controller.SetTouchEnabled(true);
		}

        // Update after assigning _visitBuildings above
        NeighborVisitManager.Instance.UpdateVisitActionAlerts();
	}
	
	public static bool MustHandleGesture(SVGestureEvent gesture, GameObject go)
	{
		SVTouchDelegate touchDelegate = go.GetComponent<SVTouchDelegate>();
		
		// In visit mode, a gesture is handled only on objects with a touch delegate whose
		// visitEnabled is set.
		return touchDelegate != null && touchDelegate.visitEnabled;
	}
	
	public override void OnExitState()
	{
		ShowGuitarPicks(false);
		
		_visitBuildings = null;
		_visitFestivals = null;
		_visitHud = null;
		
		// The target ID becomes an empty string rather than null, unlike the name and friend.
		TargetPlayerID = string.Empty;
		TargetPlayerName = null;
		TargetFriend = null;

		base.OnExitState();
	}
	
	public void UseVisitActionTap()
	{
		int remainingTaps = NeighborVisitManager.Instance.GetNumVisitTapsRemaining(TargetPlayerID);
		// Only an exact count of zero ends the visit; one tap left keeps the markers shown. The
		// exit button tween plays only when no player has taps left.
		if (remainingTaps == 0)
		{
			ShowGuitarPicks(false);
			Instance.VisitBonusGiven = true;
			
			if ((_visitHud != null) && (!NeighborVisitManager.Instance.AnyVisitTapsRemaining())) {
				UITweener tween = _visitHud.ExitVisitStateButton.GetComponent<UITweener>();
				
				if (tween != null) {
					tween.PlayForward();
				}
			}

			StatManager.Instance.TrackSocial("visit_complete", TargetPlayerID);
		}
	}

    private System.Collections.IEnumerator InvokeAfterDelay(System.Action action, float delaySeconds)
    {
        yield return new WaitForSeconds(delaySeconds);
        action();
    }

	public void ShowGuitarPicks(bool show)
	{
		if (_visitBuildings != null)
		{
			foreach (VisitActionBuilding building in _visitBuildings)
			{
				if (building != null)
				{
					// Reward building markers need both show and VisitTapsAllowed. Festival
					// markers below need only show and no social block.
					building.ShowGuitarPick(show && VisitTapsAllowed);
				}
			}
		}
		
		if (_visitFestivals != null)
		{
			bool isBlocked = SocialManager.Instance.IsBlockedDuringVisit();
			foreach (VisitActionBuilding building in _visitFestivals)
			{
				if (building != null)
				{
					building.ShowGuitarPick(show && !isBlocked);
				}
			}
		}
	}
}
