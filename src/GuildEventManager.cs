/*
 * Keeps the guild's weekly event in step across members by storing each member's task actions as
 * timestamped strings in shared guild data and rebuilding the whole week's task board from them.
 * Process takes the guild's campaign actions and replays every member's log in time order through
 * a week-seeded generator, so every client derives the same tasks. It then posts the guild's
 * summed points to a leaderboard and refreshes scores and ranks. A local player request passes a
 * Can* check, then TryPerformAction appends an entry and sends it, and an in-flight counter blocks
 * further requests until the send returns. The player's current task is mirrored as a goals task;
 * its progress, the last claimed reward week and the reward rerolls are saved to the user blob.
 */
using UnityEngine;

using System;
using System.Linq;
using System.Collections.Generic;

using Wellezo.Dravalin;
using Wellezo.Dravalin.CloudStorageV2_1;
using Wellezo.Dravalin.CloudStorageV2_1Model;
using Wellezo.Dravalin.GuildsV2;

public class GuildEventManager : MonoBehaviour, IUserBlobCallbacksBase, IUserBlobCallbacks2
{
	public static GuildEventManager Instance;
	/// <summary>
	/// Guild total from the most recent replay. It is written only inside the leaderboard callback
	/// in ProcessEventActions, so it lags Process until that response arrives.
	/// </summary>
	int cachedScore = 0;

    /// <summary>
    /// Latest week whose reward was claimed, persisted as "kcr" and only ever raised by
    /// ClaimReward. Claimable weeks start above it.
    /// </summary>
    public int highwaterWeekNumber = 0;

	//Guild Event Tasks
	const string START = "S";
	/// <summary>
	/// One-letter codes that open each logged action string; for example "S:4:protoId" records
	/// starting task 4. Abandoning and clearing both log ABANDON.
	/// </summary>
	const string TRASH = "T";
	const string COMPLETE = "C";
	const string ABANDON = "A";
	const string REVEAL = "R";

	//From blob
	public string rewardActions { get; private set; }
	/// <summary>
	/// Id of the task the goals task tracks, or -1 when there is none. It is saved as "tas" and
	/// compared with the replayed player task, so restored progress survives only for the same
	/// task.
	/// </summary>
	int taskId = -1;

	//Goal manager data
	ProtoGuildEventTask _protoTask;
	/// <summary>
	/// Non-null exactly when _protoTask is non-null, because the setter below keeps the two paired.
	/// </summary>
	GoalsTask goalsTask = null;

	private ProtoGuildEventTask protoTask
	{
		get
		{
			return _protoTask;
		}

		// Any assignment, even of the same task, removes the old goals task from the hooks and
		// starts a fresh one with zero progress. Saved progress therefore has to be reapplied
		// afterwards, as RestoreFromBlobData does.
		set
		{
			if (goalsTask != null)
			{
				GoalsTask[] tasks = new GoalsTask[] { goalsTask };
				GoalsEventHooks hooks = GoalsManager.Instance.GetEventHooks();
				hooks.RemoveTasks(tasks);
				goalsTask = null;
			}

			_protoTask = value;
			if (_protoTask != null)
			{
				goalsTask = new GoalsTask(null, _protoTask.goalTask);
				goalsTask.DoNotNotify = true;
				GoalsTask[] tasks = new GoalsTask[] { goalsTask };
				GoalsEventHooks hooks = GoalsManager.Instance.GetEventHooks();
				hooks.StartTasks(tasks, false);
			}
		}
	}

	//Guild event data
	Dictionary<string, object> memberDataCache = new Dictionary<string, object>();
	/// <summary>
	/// Maps an owner id to that member's current task. A member has at most one entry: START
	/// replaces it and ABANDON removes it.
	/// </summary>
	Dictionary<string, GuildEventTask> playerDict = new Dictionary<string, GuildEventTask>();
	/// <summary>
	/// Maps a task sequence id to its task and forms the week's board; started tasks stay on it
	/// until they are abandoned.
	/// </summary>
	Dictionary<int, GuildEventTask> taskDict = new Dictionary<int, GuildEventTask>();
	/// <summary>
	/// Tasks with a running timer (spawning, or active with a positive duration), pruned as their
	/// timers run out.
	/// </summary>
	List<GuildEventTask> tasksToUpdate = new List<GuildEventTask>(0);
	/// <summary>
	/// Number of tasks each member has started this week, read by the limit in CanStartTask.
	/// </summary>
	Dictionary<string, int> taskNums = new Dictionary<string, int>();

	public Dictionary<string, int> Scores;
	public Dictionary<string, int> Ranks;
	/// <summary>
	/// Count of sent actions still awaiting a reply. Any value above zero makes every Can* check
	/// that reads it fail and makes TryPerformAction return early.
	/// </summary>
	int inflight = 0;

	//Rewards
	List<int> nonFinalRewards = new List<int>(0);

	public int TaskProgress
	{
		get
		{
			return goalsTask == null ? 0 : goalsTask.Progress;
		}
	}
	public int TaskTotal
	{
		get
		{
			return goalsTask == null ? 0 : goalsTask.Count;
		}
	}

