/*
 * Turns goal started, progress, finished and completed events into badge requests, using a static
 * priority to pick which goal the badge speaks for. The badge is a prefab instantiated lazily
 * under the dialog anchor and driven through GoalsAlertBadge. While the action bar is open, goal
 * events are ignored and badges are hidden; closing it asks GoalsManager to refresh them. Every
 * subscription made in Start is removed in OnDestroy.
 */
using UnityEngine;

/// <summary>
/// Handles UI for the Goals button
/// </summary>
public class GoalsButton : MonoBehaviour
{
	#region Serialized vars
	[SerializeField]
	protected SVButtonCallDelegate _buttonCalllDelegate = null; // the button that launches the goals dialog
	[SerializeField]
	protected UISprite _collectIcon = null;
	[SerializeField]
	protected GameObject _dialogAnchor = null;
		
	[SerializeField]
	protected GameObject _newEffectPrefab = null;
	
	[SerializeField]
	protected UISimpleTweener _iconTween = null;
	#endregion
	
	#region enum
	/// <summary>
	/// GetAlertPriority ranks these; ALERT_NONE has no case and falls through to the lowest rank,
	/// 5.
	/// </summary>
	public enum AlertTypes
	{
		ALERT_NONE,
		ALERT_PROGRESS,
		ALERT_COMPLETED,
		ALERT_NEW,
	}
	#endregion
	
	#region Private & Protected vars
	private GameObject _activeAttachedEffect;
	private GoalsAlertBadge _goalsAlertBadge;
	/// <summary>
	/// Static, so the current alert goal and its rank are shared by every GoalsButton instance.
	/// </summary>
	private static GoalObject _alertGoal;
	private static int _alertPriority;
	#endregion
	
	#region Public properties
	public static GoalObject AlertGoal {
		get {
			return _alertGoal;
		}
	}
	#endregion
	
	#region Public & Static methods
	/// <summary>
	/// Lower numbers win. A request is taken when it clears the alert (null goal), when no alert is
	/// set, or when its rank is equal or better; with a completed alert at 2, a progress request at
	/// 4 is refused because 4 is not at most 2, so ShowProgress is not called.
	/// </summary>
	public static bool SetAlertGoal(GoalObject goal, AlertTypes type)
	{
		int goalPriority = GetAlertPriority(goal, type);
		
		if (goal == null || _alertGoal == null || goalPriority <= _alertPriority)
		{
			_alertGoal = goal;
			_alertPriority = goalPriority;
			
			return true;
		}
		
		return false;
	}
	
	public static int GetAlertPriority(GoalObject goal, AlertTypes type)
	{
		if (goal != null)
		{
			// A story goal that opens its chapter ranks 1 whatever the alert type, ahead of
			// completed (2), new (3) and progress (4).
			if (goal.data.goalType == GoalType.Story && goal.IsFirstGoalInChapter())
				return 1;
			else if (type == AlertTypes.ALERT_COMPLETED)
				return 2;
			else if (type == AlertTypes.ALERT_NEW)
				return 3;
			else if (type == AlertTypes.ALERT_PROGRESS)
				return 4;
		}
		
		return 5;
	}
	#endregion
	
	#region MonoBehavior Methods
	private void Start()
	{
		GoalsManager.GoalStarted += HandleGoalStarted;
		GoalsManager.GoalCompleted += HandleGoalCompleted;
		GoalsTask.GoalTaskProgress += HandleGoalTaskProgress;
		GoalObject.GoalFinished += HandleGoalFinished;
		
		
		ActionBarController.ActionBarDialogOpened += HandleActionBarDialogOpened;
		ActionBarController.ActionBarDialogClosed += HandleActionBarDialogClosed;
		
		PeepDialog.PeepDooberFinishedAnimation += PlayTween;
		
		_collectIcon.gameObject.SetActive(false);
		
		if (_buttonCalllDelegate != null)
			_buttonCalllDelegate.Clicked += OpenGoalsList;
		
		// Creating the badge here is what lets HandleGoalStarted show the new badge, since that
		// handler does not create one itself.
		AddGoalsAlertBadge();
	}
	
