using System.Collections.Generic;

namespace Wellezo.Dravalin.LeaderboardsV2Model
{
	/// <summary>
	/// The entries around one player on a board (Data), the player's own among them.
	/// </summary>
	public class GetPlayerDataResult
	{
		public List<LeaderboardPlayerData> Data = new List<LeaderboardPlayerData>();
	}
}
