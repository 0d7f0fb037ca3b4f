/*
 * Shows the player's active visible goals as a row of at most four tabs, with a detail panel for
 * the selected tab and buttons to accept, collect or dismiss its goal. SetupGoals builds tabs from
 * GoalsManager and pads them with blank slots for an upcoming story goal and for open bonus slots.
 * It then sorts the tabs, parents them into the grid and selects one through SetGoal. SetGoal
 * picks the InfoBindings entry matching the goal's type and fills its labels, progress notches,
 * task rows, reward cells and button states. When a goal completes, button clicks are ignored
 * until GoalsManager reports all goals updated; the tabs are then rebuilt and the same tab
 * position is reselected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine;
using WellezoCompat;
using Wellezo.Dravalin.ZLocalization;

public class GoalInfoDialog : CityUIDialog
{
	#region Inspector Properties

	[SerializeField]
	protected GameObject _goalTabCellPrefab;
	
	[SerializeField]
	protected GameObject _goalProgressNotchPrefab;
	
	[SerializeField]
	protected GameObject _messagePanel;
	
	[SerializeField]
	protected SVLocLabel _messageTitleLabel;
	
	[SerializeField]
	protected SVLocLabel _messageBodyLabel;
	
	[SerializeField]
	protected GameObject _goalTaskCellPrefab;
	
	[SerializeField]
	protected GameObject _rewardCellPrefab;

	[SerializeField]
	protected UIGrid _tabsGrid;
	
	[SerializeField]
	protected GameObject _dismissConfirmContainer;
	
	[SerializeField]
	protected SVButtonCallDelegate _dismissConfirmButtonDelegate;

	[SerializeField]
	protected SVButtonCallDelegate _dismissCancelButtonDelegate;
	
	/// <summary>
	/// Added at runtime to the confirm container, so a click anywhere on that container's
	/// full-screen collider cancels the dismiss.
	/// </summary>
	private SVButtonCallDelegate _dismissCancelButtonDelegate2;
	
	/// <summary>
	/// One entry per goal type. SetGoal activates each entry whose goalType matches the selected
	/// goal and deactivates the rest; if two entries share a type, the later one becomes _goalInfo.
	/// </summary>
	[SerializeField]
	protected List<InfoBindings> _infoBindings;
	
	#endregion
	
	#region Instance Variables
	
	/// <summary>
	/// Caps the total tab count, blank slots included.
	/// </summary>
	private const int 								MaxTabs = 4;
	/// <summary>
	/// Number of bonus positions that get a blank slot when fewer bonus goals are shown.
	/// </summary>
	private const int 								MaxBonusTabs = 2;
	
	/// <summary>
	/// Bindings for the selected goal's type; null while a blank tab is selected.
	/// </summary>
	private InfoBindings 							_goalInfo;
	private List<GoalInfoTab> 						_goalTabs;
	private GoalInfoTab 							_selectedTab;
	/// <summary>
	/// True between a GoalCompleted event and the next AllGoalsUpdated, so accept, collect and
	/// dismiss clicks are ignored while the tabs still show the old goal list.
	/// </summary>
	private bool 									_buttonDisabled = false;
	
	#endregion
	
	//----------------------------------------------------------
	#region Dialog Init
	
	protected override void DialogStart()
	{
		// Listen for game events
		GoalsManager.GoalCompleted += HandleGoalCompleted;
		
		// Listen for gui events
		foreach (InfoBindings infoBinding in _infoBindings)
		{
			// Every binding's buttons route to the same handlers, which act on _selectedTab, so it
			// does not matter which type's panel raised the click.
			infoBinding.collectButtonDelegate.Clicked += OnButtonClicked;
			infoBinding.acceptButtonDelegate.Clicked += OnButtonClicked;
			infoBinding.dismissButtonDelegate.Clicked += OnDismissClicked;
		}
		_dismissConfirmButtonDelegate.Clicked	+= OnDismissConfirmClicked;
		_dismissCancelButtonDelegate.Clicked	+= OnDismissCancelClicked;
		if (_dismissConfirmContainer != null)
		{
			_dismissConfirmContainer.SetActive(false);
			// The collider sits behind the confirm buttons, so a tap outside them reaches
			// _dismissCancelButtonDelegate2.
			BoxCollider dismissColllider = SVPhysicsHelper.AddCollider<BoxCollider>(_dismissConfirmContainer, false);
			// The larger screen dimension is used on both axes, so the square covers the screen in
			// either orientation; for example, 1024x768 gives a 1024x1024 box.
			float size = Mathf.Max(SVUIManager.Instance.FullScreenDimensions.x, SVUIManager.Instance.FullScreenDimensions.y);
			dismissColllider.size = new Vector3(size, size, 1);
			_dismissCancelButtonDelegate2 = _dismissConfirmContainer.AddComponent<SVButtonCallDelegate>();
			_dismissCancelButtonDelegate2.Clicked += OnDismissCancelClicked;
		}
		
		// Runs before tracking, so currentGoalType and currentGoalName describe the tab SetupGoals
		// selected.
		SetupGoals();
		
		StatManager.Instance.TrackCount("dialog", "view", "goal_manager", null, currentGoalType, currentGoalName, 1);
	}
	
	/// <summary>
	/// Null when no tab is selected or the selected tab is a blank slot.
	/// </summary>
	private string currentGoalName
	{
		get
		{
			if (_selectedTab != null && _selectedTab.Goal != null)
			{
				return _selectedTab.Goal.data.id;
			}
			return null;
		}
	}
	
	private string currentGoalType
	{
		get
		{
			if (_selectedTab != null && _selectedTab.Goal != null)
			{
				return WellezoConvert.ToStringInvariant(_selectedTab.Goal.data.goalType);
			}
			return null;
		}
	}
	
	protected override void DialogDestroyed()
	{
		// Remove references
		GoalsManager.GoalCompleted -= HandleGoalCompleted;
		// This subscription only exists between a completion and its update, so it is removed here
		// in case the dialog closes during that window.
		GoalsManager.AllGoalsUpdated -= HandleGoalsUpdated;
		
		// Unsubscribe all gui events
		foreach (InfoBindings infoBinding in _infoBindings)
		{
			infoBinding.collectButtonDelegate.Clicked -= OnButtonClicked;
			infoBinding.acceptButtonDelegate.Clicked -= OnButtonClicked;
			infoBinding.dismissButtonDelegate.Clicked -= OnDismissClicked;
		}
		_dismissConfirmButtonDelegate.Clicked -= OnDismissConfirmClicked;
		_dismissCancelButtonDelegate.Clicked -= OnDismissCancelClicked;
		if (_dismissCancelButtonDelegate2 != null)
		{
			_dismissCancelButtonDelegate2.Clicked -= OnDismissCancelClicked;
		}
		
		if (StatManager.Instance != null)
		{
			StatManager.Instance.TrackCount("dialog", "click", "goal_manager", "close", 1);
		}
	}
	
	#endregion
	
	//----------------------------------------------------------
	#region Game Events
	
	private void HandleGoalCompleted(GoalObject goal, bool dismissed)
	{
		// A dismissed bonus goal does not lock the buttons or rebuild the tabs. Any other
		// completion waits for the full update.
		if (goal.data.goalType!=GoalType.Bonus || !dismissed)
		{
			_buttonDisabled = true;
			// Subscribes once per completion; HandleGoalsUpdated unsubscribes itself on its first
			// call.
			GoalsManager.AllGoalsUpdated += HandleGoalsUpdated;
		}
		
	}
	
	private void HandleGoalsUpdated()
	{
		GoalsManager.AllGoalsUpdated -= HandleGoalsUpdated;
		_buttonDisabled = false;
		// SetupGoals creates new tab objects, so the position is remembered rather than the tab
		// itself. For example, if the tab at index 1 was selected, index 1 is selected again after
		// the rebuild, even if sorting moved a different goal there.
		int curIndex = -1;
		if (_goalTabs != null)
		{
			curIndex = _goalTabs.IndexOf(_selectedTab);
		}
		SetupGoals();
		// If the old index is out of range, SetGoal is skipped and the selection made by
		// SetupGoals stays.
		if (curIndex != -1 && curIndex < _goalTabs.Count)
		{
			SetGoal(_goalTabs[curIndex]);
		}
	}
	
	#endregion
	
	//----------------------------------------------------------
	#region GUI Events
	
	private void OnTapGoal(GoalInfoTab tab)
	{
		SetGoal(tab);
		StatManager.Instance.TrackCount("dialog", "click", "goal_manager", "open_goal", currentGoalType, currentGoalName, 1);
	}
	
	/// <summary>
	/// Handles both accept and collect. For an unseen goal, it marks the goal seen and redraws the
	/// panel. For a seen goal, it completes it, but only after checking that every reward of a
	/// still-active goal fits in the inventory. _selectedTab must be non-null, because its goal is
	/// read before the disabled check.
	/// </summary>
	private void OnButtonClicked(object sender, EventArgs e)
	{
		GoalObject goal = _selectedTab.Goal;
		if (_buttonDisabled)
		{
			return;
		}
		
		if (goal.hasBeenSeen)
		{
			bool hasRewards = false;
			bool shouldRemoveGoal = true;
			// A goal that is no longer active skips the inventory check and is completed with
			// hasRewards false, so no newspaper dialog follows.
			if (GoalsManager.Instance.IsGoalActive(goal.data.id))
			{
				ProtoItemAmount[] rewards = goal.GetRewards();
				if (rewards.HasItems())
				{
					hasRewards = true;
					foreach (ProtoItemAmount reward in rewards)
					{
						if (!InventoryHelper.CanAddItem(reward))
						{
							// Only the first reward that does not fit raises the notification; the
							// loop stops there and the goal is kept.
							SVGameNotifications.RaiseInventoryFull(InventoryHelper.GetInventoryNameForItem(reward.item), reward.item);
							InventoryHelper.ShowHarvestFailMessage(reward.item);
							shouldRemoveGoal = false;
							break;
						}
					}			
				}
			}

			if (shouldRemoveGoal)
			{
				GoalsManager.Instance.CompleteGoal(goal);
				StatManager.Instance.TrackCount("dialog", "click", "goal_manager", "collect", currentGoalType, currentGoalName, 1);
				if (hasRewards && GoalsManager.Instance.DoesGoalHaveNewspaper(goal.data))
				{
					// This dialog closes first and GoalCompleteDialog is queued. The proto data is
					// copied to a local so the callback does not depend on this dialog's state
					// after closing.
					CloseDialog(false, false);
					ProtoGoal protoGoal = goal.data;
					SVUIManager.Instance.QueueDialogByProtoId("GoalCompleteDialog", delegate(GameObject dialogInstance) 
					{
						GoalCompleteDialog goalCompleteDialog = dialogInstance.GetComponent<GoalCompleteDialog>();
						if (goalCompleteDialog != null)
						{
							goalCompleteDialog.Setup(protoGoal);
						}
					});
				}
			}
		}
		else
		{
			_selectedTab.Goal.hasBeenSeen = true;
			SetGoal(_selectedTab);
		}
	}
	
	/// <summary>
	/// First step of a two-step dismiss: this only shows the confirm panel. OnDismissConfirmClicked
	/// performs the dismissal, and both recheck the goal and the lock.
	/// </summary>
	private void OnDismissClicked(object sender, EventArgs e)
	{
		if (VerifyCurrentGoalDismissable() && !_buttonDisabled)
		{
			_dismissConfirmContainer.SetActive(true);
		}
	}
	
	private void OnDismissConfirmClicked(object sender, EventArgs e)
	{
		if (VerifyCurrentGoalDismissable() && !_buttonDisabled)
		{
			_dismissConfirmContainer.SetActive(false);
			// The tab is captured, turned into a blank bonus slot in place and reselected, so the
			// panel shows the blank-slot message. Its new click callback calls SetGoal directly,
			// so later taps on it record no open_goal stat.
			GoalInfoTab tab = _selectedTab;
			// Tracked before DismissGoal, while currentGoalType and currentGoalName still read the
			// goal being dismissed.
			StatManager.Instance.TrackCount("dialog", "view", "goal_manager", "dismiss", currentGoalType, currentGoalName, 1);
			GoalsManager.Instance.DismissGoal(tab.Goal);
			
			tab.InitBlank(null, delegate() {
				SetGoal(tab);
			});
			SetGoal(tab);
		}
	}
	
	private void OnDismissCancelClicked(object sender, EventArgs e)
	{
		if (!_buttonDisabled)
		{
			_dismissConfirmContainer.SetActive(false);
		}
	}
	
	/// <summary>
	/// Both checks always run. Each failure logs an error and hides the dismiss button and the
	/// confirm panel; the method returns false if the goal is not dismissable or is already
	/// finished.
	/// </summary>
	private bool VerifyCurrentGoalDismissable()
	{
		GoalObject currentGoal = _selectedTab.Goal;
		bool isDismissable = true;
		if (!currentGoal.data.isDismissable)
		{
			Debug.LogError("Cannot dismiss goal: " + currentGoal.data.id + ", goal is not dismissable.");
			_goalInfo.dismissButton.SetActive(false);
			_dismissConfirmContainer.SetActive(false);
			isDismissable = false;
		}
		if (currentGoal.IsFinished())
		{
			Debug.LogError("Cannot dismiss goal: " + currentGoal.data.id + ", goal is complete.");   
			_goalInfo.dismissButton.SetActive(false);
			_dismissConfirmContainer.SetActive(false);
			isDismissable = false;
		}
		return isDismissable;
	}
	
	/// <summary>
	/// Due to timing issues, the grids don't get properly repositionned when we change goal.
	/// This simple workeround fixes that.
	/// </summary>
	private IEnumerator DelayedGridReposition()
	{
		if (_goalInfo != null)
		{
			// Repositions now and again after one frame, because yield return 0 resumes on the
			// next frame.
			_goalInfo.tasksGrid.Reposition();
			_goalInfo.rewardsGrid.Reposition();
		}
		yield return 0;
		// Rechecked after the yield because selecting a blank tab in that frame sets _goalInfo to
		// null.
		if (_goalInfo != null)
		{
			_goalInfo.tasksGrid.Reposition();
			_goalInfo.rewardsGrid.Reposition();
		}
	}
	#endregion
	
	//----------------------------------------------------------
	#region New Goals

	private void SetupGoals()
	{
		// Goals become tabs in the order GoalsManager returns them, up to MaxTabs. If
		// GoalsButton's alert goal is among them, its tab is selected and the alert is cleared.
		List<GoalObject> goals = GoalsManager.Instance.GetActiveVisibleGoals();
		GoalInfoTab alertTab = null;
		
		int bonusCount = 0;
		int storyCount = 0;
		
		// create a bunch of goal tabs
		
		_goalTabs = new List<GoalInfoTab>();
		foreach (GoalObject goal in goals)
		{
			{
				// set up a closure here to capture the variable
				GoalInfoTab tab = AddGoalTab();
				// The tab is declared inside this block, so each delegate captures its own tab.
				tab.InitWithGoal(goal, delegate() { OnTapGoal(tab); } );
				if (GoalsButton.AlertGoal == goal)
				{
					alertTab = tab;
					GoalsButton.SetAlertGoal(null, GoalsButton.AlertTypes.ALERT_NONE);
				}
			}
			if (goal.data.goalType == GoalType.Bonus)
			{                   
				bonusCount++;
			} 
			if (goal.data.goalType == GoalType.Story)
			{                   
				storyCount++;
			}
			if (_goalTabs.Count >= MaxTabs)
			{
				break;
			}
		}
		
		// add a blank slot for story goals
		ProtoGoal nextStoryGoal;
		// A blank story slot is added only when no story goal was shown and there is still room.
		if (storyCount == 0 && _goalTabs.Count < MaxTabs)
		{
			nextStoryGoal = GoalsManager.Instance.GetNextStoryGoal();
			if (nextStoryGoal != null)
			{
				// set up a closure here to capture the variable
				GoalInfoTab tab = AddGoalTab();
				tab.InitBlank(nextStoryGoal, delegate() {
					SetGoal(tab); 
				} );
			}
		}
		
		// add blank slots for bonus goals
		int i;
		// Pads bonus slots up to MaxBonusTabs while room remains. For example, with 1 bonus goal
		// among 2 tabs, i starts at 1 and one blank is added, giving 3 tabs. With no goals at all,
		// two blanks are added, so the list is never empty.
		for (i = bonusCount; _goalTabs.Count < MaxTabs && i < MaxBonusTabs; i++)
		{
			// set up a closure here to capture the variable
			GoalInfoTab tab = AddGoalTab();
			tab.InitBlank(null, delegate() { 
				SetGoal(tab); 
			});
		}
		
		SortGoalTabs();
		PopulateGrid();
			
		// set the selected tab
		if (alertTab == null)
		{
			// Because the padding above always leaves at least one tab, this finds the first tab
			// in sorted order when no alert goal was found.
			alertTab = _goalTabs.FirstOrDefault();
		}
		SetGoal(alertTab);
		
		// When the selected goal needs no arrow, the first other tab in sorted order that does
		// gets one; at most one tab arrow is attached.
		if (!DoesGoalNeedArrow(alertTab.Goal))
		{
			foreach (GoalInfoTab tab in _goalTabs)
			{
				if (tab != alertTab && DoesGoalNeedArrow(tab.Goal))
				{
					BouncyArrow.AttachArrow(tab.gameObject, BouncyArrow.ArrowDirection.Left);
					break;
				}
			}
		}		
	}
	
	/// <summary>
	/// The tab is instantiated without a parent and is only added to the list here; PopulateGrid
	/// later parents it into the grid.
	/// </summary>
	private GoalInfoTab AddGoalTab()
	{
		GameObject tabObj = GameObject.Instantiate(_goalTabCellPrefab) as GameObject;
		GoalInfoTab tab = tabObj.GetComponent<GoalInfoTab>();
		_goalTabs.Add(tab);
		return tab;
	}
	
	/// <summary>
	/// Orders tabs Challenge, then Story, then Bonus. Within a type, the earliest timeSeen comes
	/// first, and blank tabs get long.MaxValue so they come after live goals. Every tab whose type
	/// differs from another must be one of these three types, because its rank is read from this
	/// table.
	/// </summary>
	private void SortGoalTabs()
	{
		Dictionary<int, int> sortOrder = new Dictionary<int, int>();
		sortOrder.Add((int)GoalType.Challenge, 1);
		sortOrder.Add((int)GoalType.Story, 2);
		sortOrder.Add((int)GoalType.Bonus, 3);
		_goalTabs.Sort(delegate(GoalInfoTab x, GoalInfoTab y) 
			{
				if (x.GoalType != y.GoalType)
				{
					int xOrder = sortOrder[(int)x.GoalType];
					int yOrder = sortOrder[(int)y.GoalType];
					return xOrder.CompareTo(yOrder);
				}
				long xTime = x.Goal==null ? long.MaxValue : x.Goal.timeSeen;
				long yTime = y.Goal==null ? long.MaxValue : y.Goal.timeSeen;
				return xTime.CompareTo(yTime);
			});
	}
		
	private void PopulateGrid()
	{
		// Unity destroys objects at the end of the frame, so without unparenting, childCount would
		// not drop and the loop would not end.
		while (_tabsGrid.transform.childCount > 0)
		{
			// we have to use transform here (not gameobject) to make sure we remove it immediatly
			Transform child = _tabsGrid.transform.GetChild(0);
			child.parent = null;
			NGUITools.Destroy(child.gameObject);
		}
		foreach (GoalInfoTab tab in _goalTabs)
		{
			Transform newTabXform = tab.transform;
			newTabXform.parent = _tabsGrid.transform;
			// The local transform is reset because the instantiated tab keeps the prefab's pose.
			// Its layer is copied from the grid so the whole row shares one layer.
			newTabXform.localPosition = Vector3.zero;
			newTabXform.localRotation = Quaternion.identity;
			newTabXform.localScale = Vector3.one;
			tab.gameObject.layer = _tabsGrid.gameObject.layer;
		}
		_tabsGrid.Reposition();
	}
	
	/// <summary>
	/// Selects a tab and redraws the detail panel. For a blank tab, every binding is hidden and
	/// only the message panel shows. It shows level-required text when the slot holds an upcoming
	/// story goal, otherwise the bonus-return text, and the method returns with _goalInfo null.
	/// </summary>
	public void SetGoal(GoalInfoTab tab)
	{		
		_selectedTab = tab;
		foreach (GoalInfoTab otherTabs in _goalTabs)
		{
			otherTabs.SetSelected(otherTabs == _selectedTab);
		}
		GoalObject goalObj = tab.Goal;
		
		_goalInfo = null;
		foreach (InfoBindings goalSpecific in _infoBindings)
		{
			if (goalObj!=null && goalObj.data.goalType == goalSpecific.@goalType )
			{
				goalSpecific.container.SetActive(true);
				_goalInfo = goalSpecific;
			}
			else
			{
				goalSpecific.container.SetActive(false);
			}
		}
		
		_messagePanel.SetActive(goalObj == null);
		if (goalObj == null)
		{	
			if (tab.GoalData != null)
			{
				// The unlock level fills the levelNumber argument of both localized strings.
				int unlockLevel = GoalsManager.Instance.GetUnlockLevel(tab.GoalData);
				if (_messageTitleLabel != null)
				{
					_messageTitleLabel.Localize("Dialogs", "Goals_Chapter_LevelRequired_Title", "levelNumber", unlockLevel);
				}
				if (_messageBodyLabel != null)
				{
					_messageBodyLabel.Localize("Dialogs", "Goals_Chapter_LevelRequired_Body", "levelNumber", unlockLevel);
				}
			}
			else
			{
				if (_messageTitleLabel != null)
				{
					_messageTitleLabel.Localize("Dialogs", "Goals_Type_Bonus");
				}
				if (_messageBodyLabel != null)
				{
					_messageBodyLabel.Localize("Dialogs", "Goals_Return");
				}
			}
		}
		
		if (goalObj == null) // the blank state
		{
			return; 
		}
	
		// Selecting a goal marks it seen and refreshes its tab, so the tab's new badge clears.
		if (!goalObj.hasBeenSeen)
		{
			goalObj.hasBeenSeen = true;
			_selectedTab.UpdateView();
		}
		
		// update header
		if (null != _goalInfo.titleLabel)
		{
			// Story goals show the chapter name and number; other types show their type name in
			// both labels.
			if (_goalInfo.goalType == GoalType.Story)
			{
				_goalInfo.titleLabel.text = goalObj.GetChapterName();
			}
			else
			{
				_goalInfo.titleLabel.text = goalObj.GetTypeName();
			}
		}
		if (null != _goalInfo.subTitleLabel)
		{
			if (_goalInfo.goalType == GoalType.Story)
			{
				_goalInfo.subTitleLabel.text = goalObj.GetChapterNumber();
			}
			else
			{
				_goalInfo.subTitleLabel.text = goalObj.GetTypeName();
			}
		}
		if (null != _goalInfo.fictionLabel)
		{
			_goalInfo.fictionLabel.text = goalObj.GetFiction();
		}
		
		// Update the progress notches
		if (_goalInfo.progressGrid != null && goalObj.data.goalType == GoalType.Story)
		{	
			int stepsFinished;
			int stepCount;
			goalObj.GetChapterProgress(out stepsFinished, out stepCount);
			
			// Notches are drawn only for story goals with more than one step.
			if (stepCount > 1)
			{
				UIGrid stepGrid = _goalInfo.progressGrid;
				// Notches sit on cell positions from the first to the last, so the span covers
				// stepCount - 1 cells; for example, a cellWidth of 60 with 5 steps gives 240.
				float gridWidth = stepGrid.cellWidth *(stepCount - 1);
				UIWidget stepContainerWidget = _goalInfo.progressGrid.GetComponent<UIWidget>();
				if(stepContainerWidget != null)
				{
					stepContainerWidget.width = (int)gridWidth;
				}
				if (_goalInfo.progressLine != null)
				{
					_goalInfo.progressLine.width = (int)gridWidth;
				}
				UIHelper.RemoveAllChildren(stepGrid.gameObject);
				for (int i = 0; i < stepCount; i++)
				{
					GameObject tempStepCell = NGUITools.AddChild(stepGrid.gameObject, _goalProgressNotchPrefab);
					if (tempStepCell != null)
					{
						GameObject checkmark = UIHelper.FindInChildren(tempStepCell, "Check");
						if (checkmark!=null)
						{
							// The first stepsFinished notches get a checkmark; for example, with 5
							// steps and 2 finished, notches 0 and 1 are checked.
							checkmark.SetActive(i<stepsFinished);
						}
					}
				}
				stepGrid.Reposition();
			}
		}
		
		PopulateGoalInfo(goalObj); 
		PopulateRewardInfo(goalObj);
		
		// An arrow on the collect button appears when DoesGoalNeedArrow is true; otherwise
		// RemoveArrow is called.
		if (DoesGoalNeedArrow(goalObj))
		{
			BouncyArrow.AttachArrow(_goalInfo.collectButtonCollider.gameObject, BouncyArrow.ArrowDirection.Right);
		}
		else 
		{
			BouncyArrow.RemoveArrow();	
		}
		
		_dismissConfirmContainer.SetActive(false);
		// For a seen goal, collect is shown and enabled only when the goal is finished. Dismiss is
		// shown only while the goal is unfinished and dismissable. Rewards are shown whenever
		// GetRewards returns an array.
		if (goalObj.hasBeenSeen)
		{
			_goalInfo.acceptButton.SetActive(false);
			_goalInfo.dismissButton.SetActive(!goalObj.IsFinished() && goalObj.data.isDismissable);
			_goalInfo.collectButton.SetActive(goalObj.IsFinished());
			_goalInfo.collectButtonButton.isEnabled = goalObj.IsFinished();
			_goalInfo.collectButtonCollider.enabled = goalObj.IsFinished();
			_goalInfo.collectButtonLabel.text = LocHelper.TDialog("Goals_Collect_Seen");
			_goalInfo.rewardsContainer.SetActive(goalObj.GetRewards() != null);
			
			StartCoroutine(DelayedGridReposition());
		}
		else
		{
			// Unseen state: only the accept button is shown, and rewards stay hidden.
			_goalInfo.collectButton.SetActive(false);
			_goalInfo.acceptButton.SetActive(true);
			_goalInfo.dismissButton.SetActive(false);
			_goalInfo.rewardsContainer.SetActive(false);
		}
	}

	/// <summary>
	/// Blank tabs never need an arrow. A goal that has showFTUEArrows needs one while it is unseen
	/// or once it is finished and ready to collect.
	/// </summary>
	private bool DoesGoalNeedArrow(GoalObject goal)
	{
		if (goal == null || goal.data == null)
		{
			return false;
		}
		
		return goal.data.showFTUEArrows && (goal.IsFinished() || !goal.hasBeenSeen);
	}
	
	/// <summary>
	/// Clears the task rows and, for a seen goal, adds one GoalsTaskCell per task; an unseen goal
	/// leaves the grid empty.
	/// </summary>
	private void PopulateGoalInfo(GoalObject goal)
	{
		// clear existing rows
		while (_goalInfo.tasksGrid.transform.childCount > 0)
		{
			// we have to use transform here (not gameobject) to make sure we remove it immediatly
			Transform child = _goalInfo.tasksGrid.transform.GetChild(0);
			child.parent = null;
			NGUITools.Destroy(child.gameObject);
		}
				
		if (!goal.hasBeenSeen){
			return;
		}
		
		// add new rows
		foreach (GoalsTask task in goal.tasks)
		{
			GameObject taskCell = NGUITools.AddChild(_goalInfo.tasksGrid.gameObject, _goalTaskCellPrefab);
			GoalsTaskCell taskInfo = taskCell.GetComponent<GoalsTaskCell>();
			taskInfo.Init(task);
		}
	}
	
	private void PopulateRewardInfo(GoalObject goal)
	{
		while (_goalInfo.rewardsGrid.transform.childCount > 0)
		{
			// we have to use transform here (not gameobject) to make sure we remove it immediatly
			Transform child = _goalInfo.rewardsGrid.transform.GetChild(0);
			child.parent = null;
			NGUITools.Destroy(child.gameObject);
		}

		// Each reward gets its own UIGridCellWidget wrapper holding a cost display, and the
		// wrapper sizes the cell around it.
		ProtoItemAmount[] rewards = goal.GetRewards();
		
		if (rewards != null && goal.hasBeenSeen)
		{
			foreach (ProtoItemAmount rewardAmt in rewards)
			{
				UIGridCellWidget container = NGUITools.AddChild<UIGridCellWidget>(_goalInfo.rewardsGrid.gameObject);
				container.SetBufferSizes(40, 0); // the reward container should be this wide so that the long name doesnt break
				GameObject costObj = NGUITools.AddChild(container.gameObject, _rewardCellPrefab);
				GenericCostDisplay costDisplay = costObj.GetComponent<GenericCostDisplay>();
				// Unmet-cost coloring is turned off here.
				costDisplay.WillUseUnmetColor = false;
				costDisplay.SetContainerWidget(container, true);
				costDisplay.InitWithCost(rewardAmt, true, false, false);
			}
		}				
	}
	
	#endregion
	
	//----------------------------------------------------------
	#region Internal Classes
	
	[Serializable]
	public class InfoBindings
	{
		/// <summary>
		/// SetGoal matches this against the selected goal's type to choose which binding to show.
		/// </summary>
		public GoalType goalType;
		public GameObject container;

		public UILabel titleLabel;
		public UILabel subTitleLabel;
		public UILabel fictionLabel;
		public UIGrid progressGrid;
		public UIWidget progressLine;
		
		public CityUIGrid tasksGrid;
		public GameObject rewardsContainer;
		public GameObject collectButton;
		public GameObject acceptButton;
		public GameObject dismissButton;
		
		/// <summary>
		/// These properties search under the button objects on every access, inactive children
		/// included, so the first matching component in the hierarchy is used.
		/// </summary>
		public SVButtonCallDelegate collectButtonDelegate
		{
			get { return collectButton.GetComponentInChildren<SVButtonCallDelegate>(true); }
		}
		public SVButtonCallDelegate acceptButtonDelegate
		{
			get { return acceptButton.GetComponentInChildren<SVButtonCallDelegate>(true); }
		}
		public SVButtonCallDelegate dismissButtonDelegate
		{
			get { return dismissButton.GetComponentInChildren<SVButtonCallDelegate>(true); }
		}
		public UIButton collectButtonButton
		{
			get { return collectButton.GetComponentInChildren<UIButton>(true); }
		}
		public BoxCollider collectButtonCollider   
		{
			get { return collectButton.GetComponentInChildren<BoxCollider>(true); }
		}
		public UILabel collectButtonLabel
		{
			get { return collectButton.GetComponentInChildren<UILabel>(true); }
		}
		public CityUIGrid rewardsGrid
		{
			get { return rewardsContainer.GetComponentInChildren<CityUIGrid>(true); }
		}
	}
	
	#endregion

}
