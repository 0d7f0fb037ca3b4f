/*
 * Keeps this player's social visiting state: taps on friends' buildings and their cooldown, the
 * visitor train timer and counts, recent visitors and visits, followers and the players followed.
 * All of it is saved and restored through the user blob. While the player is visiting someone,
 * taps, visits and follows are held in memory queues and sent as "i*" transactions to the player's
 * own blob through FriendAppendBlobManager. ProcessFriendRequest ignores everything during visit
 * mode, so those transactions only take effect once visit mode is off, where they run through the
 * same methods that apply actions directly. A coroutine ticks once per second to expire the tap
 * cooldown and to move the train in or out, and static events tell other components what changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wellezo.Core.UnityUtil;
using Wellezo.Dravalin.GuildsV2;

/// <summary>
/// A single instance comes from SVSingleton. Awake registers it with the game manager so that
/// GetBlobDataToSave and RestoreFromBlobData run as part of the user blob.
/// </summary>
sealed public class NeighborVisitManager : MonoBehaviour, IUserBlobCallbacksBase, IUserBlobCallbacks2
{
	public static event System.Action<string> OnVisitFriend;
	/// <summary>
	/// Listeners receive the unix time at which the next train may arrive.
	/// </summary>
	public static event System.Action<long> OnTrainDepart;
	public static event System.Action OnTrainArrive;
	public static event System.Action OnResetVisitActions;
	public static event System.Action OnGuildInfoArrived;
	public static event System.Action OnVisitorsChanged;

	private const string UNLOCK_TRAIN_FLAG = "HUD_Social";

	public const string VisitActionAlertCategory = "VisitActions";
	public const string FollowerAlertCategory = "Followers";

	/// <summary>
	/// Zero means no cooldown is running. Once the current unix time passes this value, the
	/// coroutine calls ResetVisitActions.
	/// </summary>
	private long _visitActionTime = 0; // timer to tracK when can invite friend again
	/// <summary>
	/// Unix time after which the train is shown. Zero means it was never set, and the coroutine
	/// then calls CallForTrain so the first train comes at once.
	/// </summary>
	private long _visitTrainTime = 0; // timer to track when can call another train

	/// <summary>
	/// Largest numTrainVisitors passed to ResetVisitTrain.
	/// </summary>
	private int _maxTrainVisitors = 0;
	/// <summary>
	/// Running sum of numTrainVisitors over departed trains. GetTotalVisitors adds the visitors
	/// still waiting in _recentVisitors to it.
	/// </summary>
	private int _totalTrainVisitors = 0;

	/// <summary>
	/// Full follower count. It can be larger than _recentFollowers, which is capped, and
	/// UpdateNumFollowers keeps the two consistent.
	/// </summary>
	private int _numFollowers = 0;

	/// <summary>
	/// Taps that have been applied. Taps made while visiting go to _queuedVisitTaps instead. Both
	/// lists count toward the per-friend and per-action limits.
	/// </summary>
	private List<VisitTap> _visitTaps = new List<VisitTap>();
	/// <summary>
	/// Ids visited in the current visit session. OnVisitModeChanging clears it on the way home so
	/// that replayed iVisit transactions are not rejected as duplicates by AddRecentVisit.
	/// </summary>
	private List<string> _queuedVisits = new List<string>();
	private List<VisitTap> _queuedVisitTaps = new List<VisitTap>();
	/// <summary>
	/// Costs added by QueueItemSpend and summed by GetSpentItems. They are cleared only when visit
	/// mode is being left.
	/// </summary>
	private List<ProtoItemAmount> _queuedItemSpend = new List<ProtoItemAmount>(0);

	/// <summary>
	/// Players who visited this player. New entries are dropped once the list is full, and
	/// ResetVisitTrain empties it.
	/// </summary>
	private List<string> _recentVisitors = new List<string>();
	/// <summary>
	/// Players this player visited. The oldest entry is evicted at the cap, and ResetVisitTrain
	/// also empties it.
	/// </summary>
	private List<string> _recentVisits = new List<string>();
	private List<string> _recentFollowers = new List<string>();
	private List<string> _following = new List<string>();

	/// <summary>
	/// Filled once, from the first restore. Later restores leave it as it is.
	/// </summary>
	private List<string> _backupFollowing = null; // Used to restore initial following list

	/// <summary>
	/// Guild of the player being visited. It stays null until the server replies and is cleared
	/// whenever the mode changes.
	/// </summary>
	public GuildInfo VisitModeGuildInfo;

	public static NeighborVisitManager Instance
	{
		get { return SVSingleton<NeighborVisitManager>.Get(); }
	}

	/// <summary>
	/// These settings are read from SVProtoDatabase and cast to int on every access, so edits to
	/// the data apply without caching.
	/// </summary>
	public static int VisitActionCoinsDrop
	{
		get { return (int)SVProtoDatabase.GetSetting("VisitActionCoinsDrop"); }
	}

	public static int VisitActionGoodsDrop
	{
		get { return (int)SVProtoDatabase.GetSetting("VisitActionGoodsDrop"); }
	}

	public static int VisitActionHeartsDrop
	{
		get { return (int)SVProtoDatabase.GetSetting("VisitActionHeartsDrop"); }
	}

	private static int VisitActionCooldown
	{
		get { return (int)SVProtoDatabase.GetSetting("VisitActionCooldown"); }
	}

	private static int VisitMaxRecentFollowers
	{
		get { return (int)SVProtoDatabase.GetSetting("VisitMaxRecentFollowers"); }
	}

	private static int VisitTrainCooldown
	{
		get { return (int)SVProtoDatabase.GetSetting("VisitTrainCooldown"); }
	}

	public static int VisitMaxRecentVisitors
	{
		get { return (int)SVProtoDatabase.GetSetting("VisitMaxRecentVisitors"); }
	}

	/// <summary>
	/// Gates DebugLog. When it is on, messages are written at error level.
	/// </summary>
	private static bool _debugEnabled = false;

	private static int VisitMaxVisitTaps
	{
		get { return (int)SVProtoDatabase.GetSetting("VisitMaxVisitTaps"); }
	}

	/// <summary>
	/// One tap on a friend's building together with the item it granted. It is saved with the short
	/// keys pid, bld, i and a.
	/// </summary>
	private class VisitTap
	{
		public string friendPlayerId;
		public string buildingId;
		public ProtoItemAmount itemAmount;

		public VisitTap() { }

		public VisitTap(string friendPlayerId, string buildingId, ProtoItemAmount itemAmount)
		{
			this.friendPlayerId = friendPlayerId;
			this.buildingId = buildingId;
			this.itemAmount = itemAmount;
		}

		public BlobSaveDictionary Serialize()
		{
			var dictionary = new BlobSaveDictionary();
			dictionary.Add("pid", friendPlayerId);
			dictionary.Add("bld", buildingId);
			dictionary.Add("i", itemAmount.item);
			dictionary.Add("a", itemAmount.amount);
			return dictionary;
		}

		/// <summary>
		/// A missing key keeps the current field value. itemAmount is always replaced by a new
		/// object before its fields are read.
		/// </summary>
		public void Deserialize(Dictionary<string, object> source)
		{
			friendPlayerId = source.GetOrDefaultString("pid", friendPlayerId);
			buildingId = source.GetOrDefaultString("bld", buildingId);
			itemAmount = new ProtoItemAmount();
			itemAmount.item = source.GetOrDefaultString("i", itemAmount.item);
			itemAmount.amount = source.GetOrDefaultInt32("a", itemAmount.amount);
		}
	}

	/// <summary>
	/// Each Raise helper checks for subscribers first, because invoking an event that has none
	/// would throw.
	/// </summary>
	public static void RaiseVisitFriend(string playerId)
	{
		if (OnVisitFriend != null)
		{
			OnVisitFriend(playerId);
		}
	}

	static private void RaiseTrainDepart(long returnTime)
	{
		if (OnTrainDepart != null)
		{
			OnTrainDepart(returnTime);
		}
	}

	static private void RaiseTrainArrive()
	{
		if (OnTrainArrive != null)
		{
			OnTrainArrive();
		}
	}

	static private void RaiseResetVisitActions()
	{
		if (OnResetVisitActions != null)
		{
			OnResetVisitActions();
		}
	}

	static private void RaiseGuildInfoArrived()
	{
		if (OnGuildInfoArrived != null)
		{
			OnGuildInfoArrived();
		}
	}

	public static void RaiseVisitorsChanged()
	{
		if (OnVisitorsChanged != null)
		{
			OnVisitorsChanged();
		}
	}

	/// <summary>
	/// Every subscription made here is removed again in OnDestroy, except
	/// LoadAddedEntitiesComplete, which OnGameDidLoad also removes after its first call.
	/// </summary>
	public void Awake()
	{
		SVGameManager.Instance.RegisterComponentForUserBlob(this);

		SVEntityChunkManager.LoadAddedEntitiesComplete += OnGameDidLoad;

		FriendAppendBlobManager.ProcessFriendRequest += ProcessFriendRequest;

		SVVisitModeManager.VisitModeChanged += OnVisitModeChanged;
		SVVisitModeManager.VisitModeChanging += OnVisitModeChanging;

		GuildRequestsManager.GetInterestingPlayers += OnGetInterestingPlayers;
	}

	/// <summary>
	/// Leaving visit mode drops the queues. The queued visits and taps were already sent as
	/// transactions, and if they stayed here the replay would count them twice toward limits or
	/// reject them as duplicates.
	/// </summary>
	private void OnVisitModeChanging(bool visitMode)
	{
		if(!visitMode)
		{
			_queuedVisits.Clear();
			_queuedVisitTaps.Clear();
			_queuedItemSpend.Clear();
		}

		VisitModeGuildInfo = null;
	}

	/// <summary>
	/// Adds the visited player's id to the players whose guild requests are wanted, but only while
	/// visiting.
	/// </summary>
	private void OnGetInterestingPlayers(Action<string> callback)
	{
		if (SVVisitModeManager.VisitMode && !string.IsNullOrEmpty(SVVisitModeManager.VisitModePlayerId))
		{
			callback(SVVisitModeManager.VisitModePlayerId);
		}
	}

	/// <summary>
	/// Only the switch into visit mode does work here. It refreshes guild requests, fetches the
	/// host's guild asynchronously, pushes VisitState and records the visit.
	/// </summary>
	private void OnVisitModeChanged(bool visitMode)
	{
		if (visitMode)
		{
			// as soon as we enter visit mode we should request the new guild request
			if (GuildRequestsManager.Instance != null)
			{
				GuildRequestsManager.Instance.UpdateNow();
			}

			//Reset our visit guild info
			VisitModeGuildInfo = null;

			//Get our fancy new guild info
			GuildInfo.GetInfoFromServerByPlayerId(SVVisitModeManager.VisitModePlayerId, (Result result, GuildInfo guildInfo) =>
			{
				// The reply can arrive after this component was destroyed. Unity's overloaded null
				// check catches that case, so the callback stops.
				if (this == null)
				{
					return;
				}

				bool success = result == Result.Success;

				if (!success || guildInfo == null)
				{
					return;
				}

				//Save the guild info and broadcast
				VisitModeGuildInfo = guildInfo;
				RaiseGuildInfoArrived();
			});

			SVGameStateManager.Instance.PushGameState(VisitState.Instance);

			// AddRecentVisit returns true only for an id not yet recorded or queued, so the
			// friend's blob gets one AddVisit per visited player.
			if(Instance.AddRecentVisit(SVVisitModeManager.VisitModePlayerId))
			{
				var fabm = FriendAppendBlobManager.Instance;
				if(fabm != null)
					fabm.AddVisit(SVVisitModeManager.VisitModePlayerId, SVGameManager.PlayerIDString);
			}
		}
	}

	private void Start()
	{
		StartCoroutine(CheckVisitTimers());
	}

	/// <summary>
	/// Runs for the component's lifetime, started from Start.
	/// </summary>
	private IEnumerator CheckVisitTimers()
	{
		while (true)
		{
			yield return new WaitForSeconds(1);

			// check visit timer for rest of actions
			if (_visitActionTime != 0 && _visitActionTime < SVTime.CurrentUnix())
			{
				ResetVisitActions();
			}

			// Don't allow trains during visit
			if (SVVisitModeManager.VisitMode)
			{
				continue;
			}

			// check train visit timer
			bool showVisitTrain = false;
			// Until the unlock flag is set, showVisitTrain stays false, so a train already in gets
			// sent out.
			if (FlagsHelper.IsFlagSet(UNLOCK_TRAIN_FLAG))
			{
				if(_visitTrainTime == 0)
				{
					CallForTrain();
				}
				// The train stays in while the cooldown has passed or while visitors are waiting.
				// For example, after ResetVisitTrain at time T with a cooldown of 3600, it is
				// hidden until T+3600 unless a visitor is added first.
				if (_visitTrainTime <= SVTime.CurrentUnix() || _recentVisitors.Count > 0)
				{
					showVisitTrain = true;
				}
			}

			// update train visibility
			if (VisitorTrainStation.Instance != null && showVisitTrain != VisitorTrainStation.Instance.IsTrainIn())
			{
				if (showVisitTrain)
				{
					VisitorTrainStation.Instance.TrainIn();
					RaiseTrainArrive();
				}
				else
				{
					VisitorTrainStation.Instance.TrainOut();
				}
			}
		}
	}

	public void VisitFriend(Friend friend)
	{
		SVVisitModeManager.Instance.ChangeVisitMode(friend);
	}

	/// <summary>
	/// Does nothing outside visit mode or when no game state manager exists.
	/// </summary>
	public void ReturnHome()
	{
		if (SVVisitModeManager.VisitMode && SVGameStateManager.Instance != null)
		{
			// don't allow if store reward dialog is open, because closing the reward dialog
			// when in visit mode opens the shop (since reward dialog is opened from shop)
			if(SVUIManager.Instance != null && SVUIManager.Instance.GetOpenDialog("VisitorRewardsDialog") != null)
			{
				return;
			}

			SVVisitModeManager.Instance.ChangeVisitMode(null);
		}
	}
	
	public long GetVisitTrainTime()
	{
		return _visitTrainTime;
	}

	public int GetVisitTrainCooldown()
	{
		return VisitTrainCooldown;
	}

	public static void DebugLog(string msg)
	{
		if (_debugEnabled)
		{
			Debug.LogError(msg);
		}
	}

	/// <summary>
	/// Unsubscribes itself so that it runs once, then builds the tap alerts after entities have
	/// loaded.
	/// </summary>
	private void OnGameDidLoad()
	{
		// clean up listeners
		SVEntityChunkManager.LoadAddedEntitiesComplete -= OnGameDidLoad;

		UpdateVisitActionAlerts();
	}

	private void OnDestroy()
	{
		// clean up listeners
		SVEntityChunkManager.LoadAddedEntitiesComplete -= OnGameDidLoad;

		FriendAppendBlobManager.ProcessFriendRequest -= ProcessFriendRequest;
		SVVisitModeManager.VisitModeChanged -= OnVisitModeChanged;
		SVVisitModeManager.VisitModeChanging -= OnVisitModeChanging;

		GuildRequestsManager.GetInterestingPlayers -= OnGetInterestingPlayers;
	}

	/// <summary>
	/// Setting the time to now makes the train eligible on the next coroutine tick.
	/// </summary>
	public void CallForTrain()
	{
		_visitTrainTime = SVTime.CurrentUnix();

		SVGameManager.RequestSaveUserBlob();
	}

	/// <summary>
	/// Records the departing train's visitor count, starts the cooldown and empties the visitor and
	/// visit lists. For example, with numTrainVisitors 4 and a previous max of 3, the max becomes 4
	/// and the total grows by 4. Since the list is cleared, GetTotalVisitors keeps only what was
	/// passed in.
	/// </summary>
	public void ResetVisitTrain(int numTrainVisitors = 0)
	{
		if (numTrainVisitors > 0)
		{
			_totalTrainVisitors += numTrainVisitors;

			if (numTrainVisitors > _maxTrainVisitors)
			{
				_maxTrainVisitors = numTrainVisitors;
			}
		}

		// start timer for next train
		_visitTrainTime = SVTime.CurrentUnix() + VisitTrainCooldown;

		// clear visitors
		_recentVisitors.Clear();
		_recentVisits.Clear();

		SVGameManager.RequestSaveUserBlob();

		RaiseVisitorsChanged();

		if (VisitorTrainStation.Instance != null && VisitorTrainStation.Instance.IsTrainIn())
		{
			VisitorTrainStation.Instance.TrainOut();
		}

		RaiseTrainDepart(_visitTrainTime);
	}

	/// <summary>
	/// Falls back to 3 when there is no train station.
	/// </summary>
	public int GetMaxVisitActions()
	{
		int maxVisitActions = 3;

		if (VisitorTrainStation.Instance != null)
		{
			maxVisitActions = VisitorTrainStation.Instance.GetMaxVisitActions();
		}

		return maxVisitActions;
	}

	/// <summary>
	/// Uses drop tables whose ids are "TrainStation_Visits_" followed by an integer threshold; ids
	/// with any other suffix are skipped. It returns an empty list while visiting or when no such
	/// table exists, and a single table is simply rolled.
	/// </summary>
	public List<ProtoItemAmount> GetHostRewards(int numVisits)
	{
		List<ProtoItemAmount> rewards = new List<ProtoItemAmount>();

		if (SVVisitModeManager.VisitMode)
		{
			Debug.LogError("Host rewards are not allowed during visit");
			return rewards;
		}

		List<KeyValuePair<int, ProtoDropTable>> visitsDrops = new List<KeyValuePair<int, ProtoDropTable>>();

		foreach (ProtoDropTable drops in SVProtoDatabase.GetDataByType<ProtoDropTable>(true).Values)
		{
			if (drops.id.StartsWith("TrainStation_Visits_"))
			{
				string str = drops.id.Substring("TrainStation_Visits_".Length);

				int value = 0;
				if (int.TryParse(str, out value))
				{
					visitsDrops.Add(new KeyValuePair<int, ProtoDropTable>(value, drops));
				}
			}
		}

		if (visitsDrops.Count == 0)
		{
			return rewards;
		}
		else if (visitsDrops.Count == 1)
		{
			var drops = visitsDrops[0];
			DropTableExtensions.RollForItems(drops.Value, this.gameObject, ref rewards);
			return rewards;
		}

		// Sorted by threshold, so the search below finds the first threshold at or above
		// numVisits.
		visitsDrops.Sort((KeyValuePair<int, ProtoDropTable> a, KeyValuePair<int, ProtoDropTable> b) =>
		{
			return a.Key.CompareTo(b.Key);
		});

		// Stays at the last index when numVisits is above every threshold. The lerp is then
		// clamped to 1, which gives the top table's amounts.
		int endNdx = visitsDrops.Count - 1;

		for (int ndx = 0; ndx < visitsDrops.Count; ndx++)
		{
			int num = visitsDrops[ndx].Key;
			if (numVisits <= num)
			{
				endNdx = ndx;
				break;
			}
		}

		// When numVisits is at or below the smallest threshold, only that table is rolled.
		if (endNdx == 0)
		{
			var drops = visitsDrops[endNdx];
			DropTableExtensions.RollForItems(drops.Value, this.gameObject, ref rewards);
		}
		else
		{
			// Rolls the lower table, then moves each amount toward the upper table's roll. With
			// thresholds 5 and 10 and numVisits 7, lerp is 0.4, so 100 coins against 200 becomes
			// 140.
			var beginDrops = visitsDrops[endNdx-1];
			var endDrops = visitsDrops[endNdx];

			DropTableExtensions.RollForItems(beginDrops.Value, this.gameObject, ref rewards);

			// Equal thresholds would divide by zero, so in that case the lower roll is kept as it
			// is.
			if (endDrops.Key > beginDrops.Key)
			{
				float lerp = Mathf.Clamp01((float)(numVisits - beginDrops.Key) / (float)(endDrops.Key - beginDrops.Key));

				List<ProtoItemAmount> rewards2 = new List<ProtoItemAmount>();
				DropTableExtensions.RollForItems(endDrops.Value, this.gameObject, ref rewards2);

				// Only items in the lower roll are adjusted, and items found only in the upper
				// roll are not added. Changing rew.amount through the foreach variable compiles
				// only because ProtoItemAmount is a reference type, so the entries in rewards
				// change.
				foreach(var rew in rewards)
				{
					foreach (var rew2 in rewards2)
					{
						if (rew.item == rew2.item)
						{
							int amount = Mathf.RoundToInt(Mathf.Lerp((float)rew.amount, (float)rew2.amount, lerp));
							rew.amount = amount;
							break;
						}
					}
				}
			}
		}

		return rewards;
	}

	/// <summary>
	/// Counts both applied and queued taps.
	/// </summary>
	public bool HasVisitActionOccurred(string friendPlayerId)
	{
		return (GetVisitTaps(friendPlayerId).Count > 0);
	}

	/// <summary>
	/// A friend who has already been tapped uses their own tap allowance. A friend not yet tapped
	/// needs a free action slot. With 3 actions used on three friends, a fourth friend is refused,
	/// while the first three can still be tapped up to VisitMaxVisitTaps.
	/// </summary>
	public bool AreVisitTapsAllowed(string friendPlayerId)
	{
		if (HasVisitActionOccurred(friendPlayerId))
		{
			if (GetNumVisitTapsRemaining(friendPlayerId) > 0)
			{
				return true;
			}
		}
		else if (GetNumVisitActionsRemaining() > 0)
		{
			return true;
		}

		// no visit rewards left
		return false;
	}

	/// <summary>
	/// Clamped at 0, so it stays correct even if more taps were recorded than the current setting
	/// allows.
	/// </summary>
	public int GetNumVisitTapsRemaining(string friendPlayerId)
	{
		int numVisitTaps = GetVisitTaps(friendPlayerId).Count;
		if (numVisitTaps >= VisitMaxVisitTaps)
		{
			return 0;
		}

		return VisitMaxVisitTaps - numVisitTaps;
	}

	/// <summary>
	/// True if a new friend could be tapped, or if any friend already tapped still has taps left.
	/// </summary>
	public bool AnyVisitTapsRemaining()
	{
		if (GetNumVisitActionsRemaining() > 0)
		{
			return true;
		}

		HashSet<String> activeVisits = new HashSet<String>();
		foreach (VisitTap visitTap in _visitTaps)
		{
			activeVisits.Add(visitTap.friendPlayerId);
		}

		foreach(VisitTap queuedVisitTap in _queuedVisitTaps)
		{
			activeVisits.Add(queuedVisitTap.friendPlayerId);
		}
		
		foreach (String visitTapId in activeVisits)
		{
			if (GetNumVisitTapsRemaining(visitTapId) > 0)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Each distinct friend with a tap uses one action, however many taps they received. With a max
	/// of 3 and taps on friends A (twice) and B, 1 action remains.
	/// </summary>
	public int GetNumVisitActionsRemaining()
	{
		//First we get all the visits with active tap
		HashSet<String> activeVisits = new HashSet<String>();
		foreach (VisitTap visitTap in _visitTaps)
		{
			activeVisits.Add(visitTap.friendPlayerId);
		}
		foreach (VisitTap queuedVisitTap in _queuedVisitTaps)
		{
			activeVisits.Add(queuedVisitTap.friendPlayerId);
		}

		int visitsWithActiveTaps = activeVisits.Count;
		//We have as many actions as active ones
		int actionsAvailable = visitsWithActiveTaps;

		//Now we are adding the total number of visits to act on. This is bounded by the train capacity (max visits)
		int maxVisitActionsLeft = GetMaxVisitActions();
		if (actionsAvailable >= maxVisitActionsLeft)
		{
			return 0;
		}

		return maxVisitActionsLeft - actionsAvailable;
	}

	/// <summary>
	/// Rebuilds the alerts from scratch, one per remaining action, with ids VisitActions1 through
	/// VisitActionsN.
	/// </summary>
	public void UpdateVisitActionAlerts()
	{
		SVAlertManager.RemoveAlertByCategory(VisitActionAlertCategory);
		int visitActionsToShow = GetNumVisitActionsRemaining();
		for (int i = 1; i <= visitActionsToShow; i++)
		{
			SVAlertManager.AddAlert(VisitActionAlertCategory + i.ToStringInvariant(), VisitActionAlertCategory);
		}
	}

	/// <summary>
	/// Returns a new list, applied taps first and then queued ones.
	/// </summary>
	private List<VisitTap> GetVisitTaps(string friendPlayerId)
	{
		List<VisitTap> visitTaps = new List<VisitTap>();
		foreach (VisitTap visitTap in _visitTaps)
		{
			if (visitTap.friendPlayerId == friendPlayerId)
			{
				visitTaps.Add(visitTap);
			}
		}

		foreach (VisitTap visitTap in _queuedVisitTaps)
		{
			if (visitTap.friendPlayerId == friendPlayerId)
			{
				visitTaps.Add(visitTap);
			}
		}

		return visitTaps;
	}

	/// <summary>
	/// A null or empty building id always gives false.
	/// </summary>
	public bool HasTappedBuilding(string friendPlayerId, string buildingId)
	{
		if (!string.IsNullOrEmpty(buildingId))
		{
			foreach (VisitTap visitTap in _visitTaps)
			{
				if (visitTap.friendPlayerId == friendPlayerId && visitTap.buildingId == buildingId)
				{
					return true;
				}
			}

			foreach (VisitTap visitTap in _queuedVisitTaps)
			{
				if (visitTap.friendPlayerId == friendPlayerId && visitTap.buildingId == buildingId)
				{
					return true;
				}
			}
		}

		return false;
	}

	public long GetVisitActionTime()
	{
		return _visitActionTime;
	}

	/// <summary>
	/// Later taps do not extend the cooldown, so it runs from the first tap. forceReset restarts it
	/// from now.
	/// </summary>
	public void StartVisitActionTimer(bool forceReset = false)
	{
		if (_visitActionTime == 0 || forceReset) // only start timer for first action
		{
			_visitActionTime = SVTime.CurrentUnix() + VisitActionCooldown;
			SVGameManager.RequestSaveUserBlob();
		}
	}

	/// <summary>
	/// Clears applied and queued taps and queued visits. It leaves _queuedItemSpend and the recent
	/// visit lists alone.
	/// </summary>
	public void ResetVisitActions()
	{
		_visitActionTime = 0;

		// prune any old visits
		_visitTaps.Clear();

		// prune any queued visits
		_queuedVisitTaps.Clear();
		_queuedVisits.Clear();

		SVGameManager.RequestSaveUserBlob();

		UpdateVisitActionAlerts();

		RaiseResetVisitActions();
	}

	public bool IsFollowing(string friendPlayerId)
	{
		return _following.Contains(friendPlayerId);
	}

	/// <summary>
	/// Adds one for this player when they follow the friend and the friend is someone else. A
	/// reported 10 therefore becomes 11.
	/// </summary>
	public int GetFriendNumFollowers(Friend friend)
	{
		int numFollowers = friend.NumFollowers;

		if (friend != null && !string.IsNullOrEmpty(friend.PlayerID) && friend.PlayerID != SVGameManager.PlayerIDString && IsFollowing(friend.PlayerID))
		{
			numFollowers += 1;
		}

		return numFollowers;
	}

    /// <summary>
    /// Repeated calls for an id already followed do nothing. With no FriendAppendBlobManager
    /// instance, nothing changes, not even the local list. While visiting, an iFollow transaction
    /// is also sent to the player's own blob.
    /// </summary>
    public void FollowFriend(string friendPlayerId, bool doTrack = false)
    {
		if (IsFollowing(friendPlayerId))
		{
			return; // already following
		}

		var fabm = FriendAppendBlobManager.Instance;
		if (fabm != null)
		{
			var request = new Dictionary<string, object>
			{
				{ "action", "followFrom" },
				{ "playerId", SVGameManager.PlayerIDString }
			};

			fabm.AddTransaction(friendPlayerId, "socialManager", request);

			if(SVVisitModeManager.VisitMode)
			{
				request = new Dictionary<string, object>
				{
					{ "action", "iFollow" },
					{ "playerId", friendPlayerId }
				};

				fabm.AddTransaction(SVGameManager.PlayerIDString, "socialManager", request);
			}

			_following.Add(friendPlayerId);

			SVGameManager.RequestSaveUserBlob();

			PushNotificationManager.Instance.StartedFollowing(friendPlayerId);

			if (VisitState.Instance != null)
			{
				VisitState.Instance.UpdateFollow();
			}

			if (doTrack) 
			{
				StatManager.Instance.TrackSocial(1,"follow",friendPlayerId,null,null,null,null,null,null);
			}
		}
    }

	/// <summary>
	/// Mirrors FollowFriend with unfollowFrom and iUnfollow, under the same early returns.
	/// </summary>
	public void UnfollowFriend(string friendPlayerId, bool doTrack = false)
    {

		if (!IsFollowing(friendPlayerId))
		{
			return; // not currently following
		}

		var fabm = FriendAppendBlobManager.Instance;
		if (fabm != null)
		{
			var request = new Dictionary<string, object>
			{
				{ "action", "unfollowFrom" },
				{ "playerId", SVGameManager.PlayerIDString }
			};

			fabm.AddTransaction(friendPlayerId, "socialManager", request);

			if(SVVisitModeManager.VisitMode)
			{
				request = new Dictionary<string, object>
				{
					{ "action", "iUnfollow" },
					{ "playerId", friendPlayerId }
				};

				fabm.AddTransaction(SVGameManager.PlayerIDString, "socialManager", request);
			}

			_following.Remove(friendPlayerId);

			SVGameManager.RequestSaveUserBlob();

			if (VisitState.Instance != null)
			{
				VisitState.Instance.UpdateFollow();
			}

			if (doTrack) {
				StatManager.Instance.TrackSocial(1,"unfollow",friendPlayerId,null,null,null,null,null,null);
			}
		}
    }

	/// <summary>
	/// Returns the internal list itself, so a caller that changes it changes this manager's state.
	/// </summary>
	public List<string> GetFollowing()
	{
		return _following;
	}

	/// <summary>
	/// After applying the change, the count is pulled back to the list size when it falls below it.
	/// It is also pulled back when it is above the size while the list is not yet full. With a cap
	/// of 20 and 5 listed, a count of 6 becomes 5. With 20 listed, a count of 57 is kept.
	/// </summary>
	private void UpdateNumFollowers(int change)
	{
		_numFollowers += change;
		if (_numFollowers < _recentFollowers.Count || (_numFollowers > _recentFollowers.Count && _recentFollowers.Count < VisitMaxRecentFollowers))
		{
			_numFollowers = _recentFollowers.Count;
		}
	}

	/// <summary>
	/// A new follower evicts the oldest at the cap. Their alert is added only while fewer than the
	/// cap exist. The count is bumped even for an id already listed, and UpdateNumFollowers
	/// corrects that only when the list is not full.
	/// </summary>
	public void FollowFromFriend(string playerId)
	{
		if (playerId == SVGameManager.PlayerIDString)
		{
			return;
		}

		if (_recentFollowers.IndexOf(playerId) == -1)
		{
			if (_recentFollowers.Count >= VisitMaxRecentFollowers)
			{
				_recentFollowers.RemoveAt(0);
			}
			_recentFollowers.Add(playerId);

			var alert_id = SocialManager.GetAlertId(playerId, FollowerAlertCategory);
			if (SVAlertManager.NumAlertsForCategory(FollowerAlertCategory) < VisitMaxRecentFollowers)
			{
				SVAlertManager.AddAlert(alert_id, FollowerAlertCategory);
			}
		}

		UpdateNumFollowers(1);

		SVGameManager.RequestSaveUserBlob();
	}

	/// <summary>
	/// The alert is removed only if it exists, and the count is lowered even for an id that was not
	/// listed.
	/// </summary>
	public void UnfollowFromFriend(string playerId)
	{
		if (_recentFollowers.IndexOf(playerId) != -1)
		{
			_recentFollowers.Remove(playerId);
		}

		UpdateNumFollowers(-1);

		var alert_id = SocialManager.GetAlertId(playerId, FollowerAlertCategory);
		if(SVAlertManager.AlertExistsForId(alert_id))
		{
			SVAlertManager.RemoveAlertById(alert_id);
		}

		SVGameManager.RequestSaveUserBlob();
	}

	public int GetTotalFollowers()
	{
		return _numFollowers;
	}

	public List<string> GetFollowers()
	{
		return _recentFollowers;
	}

	/// <summary>
	/// Checks only the capped recent list, not every follower.
	/// </summary>
	public bool HasFollower(string zid)
	{
		return _recentFollowers.Contains(zid);
	}

	public int GetMaxTrainVisitors()
	{
		return _maxTrainVisitors;
	}

	public int GetTotalVisitors()
	{
		return _totalTrainVisitors + _recentVisitors.Count;
	}

	public List<string> GetRecentVisitors()
	{
		return _recentVisitors;
	}

	/// <summary>
	/// Blocked players, duplicates and anyone arriving after the list is full are dropped. Unlike
	/// visits, no older entry is evicted.
	/// </summary>
	private void AddRecentVisitor(string playerId)
	{
		if (!SocialManager.Instance.IsBlocked(playerId) && _recentVisitors.IndexOf(playerId) == -1 && _recentVisitors.Count < VisitMaxRecentVisitors)
		{
			_recentVisitors.Add(playerId);

			SVGameManager.RequestSaveUserBlob();

			RaiseVisitorsChanged();
		}
	}

	/// <summary>
	/// Returns true when the id was newly queued or recorded, and false when it is already in
	/// either list. At home, the oldest visit is evicted once VisitMaxRecentVisitors is reached.
	/// </summary>
	private bool AddRecentVisit(string playerId)
	{
		if(!_recentVisits.Contains(playerId) && !_queuedVisits.Contains(playerId)) {
			// If in visit mode, hold on to the visit until after we process the friend, since
			// our blob will be updated with their info and won't be queried until then.
			if(SVVisitModeManager.VisitMode) {
				_queuedVisits.Add(playerId);

				var request = new Dictionary<string, object>
				{
					{ "action", "iVisit" },
					{ "playerId", playerId }
				};

				FriendAppendBlobManager.Instance.AddTransaction(SVGameManager.PlayerIDString, "socialManager", request);
			}
			else {
				if (_recentVisits.Count >= VisitMaxRecentVisitors)
				{
					_recentVisits.RemoveAt(0);
				}

				_recentVisits.Add(playerId);

				SVGameManager.RequestSaveUserBlob();
			}
			return true;
		}

		return false;
	}

	/// <summary>
	/// Refused silently when AreVisitTapsAllowed is false. While visiting, the tap is only queued
	/// and sent as iVisitTap, and no item is granted. The replay at home takes the else branch,
	/// which grants the item and records the tap.
	/// </summary>
	public void AddVisitTap(string friendPlayerId, string buildingId, ProtoItemAmount itemAmount)
	{
		if (AreVisitTapsAllowed(friendPlayerId))
		{
			var newVisit = new VisitTap(friendPlayerId, buildingId, itemAmount);
			if (SVVisitModeManager.VisitMode)
			{
				_queuedVisitTaps.Add(newVisit);

				var request = new Dictionary<string, object>
				{
					{ "action", "iVisitTap" },
					{ "playerId", friendPlayerId },
					{ "buildingId", buildingId },
					{ "item", itemAmount.item },
					{ "amount", itemAmount.amount }
				};

				FriendAppendBlobManager.Instance.AddTransaction(SVGameManager.PlayerIDString, "socialManager", request);
			}
			else
			{
				// A tap with no item or a non-positive amount is recorded but grants nothing.
				if (!string.IsNullOrEmpty(itemAmount.item) && itemAmount.amount > 0)
				{
					InventoryHelper.AddItem(itemAmount,"VisitTap");
					StatManager.Instance.TrackEconomy(itemAmount.amount, itemAmount.item, "inflow", "complete_visit", "visit", trackingFriendId: friendPlayerId);
				}

				_visitTaps.Add(newVisit);

				SVGameManager.RequestSaveUserBlob();
			}

			// Runs on both paths, so queued taps also update the alerts and start the cooldown.
			UpdateVisitActionAlerts();
			StartVisitActionTimer();
		}
	}

	#region Cost stuff
	/// <summary>
	/// Only costs queued here are counted by GetSpentItems, which sums the amounts for one item id.
	/// </summary>
	public void QueueItemSpend(ProtoItemAmount cost)
	{
		_queuedItemSpend.Add(cost);
	}

	public int GetSpentItems(string item)
	{
		int spentItemAmount = 0;
		foreach(var cost in _queuedItemSpend)
		{
			if(cost.item == item)
				spentItemAmount += cost.amount;
		}
		return spentItemAmount;
	}
	#endregion

	/// <summary>
	/// Applies socialManager transactions from the blob. Everything is skipped in visit mode, so
	/// own queued actions and incoming ones wait until the player is home.
	/// </summary>
	public void ProcessFriendRequest(FriendAppendBlobTransaction request)
	{
		// Ignore messages when in visit mode for now because we are still working on our blob data
		if(SVVisitModeManager.VisitMode)
		{
			return;
		}

		if (request.Type != "socialManager") // check if this is for socialmanager
		{
			return;
		}

		// The payload must be a JSON object. Each action needs both action and playerId, including
		// iFestivalTap.
		var payload = Json.Deserialize(request.Payload) as Dictionary<string, object>;
		if (payload == null)
		{
			Debug.LogError("Invalid payload w/ request. payload=" + request.Payload);
			return;
		}

		var action = payload.GetOrDefaultString("action");
		if (string.IsNullOrEmpty(action))
		{
			Debug.LogError("Invalid payload w/ request. Invalid action. payload=" + request.Payload);
			return;
		}

		var friendId = payload.GetOrDefaultString("playerId", string.Empty);
		if (string.IsNullOrEmpty(friendId))
		{
			Debug.LogError("Invalid payload w/ request. Invalid playerId. payload=" + request.Payload);
			return;
		}

		DebugLog("ProcessFriendRequest - action=" + action + ", friend=" + request.FromPlayerId + ", payload=" + request.Payload);

		// "i*" actions are queued by this player while visiting and may only come from this player's own queue
		bool isOwnAction = action == "iVisit" || action == "iVisitTap" || action == "iFollow" || action == "iUnfollow" || action == "iFestivalTap";
		if (isOwnAction && request.FromPlayerId != SVGameManager.PlayerIDString)
		{
			Debug.LogError("Ignoring action=" + action + " from player=" + request.FromPlayerId);
			return;
		}

		if (action == "iVisit")
		{
			AddRecentVisit(friendId);
		}
		else if (action == "iVisitTap")
		{
			var buildingId = payload.GetOrDefaultString("buildingId", string.Empty);
			var itemAmount = new ProtoItemAmount();
			itemAmount.item = payload.GetOrDefaultString("item", string.Empty);
			itemAmount.amount = payload.GetOrDefaultInt32("amount", 0);
			AddVisitTap(friendId, buildingId, itemAmount);
		}
		else if (action == "iFollow")
		{
			FollowFriend(friendId);
		}
		else if (action == "iUnfollow")
		{
			UnfollowFriend(friendId);
		}
		else if (action == "visitFrom")
		{
			AddRecentVisitor(friendId);
		}
		else if (action == "followFrom")
		{
			// Follows from blocked players are dropped, while unfollows are always applied.
			if (!SocialManager.Instance.IsBlocked(friendId))
			{
				FollowFromFriend(friendId);
			}
		}
		else if (action == "unfollowFrom")
		{
			UnfollowFromFriend(friendId);
		}
		else if (action == "iFestivalTap")
		{

			// The rewards are force-added. The cost is then clamped to what the player holds, so
			// with 5 needed and 3 held, only 3 are removed.
			var data = payload.GetDictionary("data");
			if (data != null)
			{
				var order = new FestivalOrder(null);
				order.Load(data);
				foreach(var reward in order.rewards)
				{
					InventoryHelper.ForceAddItem(reward, "FestivalOrderReward");
				}
				order.stack.amount = Mathf.Min(order.stack.amount, InventoryHelper.GetItemCount(order.stack.item));
				InventoryHelper.RemoveItem(order.stack, "FestivalOrderCosts");
				Festival.RaiseFestivalOrderDonated(order.stack, order.rewards);
			}
			else 
			{
				Debug.LogError("Mising festival tap payload");
			}
		}
		else
		{
			Debug.LogError("Unknown action=" + action);
		}
	}

	/// <summary>
	/// Only applied taps are saved, since the queues exist only in memory. The keys here must match
	/// those read in RestoreFromBlobData.
	/// </summary>
	public BlobSaveDictionary GetBlobDataToSave()
	{
		var save = new BlobSaveDictionary();
		save.Add("mtv", _maxTrainVisitors);
		save.Add("ttv", _totalTrainVisitors);
		save.Add("numFollowers", _numFollowers);
		save.Add("visitActionTime", _visitActionTime);
		save.Add("visitTrainTime", _visitTrainTime);
		save.Add("visits", new BlobSaveList(_recentVisits.GetEnumerator(), true));
		save.Add("visitors", new BlobSaveList(_recentVisitors.GetEnumerator(), true));
		save.Add("followers", new BlobSaveList(_recentFollowers.GetEnumerator(), true));
		save.Add("following", new BlobSaveList(_following.GetEnumerator(), true));
		var visitTaps = new BlobSaveList();
		foreach (var visitTap in _visitTaps)
		{
			visitTaps.Add(visitTap.Serialize());
		}
		save.Add("visitTaps", visitTaps);

		return save;
	}

	public void RestoreFromBlobData(Dictionary<string, object> membersAndValues)
	{
		// Don't restore data if we are in visit mode
		if(SVVisitModeManager.VisitMode)
		{
			return;
		}

		// A missing key restores as the reader's default.
		_maxTrainVisitors = membersAndValues.GetOrDefaultInt32("mtv");
		_totalTrainVisitors = membersAndValues.GetOrDefaultInt32("ttv");
		_numFollowers = membersAndValues.GetOrDefaultInt32("numFollowers");
		_visitActionTime = membersAndValues.GetOrDefaultInt64("visitActionTime");
		_visitTrainTime = membersAndValues.GetOrDefaultInt64("visitTrainTime");

		// The lists are cleared first so a restore replaces state rather than merging. Duplicate
		// ids in the saved lists are skipped.
		_recentVisits.Clear();
		_recentVisitors.Clear();
		_recentFollowers.Clear();
		_following.Clear();
		_visitTaps.Clear();

		var serializedVisits = membersAndValues.GetList<string>("visits");
		if (serializedVisits != null)
		{
			foreach (var visit in serializedVisits)
			{
				if (_recentVisits.IndexOf(visit) == -1)
				{
					_recentVisits.Add(visit);
				}
			}
		}
		var serializedVisitors = membersAndValues.GetList<string>("visitors");
		if (serializedVisitors != null)
		{
			foreach (var visitor in serializedVisitors)
			{
				if (_recentVisitors.IndexOf(visitor) == -1)
				{
					_recentVisitors.Add(visitor);
				}
			}
		}

		var serializedFollowers = membersAndValues.GetList<string>("followers");
		if (serializedFollowers != null)
		{
			foreach (var follower in serializedFollowers)
			{
				// An entry equal to this player's own id is skipped.
				if (follower == SVGameManager.PlayerIDString)
				{
					// prune any users who falsely follow themselves
				}
				else if (_recentFollowers.IndexOf(follower) == -1)
				{
					_recentFollowers.Add(follower);
				}
			}
		}

		var serializedFollowing = membersAndValues.GetList<string>("following");
		if (serializedFollowing != null)
		{
			foreach (var follow in serializedFollowing)
			{
				if (_following.IndexOf(follow) == -1)
				{
					_following.Add(follow);
				}
			}
		}

		// Only the first restore fills the backup.
		if (_backupFollowing == null)
		{
			_backupFollowing = _following.ToList<string>();
		}

		var serializedVisitTaps = membersAndValues.GetList<object>("visitTaps");
		if (serializedVisitTaps != null)
		{
			for (int i = 0; i < serializedVisitTaps.Count; ++i)
			{
				var visitTap = new VisitTap();
				visitTap.Deserialize(serializedVisitTaps[i] as Dictionary<string, object>);
				_visitTaps.Add(visitTap);
				// This starts a cooldown from now only when no action time was saved. Otherwise
				// the saved time stands.
				StartVisitActionTimer();
			}
		}

		// A change of zero just reconciles the restored count with the restored follower list.
		UpdateNumFollowers(0);

		RaiseVisitorsChanged();
	}
}
