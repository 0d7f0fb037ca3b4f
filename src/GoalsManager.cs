/*
 * Keeps the player's goal state: active goals by id, ids of finished goals, up to two bonus goals
 * with a timestamp each, and the last non-bonus goal started. That state is written to and read
 * from the user blob, and restore rebuilds active goals through StartGoal in its silent load mode.
 * Once world entities have loaded, an endless coroutine rescans every proto goal, starting
 * eligible auto-start goals a few per frame and then filling free bonus slots at random.
 * CompleteGoal grants rewards when inventory has room, moves the goal to finished, tries its
 * trigger goals, raises events and requests a save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

public class GoalsManager : MonoBehaviour, IUserBlobCallbacks2
{
	public delegate void GoalEventHandler(GoalObject goal);
	public delegate void GoalCompletedEventHandler(GoalObject goal, bool dismissed);
	public delegate void GoalsRewardGrantedHandler(GoalObject goal, ProtoItemAmount[] rewards);

	/// <summary>
	/// Cap on entries in _currentBonusGoals; GenerateBonusGoal stops filling at this count, so
	/// AllowBonusGoal only ever compares a candidate against at most one existing bonus goal.
	/// </summary>
	public const int MAX_BONUS_GOALS = 2;

	/// <summary>
	/// Keys written by GetBlobDataToSave and read back by RestoreFromBlobData; renaming one means
	/// data saved under the old key is no longer restored.
	/// </summary>
	private const string ACTIVE_KEY = "a";
	private const string ID_KEY = "id";
	private const string FINISHED_KEY = "f";
	private const string BONUS_KEY = "b";
	private const string TIME_KEY = "t";
	private const string LAST_STARTED_KEY = "ls";

	public const string FTUE_COMPLETE_FLAG = "FTUEComplete";
	
	/// <summary>
	/// Used twice by StartGoals: as the initial delay in seconds and as how many proto goals are
	/// checked before yielding a frame.
	/// </summary>
	private const int CHECK_PER_FRAME = 2;

	/// <summary>
	/// Keyed by proto goal id, so a goal id can be active only once; StartGoal returns early on a
	/// duplicate.
	/// </summary>
	private SODictionary<GoalObject> _activeGoals = new SODictionary<GoalObject>();
	private HashSet<string> _finishedGoals = new HashSet<string>();
	/// <summary>
	/// Bonus goal id mapped to an SVTime value, set when the goal is generated and reset when it
	/// completes; PurgeBonusGoals frees the slot once a later local day is reached.
	/// </summary>
	private Dictionary<string, long> _currentBonusGoals = new Dictionary<string, long>();
	[SerializeField] protected GoalsEventHooks _eventHooks;
	private bool _isListening = false;
	/// <summary>
	/// Blocks a second intro sequence until the running one's completion callback clears it.
	/// </summary>
	private bool _introSequenceStarted;

	// The most recently started non-bonus goal, shown when the goal dialog is next opened
	private string _lastGoalStarted;

	public static event GoalEventHandler GoalStarted;
	public static GoalsRewardGrantedHandler GoalsRewardGranted;
	public static event GoalCompletedEventHandler GoalCompleted;
	public static event System.Action AllGoalsUpdated;

	public static GoalsManager Instance
	{
		get { return SVSingleton<GoalsManager>.Get(); }
	}

	public void Awake()
	{
		// Registration makes GetBlobDataToSave and RestoreFromBlobData part of the user blob save
		// cycle; the entity-load subscription is what eventually starts the goal scan.
		SVGameManager.Instance.RegisterComponentForUserBlob(this);
		SVEntityChunkManager.LoadAddedEntitiesComplete += OnEntitiesLoaded;
	}

	private void OnDestroy()
	{
		// Also unsubscribed here in case the object is destroyed before the load event fires and
		// removes the handler itself.
		SVEntityChunkManager.LoadAddedEntitiesComplete -= OnEntitiesLoaded;
	}

	/// <summary>
	/// Each section is written only when non-empty; RestoreFromBlobData treats a missing key as an
	/// empty section. Each active entry holds its id plus whatever the goal's SaveBlobData adds.
	/// </summary>
	public BlobSaveDictionary GetBlobDataToSave()
	{
		BlobSaveDictionary blobData = new BlobSaveDictionary();

		if (_activeGoals.Count > 0)
		{
			BlobSaveList activeList = new BlobSaveList();
			foreach (object goalObj in _activeGoals.Values)
			{
				GoalObject goal = goalObj as GoalObject;
				BlobSaveDictionary activeBlobData = new BlobSaveDictionary();		
				activeBlobData.Add(ID_KEY, goal.data.id);

				goal.SaveBlobData(activeBlobData);
				activeList.Add(activeBlobData);
			}
			blobData.Add(ACTIVE_KEY, activeList);
		}

		if (_finishedGoals.Count > 0)
		{
			BlobSaveList finishedList = new BlobSaveList(_finishedGoals.GetEnumerator());
			blobData.Add(FINISHED_KEY, finishedList);
		}

		if (_currentBonusGoals.Count > 0)
		{
			BlobSaveList bonusList = new BlobSaveList();
			foreach (KeyValuePair<string, long> kvp in _currentBonusGoals)
			{
				BlobSaveDictionary bonusBlobData = new BlobSaveDictionary();
				bonusBlobData.Add(ID_KEY, kvp.Key);
				bonusBlobData.Add(TIME_KEY, kvp.Value);
				bonusList.Add(bonusBlobData);
			}
			blobData.Add(BONUS_KEY, bonusList);
		}

		if (_lastGoalStarted != null)
		{
			blobData.Add(LAST_STARTED_KEY, _lastGoalStarted);
		}

		return blobData;
	}

	/// <summary>
	/// Skipped in visit mode so the visited player's data doesn't replace ours. Ids not found in
	/// the proto database are dropped for both active and bonus entries. Active goals go through
	/// StartGoal with their save data, so no GoalStarted event, save request or _lastGoalStarted
	/// change happens during a load.
	/// </summary>
	public void RestoreFromBlobData(Dictionary<string, object> blobData)
	{
		if (SVVisitModeManager.VisitMode)
		{
			return;
		}

		// Clear out whatever *might* be present, just in case
		_activeGoals.Clear();
		_finishedGoals.Clear();
		_currentBonusGoals.Clear();

		if (blobData.ContainsKey(ACTIVE_KEY))
		{
			List<object> blobList = blobData[ACTIVE_KEY] as List<object>;
			foreach (object listEntry in blobList)
			{
				Dictionary<string, object> activeBlobData = listEntry as Dictionary<string, object>;
				if (activeBlobData != null && activeBlobData.ContainsKey(ID_KEY))
				{
					string goalId = activeBlobData[ID_KEY] as string;
					ProtoGoal protoGoal = SVProtoDatabase.GetDataByTypeAndId<ProtoGoal>(goalId);
					if (protoGoal != null)
					{
						StartGoal(protoGoal, activeBlobData);
					}
				}
			}
		}

		if (blobData.ContainsKey(FINISHED_KEY))
		{
			List<object> blobList = blobData[FINISHED_KEY] as List<object>;
			// The foreach casts each element to string, so every finished entry must be a string.
			foreach (string listEntry in blobList)
			{
				_finishedGoals.Add(listEntry);
			}
		}

		if (blobData.ContainsKey(BONUS_KEY))
		{
			List<object> blobList = blobData[BONUS_KEY] as List<object>;
			foreach (object listEntry in blobList)
			{
				Dictionary<string, object> bonusBlobData = listEntry as Dictionary<string, object>;
				if (bonusBlobData != null && bonusBlobData.ContainsKey(ID_KEY))
				{
					string goalId = bonusBlobData[ID_KEY] as string;
					ProtoGoal protoGoal = SVProtoDatabase.GetDataByTypeAndId<ProtoGoal>(goalId);
					if (protoGoal != null)
					{
						long time = bonusBlobData.GetOrDefaultInt64(TIME_KEY);
						_currentBonusGoals.Add(goalId, time);
					}
				}
			}
		}

		// The current value is passed as the fallback for when the key is absent.
		_lastGoalStarted = blobData.GetOrDefaultString(LAST_STARTED_KEY, _lastGoalStarted);
	}

	/// <summary>
	/// One-shot handler: it unsubscribes first so later entity loads don't start a second scan
	/// coroutine. The null check catches a destroyed Unity object still receiving the event.
	/// </summary>
	private void OnEntitiesLoaded()
	{
		SVEntityChunkManager.LoadAddedEntitiesComplete -= OnEntitiesLoaded;
		if (SVVisitModeManager.VisitMode)
		{
			return;
		}
		if(this == null)
		{
			Debug.LogError("GoalsManager.OnEntitiesLoaded null GoalsManager");
			return;
		}

		StartCoroutine(StartGoals());
	}

	/// <summary>
	/// Never ends while the object lives. Each pass checks every proto goal, yielding after every
	/// two (ten goals take five frames), then fills bonus slots on a further frame and raises
	/// AllGoalsUpdated. In visit mode passes are skipped one frame at a time. The first full pass
	/// also refreshes alert badges.
	/// </summary>
	private IEnumerator StartGoals()
	{
		yield return new WaitForSeconds(CHECK_PER_FRAME);

		bool firstTime = true;

		while (true)
		{
			yield return null;
			if (SVVisitModeManager.VisitMode)
			{
				continue;
			}

			int numCheck = 0;
			// Pool of all bonus-type goal ids, rebuilt each pass; CheckStartGoal ignores bonus
			// goals, so they only start through GenerateBonusGoal.
			HashSet<string> bonusGoals = new HashSet<string>();
			foreach (ProtoGoal check in SVProtoDatabase.GetDataByType<ProtoGoal>().Values)
			{
				CheckStartGoal(check);
				
				if (check.goalType == GoalType.Bonus)
				{
					bonusGoals.Add(check.id);
				}
							
				if (++numCheck >= CHECK_PER_FRAME)
				{
					yield return null;
					numCheck = 0;
				}
			}

			yield return null;
			GenerateBonusGoal(bonusGoals);
			
			if (AllGoalsUpdated != null)
			{
				AllGoalsUpdated();
			}

			if (firstTime)
			{
				UpdateAlertBadges();
				firstTime = false;
			}
		}
	}

	/// <summary>
	/// Starts a goal only if it is auto-start, not bonus, neither active nor finished, and its
	/// requirements are met; a null argument is ignored.
	/// </summary>
	public void CheckStartGoal(ProtoGoal check)
	{
		if ((check != null) &&
			check.autoStart &&
			(check.goalType != GoalType.Bonus) &&
			!_activeGoals.ContainsKey(check.id) &&
			!_finishedGoals.Contains(check.id) &&
			check.requirements.Met(true))
		{
			StartGoal(check); // no save data, not a loaded goal
		}
	}

	/// <summary>
	/// Shared by fresh starts (goalSaveData null) and restores. A duplicate id is ignored. A
	/// finished id is taken off the finished set, so a goal can run again. Only fresh starts adjust
	/// the first task, raise GoalStarted, record _lastGoalStarted for non-bonus goals and request a
	/// save.
	/// </summary>
	public void StartGoal(ProtoGoal goal, Dictionary<string, object> goalSaveData = null, int maxCount = int.MaxValue)
	{ 
		if (_activeGoals.ContainsKey(goal.id))
		{
			return;
		}

		bool isFromLoad = (goalSaveData != null);
		GoalObject goalObject = new GoalObject(goal, goalSaveData);

		if (goalObject == null)
		{
			return;
		}

		_activeGoals.Add(goal.id, goalObject);

		if (_finishedGoals.Contains(goal.id))
		{
			_finishedGoals.Remove(goal.id);
		}

		// int.MaxValue means no cap; other values come from AllowBonusGoal and only cap the first
		// task.
		if (!isFromLoad && maxCount != int.MaxValue)
		{
			GoalsTask firstTask = goalObject.tasks.FirstOrDefault();

			if (firstTask != null)
			{
				firstTask.AdjustCount(maxCount);
			}
		}

		_eventHooks.StartTasks(goalObject.tasks, !isFromLoad);

		if (!isFromLoad && GoalStarted != null)
		{
			GoalStarted(goalObject);
		}

		if (!isFromLoad && goal.goalType != GoalType.Bonus)
		{
			_lastGoalStarted = goal.id;
		}

		if (!isFromLoad)
		{
			SVGameManager.RequestSaveUserBlob();
		}
	}

	/// <summary>
	/// _lastGoalStarted is cleared on every open, so a goal's intro is offered at most once. With
	/// an intro, the sequence's callback queues the dialog; otherwise the dialog is queued
	/// directly.
	/// </summary>
	public void OpenDialog()
	{
		if (SVUIManager.Instance.IsDialogOpen("GoalInfoDialog"))
		{
			return;
		}

		// Show the most recently started non-bonus goal's intro, if it has one
		string goalToShow = _lastGoalStarted;
		_lastGoalStarted = null;

		if (!string.IsNullOrEmpty(goalToShow) && _activeGoals.ContainsKey(goalToShow))
		{
			GoalObject goal = _activeGoals[goalToShow];

			if (DoesGoalHaveIntro(goal.data))
			{
				StartGoalIntroSequence(goal);
				return;
			}
		}

		SVUIManager.Instance.QueueDialogByProtoId("GoalInfoDialog");
	}

	private void StartGoalIntroSequence(GoalObject goal)
	{
		if (_introSequenceStarted || goal == null || !DoesGoalHaveIntro(goal.data))
		{
			return;
		}

		SVSequenceManager sequenceManager = SVSequenceManager.Instance;

		if (sequenceManager != null)
		{
			const string GOAL_INTRO_SEQUENCE = "Goal_Intro";

			// For now, the intro sequence is hardcoded. The only variant is the Goal ID
			SVSequence sequence = sequenceManager.CreateAndGetSequenceById(GOAL_INTRO_SEQUENCE);

			if (sequence != null)
			{
				_introSequenceStarted = true;

				// Get information from the GoalSequenceHelper for this "sequence"
				GoalSequenceHelper goalHelper = sequence.GetComponent<GoalSequenceHelper>();

				if (goalHelper != null)
				{
					// The callback runs when the helper's sequence finishes; it re-enables intros,
					// marks the goal new and then queues the dialog.
					goalHelper.Setup(goal.data, () =>
					{
						_introSequenceStarted = false;

						// Mark the goal as new before opening the dialog
						GoalsButton.SetAlertGoal(goal, GoalsButton.AlertTypes.ALERT_NEW);

						// Finally, open the Goal dialog
						SVUIManager.Instance.QueueDialogByProtoId("GoalInfoDialog");
					});
				}
				
				sequenceManager.StartSequence(sequence);
				return;
			}
		}
	}

	/// <summary>
	/// After purging expired slots, candidate ids are drawn at random without repeats until both
	/// slots are filled or the pool is empty. AllowBonusGoal's 0 rejects a candidate; any other
	/// value is passed as StartGoal's maxCount.
	/// </summary>
	private void GenerateBonusGoal(HashSet<string> bonusGoals)
	{
		PurgeBonusGoals();

		if (_currentBonusGoals.Count >= MAX_BONUS_GOALS)
		{
			return;
		}

		List<string> ids = new List<string>(bonusGoals);
		while (_currentBonusGoals.Count < MAX_BONUS_GOALS && ids.Count > 0)
		{
			// The int overload excludes the upper bound, so the index is always valid.
			int id = UnityEngine.Random.Range(0, ids.Count);
			string check = ids[id];
			ids.Remove(check);

			ProtoGoal goal = SVProtoDatabase.GetDataByTypeAndId<ProtoGoal>(check);
			int maxCount = AllowBonusGoal(goal);

			if (maxCount > 0)
			{
				StartGoal(goal, null, maxCount);
				_currentBonusGoals.Add(check, SVTime.CurrentTime);
				SVGameManager.RequestSaveUserBlob();
			}
		}
	}

	/// <summary>
	/// Only slots whose goal is no longer active can expire, and only once the local calendar date
	/// is later than the stored one. A goal completed at 23:50 frees its slot on the first pass
	/// after local midnight. Ids are gathered first because removing from a dictionary while
	/// enumerating it throws.
	/// </summary>
	private void PurgeBonusGoals()
	{
		List<string> purgeList = new List<string>();
		foreach (KeyValuePair<string, long> kvp in _currentBonusGoals)
		{
			string goal = kvp.Key;
			long time = kvp.Value;

			if (!_activeGoals.ContainsKey(goal))
			{
				long currentTime = SVTime.CurrentTime;
				DateTime currentDateTime = SVTime.ToLocalDateTime(currentTime);

				if (currentDateTime.Date > SVTime.ToLocalDateTime(time).Date)
				{
					purgeList.Add(goal);
				}
			}
		}

		foreach (string goal in purgeList)
		{
			_currentBonusGoals.Remove(goal);
			SVGameManager.RequestSaveUserBlob();
		}
	}

	/// <summary>
	/// Returns 0 to reject. Otherwise it returns the count of houses below their type's highest
	/// level for house-upgrade goals, or int.MaxValue for any other goal.
	/// </summary>
	private int AllowBonusGoal(ProtoGoal goal)
	{
		// If we have a goal of this ID, skip it
		if (_currentBonusGoals.ContainsKey(goal.id))
		{
			return 0;
		}

		// Skip goals of the same kind (challenge or not) as the current bonus goal
		if (_currentBonusGoals.Count > 0)
		{
			// When this runs there is at most one current bonus goal, so this is the only one; a
			// candidate must differ from it in isChallenge.
			string firstId = _currentBonusGoals.Keys.FirstOrDefault();
			ProtoGoal currentGoal = SVProtoDatabase.GetDataByTypeAndId<ProtoGoal>(firstId);

			if (currentGoal != null && currentGoal.isChallenge == goal.isChallenge)
			{
				return 0;
			}
		}

		if (!goal.requirements.Met(true))
		{
			return 0;
		}

		// Must support at least one task
		ProtoGoalTask task = goal.tasks.FirstOrDefault();


		// No goals for a given target/type combination
		foreach (string id in _currentBonusGoals.Keys)
		{
			// Rejects a candidate whose first task has the same target and target modifier as an
			// existing bonus goal's first task.
			ProtoGoal currentGoal = SVProtoDatabase.GetDataByTypeAndId<ProtoGoal>(id);
			ProtoGoalTask currentTask = currentGoal.tasks.FirstOrDefault();

			if (currentTask.target == task.target && currentTask.targetModifier == task.targetModifier)
			{
				return 0;
			}
		}

		// Pass one records the highest building id per building type name; pass two counts houses
		// whose id compares lower than that maximum. Three houses of one type with ids "b1", "b2",
		// "b2" give a maximum of "b2" and a count of 1. When every house is at its type's maximum
		// the count is 0 and the goal is rejected.
		if (task.taskType == GoalTaskType.Upgrade && task.target == "House")
		{
			int badCount = 0;

			HashSet<GameObject> houses = SVEntitiesManager.GetWorldEntitiesByGroupName("house");
			Dictionary<string, string> buildingToMax = new Dictionary<string, string>();

			// Do two passes: find the max, then for those of each type see if they are less
			for (int passType=1; passType <= 2; passType++)
			{
				foreach (GameObject house in houses)
				{
					UpgradeableBuilding hostBuilding = house.GetComponent<UpgradeableBuilding>();

					if (hostBuilding != null)
					{
						ProtoUpgradeableBuilding building = hostBuilding.BuildingData;
						string houseId = building.id;
						string houseType = UpgradeableBuilding.GetBuildingTypeName(building.id);

						if (passType == 1)
						{
							if (buildingToMax.ContainsKey(houseType))
							{
								if (houseId.CompareTo(buildingToMax[houseType]) > 0)
								{
									buildingToMax[houseType] = houseId;
								}
							}
							else
							{
								buildingToMax[houseType] = houseId;
							}
						}
						else if (houseId.CompareTo(buildingToMax[houseType]) < 0)
						{
							badCount += 1;
						}
					}
				}
			}

			return badCount;
		}

		return int.MaxValue;
	}

	/// <summary>
	/// Clears state only; no events are raised and no save is requested.
	/// </summary>
	public void Debug_ClearAllGoals()
	{
		_activeGoals.Clear();
		_finishedGoals.Clear();
		_currentBonusGoals.Clear();
	}

	/// <summary>
	/// Active bonus goals are copied to a list first because dismissing removes them from
	/// _activeGoals. Clearing the slots lets the next scan pass generate new bonus goals.
	/// </summary>
	public void Debug_ForceNewBonusGoal()
	{
		List<GoalObject> goalList = new List<GoalObject>();

		foreach (object goalObj in _activeGoals.Values)
		{
			GoalObject goal = goalObj as GoalObject;

			if (goal.data.goalType == GoalType.Bonus)
			{
				goalList.Add(goal);
			}
		}

		foreach (GoalObject goal in goalList)
		{
			DismissGoal(goal, null);
		}

		_currentBonusGoals.Clear();
	}

	public void Debug_CompleteActiveGoals(GoalType goalType)
	{
		List<GoalObject> goalList = new List<GoalObject>();

		foreach (object goalObj in _activeGoals.Values)
		{
			GoalObject goal = goalObj as GoalObject;

			if (goal.data.goalType == goalType)
			{
				goalList.Add(goal);
			}
		}

		foreach (GoalObject goal in goalList)
		{
			Debug_CompleteGoal(goal.data.id);
		}
	}

	/// <summary>
	/// Completed as dismissed, so no rewards are granted, but trigger goals and the GoalCompleted
	/// event still run.
	/// </summary>
	public void Debug_CompleteGoal(string goalId)
	{
		Debug_FinishTasks(goalId);

		if (_activeGoals.ContainsKey(goalId))
		{
			GoalObject goal = _activeGoals[goalId];		
			CompleteGoal(goal, null, true);
		}
	}

	public void Debug_FinishTasksForGoals(GoalType goalType)
	{
		List<GoalObject> goalList = new List<GoalObject>();

		foreach (object goalObj in _activeGoals.Values)
		{
			GoalObject goal = goalObj as GoalObject;

			if (goal.data.goalType == goalType)
			{
				goalList.Add(goal);
			}
		}

		foreach (GoalObject goal in goalList)
		{
			Debug_FinishTasks(goal.data.id);
		}
	}

	public void Debug_FinishTasks(string goalId)
	{
		if (_activeGoals.ContainsKey(goalId))
		{
			GoalObject goal = _activeGoals[goalId];
			
			foreach (GoalsTask task in goal.tasks)
			{
				if (!task.Completed)
				{
					// Adds exactly the remaining amount, so progress ends equal to Count.
					task.AddProgress(task.Count - task.Progress);
				}
			}
		}
	}

	public int NumActiveGoals
	{
		get
		{
			return _activeGoals.Count;
		}
	}

	public bool IsGoalActive(string goalId)
	{
		return _activeGoals.ContainsKey(goalId);
	}

	public GoalObject GetActiveGoal(string goalId)
	{
		GoalObject goal = null;
		_activeGoals.TryGetValue(goalId, out goal);
		return goal;
	}
	
	/// <summary>
	/// A goal has an intro or newspaper only if its key exists in the "Goals" localization table.
	/// </summary>
	public bool DoesGoalHaveIntro(ProtoGoal goal)
	{
		return ZLoc.Exists("Goals", goal.introKey);
	}

	public bool DoesGoalHaveNewspaper(ProtoGoal goal)
	{
		return ZLoc.Exists("Goals", goal.newspaperTitleKey);
	}
	

	/// <summary>
	/// Returns the count of the goal's level prerequisite, or 0 when the goal is null or has none.
	/// </summary>
	public int GetUnlockLevel(ProtoGoal goal)
	{
		if (goal != null)
		{
			ProtoPreReqInfo preReqInfo = goal.requirements.GetByKind(PreReqKind.Level);

			if (preReqInfo != null)
			{
				return preReqInfo.count;
			}
		}

		return 0;
	}

	/// <summary>
	/// Among auto-start story goals that are neither active nor finished, and whose goal
	/// prerequisite (if any) is finished, returns the one with the lowest level prerequisite. Goals
	/// without a level prerequisite are never picked, and on equal levels the first one found wins.
	/// </summary>
	public ProtoGoal GetNextStoryGoal()
	{
		int level = Int32.MaxValue;
		ProtoGoal nextGoal = null;

		foreach (ProtoGoal goal in SVProtoDatabase.GetDataByType<ProtoGoal>().Values)
		{
			if ((goal.goalType == GoalType.Story) &&
				goal.autoStart &&
				!_activeGoals.ContainsKey(goal.id) &&
				!_finishedGoals.Contains(goal.id))
			{
				ProtoPreReqInfo pri = goal.requirements.GetByKind(PreReqKind.Goal);

				if ((pri != null) && !_finishedGoals.Contains(pri.id))
				{
					continue;
				}

				pri = goal.requirements.GetByKind(PreReqKind.Level);

				if (pri != null && (nextGoal == null || pri.count < level))
				{
					level = Mathf.Min(level, pri.count);
					nextGoal = goal;
				}
			}
		}

		return nextGoal;
	}

	public GoalsEventHooks GetEventHooks()
	{
		return _eventHooks;
	}

	public List<GoalObject> GetActiveVisibleGoals()
	{
		var goalObjs = new List<GoalObject>();
		foreach (object goalObj in _activeGoals.Values)
		{
			GoalObject goal = goalObj as GoalObject;
			if (!goal.data.isHidden)
			{
				goalObjs.Add(goal);
			}
		}
		return goalObjs;
	}

	/// <summary>
	/// Does nothing in visit mode or for an inactive goal. When not dismissed, every reward must
	/// fit in inventory or the call returns with the goal still active. The bonus timestamp is
	/// reset to completion time so the slot stays taken until a later local day. Trigger goals go
	/// through CheckStartGoal, so their auto-start and requirement checks still apply.
	/// </summary>
	public void CompleteGoal(GoalObject goal, GameObject goalPeep = null, bool dismissed = false)
	{
		if (SVVisitModeManager.VisitMode)
			return;

		if (IsGoalActive(goal.data.id))
		{
			if (!dismissed)
			{
				ProtoItemAmount[] rewards = goal.GetRewards();

				if (rewards.HasItems())
				{
					// If we don't have room, abort and show error messages
					foreach (ProtoItemAmount protoItemAmount in rewards)
					{
						if (!InventoryHelper.CanAddItem(protoItemAmount, false))
						{
							SVGameNotifications.RaiseInventoryFull(InventoryHelper.GetInventoryNameForItem(protoItemAmount.item), protoItemAmount.item);
							InventoryHelper.ShowHarvestFailMessage(protoItemAmount.item);
							return;
						}
					}

					InventoryHelper.AddItems(rewards, "Goal Collect", HudResourceUpdateActionType.Doober, "s", goalPeep);

					if (GoalsRewardGranted != null)
					{
						GoalsRewardGranted(goal, rewards);
					}
				}
			}

			_activeGoals.Remove(goal.data.id);
			_finishedGoals.Add(goal.data.id);
			_eventHooks.RemoveTasks(goal.tasks);

			if (_currentBonusGoals.ContainsKey(goal.data.id))
			{
				_currentBonusGoals[goal.data.id] = SVTime.CurrentTime;
			}

			_eventHooks.FlushResourceChanges();

			// Make the next goal active if needed
			if (goal.triggerGoals != null)
			{
				foreach (ProtoGoal nextGoal in goal.triggerGoals)
				{
					CheckStartGoal(nextGoal);
				}
			}

			if (GoalCompleted != null)
			{
				GoalCompleted(goal, dismissed);
			}

			SVGameManager.RequestSaveUserBlob();
		}
	}

	/// <summary>
	/// The flag is set at once, so repeated calls before the frame ends don't start a second
	/// coroutine; hooks begin listening at the end of the current frame.
	/// </summary>
	public void StartListening()
	{
		if (!_isListening)
		{
			StartCoroutine(coStartListening());
			_isListening = true;
		}
	}

	protected IEnumerator coStartListening()
	{
		yield return new WaitForEndOfFrame();
		_eventHooks.StartListening();
	}

	/// <summary>
	/// Refuses goals that are not dismissable or already finished; otherwise completes the goal
	/// without granting rewards.
	/// </summary>
	public void DismissGoal(GoalObject goal, GameObject goalPeep = null)
	{
		if (!goal.data.isDismissable)
		{
			Debug.LogError("Cannot dismiss goal: " + goal.data.id + ", goal is not dismissable.");
			return;
		}
		if (goal.IsFinished())
		{
			Debug.LogError("Cannot dismiss goal: " + goal.data.id + ", goal is complete.");
			return;
		}
		CompleteGoal(goal, goalPeep, true);
	}

	/// <summary>
	/// A null or empty id counts as not complete.
	/// </summary>
	public bool IsGoalComplete(string goalId)
	{
		bool isComplete = false;
		
		if (!String.IsNullOrEmpty(goalId))
		{
			isComplete = _finishedGoals.Contains(goalId);
		}

		return isComplete;
	}
	
	public bool FTUEComplete()
	{
		bool ftueComplete = FlagsHelper.IsFlagSet(FTUE_COMPLETE_FLAG);
		return ftueComplete;
	}
	
	public bool IsAGoalNew()
	{
		foreach (object goalObj in _activeGoals.Values)
		{
			GoalObject goal = goalObj as GoalObject;
			if (goal != null && !goal.hasBeenSeen && !goal.data.isHidden)
			{
				return true;
			}
		}
		
		return false;
	}
	
	public bool IsAGoalFinished()
	{
		foreach (object goalObj in _activeGoals.Values)
		{
			GoalObject goal = goalObj as GoalObject;
			if (goal != null && goal.IsFinished() && !goal.data.isHidden)
			{
				return true;
			}
		}
		
		return false;
	}
	
	/**
	 * Only one goal should be showing the FTUE arrows at a time, so this function assumes just one.
	 */
	public GoalObject GetGoalThatNeedsFTUEArrow()
	{
		foreach (object goalObj in _activeGoals.Values)
		{
			GoalObject goal = goalObj as GoalObject;
			if (goal != null && goal.data.showFTUEArrows)
			{
				return goal;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Called once after the first scan pass: finished visible goals re-raise the finished event,
	/// and unseen ones re-raise GoalStarted so listeners can refresh their badges.
	/// </summary>
	public void UpdateAlertBadges()
	{
		// Check the FTUE badge colors. Active goals may have been un-seen if they were still on FTUE at the
		// time. That is corrected  here.
		foreach (object goalObj in _activeGoals.Values)
		{
			GoalObject goal = goalObj as GoalObject;
			
			if (goal != null && !goal.data.isHidden)
			{
				if (goal.IsFinished())
				{
					GoalObject.RaiseGoalObjectFinished(goal);
				}
				else if (!goal.hasBeenSeen && GoalStarted != null)
				{
					GoalStarted(goal);
				}
			}
		}
	}
}
