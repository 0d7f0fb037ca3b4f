using System;
using Wellezo.Dravalin.LeaderboardsV2Model;
using System.Collections;
using System.Collections.Generic;
using Wellezo.Dravalin.Mobile;
using Wellezo.Dravalin;

/// <summary>
///  CVMLeaderboards
///		Leaderboards specific APIs for "CoasterVille" Mobile.
/// </summary>
/// 
public static class CVMLeaderboards
{
	/// <summary>
	///  Reserved for fetching the player's franchise score and tier; currently does nothing.
	/// </summary>
	/// <param name="playerId">Player identifier.</param>
	/// <param name="callback">Callback (not invoked).</param>
	public static void GetFranchiseScores( string playerId, LeaderboardsV2.Callback<LeaderboardData> callback = null )
	{
	}

	/// <summary>
	///  Update the friends' data.
	/// </summary>
	/// <param name="players">Players.</param>
	/// <param name="callback">Called when done.</param>
	public static void UpdateFriendData( List<LeaderboardPlayerData> players, Action callback, bool forceUpdate = false )
	{
		// An empty or missing list still calls back immediately and sends no request, so callers
		// waiting on the callback are not left hanging.
		if( players == null || players.Count == 0 )
		{
			callback();
			return;
		}

		SocialManager socialMgr = SocialManager.Instance;
		List<string> playerIDs = new List<string>();

		foreach( LeaderboardPlayerData lpd in players )
		{
			// Players already known to SocialManager are skipped unless forceUpdate is set, so
			// only unknown players are requested.
			if( forceUpdate || socialMgr.GetFriendByPID( lpd.PlayerId ) == null )
			{
				playerIDs.Add( lpd.PlayerId );
			}
		}

		// The ID list can be empty here when every player is already known; it is still passed on
		// with the callback.
		socialMgr.GetGameDataForFriends( playerIDs, callback );
	}

	public static string CurrentFranchiseLeaderboardName
	{
		get
		{
			// Runtime config can override the leaderboard name; "franchise" is used when no value
			// is set.
			return SVZRuntime.GetOrDefault( "CurrentFranchiseLeaderboard", "franchise" );
		}
	}

	public static void GetCurrentPlayerFranchiseLeaderboard( int numAdjacent, Action<List<LeaderboardPlayerData>> callback )
	{
		LeaderboardsV2.GetScoresAssociatedWithPlayer( SVGameManager.PlayerIDString, CurrentFranchiseLeaderboardName, numAdjacent, numAdjacent, true, null,
		delegate ( LeaderboardsV2.CallbackArgs< GetPlayerDataResult > cb )
		{
			// Null-conditional access hands the callback null when the response or its data is
			// missing, so callers must handle null.
			List<LeaderboardPlayerData> data = cb.ResponseContainer?.Data?.Data;
			callback(data);
		});
	}

	/// <summary>
	///  Gets the top [count] scores for the current franchise leaderboard.
	/// </summary>
	/// <param name="count">Count.</param>
	/// <param name="callback">Called when finished.</param>
	public static void GetTopFranchiseScores( int count, LeaderboardsV2.Callback< LeaderboardData > callback = null )
	{
		LeaderboardsV2.GetLeaderboardData( CurrentFranchiseLeaderboardName, 0, count, count, "diamond-1", false, false, null, true, callback );
	}

	/// <summary>
	/// Fetch the top 100 players for the season from leaderboards and
	/// the storage CAS. This function will be run in COROUTINE.
	/// </summary>
	/// <returns>The coroutine.</returns>
	public static IEnumerator UpdateTopLeaderboardsBlob()
	{
		// This switches app authentication on for every later LeaderboardsV2 call, not just this
		// one; it is not reset here.
		LeaderboardsV2.UseAppAuthentication = true;
		bool waitingOnLBTop = true;
		List<LeaderboardPlayerData> lbEntries = null;
		LeaderboardsV2.GetLeaderboardTierTopInfo( CVMLeaderboards.CurrentFranchiseLeaderboardName, 100, "diamond-1", null, null, false, false, true, 
			delegate( LeaderboardsV2.CallbackArgs< LeaderboardTierBucketInfo > data )
		{
			waitingOnLBTop = false;
			lbEntries = data?.ResponseContainer?.Data?.Entries;
		} );
		bool waitingOnCASResponse = true;
		string cas = null;
		MobileStorageManager.Instance.GetRemoteCAS( "LeaderboardTop", "LeaderboardTop",
		delegate ( List<string> ids, Dictionary<string, System.Object> data )
			{
				// The CAS is read from local storage once the remote fetch has finished.
				cas = MobileStorageManager.Instance.GetCAS( "LeaderboardTop", "LeaderboardTop" );
				waitingOnCASResponse = false;
			},
			delegate( string ids, string data )
			{
				// The failure path also clears the flag so the wait loop ends; cas stays null in
				// that case.
				waitingOnCASResponse = false;
			} );
		//wait for leaderboard response and CAS retrieval
		while( waitingOnCASResponse || waitingOnLBTop )
		{
			yield return null;
		}

		foreach( LeaderboardPlayerData lpd in lbEntries ?? new List<LeaderboardPlayerData>() )
		{

		}
	}
}