	/// <summary>
	/// Week boundaries are counted from this Unix second.
	/// </summary>
	public static long GuildCampaignEpoch	{ get { return 1435478400; } }
	/// <summary>
	/// Length in seconds of the cooldown at the start of each week; see CoolDownSeconds.
	/// </summary>
	public static int GuildCampaignCooldown { get { return 86400; } }

	public static int GuildEventTaskCooldown()
	{
		return (int)SVProtoDatabase.GetSetting("GuildEventTaskCooldown");
	}

	public static int GuildEventTaskCount()
	{
		return (int)SVProtoDatabase.GetSetting("GuildEventTaskCount");
	}

	public void Awake()
	{
		// Only an exact GuildEventManager becomes Instance; a subclass still registers for blob
		// saving.
		if (GetType() == typeof(GuildEventManager))
		{
			Instance = this;
		}

		SVGameManager.Instance.RegisterComponentForUserBlob(this);
	}

	bool IsValid()
	{
		// This is a reference comparison. Data counts as current only while Process was handed the
		// very dictionary the current guild holds, so a copy or a guild change invalidates
		// everything until Process runs again.
		return GuildManager.CurrentGuild != null && memberDataCache == GuildManager.CurrentGuild.CampaignActions;
	}

	void Update()
	{
		if (!IsValid())
		{
			return;
		}

		// Advances spawn and duration timers to the wall clock, then logs completion automatically
		// once the player's goals task is done. Passing a null callback is fine here because
		// CanCompleteTask was just checked.
		tasksToUpdate = UpdateTasks(tasksToUpdate, SVTime.CurrentUnix());

		GuildEventTask task;
		playerDict.TryGetValue(SVGameManager.PlayerIDString, out task);
		if (task != null && CanCompleteTask(task))
		{
			CompleteTask(task, null);
		}
	}

	/// <summary>
	/// The replay must run before rewards are computed, since both read the cache, and it rebuilds
	/// all task state from scratch.
	/// </summary>
	public void Process(Dictionary<string, object> memberData)
	{
		memberDataCache = memberData;
		ProcessEventActions();
		CalculateNonFinalRewards();
	}

	/// <summary>
	/// Returns a new list holding only tasks whose state did not change. A task that just became
	/// Idle or Expired has no timer left to run and is dropped. An empty list is returned as is.
	/// </summary>
	List<GuildEventTask> UpdateTasks(List<GuildEventTask> list, long now)
	{
		if (list.Count <= 0)
		{
			return list;
		}
		List<GuildEventTask> result = new List<GuildEventTask>(0);
		foreach (GuildEventTask task in list)
		{
			if (!task.Update(now))
			{
				result.Add(task);
			}
		}
		return result;
	}

	/// <summary>
	/// Collects the player's week records from highwaterWeekNumber through the current week, keyed
	/// by week number; for example, highwater 10 and current week 12 give keys 10, 11 and 12 where
	/// present. Returns null when data is stale or the player joined after this week began, and
	/// creates an empty player entry in the cache when it is missing.
	/// </summary>
	public Dictionary<string, object> GetEventData()
	{
		if (!IsValid())
		{
			return null;
		}
		if (!EligibleForWeek(0))
		{
			return null;
		}
		Dictionary<string, object> result = new Dictionary<string, object>();
		int currentWeek = GuildManager.WeekBucket(0);
		Dictionary<string, object> playerData = memberDataCache.GetDictionary(SVGameManager.PlayerIDString);
		if (playerData == null)
		{
			memberDataCache[SVGameManager.PlayerIDString] = playerData = new Dictionary<string, object>();
		}

		for (int i = highwaterWeekNumber; i <= currentWeek; i++)
		{
			object actions;
			if (playerData.TryGetValue(i.ToString(), out actions))
			{
				result[i.ToString()] = actions;
			}
		}

		return result;
	}

	/// <summary>
	/// Writes the action into the shared cache before sending, so the local log already holds it;
	/// the callback then reports only whether the send succeeded. Returns without calling the
	/// callback when data is stale, a send is pending, the week record is not a dictionary, or an
	/// action was already logged this second, since entries are keyed by Unix second.
	/// </summary>
	private void TryPerformAction(string action, GuildEventTask task, Action<bool> callback)
	{
		if (!IsValid())
		{
			return;
		}

		Dictionary<string, object> playerData = memberDataCache.GetDictionary(SVGameManager.PlayerIDString);
		if (playerData == null)
		{
			memberDataCache[SVGameManager.PlayerIDString] = playerData = new Dictionary<string, object>();
		}

		if (inflight > 0)
		{
			return;
		}

		object weekRecord;
		if (!playerData.TryGetValue(task.weekNumber.ToString(), out weekRecord))
		{
			playerData[task.weekNumber.ToString()] = weekRecord = new Dictionary<string, object>();
		}

		Dictionary<string, object> actionList = weekRecord as Dictionary<string, object>;
		if (actionList == null)
		{
			return;
		}

		string now = SVTime.CurrentUnix().ToString();
		if (actionList.ContainsKey(now))
		{
			return;
		}

		++inflight;
		// The entry format is code:taskId:protoId, which ReconstructTimeline splits back apart.
		actionList[now] = action + ":" + task.data.id + ":" + task.data.protoData.id;
		GuildManager.TrackEvent(playerData, (cba) =>
			{
				--inflight;
			if (callback != null)
			{
				callback(cba.Result == Result.Success);
			}
		});
	}

