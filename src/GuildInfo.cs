using System;
using System.Collections.Generic;
using System.Linq;
using Wellezo.Dravalin.GuildsModelV2;
using Wellezo.Dravalin.GuildsV2;

/// <summary>
/// A guild as the guilds service last described it: name, banner, members, join requesters and the shared
/// record its members keep (event seed, campaign actions, weekly results, donation counters). The Refresh
/// methods and member actions ask the service and update this object in place.
/// </summary>
public class GuildInfo
{
	private List<GuildMemberInfo> _requesters = new List<GuildMemberInfo>(0);
	private long _nextRequestersRefresh;
	private bool _requestersInFlight;

	public GuildInfo(FullGuildDataModel model)
	{
		Apply(model);
	}

	public string Id { get; private set; }
	public string Name { get; private set; }
	public string Description { get; private set; }
	public string BannerIcon { get; private set; }
	public bool Open { get; private set; }
	public int MinLevel { get; private set; }

	public List<GuildMemberInfo> Members { get; private set; }

	/// <summary>
	/// Players waiting for a leader to let them in; filled by RefreshRequesters.
	/// </summary>
	public List<GuildMemberInfo> Requesters
	{
		get { return _requesters; }
	}

	/// <summary>
	/// The guild's shared record of event actions: player id to { week: { unix second: "action:task:proto" } }.
	/// </summary>
	public Dictionary<string, object> CampaignActions { get; private set; }

	public int EventSeed { get; private set; }

	/// <summary>Final score per week number (as string).</summary>
	public Dictionary<string, int> Trophies { get; private set; }

	/// <summary>Final place per week number (as string).</summary>
	public Dictionary<string, int> Places { get; private set; }

	/// <summary>Event tier per week number (as string).</summary>
	public Dictionary<string, int> Tiers { get; private set; }

	private Dictionary<string, object> Stats { get; set; }

	public GuildMemberInfo LocalPlayer
	{
		get { return GetMember(SVGameManager.PlayerIDString); }
	}

	public bool LocalPlayerIsLeader
	{
		get { return LocalPlayer != null && LocalPlayer.IsLeader; }
	}

	/// <summary>
	/// When the local player joined, in unix seconds; 0 when not a member.
	/// </summary>
	public long LocalPlayerJoinDate
	{
		get { return LocalPlayer == null ? 0L : LocalPlayer.JoinDateMilliseconds; }
	}

	public GuildMemberInfo GetMember(string playerId)
	{
		return Members.FirstOrDefault(m => m.Id == playerId);
	}

	internal int RankOf(GuildMemberInfo member)
	{
		int index = Members.OrderByDescending(m => m.Trophies).ThenBy(m => m.JoinDateMilliseconds).ToList().IndexOf(member);
		return index + 1;
	}

	internal int SumStat(string playerId, string stat, int days)
	{
		Dictionary<string, object> perDay = Stats == null ? null : WellezoUtil.GetDictionary(Stats, playerId);
		if (perDay == null)
		{
			return 0;
		}
		long today = SVTime.CurrentUnix() / 86400L;
		int sum = 0;
		foreach (KeyValuePair<string, object> entry in perDay)
		{
			long day;
			Dictionary<string, object> counters = entry.Value as Dictionary<string, object>;
			if (counters != null && long.TryParse(entry.Key, out day) && day > today - days && day <= today)
			{
				sum += WellezoUtil.GetOrDefaultInt32(counters, stat, 0);
			}
		}
		return sum;
	}

	/// <summary>
	/// Takes over what the service sent. Trophies already scored by members are kept.
	/// </summary>
	internal void Apply(FullGuildDataModel model)
	{
		Dictionary<string, int> trophies = Members == null ? new Dictionary<string, int>() : Members.ToDictionary(m => m.Id, m => m.Trophies);
		Id = model.Id;
		Name = model.Name;
		Description = model.Description;
		BannerIcon = model.Banner;
		Open = model.Open;
		MinLevel = model.MinLevel;
		Members = model.Members.Select(m => new GuildMemberInfo(this, m)).ToList();
		foreach (GuildMemberInfo member in Members)
		{
			int points;
			if (trophies.TryGetValue(member.Id, out points))
			{
				member.Trophies = points;
			}
		}
		Dictionary<string, object> data = model.Data ?? new Dictionary<string, object>();
		EventSeed = WellezoUtil.GetOrDefaultInt32(data, "eventSeed", 0);
		CampaignActions = WellezoUtil.GetDictionary(data, "campaign") ?? new Dictionary<string, object>();
		Stats = WellezoUtil.GetDictionary(data, "stats");
		Trophies = MergeWeekly(Trophies, WellezoUtil.GetDictionary(data, "trophies"));
		Places = MergeWeekly(Places, WellezoUtil.GetDictionary(data, "places"));
		Tiers = MergeWeekly(Tiers, WellezoUtil.GetDictionary(data, "tiers"));
	}

	/// <summary>
	/// Weekly values the service holds, plus those finalized locally (GuildEventManager.TryFinalize).
	/// </summary>
	private static Dictionary<string, int> MergeWeekly(Dictionary<string, int> local, Dictionary<string, object> remote)
	{
		Dictionary<string, int> result = local ?? new Dictionary<string, int>();
		if (remote != null)
		{
			foreach (KeyValuePair<string, object> entry in remote)
			{
				result[entry.Key] = Convert.ToInt32(entry.Value);
			}
		}
		return result;
	}

