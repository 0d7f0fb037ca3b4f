using System.Collections.Generic;
using Wellezo.Dravalin.GuildsModelV2;

/// <summary>
/// One player of a guild (or one player asking to join it), as the guilds service listed them.
/// </summary>
public class GuildMemberInfo
{
	private readonly GuildInfo _guild;

	public GuildMemberInfo(GuildInfo guild, GuildMemberDataModel model)
	{
		_guild = guild;
		Id = model.PlayerId;
		IsLeader = model.Role == "leader";
		JoinDateMilliseconds = model.JoinedMilliseconds / 1000L;
	}

	public string Id { get; private set; }

	public bool IsLeader { get; private set; }

	/// <summary>
	/// When the player joined the guild (or asked to), in unix seconds despite the name: every caller compares
	/// it with second-based times (chat message times, the first-play time) and formats it as seconds.
	/// </summary>
	public long JoinDateMilliseconds { get; private set; }

	/// <summary>
	/// Points scored in the running guild event; GuildEventManager sets them as it replays the week.
	/// </summary>
	public int Trophies { get; set; }

	/// <summary>
	/// 1-based place among the guild's members by Trophies (earlier joiners first on a tie); 0 for a requester.
	/// </summary>
	public int Rank
	{
		get { return _guild == null ? 0 : _guild.RankOf(this); }
	}

	/// <summary>
	/// Goods given to guild requests over the last seven days.
	/// </summary>
	public int Donated7Days
	{
		get { return _guild == null ? 0 : _guild.SumStat(Id, "donated", 7); }
	}

	/// <summary>
	/// Goods collected from guild requests over the last seven days.
	/// </summary>
	public int Received7Days
	{
		get { return _guild == null ? 0 : _guild.SumStat(Id, "received", 7); }
	}
}
