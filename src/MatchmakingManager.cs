using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finds other players for the neighbour bar through the social service's matchmaking over player profiles.
/// The local player is never among the matches; results arrive on a later frame, keyed by player id.
/// </summary>
public class MatchmakingManager : MonoBehaviour
{
	public static MatchmakingManager Instance { get; private set; }

	private void Awake()
	{
		Instance = this;
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	public void StartRequestMatches(PlayerQuery query, Action<SODictionary<PlayerMatchmakingData>> callback)
	{
		SODictionary<PlayerMatchmakingData> matches = new SODictionary<PlayerMatchmakingData>();
		string playerId = SVGameManager.PlayerIDString;
		if (!string.IsNullOrEmpty(playerId))
		{
			HashSet<string> excluded = new HashSet<string>(query.ExcludePlayerIds);
			excluded.Add(playerId);
			foreach (string found in SocialServer.FindPlayers(query.MinLevel, query.MaxLevel, query.MaxSecondsPlayed, excluded, query.Size))
			{
				matches[found] = new PlayerMatchmakingData(found);
			}
		}
		Wellezo.Dravalin.ServiceReplies.Deliver(() =>
		{
			if (callback != null)
			{
				callback(matches);
			}
		});
	}
}
