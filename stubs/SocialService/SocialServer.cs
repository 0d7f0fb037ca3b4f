// Stand-in for the maker's social service and the friend append blobs, the far side of SocialManager and
// FriendAppendBlobManager: an in-process server keeping, under StoreFolder, each player's public profile summary
// (profile_<playerId>.json: level, city, population, play times, ...), social record (social_<playerId>.json:
// friends who play) and append blob (append_<playerId>.json: transactions other players left for them and the
// visit count), so what one player stores another reads back. It also matches players by their
// profiles and takes reports about players (reports_all.json).
using System;
using System.Collections.Generic;
using System.IO;
using Wellezo.Core.UnityUtil;

public static class SocialServer
{
	private static string _storeFolder;

	/// <summary>
	/// Folder holding the records; by default "social" under the service host's StoreRoot.
	/// </summary>
	public static string StoreFolder
	{
		get { return _storeFolder ?? Path.Combine(ServiceStandIns.ServiceHost.StoreRoot, "social"); }
		set { _storeFolder = value; }
	}

	private static string PathOf(string kind, string playerId)
	{
		return Path.Combine(StoreFolder, kind + "_" + playerId + ".json");
	}

	private static Dictionary<string, object> Read(string kind, string playerId)
	{
		string path = PathOf(kind, playerId);
		return File.Exists(path) ? Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object> : null;
	}

	private static void Write(string kind, string playerId, Dictionary<string, object> record)
	{
		Directory.CreateDirectory(StoreFolder);
		File.WriteAllText(PathOf(kind, playerId), Json.Serialize(record));
	}

