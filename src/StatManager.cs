using System;
using UnityEngine;
using Wellezo.Dravalin;
using Wellezo.Dravalin.Services.Common;
using Wellezo.Dravalin.Services.Track;

/// <summary>
/// The game's analytics front: every Track* call becomes one stat of the track service, sent
/// through the game's analytics client (WellezoTrack), which signs it with the player and posts
/// it. Counts follow the counter / kingdom / phylum / class / family / genus taxonomy; a count
/// without a value counts 1; a milestone goes as the count's attribute.
/// </summary>
public partial class StatManager : MonoBehaviour
{
	private static StatManager _instance;

	public static StatManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = SVSingleton<StatManager>.Get();
			}
			return _instance;
		}
	}

	private void Awake()
	{
		_instance = this;
	}

	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	#region Counts

	public void TrackCount(string counter, string kingdom, string phylum = null, string classs = null, string family = null, string genus = null, long value = 1, string milestone = null)
	{
		Track.LogCount(counter, ToInt(value), new Taxonomy(kingdom, phylum, classs, family, genus), milestone);
	}

	public void TrackCount(string counter, string kingdom, string phylum, long value)
	{
		TrackCount(counter, kingdom, phylum, null, null, null, value);
	}

	public void TrackCount(string counter, string kingdom, string phylum, string classs, long value)
	{
		TrackCount(counter, kingdom, phylum, classs, null, null, value);
	}

	public void TrackCount(string counter, string kingdom, string phylum, string classs, string family, long value)
	{
		TrackCount(counter, kingdom, phylum, classs, family, null, value);
	}

	#endregion

	/// <summary>
	/// A change of currency or goods: flow is "inflow" or "outflow", the taxonomy says what it
	/// was for. The milestone and the other player (trackingFriendId) go with it as its second
	/// and third currency fields, the economy record's free text.
	/// </summary>
	public void TrackEconomy(long amount, string currency, string flow, string kingdom, string phylum, string classs = null, string family = null, string genus = null, string milestone = null, string trackingFriendId = null)
	{
		Track.LogEconomy(ToInt(amount), currency, new Taxonomy(kingdom, phylum, classs, family, genus), milestone, trackingFriendId, null, flow);
	}

	/// <summary>A social action (follow, unfollow, visit ...) towards another player.</summary>
	public void TrackSocial(long value, string action, string targetPlayerId, string kingdom = null, string phylum = null, string classs = null, string family = null, string genus = null, string milestone = null)
	{
		Zid[] targets = string.IsNullOrEmpty(targetPlayerId) ? new Zid[0] : new Zid[] { new Zid(targetPlayerId) };
		Track.LogSocial(action, targets, new Taxonomy(kingdom, phylum, classs, family, genus), null, ToInt(value), milestone);
	}

	public void TrackSocial(string action, string targetPlayerId)
	{
		TrackSocial(1, action, targetPlayerId);
	}

	/// <summary>The language the player chose.</summary>
	public void TrackLanguage(string language)
	{
		Track.LogLanguage(language, null, null, null, true);
	}

	/// <summary>How many buildings of the city touch no road.</summary>
	public void TrackDisconnectedBuildings()
	{
		int buildings = 0;
		CountDisconnectedBuildings(ref buildings);
		Track.LogCount("disconnected_buildings", buildings, new Taxonomy("board", "roads"));
	}

	/// <summary>Counts the buildings that touch no road (StatManager.Roads.cs).</summary>
	partial void CountDisconnectedBuildings(ref int count);

	/// <summary>The analytics client the stats go out through (to the track service).</summary>
	private static WellezoTrack Track
	{
		get { return WellezoTrack.Initialize(); }
	}

	private static int ToInt(long value)
	{
		return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, value));
	}
}
