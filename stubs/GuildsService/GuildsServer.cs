// Stand-in for the maker's guilds service (the far side of Wellezo.Dravalin.GuildsV2): an in-process server that
// keeps every guild as one JSON file (guild_<id>.json) and each player's guild messages as inbox_<playerId>.json
// under StoreFolder, so what one player changes another reads back. Replies are JSON-shaped dictionaries:
// { "code": GuildsModelV2.ResultCode, "guild": {...}, "guilds": [...], "members": [...], "messages": [...] }.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Wellezo.Core.UnityUtil;
using Wellezo.Dravalin.GuildsModelV2;

public static class GuildsServer
{
	public const int MaxMembers = 30;

	private static string _storeFolder;

	/// <summary>
	/// Folder holding the guild files; by default "guilds" under the service host's StoreRoot. Tests may point two
	/// players' games at one folder.
	/// </summary>
	public static string StoreFolder
	{
		get { return _storeFolder ?? Path.Combine(ServiceStandIns.ServiceHost.StoreRoot, "guilds"); }
		set { _storeFolder = value; }
	}

	private static long NowMs()
	{
		return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
	}

	#region Files
	private static string GuildPath(string guildId)
	{
		return Path.Combine(StoreFolder, "guild_" + guildId + ".json");
	}

	private static Dictionary<string, object> ReadFile(string path)
	{
		return File.Exists(path) ? Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object> : null;
	}

