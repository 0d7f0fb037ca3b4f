// Stand-in for the maker's leaderboards service, the far side of Wellezo.Dravalin.LeaderboardsV2: an in-process
// server keeping each board as one JSON file (board_<name>.json) under StoreFolder, with one score table per
// week (periods counted in weeks of unix time), so that a score one player adds every player reads ranked. A guild's
// weekly event score reaches its board through the cloud storage's "guildEvent" blob, which the service takes up.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Wellezo.Core.UnityUtil;

public static class LeaderboardsServer
{
	private static string _storeFolder;

	/// <summary>
	/// Folder holding the boards; by default "leaderboards" under the service host's StoreRoot.
	/// </summary>
	public static string StoreFolder
	{
		get { return _storeFolder ?? Path.Combine(ServiceStandIns.ServiceHost.StoreRoot, "leaderboards"); }
		set { _storeFolder = value; }
	}

	private static string PathOf(string board)
	{
		return Path.Combine(StoreFolder, "board_" + board + ".json");
	}

	private static long CurrentPeriod()
	{
		return DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 604800L;
	}

	private static Dictionary<string, object> Load(string board)
	{
		string path = PathOf(board);
		return (File.Exists(path) ? Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object> : null) ?? new Dictionary<string, object>();
	}

	private static Dictionary<string, object> Period(Dictionary<string, object> record, long period)
	{
		Dictionary<string, object> table = WellezoUtil.GetDictionary(record, period.ToString());
		if (table == null)
		{
			table = new Dictionary<string, object>();
			record[period.ToString()] = table;
		}
		return table;
	}

	/// <summary>
	/// Adds amount to playerId's score of this week on board, recording the tier it plays in; returns the entry.
	/// </summary>
	public static Dictionary<string, object> Increment(string board, string playerId, long amount, string tier, Dictionary<string, object> data)
	{
		Dictionary<string, object> record = Load(board);
		Dictionary<string, object> table = Period(record, CurrentPeriod());
		Dictionary<string, object> entry = WellezoUtil.GetDictionary(table, playerId) ?? new Dictionary<string, object>();
		entry["score"] = WellezoUtil.GetOrDefaultInt64(entry, "score", 0L) + amount;
		entry["tier"] = tier ?? WellezoUtil.GetOrDefaultString(entry, "tier", string.Empty);
		entry["ts"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		if (data != null)
		{
			entry["data"] = data;
		}
		table[playerId] = entry;
		Directory.CreateDirectory(StoreFolder);
		File.WriteAllText(PathOf(board), Json.Serialize(record));
		Dictionary<string, object> result = new Dictionary<string, object>(entry);
		result["playerId"] = playerId;
		return result;
	}

	/// <summary>
	/// The blob type whose saves carry a guild's event score.
	/// </summary>
	public const string GuildEventBlobType = "guildEvent";

	/// <summary>
	/// The board guild event scores go to, each entry keyed by the guild id.
	/// </summary>
	public const string GuildEventBoard = "guildTest";

	/// <summary>
	/// Takes up a saved guild event blob { "guildId", "timestamp", "score", "tier" }: the guild's entry of this week on
	/// the guild event board gets that score and tier. A blob that is not such a JSON object is left alone.
	/// </summary>
	public static void TakeGuildEventScore(string blob)
	{
		Dictionary<string, object> json = blob == null ? null : Json.Deserialize(blob) as Dictionary<string, object>;
		string guildId = json == null ? null : WellezoUtil.GetOrDefaultString(json, "guildId", null);
		if (string.IsNullOrEmpty(guildId))
		{
			return;
		}
		Dictionary<string, object> record = Load(GuildEventBoard);
		Dictionary<string, object> table = Period(record, CurrentPeriod());
		Dictionary<string, object> entry = WellezoUtil.GetDictionary(table, guildId) ?? new Dictionary<string, object>();
		entry["score"] = WellezoUtil.GetOrDefaultInt64(json, "score", 0L);
		entry["tier"] = WellezoUtil.GetOrDefaultString(json, "tier", string.Empty);
		entry["ts"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		table[guildId] = entry;
		Directory.CreateDirectory(StoreFolder);
		File.WriteAllText(PathOf(GuildEventBoard), Json.Serialize(record));
	}

	/// <summary>
	/// The board's entries of the week periodsAgo weeks back, highest score first (earlier scorers first on a
	/// tie), each { "playerId", "score", "tier", "rank" } with rank counted from 1; only those of tier when given.
	/// </summary>
	public static List<Dictionary<string, object>> Ranked(string board, int periodsAgo, string tier)
	{
		Dictionary<string, object> table = WellezoUtil.GetDictionary(Load(board), (CurrentPeriod() - periodsAgo).ToString()) ?? new Dictionary<string, object>();
		List<Dictionary<string, object>> entries = new List<Dictionary<string, object>>();
		foreach (KeyValuePair<string, object> pair in table)
		{
			Dictionary<string, object> entry = pair.Value as Dictionary<string, object>;
			if (entry == null || (tier != null && WellezoUtil.GetOrDefaultString(entry, "tier", string.Empty) != tier))
			{
				continue;
			}
			Dictionary<string, object> copy = new Dictionary<string, object>(entry);
			copy["playerId"] = pair.Key;
			entries.Add(copy);
		}
		entries = entries.OrderByDescending(e => WellezoUtil.GetOrDefaultInt64(e, "score", 0L))
			.ThenBy(e => WellezoUtil.GetOrDefaultInt64(e, "ts", 0L)).ToList();
		for (int i = 0; i < entries.Count; i++)
		{
			entries[i]["rank"] = (long)(i + 1);
		}
		return entries;
	}
}