	/// <summary>
	/// Flattens every member's entries for one week into actions. Entries with fewer than three
	/// colon-separated fields are skipped, and keys are parsed as Unix seconds.
	/// </summary>
	IEnumerable<TaskAction> ReconstructTimeline(string weekNumber)
	{
		List<TaskAction> list = new List<TaskAction>(0);
		foreach (KeyValuePair<string, object> p in memberDataCache)
		{
			Dictionary<string, object> record = p.Value as Dictionary<string, object>;
			if (record == null)
			{
				continue;
			}

			object list_x;
			if (!record.TryGetValue(weekNumber, out list_x))
			{
				continue;
			}

			Dictionary<string, object> weekList = list_x as Dictionary<string, object>;
			if (weekList == null)
			{
				continue;
			}

			foreach (KeyValuePair<string, object> wp in weekList)
			{
				string[] items = (wp.Value as string).Split(':');
				if (items.Length < 3)
				{
					continue;
				}
				TaskAction action = new TaskAction();
				action.taskId = items[1];
				action.taskProtoId = items[2];
				action.action = items[0];
				action.owner = p.Key;
				action.timestamp = long.Parse(wp.Key);
				list.Add(action);
			}
		}
		// OrderBy is stable, so the second sort orders by timestamp and leaves same-second actions
		// ordered by owner, giving every client the same replay order.
		return list.OrderBy(x => x.owner).OrderBy(x => x.timestamp);
	}

	/// <summary>
	/// Takes the task off the board and its timer list; playerDict is left to the caller.
	/// </summary>
	private void RemoveTask(GuildEventTask task)
	{
		taskDict.Remove(task.data.id);
		tasksToUpdate.Remove(task);
	}

	/// <summary>
	/// A task with durationSeconds of zero never joins the timer list, so it stays Active. On that
	/// list, Duration would read zero and expire it at once.
	/// </summary>
	private void AddTask(GuildEventTask task)
	{
		taskDict[task.data.id] = task;
		bool activeTask = task.state == GuildEventTask.State.Spawning ||
			task.state == GuildEventTask.State.Active && task.data.protoData.durationSeconds > 0;
		if (activeTask)
		{
			tasksToUpdate.Add(task);
		}
		else
		{
			tasksToUpdate.Remove(task);
		}
	}

	/// <summary>
	/// Applies one logged action to the rebuilt board and ignores it when the task is not in the
	/// state the action needs. TRASH and START each draw the next task from the generator into the
	/// same sort slot, so replaying in the same order keeps ids and protos identical on every
	/// client.
	/// </summary>
	private void PerformAction(GuildEventTask task, TaskAction taskAction, int weekNumber, SequenceGenerator<ProtoGuildEventTask> generator, Dictionary<string, int> points)
	{
		GuildEventTask player_task;
		switch (taskAction.action)
		{
		case REVEAL:
			{
				if (task.state != GuildEventTask.State.Spawning)
				{
					break;
				}

                // A zero spawn time makes the cooldown already elapsed, so the next timer pass
                // turns the task Idle.
                task.timestamp = 0;
                break;
			}
		case TRASH:
			{
				if (task.state != GuildEventTask.State.Idle)
				{
					break;
				}

				RemoveTask(task);

				// The replacement spawns from the action's time, so its cooldown starts then.
				task = new GuildEventTask(weekNumber, task.sort, taskAction.timestamp, generator.Generate());
				AddTask(task);
				break;
			}
		case START:
			{
				if (task.state != GuildEventTask.State.Idle)
				{
					break;
				}
				// A member holds one task, so starting another drops the previous one from the
				// board.
				if (playerDict.TryGetValue(taskAction.owner, out player_task))
				{
					RemoveTask(player_task);
				}
					
				task.state = GuildEventTask.State.Active;
				task.owner = taskAction.owner;
				task.timestamp = taskAction.timestamp;
				playerDict[task.owner] = task;
				taskNums[task.owner] = taskNums.GetOrDefault(task.owner, 0) + 1;
				AddTask(task);

				task = new GuildEventTask(weekNumber, task.sort, task.timestamp, generator.Generate());
				AddTask(task);
				break;
			}
		case COMPLETE:
			{
				if (task.state != GuildEventTask.State.Active)
				{
					break;
				}

				// Points go to the task's owner; the summed points become member trophies and the
				// guild score.
				points[task.owner] = points.GetOrDefault(task.owner, 0) + task.data.protoData.points;
				task.state = GuildEventTask.State.Complete;
				break;
			}
		case ABANDON:
			{
				if (task.state != GuildEventTask.State.Active &&
					task.state != GuildEventTask.State.Expired &&
					task.state != GuildEventTask.State.Complete)
				{
					break;
				}
					
				// Uses the acting member's id, which covers both abandoning an active task and
				// clearing an expired or complete one.
				playerDict.Remove(taskAction.owner);
				RemoveTask(task);
				break;
			}
		}
	}

