using System.Collections.Generic;

namespace Wellezo.Dravalin.GuildsModelV2
{
	/// <summary>
	/// A guild's member (or requester) list as the service sends it: { "members": [ ... ] }.
	/// </summary>
	public class GuildMembersDataModel : ILoadJson
	{
		public List<GuildMemberDataModel> Members = new List<GuildMemberDataModel>();

		public bool LoadJson(object json)
		{
			Dictionary<string, object> dict = json as Dictionary<string, object>;
			if (dict == null)
			{
				return false;
			}
			List<object> list = dict.ContainsKey("members") ? dict["members"] as List<object> : new List<object>();
			Members = DataModelHelpers.ListFromJsonOrDefault<GuildMemberDataModel>(list);
			return Members != null;
		}
	}
}
