using System.Collections.Generic;

namespace Wellezo.Dravalin.LeaderboardsV2Model
{
	/// <summary>
	/// The best entries of one tier of a board.
	/// </summary>
	public class LeaderboardTierBucketInfo
	{
		public string Tier;
		public List<LeaderboardPlayerData> Entries = new List<LeaderboardPlayerData>();
	}
}