	private void ProcessEventActions()
	{
		int weekNumber = GuildManager.WeekBucket(0);
		// Seeding with the guild's EventSeed and the current week makes the week's starting tasks
		// and every later draw the same wherever the log is replayed.
		SequenceGenerator<ProtoGuildEventTask> generator = new SequenceGenerator<ProtoGuildEventTask>(weekNumber, GuildManager.CurrentGuild.EventSeed);

		playerDict.Clear();
		taskDict.Clear();
		tasksToUpdate.Clear();
		taskNums.Clear();

		int taskCount = GuildEventTaskCount();
		// Initial tasks get sort slots and ids 0 to count-1 and a spawn time of 0, so they turn
		// Idle on the first timer pass.
		while (taskDict.Count < taskCount)
		{
			AddTask(new GuildEventTask(weekNumber, taskDict.Count, 0, generator.Generate()));
		}

		Dictionary<string, int> points = new Dictionary<string, int>(0);
		IEnumerable<TaskAction> timeline = ReconstructTimeline(weekNumber.ToString());
		foreach (TaskAction taskAction in timeline)
		{
			GuildEventTask task;
			// Actions naming an unknown task id or a different proto refer to a task not on this
			// board and are skipped. int.Parse throws on a non-numeric id.
			if (!taskDict.TryGetValue(int.Parse(taskAction.taskId), out task))
			{
				continue;
			}
			if (task.data.protoData.id != taskAction.taskProtoId)
			{
				continue;
			}

			// Timers are advanced to each action's time first, so states such as Idle or Expired
			// match what they were when the action was logged.
			tasksToUpdate = UpdateTasks(tasksToUpdate, taskAction.timestamp);
			PerformAction(task, taskAction, weekNumber, generator, points);
		}

		List<GuildMemberInfo> members = GuildManager.CurrentGuild.Members;
		foreach (GuildMemberInfo member in members)
		{
			member.Trophies = points.GetOrDefault(member.Id, 0);
		}

		int total = 0;
		foreach (KeyValuePair<string, int> p in points)
		{
			total += p.Value;
		}
		// Posts the total only when the leaderboard lacks the guild or holds a different value.
		GetScores(weekNumber, (scores, ranks) =>
			{
				Scores = scores;
				Ranks = ranks;
				int prev;
				if (!Scores.TryGetValue(GuildManager.CurrentGuild.Id, out prev))
				{
					SetScore(total);
				}
				else if (total != prev)
				{
					SetScore(total);
				}
				cachedScore = total;
			});

		GuildEventTask player_task;
		playerDict.TryGetValue(SVGameManager.PlayerIDString, out player_task);
		// Keeps the current goals task and its progress only when it tracks the same proto and
		// task id as the player's replayed task. Otherwise it resets and, if the player has a
		// task, starts tracking that task from zero.
		if (player_task == null || protoTask == null ||
			player_task.data.protoData.id != protoTask.id ||
			player_task.data.id != taskId)
		{
			protoTask = null;
			taskId = -1;
		}
		if (player_task != null && protoTask == null)
		{
			protoTask = player_task.data.protoData;
			taskId = player_task.data.id;
		}
	}

	private void SetScore(int score)
	{
		int weekNumber = GuildManager.WeekBucket(0);
		// The tier is the stored tier for the week or, when absent, the member count; D2 pads it,
		// so 7 gives "members-07".
		int tier = GuildManager.CurrentGuild.Tiers.GetOrDefault(weekNumber.ToString(), GuildManager.CurrentGuild.Members.Count);
		string JSONString = "{\"guildId\":" + GuildManager.CurrentGuild.Id +",\"timestamp\":" + SVTime.CurrentUnix() + ",\"score\":" + score + ",\"tier\":\"members-" + tier.ToString("D2") + "\"}";
		// Reads the blob before saving the JSON, then refreshes Scores and Ranks in the save
		// callback. Both status-code callbacks do nothing, so a failure leaves scores as they
		// were.
		MobileStorageManager.Instance.GetBlob("guildEvent",SVGameManager.PlayerIDString, delegate(List<string> tzids, Dictionary<string, object> bdata){
			// Nowhere to save this data. Lets bail
			if(this == null)
				return;
			if(MobileStorageManager.Instance == null)
				return;
			
			MobileStorageManager.Instance.SaveBlob("guildEvent", JSONString, SVGameManager.PlayerIDString, (targetZids, blobData) =>
			{
				GetScores(weekNumber, (scores, ranks) =>
					{
						Scores = scores;
						Ranks = ranks;
					});
			},
			(statusCode, statusDetail)=>
			{
			}, null);
		}, delegate(string statusCode, string statusDetail){
		}, null);	
	}

