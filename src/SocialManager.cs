using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;
using Wellezo.Core.UnityUtil;
using Wellezo.Dravalin;

/// <summary>
/// The local player's social side: other players' profiles as the social service has them (Friend, loaded on
/// demand and kept), friends from connected social networks (AppUserFriends), blocked players, and the local
/// player's own public summary, which it stores with the social service every "SocialSummarySeconds" (runtime
/// setting, 60 by default) so that others can read it. Its own state (first play time, blocked players,
/// networks, friends already seen) is kept per player in PlayerPrefs.
/// </summary>
public class SocialManager : MonoBehaviour
{
	public const string FriendsAlertCategory = "Friends";

	private const string PrefsKeyPrefix = "SocialManager.";

	private readonly Dictionary<string, Friend> _known = new Dictionary<string, Friend>();
	private readonly Dictionary<string, Friend> _appUserFriends = new Dictionary<string, Friend>();
	private readonly HashSet<string> _friendIds = new HashSet<string>();
	private Dictionary<string, object> _state;
	private string _statePlayerId;
	private float _nextSummaryUpload;

	/// <summary>
	/// Raised with a player id and whether that player is now blocked.
	/// </summary>
	public static event Action<string, bool> OnBlockPlayer;

	public static SocialManager Instance { get; private set; }