	private static void Finish(GuildResultCallback callback, CallbackArgs result)
	{
		if (callback != null)
		{
			callback(result);
		}
	}

	/// <summary>
	/// Reloads the guild and its members from the service.
	/// </summary>
	public void RefreshMembers(GuildResultCallback callback = null)
	{
		Guilds.Get(Id, result =>
		{
			if (result.Result == Result.Success && result.ResponseContainer.SingleItem != null)
			{
				Apply(result.ResponseContainer.SingleItem);
				GuildManagerDialog.RaiseOnGuildMembersRefreshed();
			}
			Finish(callback, result);
			if (result.Result == Result.Success && GuildManager.CurrentGuild == this)
			{
				GuildManager.ProcessGuildEvents();
			}
		});
	}

	/// <summary>
	/// Reloads the join requesters, for leaders only. Unless forced, at most once per
	/// "GuildRequestersRefreshSeconds" (runtime setting, 10 by default); a skipped refresh answers Success at once.
	/// </summary>
	public void RefreshRequesters(GuildResultCallback callback = null, bool force = false)
	{
		long now = SVTime.CurrentUnix();
		if (!LocalPlayerIsLeader || _requestersInFlight || (!force && now < _nextRequestersRefresh))
		{
			if (!LocalPlayerIsLeader)
			{
				_requesters = new List<GuildMemberInfo>(0);
			}
			Finish(callback, new GuildProgrammaticResultArgs(Result.Success, ResultCode.SUCCESS));
			return;
		}
		_requestersInFlight = true;
		_nextRequestersRefresh = now + SVZRuntime.GetOrDefault("GuildRequestersRefreshSeconds", 10);
		Pending.Get(Id, result =>
		{
			_requestersInFlight = false;
			if (result.Result == Result.Success && result.ResponseContainer.SingleItem != null)
			{
				_requesters = result.ResponseContainer.SingleItem.Members.Select(m => new GuildMemberInfo(null, m)).ToList();
			}
			Finish(callback, result);
		});
	}

	/// <summary>
	/// The local player leaves: the chat hears it first, then the service; the local player is then without guild.
	/// </summary>
	public void Leave(GuildResultCallback callback = null)
	{
		GuildManager.SendCustomMessageToChat(Id, new GuildChatMessage("playerLeft"));
		Wellezo.Dravalin.GuildsV2.Members.Leave(Id, result =>
		{
			if (result.Result == Result.Success && GuildManager.CurrentGuild == this)
			{
				GuildManager.SetCurrentGuild(null);
			}
			Finish(callback, result);
		});
	}

	public void AcceptRequest(string playerId, GuildResultCallback callback = null)
	{
		Pending.PostRequestOrInvite(Id, playerId, result =>
		{
			_requesters.RemoveAll(r => r.Id == playerId);
			if (result.Result == Result.Success)
			{
				GuildChatMessage message = new GuildChatMessage("playerAccept");
				message.ToPlayerId = playerId;
				GuildManager.SendCustomMessageToChat(Id, message);
				RefreshMembers();
			}
			Finish(callback, result);
		});
	}

	public void DenyRequest(string playerId, GuildResultCallback callback = null)
	{
		Pending.Deny(Id, playerId, result =>
		{
			_requesters.RemoveAll(r => r.Id == playerId);
			if (result.Result == Result.Success)
			{
				GuildChatMessage message = new GuildChatMessage("playerDeny");
				message.ToPlayerId = playerId;
				GuildManager.SendCustomMessageToChat(Id, message);
			}
			Finish(callback, result);
		});
	}

	public void KickMember(string playerId, GuildResultCallback callback = null)
	{
		Wellezo.Dravalin.GuildsV2.Members.Kick(Id, playerId, result =>
		{
			if (result.Result == Result.Success)
			{
				GuildChatMessage message = new GuildChatMessage("playerKicked");
				message.ToPlayerId = playerId;
				GuildManager.SendCustomMessageToChat(Id, message);
				RefreshMembers();
			}
			Finish(callback, result);
		});
	}

	public void PromoteMember(string playerId, GuildResultCallback callback = null)
	{
		SetLeader(playerId, true, callback);
	}

	public void DemoteMember(string playerId, GuildResultCallback callback = null)
	{
		SetLeader(playerId, false, callback);
	}

	private void SetLeader(string playerId, bool leader, GuildResultCallback callback)
	{
		Wellezo.Dravalin.GuildsV2.Members.SetLeader(Id, playerId, leader, result =>
		{
			if (result.Result == Result.Success)
			{
				// The caller hears back once the members are read again, so it finds the new roles.
				RefreshMembers(refreshed => Finish(callback, result));
				return;
			}
			Finish(callback, result);
		});
	}

	/// <summary>
	/// The guild playerId belongs to; callback gets (Success, guild), or a failure and null when the player has
	/// none or the service is unreachable.
	/// </summary>
	public static void GetInfoFromServerByPlayerId(string playerId, Action<Result, GuildInfo> callback)
	{
		Guilds.GetForPlayer(playerId, result =>
		{
			GuildInfoFetchResult fetched = new GuildInfoFetchResult(result);
			if (callback != null)
			{
				callback(result.Result, fetched.GuildInfo);
			}
		});
	}
}