	/// <summary>
	/// Converts the week into a weeks-ago offset; for example, current week 20 and weekNumber 18
	/// give 2. Results are keyed by each entry's PlayerId, under which guild ids are submitted
	/// here, and a missing response yields empty dictionaries. Nothing is requested when callback
	/// is null.
	/// </summary>
	private void GetScores(int weekNumber, Action<Dictionary<string, int>, Dictionary<string, int>> callback)
	{
		if (callback == null)
		{
			return;
		}

		Dictionary<string, int> scores = new Dictionary<string, int>();
		Dictionary<string, int> ranks = new Dictionary<string, int>();

		int currentWeek = GuildManager.WeekBucket(0);
		int weeksAgo = currentWeek - weekNumber;
		Wellezo.Dravalin.LeaderboardsV2.GetScoresAssociatedWithPlayer(
			GuildManager.CurrentGuild.Id,
			"guildTest",
			50, 50, false, weeksAgo, cb =>
			{
				var ctn = cb.ResponseContainer;
				var data = ctn != null ? ctn.Data : null;
				var list = data != null ? data.Data : null;
				if (list == null)
				{
					callback(scores, ranks);
					return;
				}

				foreach (var i in list)
				{
					if (i == null) continue;
					string guildid = i.PlayerId;
					if (string.IsNullOrEmpty(guildid)) continue;

					scores[guildid] = (int)i.Score;
					ranks[guildid] = (int)i.Rank;
				}

				callback(scores, ranks);
			});
	}

	/// <summary>
	/// Returns the start of a 604800-second block counted from the epoch, shifted back weeksAgo
	/// blocks. For example, with now = epoch + 1000000, 1000000 / 604800 = 1, so 0 gives epoch +
	/// 604800 and -1 gives epoch + 1209600, the next boundary.
	/// </summary>
	static long WeekMoment(int weeksAgo)
	{
		long now = SVTime.CurrentUnix();
		long loffset = now - GuildCampaignEpoch;
		long week = loffset / 604800;
		week -= weeksAgo;
		return week * 604800L + GuildCampaignEpoch;
	}

	/// <summary>
	/// goalsTask is non-null whenever protoTask is, so the reads below are covered by this check.
	/// </summary>
	public BlobSaveDictionary GetBlobDataToSave()
	{
		BlobSaveDictionary dict = new BlobSaveDictionary();
		dict.Add("kcr", highwaterWeekNumber);
		dict.Add("rea", rewardActions);
		if (protoTask != null)
		{
			dict.Add("tid", protoTask.id);
			dict.Add("prg", goalsTask.Progress);
			dict.Add("cnt", goalsTask.Count);
			dict.Add("tas", taskId);
		}
		return dict;
	}

	/// <summary>
	/// The protoTask setter starts a fresh goals task, so saved progress and count are applied
	/// after it; a proto lookup that finds nothing leaves no goals task, and the saved progress is
	/// dropped. ProcessEventActions later keeps this only if the replay gives the player the same
	/// task.
	/// </summary>
	public void RestoreFromBlobData(Dictionary<string, object> dict)
	{
        highwaterWeekNumber = dict.GetOrDefaultInt32("kcr", 0);
		rewardActions = dict.GetOrDefaultString("rea", string.Empty);
		string tid = dict.GetOrDefaultString("tid", string.Empty);
		taskId = dict.GetOrDefaultInt32("tas", -1);
		if (tid != null)
		{
			protoTask = SVProtoDatabase.GetDataByTypeAndId<ProtoGuildEventTask>(tid);
			if (goalsTask != null)
			{
				int progress = dict.GetOrDefaultInt32("prg", 0);
				int count = dict.GetOrDefaultInt32("cnt", 0);
				goalsTask.RestoreFromBlob(progress, count);
			}
		}
	}

	/// <summary>
	/// Seconds left in the cooldown after the current week start; for example, 3600 seconds into
	/// the week gives 82800, and the result is 0 once the cooldown has passed.
	/// </summary>
	public static int CoolDownSeconds()
	{
		long now = SVTime.CurrentUnix();
		return Mathf.Max(0, (int)(WeekMoment(0) + GuildCampaignCooldown - now));
	}

	/// <summary>
	/// Seconds until the next week boundary, since WeekMoment(-1) is one block ahead.
	/// </summary>
	public static int EventSeconds()
	{
		long now = SVTime.CurrentUnix();
		return Mathf.Max(0, (int)(WeekMoment(-1) - now));
	}

	public static bool IsInCampaignCooldown()
	{
		return CoolDownSeconds() > 0;
	}

	/// <summary>
	/// A week counts as final once its trophy count is stored on the guild, which TryFinalize does.
	/// </summary>
	public bool AreResultsFinal(int weekNumber)
	{
		return GuildManager.CurrentGuild.Trophies.ContainsKey(weekNumber.ToString());
	}

	/// <summary>
	/// Runs asynchronously: once the response arrives, it stores the leaderboard rank as the week's
	/// place and the score as its trophies.
	/// </summary>
	public void TryFinalize(int weekNumber)
	{
		GuildInfo guild = GuildManager.CurrentGuild;
		if (guild == null)
		{
			return;
		}

		GetScore(weekNumber, (place, count) =>
			{
				guild.Places[weekNumber.ToString()] = place;
				guild.Trophies[weekNumber.ToString()] = count;
			});
	}

