using UnityEngine;
using System.Collections;
using Wellezo.Dravalin.ZLocalization;

/// <summary>
/// Handles UI side of GoalsManager
///
/// ALL CALLS INTO THIS CLASS SHOULD ONLY BE IN TERMS OF GOAL NOT String goalId
/// (Multiple goals have the same peep so we need to pass around goals rather than ids)
///
/// </summary>
public class GoalsManagerUI : MonoBehaviour 
{
    #region Private & Protected vars

    /// <summary>
    /// These must match pick data names known to PickDisplayManager.
    /// </summary>
    private const string PEEP_GOAL_PICK_NAME = "peepGoal";
    private const string PEEP_GOAL_COMPLETE_PICK_NAME = "peepGoalComplete";

	private const string LOC_GOALS_KEY = "Goals";
	private const string LOC_GOAL_TITLE_SUFFIX = "_Title";
	private const string LOC_GOAL_PROGRESS = "Progress";
	private const string LOC_GOAL_COMPLETE = "Complete";
	#endregion
	
	#region MonoBehaviors methods
	private void Start()
	{
		GoalsTask.GoalTaskFinished += HandleTaskFinished;
		GoalsTask.GoalTaskProgress += HandleTaskProgress;
		GoalObject.GoalFinished += HandleGoalFinished;
		GoalsManager.AllGoalsUpdated += SpawnGoalPeeps;
		GoalsManager.GoalCompleted += HandleGoalCompleted;
		NavigationNotifications.PeepDestroyed += HandlePeepDespawned;
	}

	private void OnDestroy()
	{
		GoalsTask.GoalTaskFinished -= HandleTaskFinished;
		GoalsTask.GoalTaskProgress -= HandleTaskProgress;
		GoalObject.GoalFinished -= HandleGoalFinished;
		GoalsManager.AllGoalsUpdated -= SpawnGoalPeeps;
		GoalsManager.GoalCompleted -= HandleGoalCompleted;
		NavigationNotifications.PeepDestroyed -= HandlePeepDespawned;
	}

	/// <summary>
	/// A despawned goal peep (as when its city is left) goes with its picks rather than back to the
	/// walkers' pool; SpawnGoalPeeps stands a new one in the player's own city.
	/// </summary>
	private void HandlePeepDespawned(GameObject peep)
	{
		PickDisplay pd = peep.GetComponent<PickDisplay>();
		if (pd != null && pd.HasPick(PEEP_GOAL_PICK_NAME))
		{
			Destroy(peep);
		}
	}

	private void HandleTaskProgress(GoalsTask task)
	{
		if (!string.IsNullOrEmpty(task.parentGoal.data.peepID) && !task.parentGoal.IsFinished())
		{
			ShowGoalProgressToaster(task.parentGoal);
		}
	}

	private void HandleGoalFinished(GoalObject goal)
	{
		if (!string.IsNullOrEmpty(goal.data.peepID))
		{
			ShowGoalCompletedToaster(goal);
		}
	}

	/// <summary>
	/// After every goals pass (started and loaded goals alike), each active peep goal's peep stands in
	/// the player's own city (none while visiting) with its two picks; a peep shows one goal at a time.
	/// SpawnCustomPeep starts a peep at the bus stop when no spawner can spawn, so only a city with a
	/// bus stop has goal peeps.
	/// </summary>
	private void SpawnGoalPeeps()
	{
		if (SVVisitModeManager.VisitMode)
		{
			return;
		}
		foreach (GoalObject goal in GoalsManager.Instance.GetActiveVisibleGoals())
		{
			if (!string.IsNullOrEmpty(goal.data.peepID) && BusStopController.Instance != null)
			{
				GameObject peep = SpawnGoalPeep(goal);
				PickDisplay pd = peep.GetComponent<PickDisplay>();
				if (pd == null || !pd.HasPick(PEEP_GOAL_PICK_NAME))
				{
					SpawnPeepGoalPick(peep, goal);
					SpawnGoalCompletedPick(peep, goal);
				}
			}
		}
	}

	private void HandleGoalCompleted(GoalObject goal, bool dismissed)
	{
		GameObject peep = string.IsNullOrEmpty(goal.data.peepID) ? null : PeepManager.Instance.GetCustomPeep(goal.data.peepID);
		PickDisplay pd = peep != null ? peep.GetComponent<PickDisplay>() : null;
		if (pd != null)
		{
			pd.RemovePickData(pd.GetPick(PEEP_GOAL_PICK_NAME));
			pd.RemovePickData(pd.GetPick(PEEP_GOAL_COMPLETE_PICK_NAME));
			SpawnGoalPeeps();
		}
	}

    private void HandleTaskFinished(GoalsTask task)
    {
        // Only goals without a peep are completed automatically here; peep goals are completed
        // from their pick's click handler.
        if (string.IsNullOrEmpty(task.parentGoal.data.peepID))
        {
            if (task.parentGoal.IsFinished())
            {
                StartCoroutine(DelayedCompleteGoal(task.parentGoal));
            }
        }
    }

	private IEnumerator DelayedCompleteGoal(GoalObject goal)
	{
		// Completing at end of frame keeps it out of the task-finished event that triggered it.
		yield return new WaitForEndOfFrame();
		GoalsManager.Instance.CompleteGoal(goal);
	}
	
