using System.Collections.Generic;

namespace Wellezo.Dravalin.GuildsModelV2
{
	/// <summary>
	/// One player in a guild's member or requester list: { "playerId", "role", "joined" (unix ms) }.
	/// </summary>
	public class GuildMemberDataModel : ILoadJson
	{
		public string PlayerId;
		public string Role;
		public long JoinedMilliseconds;

		public bool LoadJson(object json)
		{
			Dictionary<string, object> dict = json as Dictionary<string, object>;
			if (dict == null || !dict.ContainsKey("playerId"))
			{
				return false;
			}
			PlayerId = WellezoUtil.GetOrDefaultString(dict, "playerId", null);
			Role = WellezoUtil.GetOrDefaultString(dict, "role", "member");
			JoinedMilliseconds = WellezoUtil.GetOrDefaultInt64(dict, "joined", 0L);
			return !string.IsNullOrEmpty(PlayerId);
		}
	}
}