	private void OnDestroy()
	{
		GoalsManager.GoalStarted -= HandleGoalStarted;
		GoalsManager.GoalCompleted -= HandleGoalCompleted;
		GoalsTask.GoalTaskProgress -= HandleGoalTaskProgress;
		GoalObject.GoalFinished -= HandleGoalFinished;
		
		ActionBarController.ActionBarDialogOpened -= HandleActionBarDialogOpened;
		ActionBarController.ActionBarDialogClosed -= HandleActionBarDialogClosed;
		
		PeepDialog.PeepDooberFinishedAnimation -= PlayTween;
	}
	#endregion
	
	#region Private methods
	private void PlayTween()
	{
		if (_iconTween != null)
		{
			_iconTween.DoTween(null, false);
		}
	}
	
	private void OpenGoalsList(object sender, System.EventArgs e)
	{
		BouncyArrow.RemoveArrow();
		
		if (ActionBarController.ActiveActionBarController != null)
			ActionBarController.ActiveActionBarController.DismissActionBar(false);
		
		GoalsManager.Instance.OpenDialog();
	}
	
	private void HandleGoalStarted(GoalObject goal)
	{
		if (ActionBarController.ActiveActionBarController != null && ActionBarController.ActiveActionBarController.IsOpen)
			return;
		
		if (_goalsAlertBadge != null && SetAlertGoal(goal, AlertTypes.ALERT_NEW))
		{
			_goalsAlertBadge.ShowNew();
		}
	}
	
	private void HandleGoalCompleted(GoalObject goal, bool dismissed)
	{
		if (ActionBarController.ActiveActionBarController != null && ActionBarController.ActiveActionBarController.IsOpen)
			return;

		// Only the goal the badge currently speaks for clears it; SetAlertGoal with null always
		// succeeds, and HideCompleted fades the badge out, after which a replacement may show.
		if (AlertGoal == goal)
		{
			AddGoalsAlertBadge();
			
			if (_goalsAlertBadge != null && SetAlertGoal(null, AlertTypes.ALERT_NONE))
			{
				_goalsAlertBadge.HideCompleted();
			}
		}
	}
	
	private void HandleGoalTaskProgress(GoalsTask task)
	{
		if (ActionBarController.ActiveActionBarController != null && ActionBarController.ActiveActionBarController.IsOpen)
			return;
		
		if (task != null && task.parentGoal != null && !task.parentGoal.IsFinished())
		{
			AddGoalsAlertBadge();
			
			if (_goalsAlertBadge != null && SetAlertGoal(task.parentGoal, AlertTypes.ALERT_PROGRESS))
			{
				_goalsAlertBadge.ShowProgress();
			}
		}
	}
	
	private void HandleGoalFinished(GoalObject goal)
	{
		if (ActionBarController.ActiveActionBarController != null && ActionBarController.ActiveActionBarController.IsOpen)
			return;
		
		// Only a goal the player has already seen raises the completed alert.
		if (goal.hasBeenSeen)
		{
			AddGoalsAlertBadge();
			
			if (_goalsAlertBadge != null && SetAlertGoal(goal, AlertTypes.ALERT_COMPLETED))
			{
				_goalsAlertBadge.ShowCompleted();
			}
		}
	}

	private void AddGoalsAlertBadge()
	{
		// Unity's overloaded equality treats a destroyed object as null, so a badge destroyed
		// elsewhere is created again on the next call.
		if (null == _activeAttachedEffect)
		{
			_activeAttachedEffect = (GameObject)Instantiate(_newEffectPrefab);
			_activeAttachedEffect.transform.parent = _dialogAnchor.transform;
			// Scale and position are reset after parenting so the badge sits at the anchor's
			// origin at unit scale.
			_activeAttachedEffect.transform.localScale = Vector3.one;
			_activeAttachedEffect.transform.localPosition = Vector3.zero;
			
			// GetComponent may return null if the prefab lacks the component; every caller checks
			// _goalsAlertBadge before use.
			_goalsAlertBadge = _activeAttachedEffect.GetComponent<GoalsAlertBadge>();
		}
	}

	private void HandleActionBarDialogOpened(ActionBarController source, ActionBar actionBar)
	{
		//We use the raw variable _goalsAlertBadge so that we don't create another badge if one is unexpectedly destroyed
		if (_goalsAlertBadge != null)
			_goalsAlertBadge.HideAllBadges();
	}
	
	private void HandleActionBarDialogClosed(ActionBarController source, ActionBar actionBar)
	{
		GoalsManager.Instance.UpdateAlertBadges();
	}
	
	#endregion
}
