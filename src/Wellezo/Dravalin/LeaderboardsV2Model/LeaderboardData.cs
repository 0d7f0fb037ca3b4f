using System.Collections.Generic;

namespace Wellezo.Dravalin.LeaderboardsV2Model
{
	/// <summary>
	/// A page of a board's entries, best first.
	/// </summary>
	public class LeaderboardData
	{
		public List<LeaderboardPlayerData> Entries = new List<LeaderboardPlayerData>();
	}
}