	private void ShowGoalDialog(GoalObject goal, PickDisplay goalPickDisplay)
	{
		PeepDialog peepDialog = SVUIManager.Instance.OpenDialogByProtoIdAndGetComponent<PeepDialog>("PeepDialog");
		if (peepDialog != null)
		{
			peepDialog.Init(goal);
			peepDialog.CloseDelegate = delegate()
			{
				StartCoroutine(HandleCloseDialog(goalPickDisplay));
			};
		}
		else
		{
			Debug.LogError("Goals dialog is missing PeepDialog component!");
		}
	}
	
	private IEnumerator HandleCloseDialog(PickDisplay goalPickDisplay)
	{
		// Waits a frame so the pick is re-evaluated after the dialog has closed. shouldShowPick
		// hides picks while PeepDialog is open.
		yield return 0;
		if (goalPickDisplay != null)
		{
			goalPickDisplay.UpdatePickShown(false);
		}
	}
		
	private void ShowGoalCompletedToaster(GoalObject goal)
	{
		ProtoPeep protoPeep = SVProtoDatabase.GetDataByTypeAndId<ProtoPeep>(goal.data.peepID);
		// Shown for 2 seconds with the peep's icon. The title key is the goal id plus "_Title", so
		// goal "g1" uses "g1_Title".
		UIPrefabHelper.ShowInfoToaster(ZLoc.T2(LOC_GOALS_KEY, LOC_GOAL_COMPLETE), ZLoc.T2(LOC_GOALS_KEY, goal.data.id + LOC_GOAL_TITLE_SUFFIX), 2.0f, protoPeep.iconId);
	}
		
	private void ShowGoalProgressToaster(GoalObject goal)
	{
		ProtoPeep protoPeep = SVProtoDatabase.GetDataByTypeAndId<ProtoPeep>(goal.data.peepID);
		UIPrefabHelper.ShowInfoToaster(ZLoc.T2(LOC_GOALS_KEY, LOC_GOAL_PROGRESS), ZLoc.T2(LOC_GOALS_KEY, goal.data.id + LOC_GOAL_TITLE_SUFFIX), 2.0f, protoPeep.iconId);
	}
		
	private GameObject SpawnGoalPeep(GoalObject goal)
	{
		// Reuses the goal's peep if it exists. Several goals can share one peep.
		GameObject goalCharacter = PeepManager.Instance.GetCustomPeep(goal.data.peepID);
		if (goalCharacter == null)
		{
			goalCharacter = PeepManager.Instance.SpawnCustomPeep(goal.data.peepID, true);
		}
		
		return goalCharacter;
	}
	
	private PeepGoalPick SpawnPeepGoalPick(GameObject peep, GoalObject goal)
	{
		PickDisplay pd = peep.GetComponent<PickDisplay>();
		if (pd == null)
		{
			pd = peep.AddComponent<PickDisplay>();
		}
		
		PickDisplayManager pickDisplayMgr = PickDisplayManager.Instance;
		PickData data = pickDisplayMgr.GetPickDataByName(PEEP_GOAL_PICK_NAME);
		PeepGoalPick goalPick = data.SpawnPick(pd) as PeepGoalPick;
		
		if (goalPick == null)
		{
			Debug.LogError("no goalPick");
		}
		else
		{
			goalPick.Init(goal, peep);
			// A finished goal completes on click; otherwise the dialog opens and the pick is
			// hidden.
			goalPick.ClickHandler += delegate() {
				if (goal.IsFinished())
				{
					GoalsManager.Instance.CompleteGoal(goal, peep.gameObject);
				}
				else
				{
					ShowGoalDialog(goal, pd);
					goalPick.UpdatePick(goal);
					pd.UpdatePickShown(false);
				}
			};
		}
		
		// The goal pick shows only while unfinished and no PeepDialog is open; the completed pick
		// uses the opposite goal check.
		data.shouldShowPick += p => { return !SVUIManager.Instance.IsDialogOpen("PeepDialog") && !goal.IsFinished(); };
		
		pd.UpdatePickShown(false);
		
		return goalPick;
	}
	
	private SVGuitarPick SpawnGoalCompletedPick(GameObject peep, GoalObject goal)
	{
		PickDisplayManager pickDisplayMgr = PickDisplayManager.Instance;
		PickData data = pickDisplayMgr.GetPickDataByName(PEEP_GOAL_COMPLETE_PICK_NAME);
		// Unlike SpawnPeepGoalPick, this does not add a PickDisplay, so the peep must already have
		// one.
		PickDisplay pd = peep.GetComponent<PickDisplay>();
		SVGuitarPick pick = data.SpawnPick(pd);
		pick.name = "GoalCompletedPick_" + goal.data.peepID;
		
		pick.ClickHandler += delegate() {
			GoalsManager.Instance.CompleteGoal(goal, peep.gameObject);
		};
		
		data.shouldShowPick += p => { return !SVUIManager.Instance.IsDialogOpen("PeepDialog") && goal.IsFinished(); };
		
		pd.UpdatePickShown(false);
		
		return pick;	
	}	

    #endregion
}