	/// <summary>
	/// Returns the shared list itself, emptied when data is stale.
	/// </summary>
	public List<int> GetNonFinalRewards()
	{
		if (!IsValid())
		{
			nonFinalRewards.Clear();
		}
		return nonFinalRewards;
	}

	/// <summary>
	/// Each claimable week without stored results triggers a fetch and is listed right away. The
	/// list is not updated when that fetch completes, only on the next Process.
	/// </summary>
	private void CalculateNonFinalRewards()
	{
		nonFinalRewards.Clear();
		foreach (int rewardWeek in GetClaimableRewards())
		{
			if (!AreResultsFinal(rewardWeek))
			{
				TryFinalize(rewardWeek);
				nonFinalRewards.Add(rewardWeek);
			}
		}
	}

	/// <summary>
	/// Returns weeks strictly between highwaterWeekNumber and the current week in which the player
	/// logged anything; for example, highwater 10 and current week 14 check 11, 12 and 13.
	/// </summary>
	public List<int> GetClaimableRewards()
	{
		List<int> claimable = new List<int>(0);

		if (IsValid())
		{
			Dictionary<string, object> playerData = memberDataCache.GetDictionary(SVGameManager.PlayerIDString);
			if (playerData != null)
			{
				int currentWeek = GuildManager.WeekBucket(0);
				for (int week = highwaterWeekNumber + 1; week < currentWeek; week++)
				{
					if (playerData.ContainsKey(week.ToString()))
					{
						claimable.Add(week);
					}
				}
			}
		}
		return claimable;
	}

	public void ClaimReward(int week)
	{
		// Never lowers the mark, and clears the rerolls since they belong to the claimed week's
		// rewards.
		highwaterWeekNumber = Mathf.Max(highwaterWeekNumber, week);
		rewardActions = string.Empty;
	}

	/// <summary>
	/// Sorts by slot, then stably by state group, so spawning and idle tasks come before active,
	/// expired and complete ones, each group in slot order.
	/// </summary>
	public IEnumerable<GuildEventTask> GetTasks()
	{
		return taskDict.Values.OrderBy(x => x.sort).OrderBy(x =>
			{
				switch (x.state)
				{
				case GuildEventTask.State.Spawning:
				case GuildEventTask.State.Idle:
					return GuildEventTask.State.Idle;
				case GuildEventTask.State.Active:
				case GuildEventTask.State.Expired:
				case GuildEventTask.State.Complete:
					return GuildEventTask.State.Active;
				default:
					return x.state;
				}
			});
	}

	/// <summary>
	/// True when the local player joined no later than the start of the given week.
	/// </summary>
	public bool EligibleForWeek(int weeksAgo)
	{
		if (GuildManager.CurrentGuild == null)
		{
			return false;
		}
		if (WeekMoment(weeksAgo) < GuildManager.CurrentGuild.LocalPlayerJoinDate)
		{
			return false;
		}
		return true;
	}

	public bool CanRevealTask(GuildEventTask task)
	{
		return inflight <= 0 &&
			task != null &&
			task.state == GuildEventTask.State.Spawning;
	}

	public bool CanStartTask(GuildEventTask task)
	{
		if (!EligibleForWeek(0))
		{
			return false;
		}

		string player = SVGameManager.PlayerIDString;
		int progress = taskNums.GetOrDefault(player, 0);

		// A start is allowed while fewer than six have been made this week: a count of 5 passes,
		// and that sixth start makes it 6.
		if (progress > 5)
		{
			return false;
		}

		GuildEventTask player_task;
		playerDict.TryGetValue(player, out player_task);
		// The player must have no current task, so a running or finished one has to be abandoned
		// or cleared first.
		return inflight <= 0 &&
			player_task == null &&
			task != null &&
			task.state == GuildEventTask.State.Idle;
	}

	/// <summary>
	/// Only the guild leader may trash, and only idle tasks.
	/// </summary>
	public bool CanTrashTask(GuildEventTask task)
	{
		if (GuildManager.CurrentGuild == null)
		{
			return false;
		}
		if (!GuildManager.CurrentGuild.LocalPlayerIsLeader)
		{
			return false;
		}
		return inflight <= 0 &&
			task != null &&
			task.state == GuildEventTask.State.Idle;
	}

	private bool IsPlayerTask(GuildEventTask task)
	{
		GuildEventTask player_task;
		playerDict.TryGetValue(SVGameManager.PlayerIDString, out player_task);
		return task != null && player_task != null && player_task.data.id == task.data.id;
	}

	public bool CanCompleteTask(GuildEventTask task)
	{
		return inflight <= 0 &&
			IsPlayerTask(task) &&
			task.state == GuildEventTask.State.Active &&
			goalsTask != null &&
			goalsTask.Completed;
	}

	public bool CanAbandonTask(GuildEventTask task)
	{
		return inflight <= 0 &&
			IsPlayerTask(task) &&
			task.state == GuildEventTask.State.Active;
	}

