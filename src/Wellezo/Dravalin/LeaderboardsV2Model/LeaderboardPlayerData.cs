using System.Collections.Generic;

namespace Wellezo.Dravalin.LeaderboardsV2Model
{
	/// <summary>
	/// One entry of a leaderboard: whose (PlayerId; on a guild board the guild id), the score, its place (from
	/// 1) and the tier it counts in.
	/// </summary>
	public class LeaderboardPlayerData : ILoadJson
	{
		public string PlayerId;
		public long Score;
		public int Rank;
		public string Tier;

		public bool LoadJson(object json)
		{
			Dictionary<string, object> dict = json as Dictionary<string, object>;
			if (dict == null || !dict.ContainsKey("playerId"))
			{
				return false;
			}
			PlayerId = WellezoUtil.GetOrDefaultString(dict, "playerId", null);
			Score = WellezoUtil.GetOrDefaultInt64(dict, "score", 0L);
			Rank = WellezoUtil.GetOrDefaultInt32(dict, "rank", 0);
			Tier = WellezoUtil.GetOrDefaultString(dict, "tier", string.Empty);
			return true;
		}

		/// <summary>
		/// Entries read from the service's list; entries that do not read are left out.
		/// </summary>
		public static List<LeaderboardPlayerData> ListFrom(List<Dictionary<string, object>> entries)
		{
			List<LeaderboardPlayerData> list = new List<LeaderboardPlayerData>(entries.Count);
			foreach (Dictionary<string, object> entry in entries)
			{
				LeaderboardPlayerData data = new LeaderboardPlayerData();
				if (data.LoadJson(entry))
				{
					list.Add(data);
				}
			}
			return list;
		}
	}
}