	private static void WriteFile(string path, object value)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllText(path, Json.Serialize(value));
	}

	private static Dictionary<string, object> LoadGuild(string guildId)
	{
		return string.IsNullOrEmpty(guildId) ? null : ReadFile(GuildPath(guildId));
	}

	private static void SaveGuild(Dictionary<string, object> guild)
	{
		WriteFile(GuildPath((string)guild["id"]), guild);
	}

	private static IEnumerable<Dictionary<string, object>> AllGuilds()
	{
		if (!Directory.Exists(StoreFolder))
		{
			yield break;
		}
		foreach (string path in Directory.GetFiles(StoreFolder, "guild_*.json").OrderBy(p => p, StringComparer.Ordinal))
		{
			Dictionary<string, object> guild = ReadFile(path);
			if (guild != null)
			{
				yield return guild;
			}
		}
	}

	private static string NextGuildId()
	{
		string path = Path.Combine(StoreFolder, "next_id.json");
		Dictionary<string, object> counter = ReadFile(path) ?? new Dictionary<string, object>();
		long next = WellezoUtil.GetOrDefaultInt64(counter, "next", 1000L);
		counter["next"] = next + 1;
		WriteFile(path, counter);
		return next.ToString();
	}
	#endregion

	#region Guild record helpers
	private static Dictionary<string, object> Members(Dictionary<string, object> guild)
	{
		return Section(guild, "members");
	}

	private static Dictionary<string, object> Requests(Dictionary<string, object> guild)
	{
		return Section(guild, "requests");
	}

	private static Dictionary<string, object> Section(Dictionary<string, object> record, string key)
	{
		Dictionary<string, object> section = WellezoUtil.GetDictionary(record, key);
		if (section == null)
		{
			section = new Dictionary<string, object>();
			record[key] = section;
		}
		return section;
	}

	private static bool IsLeader(Dictionary<string, object> guild, string playerId)
	{
		Dictionary<string, object> member = WellezoUtil.GetDictionary(Members(guild), playerId ?? string.Empty);
		return member != null && WellezoUtil.GetOrDefaultString(member, "role", string.Empty) == "leader";
	}

	private static Dictionary<string, object> GuildOf(string playerId)
	{
		foreach (Dictionary<string, object> guild in AllGuilds())
		{
			if (Members(guild).ContainsKey(playerId))
			{
				return guild;
			}
		}
		return null;
	}

	private static void AddMember(Dictionary<string, object> guild, string playerId, string role)
	{
		Members(guild)[playerId] = new Dictionary<string, object> { { "role", role }, { "joined", NowMs() } };
		RemoveRequestsOf(playerId, guild);
	}

	/// <summary>
	/// Drops playerId's join requests everywhere; `current` is the record in hand (saved by the caller).
	/// </summary>
	private static void RemoveRequestsOf(string playerId, Dictionary<string, object> current)
	{
		Requests(current).Remove(playerId);
		foreach (Dictionary<string, object> guild in AllGuilds())
		{
			if ((string)guild["id"] != (string)current["id"] && Requests(guild).Remove(playerId))
			{
				SaveGuild(guild);
			}
		}
	}

	private static List<object> MemberList(Dictionary<string, object> guild, string section)
	{
		List<object> list = new List<object>();
		foreach (KeyValuePair<string, object> entry in Section(guild, section))
		{
			Dictionary<string, object> member = entry.Value as Dictionary<string, object>;
			list.Add(new Dictionary<string, object>
			{
				{ "playerId", entry.Key },
				{ "role", member != null ? WellezoUtil.GetOrDefaultString(member, "role", "member") : "requester" },
				{ "joined", member != null ? WellezoUtil.GetOrDefaultInt64(member, "joined", 0L) : Convert.ToInt64(entry.Value) },
			});
		}
		return list;
	}

	private static Dictionary<string, object> Reply(ResultCode code)
	{
		return new Dictionary<string, object> { { "code", (long)code } };
	}

	private static Dictionary<string, object> Reply(ResultCode code, Dictionary<string, object> guild)
	{
		Dictionary<string, object> reply = Reply(code);
		if (guild != null)
		{
			reply["guild"] = Json.Deserialize(Json.Serialize(guild));
			reply["members"] = MemberList(guild, "members");
		}
		return reply;
	}
	#endregion

	#region Guilds
	public static Dictionary<string, object> Create(string playerId, string name, string description, string banner, bool open, int minLevel)
	{
		if (GuildOf(playerId) != null)
		{
			return Reply(ResultCode.PLAYER_ALREADY_IN_GUILD);
		}
		if (string.IsNullOrEmpty(name) || AllGuilds().Any(g => string.Equals((string)g["name"], name, StringComparison.OrdinalIgnoreCase)))
		{
			return Reply(ResultCode.GUILD_NAME_TAKEN);
		}
		string id = NextGuildId();
		Dictionary<string, object> guild = new Dictionary<string, object>
		{
			{ "id", id },
			{ "name", name },
			{ "desc", description ?? string.Empty },
			{ "banner", banner ?? string.Empty },
			{ "open", open },
			{ "minLevel", (long)minLevel },
			{ "created", NowMs() },
			{ "members", new Dictionary<string, object>() },
			{ "requests", new Dictionary<string, object>() },
			// The weekly event seed every member derives the same task sequence from.
			{ "data", new Dictionary<string, object> { { "eventSeed", long.Parse(id) * 7919L % 100003L } } },
		};
		AddMember(guild, playerId, "leader");
		SaveGuild(guild);
		return Reply(ResultCode.SUCCESS, guild);
	}

	public static Dictionary<string, object> GetGuild(string guildId)
	{
		Dictionary<string, object> guild = LoadGuild(guildId);
		return guild == null ? Reply(ResultCode.GUILD_NOT_FOUND) : Reply(ResultCode.SUCCESS, guild);
	}

	public static Dictionary<string, object> GetGuildOfPlayer(string playerId)
	{
		Dictionary<string, object> guild = GuildOf(playerId);
		return guild == null ? Reply(ResultCode.PLAYER_NOT_IN_GUILD) : Reply(ResultCode.SUCCESS, guild);
	}

	/// <summary>
	/// Guilds whose name contains nameFragment (all when empty) that a player of level maxLevel may join,
	/// at most `limit` of them.
	/// </summary>
	public static Dictionary<string, object> Search(string nameFragment, int maxLevel, int limit)
	{
		List<object> found = new List<object>();
		foreach (Dictionary<string, object> guild in AllGuilds())
		{
			string name = WellezoUtil.GetOrDefaultString(guild, "name", string.Empty);
			if (!string.IsNullOrEmpty(nameFragment) && name.IndexOf(nameFragment, StringComparison.OrdinalIgnoreCase) < 0)
			{
				continue;
			}
			if (maxLevel > 0 && WellezoUtil.GetOrDefaultInt32(guild, "minLevel", 0) > maxLevel)
			{
				continue;
			}
			found.Add(Reply(ResultCode.SUCCESS, guild));
			if (limit > 0 && found.Count >= limit)
			{
				break;
			}
		}
		Dictionary<string, object> reply = Reply(ResultCode.SUCCESS);
		reply["guilds"] = found;
		return reply;
	}

	public static Dictionary<string, object> Edit(string guildId, string playerId, string description, string banner, bool open, int minLevel)
	{
		Dictionary<string, object> guild = LoadGuild(guildId);
		if (guild == null)
		{
			return Reply(ResultCode.GUILD_NOT_FOUND);
		}
		if (!IsLeader(guild, playerId))
		{
			return Reply(ResultCode.NOT_AUTHORIZED);
		}
		guild["desc"] = description ?? string.Empty;
		guild["banner"] = banner ?? string.Empty;
		guild["open"] = open;
		guild["minLevel"] = (long)minLevel;
		SaveGuild(guild);
		return Reply(ResultCode.SUCCESS, guild);
	}
	#endregion

	#region Membership
	public static Dictionary<string, object> RequestJoin(string guildId, string playerId)
	{
		Dictionary<string, object> guild = LoadGuild(guildId);
		if (guild == null)
		{
			return Reply(ResultCode.GUILD_NOT_FOUND);
		}
		if (GuildOf(playerId) != null)
		{
			return Reply(ResultCode.PLAYER_ALREADY_IN_GUILD);
		}
		if (Members(guild).Count >= MaxMembers)
		{
			return Reply(ResultCode.GUILD_FULL);
		}
		if (WellezoUtil.GetOrDefaultBoolean(guild, "open", true))
		{
			AddMember(guild, playerId, "member");
			SaveGuild(guild);
			return Reply(ResultCode.REQUEST_JOIN_OPEN_GUILD_SUCCEEDED, guild);
		}
		Requests(guild)[playerId] = NowMs();
		SaveGuild(guild);
		return Reply(ResultCode.REQUEST_JOIN_CLOSED_GUILD_SUCCEEDED, guild);
	}

	public static Dictionary<string, object> GetRequesters(string guildId)
	{
		Dictionary<string, object> guild = LoadGuild(guildId);
		if (guild == null)
		{
			return Reply(ResultCode.GUILD_NOT_FOUND);
		}
		Dictionary<string, object> reply = Reply(ResultCode.SUCCESS);
		reply["members"] = MemberList(guild, "requests");
		return reply;
	}

	public static Dictionary<string, object> AnswerRequest(string guildId, string leaderId, string playerId, bool accept)
	{
		Dictionary<string, object> guild = LoadGuild(guildId);
		if (guild == null)
		{
			return Reply(ResultCode.GUILD_NOT_FOUND);
		}
		if (!IsLeader(guild, leaderId))
		{
			return Reply(ResultCode.NOT_AUTHORIZED);
		}
		if (!Requests(guild).Remove(playerId))
		{
			return Reply(ResultCode.REQUEST_NOT_FOUND);
		}
		ResultCode code = ResultCode.SUCCESS;
		if (accept)
		{
			if (GuildOf(playerId) != null)
			{
				code = ResultCode.PLAYER_ALREADY_IN_GUILD;
			}
			else if (Members(guild).Count >= MaxMembers)
			{
				code = ResultCode.GUILD_FULL;
			}
			else
			{
				AddMember(guild, playerId, "member");
			}
		}
		SaveGuild(guild);
		return Reply(code, guild);
	}

	/// <summary>
	/// Withdraws every join request playerId has open.
	/// </summary>
	public static Dictionary<string, object> DeleteRequestsOfPlayer(string playerId)
	{
		foreach (Dictionary<string, object> guild in AllGuilds())
		{
			if (Requests(guild).Remove(playerId))
			{
				SaveGuild(guild);
			}
		}
		return Reply(ResultCode.SUCCESS);
	}

	/// <summary>
	/// playerId leaves guildId. A leaving last leader hands the lead to the longest-standing member; the last
	/// member to leave deletes the guild.
	/// </summary>
	public static Dictionary<string, object> Leave(string guildId, string playerId)
	{
		Dictionary<string, object> guild = LoadGuild(guildId);
		if (guild == null || !Members(guild).Remove(playerId))
		{
			return Reply(ResultCode.PLAYER_NOT_IN_GUILD);
		}
		Section(Section(guild, "data"), "campaign").Remove(playerId);
		if (Members(guild).Count == 0)
		{
			File.Delete(GuildPath(guildId));
			return Reply(ResultCode.SUCCESS);
		}
		if (!Members(guild).Keys.Any(id => IsLeader(guild, id)))
		{
			string heir = Members(guild).OrderBy(m => WellezoUtil.GetOrDefaultInt64((Dictionary<string, object>)m.Value, "joined", 0L)).First().Key;
			((Dictionary<string, object>)Members(guild)[heir])["role"] = "leader";
		}
		SaveGuild(guild);
		return Reply(ResultCode.SUCCESS, guild);
	}

	public static Dictionary<string, object> Kick(string guildId, string leaderId, string playerId)
	{
		Dictionary<string, object> guild = LoadGuild(guildId);
		if (guild == null)
		{
			return Reply(ResultCode.GUILD_NOT_FOUND);
		}
		if (!IsLeader(guild, leaderId) || leaderId == playerId)
		{
			return Reply(ResultCode.NOT_AUTHORIZED);
		}
		return Leave(guildId, playerId);
	}

	/// <summary>
	/// A leader makes playerId a leader ("leader") or a plain member ("member").
	/// </summary>
	public static Dictionary<string, object> SetRole(string guildId, string leaderId, string playerId, string role)
	{
		Dictionary<string, object> guild = LoadGuild(guildId);
		if (guild == null)
		{
			return Reply(ResultCode.GUILD_NOT_FOUND);
		}
		if (!IsLeader(guild, leaderId))
		{
			return Reply(ResultCode.NOT_AUTHORIZED);
		}
		Dictionary<string, object> member = WellezoUtil.GetDictionary(Members(guild), playerId);
		if (member == null)
		{
			return Reply(ResultCode.PLAYER_NOT_IN_GUILD);
		}
		member["role"] = role;
		SaveGuild(guild);
		return Reply(ResultCode.SUCCESS, guild);
	}

	/// <summary>
	/// Replaces playerId's entry in the guild's shared campaign record (data.campaign[playerId]).
	/// </summary>
	public static Dictionary<string, object> SetMemberData(string guildId, string playerId, Dictionary<string, object> value)
	{
		Dictionary<string, object> guild = LoadGuild(guildId);
		if (guild == null || !Members(guild).ContainsKey(playerId))
		{
			return Reply(ResultCode.PLAYER_NOT_IN_GUILD);
		}
		Section(Section(guild, "data"), "campaign")[playerId] = Json.Deserialize(Json.Serialize(value));
		SaveGuild(guild);
		return Reply(ResultCode.SUCCESS, guild);
	}

	/// <summary>
	/// Adds amount to playerId's counter `stat` ("donated" or "received") for the given day (unix day number) in
	/// the guild's shared record (data.stats[playerId][day][stat]).
	/// </summary>
	public static Dictionary<string, object> AddMemberStat(string guildId, string playerId, string stat, int amount, long day)
	{
		Dictionary<string, object> guild = LoadGuild(guildId);
		if (guild == null || !Members(guild).ContainsKey(playerId))
		{
			return Reply(ResultCode.PLAYER_NOT_IN_GUILD);
		}
		Dictionary<string, object> days = Section(Section(Section(guild, "data"), "stats"), playerId);
		Dictionary<string, object> counters = Section(days, day.ToString());
		counters[stat] = WellezoUtil.GetOrDefaultInt64(counters, stat, 0L) + amount;
		SaveGuild(guild);
		return Reply(ResultCode.SUCCESS, guild);
	}
	#endregion

	#region Player messages
	private static string InboxPath(string playerId)
	{
		return Path.Combine(StoreFolder, "inbox_" + playerId + ".json");
	}

	public static Dictionary<string, object> SendMessage(string fromPlayerId, string toPlayerId, string text, Dictionary<string, object> data)
	{
		Dictionary<string, object> inbox = ReadFile(InboxPath(toPlayerId)) ?? new Dictionary<string, object>();
		List<object> messages = inbox.ContainsKey("messages") ? (List<object>)inbox["messages"] : new List<object>();
		messages.Add(new Dictionary<string, object>
		{
			{ "from", fromPlayerId }, { "text", text ?? string.Empty }, { "data", data ?? new Dictionary<string, object>() }, { "ts", NowMs() },
		});
		inbox["messages"] = messages;
		WriteFile(InboxPath(toPlayerId), inbox);
		return Reply(ResultCode.SUCCESS);
	}

	/// <summary>
	/// Hands over and clears playerId's waiting messages.
	/// </summary>
	public static Dictionary<string, object> TakeMessages(string playerId)
	{
		Dictionary<string, object> inbox = ReadFile(InboxPath(playerId));
		Dictionary<string, object> reply = Reply(ResultCode.SUCCESS);
		reply["messages"] = inbox != null && inbox.ContainsKey("messages") ? inbox["messages"] : new List<object>();
		if (inbox != null)
		{
			File.Delete(InboxPath(playerId));
		}
		return reply;
	}
	#endregion
}