	/// <summary>
	/// Clearing logs the same ABANDON code as abandoning; only the allowed states differ.
	/// </summary>
	public bool CanClearTask(GuildEventTask task)
	{
		return inflight <= 0 &&
			IsPlayerTask(task) &&
			(task.state == GuildEventTask.State.Expired || task.state == GuildEventTask.State.Complete);
	}

	public void RevealTask(GuildEventTask task, Action<bool> callback)
	{
		if (CanRevealTask(task))
		{
			TryPerformAction(REVEAL, task, callback);
		}
		else
		{
			callback(false);
		}
	}

	public void TrashTask(GuildEventTask task, Action<bool> callback)
	{
		if (CanTrashTask(task))
		{
			TryPerformAction(TRASH, task, callback);
		}
		else
		{
			callback(false);
		}
	}

	public void StartTask(GuildEventTask task, Action<bool> callback)
	{
		if (CanStartTask(task))
		{
			if (task.state == GuildEventTask.State.Idle)
			{
				TryPerformAction(START, task, callback);
			}
			else
			{
				callback(false);
			}
		}
		else
		{
			callback(false);
		}
	}

	public void CompleteTask(GuildEventTask task, Action<bool> callback)
	{
		if (CanCompleteTask(task))
		{
			TryPerformAction(COMPLETE, task, callback);
		}
		else
		{
			callback(false);
		}
	}

	public void AbandonTask(GuildEventTask task, Action<bool> callback)
	{
		if (CanAbandonTask(task))
		{
			TryPerformAction(ABANDON, task, callback);
		}
		else
		{
			callback(false);
		}
	}

	public void ClearTask(GuildEventTask task, Action<bool> callback)
	{
		if (CanClearTask(task))
		{
			TryPerformAction(ABANDON, task, callback);
		}
		else
		{
			callback(false);
		}
	}

	/// <summary>
	/// Passes rank and then score, each 0 when the guild is absent from the results.
	/// </summary>
	public void GetScore(int weekNumber, Action<int, int> callback)
	{
		GetScores(weekNumber, (scores, ranks) =>
			{
				int rank;
				ranks.TryGetValue(GuildManager.CurrentGuild.Id, out rank);
				int score;
				scores.TryGetValue(GuildManager.CurrentGuild.Id, out score);
				if (callback != null)
				{
					callback(rank, score);
				}
			});
	}

	public int GetScore()
	{
		if (!IsValid())
		{
			return 0;
		}
		return cachedScore;
	}

	public int[] GetPointThresholds(int weekNumber)
	{
		int tier = GuildManager.CurrentGuild.Tiers.GetOrDefault(weekNumber.ToString(), GuildManager.CurrentGuild.Members.Count) ;
		ProtoGuildEventTier proto = SVProtoDatabase.GetDataByTypeAndId<ProtoGuildEventTier>("GuildEventTier_" + tier.ToString("D2"));
		if (proto == null)
		{
			// Five unreachable thresholds mean no tier is reached, so no rewards are offered.
			return Enumerable.Repeat(int.MaxValue, 5).ToArray();
		}
		return proto.rewardThreshold;
	}

	/// <summary>
	/// Pairs a drawn proto with its draw index, which serves as the task id and as the reward id
	/// that KeepRewards matches.
	/// </summary>
	public class SequencePair<T> where T : ProtoGuildWeightedTable
	{
		public int id;
		public T protoData;
		public SequencePair(T protoData, int id)
		{
			this.id = id;
			this.protoData = protoData;
		}
	}

	/// <summary>
	/// Draws weighted picks without repeating a pool slot until every slot has been used.
	/// </summary>
	public class SequenceGenerator<T> where T : ProtoGuildWeightedTable
	{
		List<T> pool = new List<T>(0);
		HashSet<int> set = new HashSet<int>();
		System.Random rand;
		int count;

		public SequenceGenerator(int weekNumber, int seed)
		{
			// Each proto appears in the pool once per unit of weight, so weight 3 gives three
			// slots and up to three draws per cycle. The sequence depends on the order in which
			// GetDataByType returns the protos.
			var gets = SVProtoDatabase.GetDataByType<T>(true);
			foreach (KeyValuePair<string, T> p in gets)
			{
				for (int i = 0; i < p.Value.weight; ++i)
				{
					pool.Add(p.Value);
				}
			}

			// System.Random with the same seed gives the same sequence within a runtime, so seed
			// plus week fixes the draws for that week.
			rand = new System.Random(seed + weekNumber);
			count = 0;
		}

		public SequencePair<T> Generate()
		{
			// Probes forward from the random slot to the next unused one; for example, with a pool
			// of 4, slots 1 and 2 used and a roll of 1, slot 3 is taken. If the probe wraps back
			// to its start, the used set is cleared and the rolled slot is taken.
			int index = rand.Next(pool.Count);

			int first = index;
			while (set.Contains(index))
			{
				index = (index + 1) % pool.Count;
				if (index == first) 
				{
					set.Clear();
				}
			};
			set.Add(index);

			return new SequencePair<T>(pool[index], count++);
		}
	}

