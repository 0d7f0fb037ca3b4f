using System.Collections.Generic;

namespace Wellezo.Dravalin.GuildsModelV2
{
	/// <summary>
	/// A guild with its members as the service sends it: { "guild": { id, name, desc, banner, open, minLevel,
	/// data }, "members": [ ... ] }. Data is the guild's shared record (event seed, campaign actions, results).
	/// </summary>
	public class FullGuildDataModel : ILoadJson
	{
		public string Id;
		public string Name;
		public string Description;
		public string Banner;
		public bool Open;
		public int MinLevel;
		public Dictionary<string, object> Data;
		public List<GuildMemberDataModel> Members;

		public bool LoadJson(object json)
		{
			Dictionary<string, object> dict = json as Dictionary<string, object>;
			Dictionary<string, object> guild = dict == null ? null : WellezoUtil.GetDictionary(dict, "guild");
			if (guild == null)
			{
				return false;
			}
			Id = WellezoUtil.GetOrDefaultString(guild, "id", null);
			Name = WellezoUtil.GetOrDefaultString(guild, "name", string.Empty);
			Description = WellezoUtil.GetOrDefaultString(guild, "desc", string.Empty);
			Banner = WellezoUtil.GetOrDefaultString(guild, "banner", string.Empty);
			Open = WellezoUtil.GetOrDefaultBoolean(guild, "open", true);
			MinLevel = WellezoUtil.GetOrDefaultInt32(guild, "minLevel", 0);
			Data = WellezoUtil.GetDictionary(guild, "data") ?? new Dictionary<string, object>();
			GuildMembersDataModel members = new GuildMembersDataModel();
			if (!members.LoadJson(dict))
			{
				return false;
			}
			Members = members.Members;
			return !string.IsNullOrEmpty(Id);
		}
	}
}