	private void Awake()
	{
		Instance = this;
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	private void Update()
	{
		if (Time.realtimeSinceStartup < _nextSummaryUpload || !FastConnectivityCheck() || SVVisitModeManager.VisitMode)
		{
			return;
		}
		_nextSummaryUpload = Time.realtimeSinceStartup + SVZRuntime.GetOrDefault("SocialSummarySeconds", 60);
		UploadSummary();
		RefreshAppUserFriends();
	}

	private void OnApplicationPause(bool paused)
	{
		if (paused && FastConnectivityCheck() && !SVVisitModeManager.VisitMode)
		{
			UploadSummary();
		}
	}

	#region Local state
	/// <summary>
	/// The local player's saved social state, loaded for the signed-in player.
	/// </summary>
	private Dictionary<string, object> State
	{
		get
		{
			string playerId = SVGameManager.PlayerIDString ?? string.Empty;
			if (_state == null || _statePlayerId != playerId)
			{
				_statePlayerId = playerId;
				_state = Json.Deserialize(PlayerPrefs.GetString(PrefsKeyPrefix + playerId, string.Empty)) as Dictionary<string, object>
					?? new Dictionary<string, object>();
				if (!_state.ContainsKey("first") && playerId.Length > 0)
				{
					_state["first"] = SVTime.CurrentUnix();
					SaveState();
				}
			}
			return _state;
		}
	}

	/// <summary>
	/// Kept only for a signed-in player.
	/// </summary>
	private void SaveState()
	{
		if (string.IsNullOrEmpty(_statePlayerId))
		{
			return;
		}
		PlayerPrefs.SetString(PrefsKeyPrefix + _statePlayerId, Json.Serialize(_state));
		PlayerPrefs.Save();
	}

	private List<string> StateList(string key)
	{
		return WellezoUtil.GetList<string>(State, key) ?? new List<string>();
	}

	private void SetStateList(string key, List<string> values)
	{
		State[key] = values.Cast<object>().ToList();
		SaveState();
	}
	#endregion

	#region The local player
	/// <summary>
	/// The local player's name on a connected social network; null when playing anonymously.
	/// </summary>
	public string PlayerName
	{
		get { return WellezoUtil.GetOrDefaultString(State, "name", null); }
	}

	public string AnonymousPlayerName
	{
		get { return MakeAnonymousName(PlayerName); }
	}

	/// <summary>
	/// When the local player first played, in unix seconds.
	/// </summary>
	public long FirstPlayedTimestamp
	{
		get { return WellezoUtil.GetOrDefaultInt64(State, "first", SVTime.CurrentUnix()); }
	}

	/// <summary>
	/// "Anna Maria Berg" becomes "Anna B."; a single name stays as it is; empty without a name.
	/// </summary>
	public static string MakeAnonymousName(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return string.Empty;
		}
		string[] parts = name.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length < 2)
		{
			return name.Trim();
		}
		return parts[0] + " " + parts[parts.Length - 1].Substring(0, 1) + ".";
	}

	/// <summary>
	/// The local player's public summary, as other players read it (Friend) and matchmaking filters by it.
	/// </summary>
	public Dictionary<string, object> GetBlobSummaryDataToSave()
	{
		SVLevelManager level = SVLevelManager.Instance;
		ProfileStats stats = ProfileStats.Instance;
		NeighborVisitManager visits = NeighborVisitManager.Instance;
		PlayerManager player = PlayerManager.Instance;
		return new Dictionary<string, object>
		{
			{ "name", PlayerName ?? string.Empty },
			{ "city", player != null ? player.CityName : string.Empty },
			{ "quote", player != null ? player.CityQuote ?? string.Empty : string.Empty },
			{ "gender", player != null ? player.PlayerGender ?? string.Empty : string.Empty },
			{ "pic", string.Empty },
			{ "first", FirstPlayedTimestamp },
			{ "XP", level != null ? InventoryHelper.GetItemCount(level.XpCurrencyName) : 0 },
			{ "lvl", level != null ? level.Level : 0 },
			{ "NumVisits", visits != null ? visits.GetTotalVisitors() : 0 },
			{ "NumFollowers", visits != null ? visits.GetTotalFollowers() : 0 },
			{ "lng", ZLocManager.Instance != null ? ZLocManager.Instance.Locale : ZLocManager.DefaultLocale },
			{ "pop", InventoryHelper.Population },
			{ "coin", stats != null ? stats.MostCoinsProducedInADay : 0 },
			{ "vst", visits != null ? visits.GetMaxTrainVisitors() : 0 },
			{ "frn", stats != null ? stats.MostFranchisesFunded : 0 },
			{ "nh", stats != null ? stats.NumHousesPlaced : 0 },
			{ "nb", stats != null ? stats.NumBusinessesPlaced : 0 },
			{ "nx", stats != null ? stats.NumExpansionsCompleted : 0 },
		};
	}

	/// <summary>
	/// Stores the local player's summary with the social service.
	/// </summary>
	public void UploadSummary()
	{
		SocialServer.PutProfile(SVGameManager.PlayerIDString, GetBlobSummaryDataToSave());
	}
	#endregion

	#region Other players
	/// <summary>
	/// Friends from connected social networks who play, by player id.
	/// </summary>
	public Dictionary<string, Friend> AppUserFriends
	{
		get { return _appUserFriends; }
	}

	/// <summary>
	/// The player's profile if it has been loaded; null otherwise.
	/// </summary>
	public Friend GetFriendByPID(string playerId)
	{
		Friend friend;
		return playerId != null && _known.TryGetValue(playerId, out friend) ? friend : null;
	}

	/// <summary>
	/// Loads (again) the profiles of these players; callback runs once they are in, on a later frame.
	/// </summary>
	public void GetGameDataForFriends(List<string> playerIds, Action callback = null)
	{
		List<string> wanted = playerIds == null ? new List<string>() : playerIds.Where(id => !string.IsNullOrEmpty(id)).Distinct().ToList();
		Dictionary<string, Dictionary<string, object>> profiles = FastConnectivityCheck() && wanted.Count > 0
			? SocialServer.GetProfiles(wanted) : new Dictionary<string, Dictionary<string, object>>();
		ServiceReplies.Deliver(() =>
		{
			foreach (KeyValuePair<string, Dictionary<string, object>> profile in profiles)
			{
				Friend friend = new Friend(profile.Key, profile.Value, _friendIds.Contains(profile.Key));
				_known[profile.Key] = friend;
				if (friend.isFriend)
				{
					_appUserFriends[profile.Key] = friend;
				}
			}
			if (callback != null)
			{
				callback();
			}
		});
	}

	/// <summary>
	/// Loads the profiles of those players not known yet; callback gets the players whose profile is known
	/// then, in the given order.
	/// </summary>
	public void GetMissingFriends(List<string> playerIds, Action<List<string>> callback)
	{
		List<string> ids = playerIds ?? new List<string>();
		List<string> missing = ids.Where(id => GetFriendByPID(id) == null).ToList();
		GetGameDataForFriends(missing, () =>
		{
			if (callback != null)
			{
				callback(ids.Where(id => GetFriendByPID(id) != null).ToList());
			}
		});
	}

	/// <summary>
	/// Reloads the list of social-network friends who play; friends not seen before get a "new" alert.
	/// </summary>
	private void RefreshAppUserFriends()
	{
		List<string> ids = IsFacebookAuthenticated ? SocialServer.GetFriendIds(SVGameManager.PlayerIDString) : new List<string>();
		_friendIds.Clear();
		_friendIds.UnionWith(ids);
		foreach (string gone in _appUserFriends.Keys.Where(id => !_friendIds.Contains(id)).ToList())
		{
			_appUserFriends.Remove(gone);
		}
		GetGameDataForFriends(ids, () =>
		{
			List<string> seen = StateList("seenFriends");
			foreach (string id in ids)
			{
				if (_appUserFriends.ContainsKey(id) && !seen.Contains(id))
				{
					SVAlertManager.AddAlert(GetAlertId(id, FriendsAlertCategory), FriendsAlertCategory);
				}
			}
		});
	}

	/// <summary>
	/// The friend has been shown; no more "new" alert for them.
	/// </summary>
	public void MarkAsOldFriend(string playerId)
	{
		List<string> seen = StateList("seenFriends");
		if (!seen.Contains(playerId))
		{
			seen.Add(playerId);
			SetStateList("seenFriends", seen);
		}
	}

	public static string GetAlertId(string playerId, string category)
	{
		return category + ":" + playerId;
	}

	/// <summary>
	/// The player id in an alert id made by GetAlertId; null for other alerts.
	/// </summary>
	public static string GetPlayerIdFromAlertId(string alertId)
	{
		int colon = alertId == null ? -1 : alertId.IndexOf(':');
		return colon < 0 || colon == alertId.Length - 1 ? null : alertId.Substring(colon + 1);
	}
	#endregion

	#region Blocking
	public bool IsBlocked(string playerId)
	{
		return !string.IsNullOrEmpty(playerId) && StateList("blocked").Contains(playerId);
	}

	/// <summary>
	/// True while visiting the city of a player the local player blocked.
	/// </summary>
	public bool IsBlockedDuringVisit()
	{
		return SVVisitModeManager.VisitMode && IsBlocked(SVVisitModeManager.VisitModePlayerId);
	}

	public List<string> GetBlockedPlayerIdsAsStrings()
	{
		return StateList("blocked");
	}

	public void BlockId(string playerId)
	{
		SetBlocked(playerId, true);
	}

	public void UnblockId(string playerId)
	{
		SetBlocked(playerId, false);
	}

	private void SetBlocked(string playerId, bool blocked)
	{
		List<string> list = StateList("blocked");
		if (blocked == list.Contains(playerId))
		{
			return;
		}
		if (blocked)
		{
			list.Add(playerId);
		}
		else
		{
			list.Remove(playerId);
		}
		SetStateList("blocked", list);
		if (OnBlockPlayer != null)
		{
			OnBlockPlayer(playerId, blocked);
		}
	}
	#endregion

	#region Connectivity and social networks
	/// <summary>
	/// Whether the services can be reached: a player is signed in.
	/// </summary>
	public static bool FastConnectivityCheck()
	{
		return !string.IsNullOrEmpty(SVGameManager.PlayerIDString);
	}

	/// <summary>
	/// FastConnectivityCheck, telling the player when the services cannot be reached.
	/// </summary>
	public static bool FastConnectivityCheckWithToaster(string context = null)
	{
		bool connected = FastConnectivityCheck();
		if (!connected)
		{
			ShowOfflineToaster();
		}
		return connected;
	}

	public static void ShowOfflineToaster()
	{
		UIPrefabHelper.ShowInfoToaster(ZLoc.T("Dialogs", "MDSToaster_Title"), ZLoc.T2("Dialogs", "MDSToaster_Description"), 5);
	}

	/// <summary>
	/// Signed in anonymously always counts; another network counts once connected.
	/// </summary>
	public static bool SessionIsAuthenticated(ZDKSNID snid)
	{
		if (snid == ZDKSNID.Anonymous)
		{
			return FastConnectivityCheck();
		}
		return Instance != null && Instance.StateList("networks").Contains(snid.ToString());
	}

	public static bool IsFacebookAuthenticated
	{
		get { return SessionIsAuthenticated(ZDKSNID.Facebook); }
	}

	/// <summary>
	/// Connects the local player's account to snid; callback gets whether it worked, on a later frame.
	/// </summary>
	public void Connect(ZDKSNID snid, Action<bool> callback)
	{
		bool success = FastConnectivityCheck();
		if (success)
		{
			List<string> networks = StateList("networks");
			if (!networks.Contains(snid.ToString()))
			{
				networks.Add(snid.ToString());
				SetStateList("networks", networks);
			}
		}
		ServiceReplies.Deliver(() =>
		{
			if (success)
			{
				RefreshAppUserFriends();
			}
			if (callback != null)
			{
				callback(success);
			}
		});
	}

	/// <summary>
	/// Disconnects snid; friends from it are forgotten when it was Facebook.
	/// </summary>
	public static void Logout(ZDKSNID snid, bool clearLocalData)
	{
		if (Instance == null)
		{
			return;
		}
		List<string> networks = Instance.StateList("networks");
		if (networks.Remove(snid.ToString()))
		{
			Instance.SetStateList("networks", networks);
		}
		if (snid == ZDKSNID.Facebook)
		{
			Instance._appUserFriends.Clear();
			Instance._friendIds.Clear();
		}
		if (clearLocalData)
		{
			Instance._known.Clear();
		}
	}

	public static ProtoExpression.Variant isFacebookAuthenticated(ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args)
	{
		return IsFacebookAuthenticated;
	}

	/// <summary>
	/// The player may be asked to connect Facebook: online and not connected yet.
	/// </summary>
	public static ProtoExpression.Variant canPromptForPermission(ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args)
	{
		return FastConnectivityCheck() && !IsFacebookAuthenticated;
	}
	#endregion
}
