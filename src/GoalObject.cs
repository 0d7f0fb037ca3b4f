/*
 * Tracks one player's state for a goal definition. The constructor restores task progress, the
 * seen flag, the seen time and the FTUE arrow stage from a keyed dictionary, and SaveBlobData
 * writes those same keys back. For story goals the constructor also scans all goal definitions. It
 * collects the goals whose goal prerequisite is this goal, plus the goals whose id starts with
 * this goal's chapter id, sorted by id for chapter position and progress. Progress figures come
 * from each task's Completed, Progress and Count, and chapter progress asks GoalsManager about the
 * other goals in the chapter. A static event reports a finished goal only once all its tasks are
 * complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

public class GoalObject
{
	public ProtoGoal data;
	public GoalsTask[] tasks;

	/// <summary>
	/// These keys are shared by the constructor and SaveBlobData. Each task is also stored under
	/// its index ("0", "1", ...) for progress and under the index plus "c" for count.
	/// </summary>
	private const string SEEN_KEY = "s";
	private const string TIME_SEEN_KEY = "ts";
	private const string ARROW_KEY = "a";

	private bool _hasBeenSeen;
	public long timeSeen { get; private set; }

	/// <summary>
	/// Stays null unless this is a story goal and at least one definition starts with its chapter
	/// id. Once built, the list is sorted by id, so positions in it are chapter order.
	/// </summary>
	private List<ProtoGoal> chapterGoals;
	public List<ProtoGoal> triggerGoals { get; private set; }
	public FTUEArrowStage currentFTUEArrowStage;

	public enum FTUEArrowStage
	{
		newHUD,
		collectHUD,
		none
	}

	public delegate void GoalObjectHandler(GoalObject goal);

	public GoalObject(ProtoGoal goal, Dictionary<string, object> restoreData)
	{
		data = goal;

		tasks = new GoalsTask[goal.tasks.Length];
		for (int i = 0; i < goal.tasks.Length; i++)
		{
			tasks[i] = new GoalsTask(this, goal.tasks[i]);
		}

		_hasBeenSeen = false;
		// This is only the default for a fresh goal. When restoreData is present the stage is
		// overwritten below, and a missing arrow key then yields none, not newHUD.
		currentFTUEArrowStage = goal.showFTUEArrows ? FTUEArrowStage.newHUD : FTUEArrowStage.none;

		if (restoreData != null)
		{
			for (int i = 0; i < goal.tasks.Length; i++)
			{
				string key = i.ToString();
				int progress = restoreData.GetOrDefaultInt32(key, 0);
				int count = restoreData.GetOrDefaultInt32(key + "c", 0);
				tasks[i].RestoreFromBlob(progress, count);
			}

			_hasBeenSeen = restoreData.GetOrDefaultBoolean(SEEN_KEY, false);
			timeSeen = restoreData.GetOrDefaultInt64(TIME_SEEN_KEY, 0);
			// A goal that was saved as seen but with no time gets the current time, so timeSeen is
			// nonzero whenever the goal is seen.
			if (_hasBeenSeen && timeSeen == 0)
			{
				timeSeen = SVTime.CurrentTime;
			}

			currentFTUEArrowStage = (FTUEArrowStage)restoreData.GetOrDefaultInt32(ARROW_KEY, (int)FTUEArrowStage.none);
		}

		if (goal.goalType == GoalType.Story)
		{
			string cid = goal.GetChapterId();
			foreach (ProtoGoal g in SVProtoDatabase.GetDataByType<ProtoGoal>(true).Values)
			{
				ProtoPreReqInfo goalRequirement = g.requirements.GetByKind(PreReqKind.Goal);
				// Adds the definitions that name this goal as their goal prerequisite.
				// triggerGoals stays null if no definition does.
				if (goalRequirement != null && goalRequirement.id == goal.id)
				{
					if (triggerGoals == null)
					{
						triggerGoals = new List<ProtoGoal>();
					}
					triggerGoals.Add(g);
				}
				if (g.id.StartsWith(cid))
				{
					if (chapterGoals == null)
					{
						chapterGoals = new List<ProtoGoal>();
					}
					chapterGoals.Add(g);
				}
			}
			if (chapterGoals != null)
			{
				// Sorting by id fixes the order that GetChapterProgress and IsFirstGoalInChapter
				// read positions from.
				chapterGoals.Sort(delegate (ProtoGoal x, ProtoGoal y) { return x.id.CompareTo(y.id); });
			}
		}
	}

	public bool hasBeenSeen
	{
		get { return _hasBeenSeen; }
		set
		{
			// timeSeen changes only when the flag goes from false to true. Setting it back to
			// false keeps the old time.
			if (_hasBeenSeen != value)
			{
				_hasBeenSeen = value;
				if (_hasBeenSeen)
				{
					timeSeen = SVTime.CurrentTime;
				}
			}
		}
	}

	public string GetTypeName()
	{
		return ZLoc.T2("Dialogs", "Goals_Type_" + WellezoConvert.ToStringInvariant(data.goalType));
	}

	public string GetChapterNumber()
	{
		return ZLoc.T2("Dialogs", "Goals_Chapter_Number", "number", LocHelper.TGoals(data.chapterNumberKey, null));
	}

	public string GetChapterName()
	{
		return LocHelper.TGoals(data.chapterNameKey, GetTextReplacements());
	}

	public void GetChapterProgress(out int index, out int count)
	{
		index = 0;
		count = 0;

		if (chapterGoals != null)
		{
			// IndexOf gives -1 if this definition is not in the chapter list. Both values stay 0
			// when there is no chapter list.
			index = chapterGoals.IndexOf(data);
			count = chapterGoals.Count;
		}
	}

	public string GetFiction()
	{
		return LocHelper.TGoals(data.textKey, GetTextReplacements());
	}

	public static Dictionary<string, object> GetTextReplacements()
	{
		Dictionary<string, object> replacements = new Dictionary<string, object>();
		replacements.Add("cityName", PlayerManager.Instance.CityName);
		return replacements;
	}

	public bool IsFirstGoalInChapter()
	{
		if (chapterGoals != null)
		{
			return chapterGoals.IndexOf(data) == 0;
		}
		return false;
	}

	/// <summary>
	/// The accessors are marked Synchronized, so subscribing and unsubscribing are serialized for
	/// this static event.
	/// </summary>
	private static GoalObjectHandler goalFinished;
	public static event GoalObjectHandler GoalFinished
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		add { goalFinished += value; }
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		remove { goalFinished -= value; }
	}

	public static void RaiseGoalObjectFinished(GoalObject goal)
	{
		// Does nothing if no handler is subscribed or if any task is still incomplete.
		if (goalFinished != null && goal.IsFinished())
		{
			goalFinished(goal);
		}
	}

	public static void NotifyTaskFinished(GoalObject goal)
	{
		if (goal.IsFinished())
		{
			RaiseGoalObjectFinished(goal);
		}
	}

	public void SaveBlobData(BlobSaveDictionary goalSaveData)
	{
		// These keys must match the ones the constructor reads, or restored progress falls back to
		// 0.
		for (int i = 0; i < this.tasks.Length; i++)
		{
			goalSaveData.Add(i.ToString(), this.tasks[i].Progress);
			goalSaveData.Add(i.ToString() + "c", this.tasks[i].Count);
		}

		goalSaveData.Add(SEEN_KEY, _hasBeenSeen);
		goalSaveData.Add(TIME_SEEN_KEY, timeSeen);
		goalSaveData.Add(ARROW_KEY, (int)currentFTUEArrowStage);
	}

	public bool IsFinished()
	{
		// A goal with no tasks counts as finished.
		foreach (GoalsTask task in tasks)
		{
			if (task.Completed == false)
			{
				return false;
			}
		}
		return true;
	}

	public int GetTaskNumber(GoalsTask task)
	{
		for (int i = 0; i < tasks.Length; i++)
		{
			if (tasks[i] == task)
			{
				//Task numbers are 1-indexed
				return i + 1;
			}
		}
		Debug.LogError("Goal does not contain the given task!");
		// Returns 0 for a task not in this goal, which can never be a valid 1-based number.
		return 0;
	}

	public void GetTaskProgress(out int completedTasks, out int totalTasks)
	{
		completedTasks = 0;
		totalTasks = 0;
		foreach (GoalsTask task in tasks)
		{
			if (task.Completed)
			{
				completedTasks++;
			}
			totalTasks++;
		}
	}

	/// <summary>
	/// Returns a value between 0 to 1, specifying the percentage completed for all tasks in this goal.
	/// </summary>
	public float GetTaskProgress()
	{
		float totalProgressAmount = 0;
		int totalTaskAmount = 0;
		foreach (GoalsTask task in tasks)
		{
			// A task with Count of 0 or less counts as fully done. Example: one completed task and
			// one at 3 of 4 give (1 + 0.75) / 2 = 0.875. A goal with no tasks returns 1.
			if (task.Completed || task.Count <= 0)
			{
				totalProgressAmount++;
			}
			else if (task.Count > 0)
			{
				totalProgressAmount += ((float)task.Progress / (float)task.Count);
			}
			totalTaskAmount++;
		}

		if (totalTaskAmount > 0)
		{
			return totalProgressAmount / totalTaskAmount;
		}
		else
		{
			return 1;
		}
	}

	public float GetChapterProgress()
	{
		// Every chapter goal carries equal weight: 1 if complete, its task fraction if it is this
		// goal or another active goal, and 0 otherwise. Example: four goals, two complete, this
		// one at 0.5 and one not started give 2.5 / 4 = 0.625.
		if (chapterGoals != null)
		{
			float totalProgressAmount = 0;
			foreach (ProtoGoal goal in chapterGoals)
			{
				if (goal == this.data)
				{
					totalProgressAmount += GetTaskProgress();
				}
				else if (GoalsManager.Instance.IsGoalComplete(goal.id))
				{
					totalProgressAmount++;
				}
				else
				{
					GoalObject activeGoal = GoalsManager.Instance.GetActiveGoal(goal.id);
					if (activeGoal != null)
					{
						totalProgressAmount += activeGoal.GetTaskProgress();
					}
				}
			}

			return totalProgressAmount / chapterGoals.Count;
		}
		else
		{
			return GetTaskProgress();
		}
	}

	public ProtoItemAmount[] GetRewards()
	{
		var task = tasks.FirstOrDefault();
		// N is the first task's Count, or 0 when there are no tasks. It scales the table
		// coefficients through GetAmount.
		int N = task != null ? task.Count : 0;
		return GetRewardsForPlayerLevel(data, SVLevelManager.Instance.Level, N);
	}

	public static ProtoItemAmount[] GetRewardsForPlayerLevel(ProtoGoal protoGoal, int playerLevel, int N)
	{
	    var rewards = protoGoal.rewards;
	    if (protoGoal.rewardTable != null && protoGoal.rewardTable.Length > 0)
	    {
	        // After an ascending sort by playerLevel, match is the last row at or below the
	        // player's level. Example: rows for levels 1, 5 and 10 with a player at level 7 pick
	        // the level 5 row. Below the lowest row, match stays null and the base rewards are
	        // kept.
	        var table = protoGoal.rewardTable.OrderBy(x => x.playerLevel).ToArray ();
	        ProtoRewardTable match = null;
	        foreach (var rewardTable in table)
	        {
	            if (rewardTable.playerLevel <= playerLevel)
	            {
	                match = rewardTable;
	            }
	            else break;
	        }

	        if (match != null)
	        {
                var coeffs = match.rewards;
                var newRewards = new List<ProtoItemAmount>();
	            foreach (var coeff in coeffs)
	            {
	                var item = coeff.item;
	                var amount = coeff.GetAmount(N);
	                // Each scaled amount goes through GoalsTask.RoundTo with 2 and is then raised
	                // to at least 1, so no table reward comes out as zero.
	                amount = Mathf.Max(GoalsTask.RoundTo(amount, 2), 1);
	                newRewards.Add(new ProtoItemAmount(item, amount));
	            }

	            rewards = newRewards.ToArray();
	        }
	    }

        if (protoGoal.goalType == GoalType.Bonus)
        {
            int cashReward = (int)SVProtoDatabase.GetSetting("BonusGoalCashReward");
            // A setting of zero or less leaves the rewards unchanged.
            if (cashReward > 0)
            {
                // If the task's rewards include coins, replace that with a special amount of cash
                bool checkToConvert = true;
                // Builds a new array instead of editing rewards. Only the first coin entry becomes
                // cash; any later coin entries stay as they are.
                ProtoItemAmount[] newRewards = new ProtoItemAmount[rewards.Length];
                for (int i = 0; i < rewards.Length; i++)
                {
                    string item = rewards[i].item;
                    int amount = rewards[i].amount;
                    if (checkToConvert && item == InventoryHelper.COINS_ITEM_NAME)
                    {
                        item = InventoryHelper.HC_ITEM_NAME;
                        amount = cashReward;
                        checkToConvert = false;
                    }
                    newRewards[i] = new ProtoItemAmount(item, amount);
                }
                rewards = newRewards;
            }            
        }

	    return rewards;
	}

    public override string ToString()
    {
        string str;
        // Active goals show completed and total task counts; other goals show the task total and
        // their requirements Id.
        bool isActive = GoalsManager.Instance.IsGoalActive(data.id);
        if (isActive)
        {
            int completedTasks, totalTasks;
            GetTaskProgress(out completedTasks, out totalTasks);
            str =  string.Format("[{0} | {1} Tasks | {2} Completed]", data.id, totalTasks.ToString(), completedTasks.ToString());
        }
        else
        {
            str = string.Format("[{0} | {1} Tasks | Needs {2}]", data.id, tasks.Length, data.requirements.Id);
        }
        return str;
    }
}
