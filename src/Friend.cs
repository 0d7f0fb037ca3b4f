using System.Collections.Generic;

/// <summary>
/// Another player as the social service's profile summary describes them (see
/// SocialManager.GetBlobSummaryDataToSave for the keys): names, city, level, population and play statistics.
/// Times are unix seconds.
/// </summary>
public class Friend
{
	/// <summary>
	/// Players who started less than this long ago count as new.
	/// </summary>
	public const long NewPlayerSeconds = 172800L;

	/// <summary>
	/// Players away longer than this are about to lapse.
	/// </summary>
	public const long AlmostLapsedSeconds = 259200L;

	private readonly Dictionary<string, object> _summary;

	public Friend(string playerId, Dictionary<string, object> summary, bool isFriend)
	{
		PlayerID = playerId;
		_summary = summary ?? new Dictionary<string, object>();
		this.isFriend = isFriend;
	}

	public string PlayerID { get; private set; }

	/// <summary>
	/// True for a friend from a connected social network; false for a player met in the game.
	/// </summary>
	public bool isFriend { get; internal set; }

	public string Name
	{
		get { return WellezoUtil.GetOrDefaultString(_summary, "name", null); }
	}

	/// <summary>
	/// The name as shown to other players: first name and the initial of the last ("Anna B."); empty without a name.
	/// </summary>
	public string AnonymousName
	{
		get { return SocialManager.MakeAnonymousName(Name); }
	}

	public string AnonymousOrCityName
	{
		get { return string.IsNullOrEmpty(Name) ? CityName : AnonymousName; }
	}

	public string CityName
	{
		get { return WellezoUtil.GetOrDefaultString(_summary, "city", string.Empty); }
	}

	public string cityQuote
	{
		get { return WellezoUtil.GetOrDefaultString(_summary, "quote", string.Empty); }
	}

	/// <summary>
	/// The gender loc key the player chose; empty when unstated.
	/// </summary>
	public string Gender
	{
		get { return WellezoUtil.GetOrDefaultString(_summary, "gender", string.Empty); }
	}

	/// <summary>
	/// The player's picture (a sprite name or an address); empty when the player has none.
	/// </summary>
	public string Picture
	{
		get { return WellezoUtil.GetOrDefaultString(_summary, "pic", string.Empty); }
	}

	public string LanguageLocale
	{
		get { return WellezoUtil.GetOrDefaultString(_summary, "lng", "en_US"); }
	}

	public int Level
	{
		get { return WellezoUtil.GetOrDefaultInt32(_summary, "lvl", 0); }
	}

	public int Population
	{
		get { return WellezoUtil.GetOrDefaultInt32(_summary, "pop", 0); }
	}

	public int MaxCoinsProduced
	{
		get { return WellezoUtil.GetOrDefaultInt32(_summary, "coin", 0); }
	}

	public int MaxVisits
	{
		get { return WellezoUtil.GetOrDefaultInt32(_summary, "vst", 0); }
	}

	public int MaxFranchisesFunded
	{
		get { return WellezoUtil.GetOrDefaultInt32(_summary, "frn", 0); }
	}

	public int NumHousesPlaced
	{
		get { return WellezoUtil.GetOrDefaultInt32(_summary, "nh", 0); }
	}

	public int NumBusinessesPlaced
	{
		get { return WellezoUtil.GetOrDefaultInt32(_summary, "nb", 0); }
	}

	public int NumExpansionsCompleted
	{
		get { return WellezoUtil.GetOrDefaultInt32(_summary, "nx", 0); }
	}

	public int NumVisits
	{
		get { return WellezoUtil.GetOrDefaultInt32(_summary, "NumVisits", 0); }
	}

	public int NumFollowers
	{
		get { return WellezoUtil.GetOrDefaultInt32(_summary, "NumFollowers", 0); }
	}

	public long FirstPlayedTimestamp
	{
		get { return WellezoUtil.GetOrDefaultInt64(_summary, "first", 0L); }
	}

	public long LastPlayedTimestamp
	{
		get { return WellezoUtil.GetOrDefaultInt64(_summary, "last", 0L); }
	}

	public bool IsNewPlayer
	{
		get { return FirstPlayedTimestamp > 0 && SVTime.CurrentUnix() - FirstPlayedTimestamp < NewPlayerSeconds; }
	}

	public bool HasAlmostLapsed
	{
		get { return SVTime.CurrentUnix() - LastPlayedTimestamp > AlmostLapsedSeconds; }
	}

	/// <summary>
	/// What a report about this player sends along: the player id and the profile as known.
	/// </summary>
	public Dictionary<string, object> GetJsonReportData()
	{
		Dictionary<string, object> data = new Dictionary<string, object>(_summary);
		data["playerId"] = PlayerID;
		return data;
	}
}