	#region Profiles
	/// <summary>
	/// Stores playerId's public summary; the server stamps "last" (unix seconds) with the time it arrived.
	/// </summary>
	public static void PutProfile(string playerId, Dictionary<string, object> summary)
	{
		Dictionary<string, object> record = new Dictionary<string, object>(summary);
		record["last"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		Write("profile", playerId, record);
	}

	/// <summary>
	/// The summaries of those players that have one.
	/// </summary>
	public static Dictionary<string, Dictionary<string, object>> GetProfiles(IEnumerable<string> playerIds)
	{
		Dictionary<string, Dictionary<string, object>> found = new Dictionary<string, Dictionary<string, object>>();
		foreach (string playerId in playerIds)
		{
			Dictionary<string, object> profile = string.IsNullOrEmpty(playerId) ? null : Read("profile", playerId);
			if (profile != null)
			{
				found[playerId] = profile;
			}
		}
		return found;
	}

	/// <summary>
	/// Ids of the players who play and are playerId's friends on a connected social network.
	/// </summary>
	public static List<string> GetFriendIds(string playerId)
	{
		Dictionary<string, object> social = Read("social", playerId);
		return social == null ? new List<string>() : WellezoUtil.GetList<string>(social, "friends") ?? new List<string>();
	}

	/// <summary>
	/// Matchmaking over the stored profiles: players (other than those excluded) whose level is within
	/// minLevel..maxLevel and, when maxSecondsPlayed is above 0, who started at most that long ago; at most size
	/// of them, most recently active first.
	/// </summary>
	public static List<string> FindPlayers(int minLevel, int maxLevel, long maxSecondsPlayed, ICollection<string> excluded, int size)
	{
		List<KeyValuePair<string, Dictionary<string, object>>> found = new List<KeyValuePair<string, Dictionary<string, object>>>();
		if (Directory.Exists(StoreFolder))
		{
			long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			foreach (string path in Directory.GetFiles(StoreFolder, "profile_*.json"))
			{
				string playerId = Path.GetFileNameWithoutExtension(path).Substring("profile_".Length);
				Dictionary<string, object> profile = Read("profile", playerId);
				if (profile == null || (excluded != null && excluded.Contains(playerId)))
				{
					continue;
				}
				int level = WellezoUtil.GetOrDefaultInt32(profile, "lvl", 0);
				long first = WellezoUtil.GetOrDefaultInt64(profile, "first", 0L);
				if (level < minLevel || level > maxLevel || (maxSecondsPlayed > 0 && now - first > maxSecondsPlayed))
				{
					continue;
				}
				found.Add(new KeyValuePair<string, Dictionary<string, object>>(playerId, profile));
			}
		}
		found.Sort((a, b) =>
		{
			int byTime = WellezoUtil.GetOrDefaultInt64(b.Value, "last", 0L).CompareTo(WellezoUtil.GetOrDefaultInt64(a.Value, "last", 0L));
			return byTime != 0 ? byTime : string.CompareOrdinal(a.Key, b.Key);
		});
		List<string> ids = new List<string>();
		foreach (KeyValuePair<string, Dictionary<string, object>> entry in found)
		{
			if (size > 0 && ids.Count >= size)
			{
				break;
			}
			ids.Add(entry.Key);
		}
		return ids;
	}
	#endregion

	#region Reports
	/// <summary>
	/// Files a report about targetPlayerId for customer support (reports.json).
	/// </summary>
	public static void Report(string reporterId, string targetPlayerId, string category, string reason, string messageId, Dictionary<string, object> data)
	{
		Dictionary<string, object> reports = Read("reports", "all") ?? new Dictionary<string, object>();
		List<object> list = reports.ContainsKey("reports") ? (List<object>)reports["reports"] : new List<object>();
		list.Add(new Dictionary<string, object>
		{
			{ "reporter", reporterId }, { "target", targetPlayerId }, { "category", category }, { "reason", reason },
			{ "messageId", messageId }, { "data", data }, { "ts", DateTimeOffset.UtcNow.ToUnixTimeSeconds() },
		});
		reports["reports"] = list;
		Write("reports", "all", reports);
	}
	#endregion

	#region Append blobs
	private static Dictionary<string, object> AppendBlob(string playerId)
	{
		Dictionary<string, object> blob = Read("append", playerId) ?? new Dictionary<string, object>();
		if (!(blob.ContainsKey("entries") && blob["entries"] is List<object>))
		{
			blob["entries"] = new List<object>();
		}
		return blob;
	}

	/// <summary>
	/// Leaves a transaction { "from", "type", "payload" (JSON text), "ts" } in targetPlayerId's append blob.
	/// </summary>
	public static void Append(string targetPlayerId, string fromPlayerId, string type, string payload)
	{
		Dictionary<string, object> blob = AppendBlob(targetPlayerId);
		((List<object>)blob["entries"]).Add(new Dictionary<string, object>
		{
			{ "from", fromPlayerId }, { "type", type }, { "payload", payload }, { "ts", DateTimeOffset.UtcNow.ToUnixTimeSeconds() },
		});
		Write("append", targetPlayerId, blob);
	}

	/// <summary>
	/// Hands over playerId's waiting transactions, oldest first, and removes them from the blob.
	/// </summary>
	public static List<Dictionary<string, object>> TakeAppended(string playerId)
	{
		Dictionary<string, object> blob = AppendBlob(playerId);
		List<Dictionary<string, object>> entries = new List<Dictionary<string, object>>();
		foreach (object entry in (List<object>)blob["entries"])
		{
			if (entry is Dictionary<string, object>)
			{
				entries.Add((Dictionary<string, object>)entry);
			}
		}
		if (entries.Count > 0)
		{
			blob["entries"] = new List<object>();
			Write("append", playerId, blob);
		}
		return entries;
	}

	/// <summary>
	/// Counts one visit of fromPlayerId to targetPlayerId's city, and tells the host who came.
	/// </summary>
	public static void AddVisit(string targetPlayerId, string fromPlayerId, string payload)
	{
		Append(targetPlayerId, fromPlayerId, "socialManager", payload);
		Dictionary<string, object> blob = AppendBlob(targetPlayerId);
		blob["visits"] = WellezoUtil.GetOrDefaultInt64(blob, "visits", 0L) + 1;
		Write("append", targetPlayerId, blob);
	}

	/// <summary>
	/// Visits to playerId's city since the host last collected them.
	/// </summary>
	public static int GetVisitCount(string playerId)
	{
		Dictionary<string, object> blob = Read("append", playerId);
		return blob == null ? 0 : WellezoUtil.GetOrDefaultInt32(blob, "visits", 0);
	}

	public static void ResetVisitCount(string playerId)
	{
		Dictionary<string, object> blob = AppendBlob(playerId);
		blob["visits"] = 0L;
		Write("append", playerId, blob);
	}
	#endregion
}