	/// <summary>
	/// Returns last week's thresholds while its reward is unclaimed, and a five-element zero array
	/// otherwise.
	/// </summary>
	public int[] GetPreviousWeekPointThresholds()
	{
		int previous = GuildManager.WeekBucket(1);
		if (highwaterWeekNumber < previous)
		{
			return GetPointThresholds(previous);
		}

		return new int[5];
	}

	/// <summary>
	/// Counts how many leading thresholds the week's trophies reach and offers three rewards per
	/// reached tier; for example, thresholds 10, 20, 30, 40, 50 and 25 trophies give 6. The
	/// generator is seeded from the player id and week, so the list is rebuilt the same way on each
	/// call.
	/// </summary>
	public List<SequencePair<ProtoGuildEventReward>> GetPossibleRewards(int weekNumber)
	{
		List<SequencePair<ProtoGuildEventReward>> rewards = new List<SequencePair<ProtoGuildEventReward>>(0);
		int trophies = GuildManager.CurrentGuild.Trophies.GetOrDefault(weekNumber.ToString(), 0);
		int[] thresholds = GetPointThresholds(weekNumber);
		int i = 0;
		while (i < thresholds.Length && thresholds[i] <= trophies)
		{
			++i;
		}

		int count = 3 * i;
		var gen = new SequenceGenerator<ProtoGuildEventReward>(weekNumber, (int)(SVGameManager.PlayerID % int.MaxValue));
		while (rewards.Count < count)
		{
			rewards.Add(gen.Generate());
		}

		// Each letter rerolls one slot with the next draw, 'A' for index 0 and 'C' for index 2. A
		// repeated letter rerolls that slot again, and out-of-range letters are ignored.
		foreach (char c in rewardActions)
		{
			int code = System.Convert.ToByte(c) - System.Convert.ToByte('A');
			if (code < 0 || code >= rewards.Count)
			{
				continue;
			}

			rewards[code] = gen.Generate();
		}
		return rewards;
	}

	/// <summary>
	/// Ids in the rebuilt list are draw indexes, unique within one call. Every slot whose id is not
	/// kept gets its letter appended; for example, six rewards keeping ids 0 and 2 with no prior
	/// rerolls append "BDEF", and those slots are rerolled on the next build.
	/// </summary>
	public void KeepRewards(int weekNumber, IEnumerable<SequencePair<ProtoGuildEventReward>> keep)
	{
		HashSet<int> kept = new HashSet<int>();
		foreach (SequencePair<ProtoGuildEventReward> p in keep)
		{
			kept.Add(p.id);
		}
		List<SequencePair<ProtoGuildEventReward>> rewards = GetPossibleRewards(weekNumber);
		for (int i = 0; i < rewards.Count; ++i)
		{
			if (kept.Contains(rewards[i].id))
			{
				continue;
			}

			rewardActions += System.Convert.ToChar(i + System.Convert.ToByte('A'));
		}
	}

	public void RestartRewards()
	{
		rewardActions = string.Empty;
	}

	/// <summary>
	/// One board slot: it spawns for the cooldown, becomes Idle, is started to Active, and ends
	/// Expired or Complete. timestamp holds when the current timed phase began.
	/// </summary>
	public class GuildEventTask
	{
		public int weekNumber;
		public int sort;
		public long timestamp;
		public string owner = string.Empty;
		public SequencePair<ProtoGuildEventTask> data;
		public State state;

		public GuildEventTask(int weekNumber, int sort, long timestamp, SequencePair<ProtoGuildEventTask> gtp)
		{
			this.weekNumber = weekNumber;
			this.sort = sort;
			this.data = gtp;
			this.timestamp = timestamp;
			this.state = State.Spawning;
		}

		/// <summary>
		/// Returns true only on a transition, which tells UpdateTasks to drop the task from the
		/// timer list.
		/// </summary>
		public bool Update(long currentTime)
		{
			switch (state)
			{
			case State.Active:
				{
					if (Duration(currentTime) <= 0)
					{
						state = State.Expired;
						return true;
					}
					break;
				}
			case State.Spawning:
				{
					if (Duration(currentTime) <= 0)
					{
						state = State.Idle;
						return true;
					}
					break;
				}
			}
			return false;
		}

		/// <summary>
		/// Seconds left in the current timed phase, never negative; for example, spawn timestamp
		/// 1000, cooldown 300 and time 1200 give 100. Untimed states give 0.
		/// </summary>
		public int Duration(long currentTime)
		{
			switch (state)
			{
			case State.Active:
				return Mathf.Max(0, (int)(timestamp + data.protoData.durationSeconds - currentTime));
			case State.Spawning:
				int spawnTime = GuildEventTaskCooldown();
				return Mathf.Max(0, (int)(timestamp + spawnTime - currentTime));
			default:
				return 0;
			}
		}

		public enum State
		{
			Spawning,
			Idle,
			Active,
			Expired,
			Complete,
		}
	}

	/// <summary>
	/// One parsed log entry: owner is the member whose record held it, and timestamp is its key.
	/// </summary>
	class TaskAction
	{
		public string taskId;
		public string taskProtoId;
		public string action;
		public string owner;
		public long timestamp;
	}
}
