using System.Collections.Generic;
using System.Linq;
using Wellezo.Dravalin.LeaderboardsV2Model;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin
{
	/// <summary>
	/// Client of the leaderboards service. Boards keep one score table per week; periodsAgo picks an earlier
	/// week (null or 0: this one). Each answer reaches its callback on a later frame; without a signed-in player
	/// the service cannot be reached and the answer is NETWORK_ERROR with no data.
	/// </summary>
	public static class LeaderboardsV2
	{
		public delegate void Callback<T>(CallbackArgs<T> args);

		/// <summary>
		/// Result (SUCCESS is 0) and, on success, the reply's data in ResponseContainer.Data.
		/// </summary>
		public class CallbackArgs<T>
		{
			public CallbackArgsBase.ResultCode Result;
			public ResponseContainer<T> ResponseContainer;

			public override string ToString()
			{
				return "LeaderboardsV2 result " + Result;
			}
		}

		public class ResponseContainer<T>
		{
			public T Data;
		}

		/// <summary>
		/// Requests go with the game's own credentials instead of the player's once set; the stand-in service
		/// answers both alike.
		/// </summary>
		public static bool UseAppAuthentication { get; set; }

		private static void Answer<T>(Callback<T> callback, System.Func<T> read)
		{
			bool reachable = !string.IsNullOrEmpty(SVGameManager.PlayerIDString);
			CallbackArgs<T> args = new CallbackArgs<T>();
			if (reachable)
			{
				args.Result = CallbackArgsBase.ResultCode.SUCCESS;
				args.ResponseContainer = new ResponseContainer<T> { Data = read() };
			}
			else
			{
				args.Result = CallbackArgsBase.ResultCode.NETWORK_ERROR;
			}
			ServiceReplies.Deliver(() =>
			{
				if (callback != null)
				{
					callback(args);
				}
			});
		}

		/// <summary>
		/// Adds amount to playerId's score of this week on board, in tier; data is kept with the entry.
		/// </summary>
		public static void IncrementScore(string playerId, string board, long amount, string tier, Dictionary<string, object> data, Callback<GenericDataModel> callback)
		{
			Answer(callback, () => new GenericDataModel { Data = LeaderboardsServer.Increment(board, playerId, amount, tier, data) });
		}

		/// <summary>
		/// playerId's entry with up to `before` entries above and `after` below it; with sameTierOnly, only
		/// entries of the player's tier. Empty when the player has no entry.
		/// </summary>
		public static void GetScoresAssociatedWithPlayer(string playerId, string board, int before, int after, bool sameTierOnly, int? periodsAgo, Callback<GetPlayerDataResult> callback)
		{
			Answer(callback, () =>
			{
				List<Dictionary<string, object>> ranked = LeaderboardsServer.Ranked(board, periodsAgo ?? 0, null);
				Dictionary<string, object> own = ranked.FirstOrDefault(e => WellezoUtil.GetOrDefaultString(e, "playerId", null) == playerId);
				GetPlayerDataResult result = new GetPlayerDataResult();
				if (own == null)
				{
					return result;
				}
				if (sameTierOnly)
				{
					ranked = LeaderboardsServer.Ranked(board, periodsAgo ?? 0, WellezoUtil.GetOrDefaultString(own, "tier", string.Empty));
				}
				int index = ranked.FindIndex(e => WellezoUtil.GetOrDefaultString(e, "playerId", null) == playerId);
				int first = System.Math.Max(0, index - before);
				int last = System.Math.Min(ranked.Count - 1, index + after);
				result.Data = LeaderboardPlayerData.ListFrom(ranked.GetRange(first, last - first + 1));
				return result;
			});
		}

		/// <summary>
		/// `count` entries of tier (all tiers when null) from place start + 1 on, at most maxCount. The stand-in
		/// service keeps no profiles or friend lists, so includeProfiles, friendsOnly and useCache change nothing.
		/// </summary>
		public static void GetLeaderboardData(string board, int start, int count, int maxCount, string tier, bool includeProfiles, bool friendsOnly,
			int? periodsAgo, bool useCache, Callback<LeaderboardData> callback)
		{
			Answer(callback, () =>
			{
				List<Dictionary<string, object>> ranked = LeaderboardsServer.Ranked(board, periodsAgo ?? 0, tier);
				int take = System.Math.Max(0, System.Math.Min(System.Math.Min(count, maxCount), ranked.Count - start));
				return new LeaderboardData { Entries = LeaderboardPlayerData.ListFrom(ranked.Skip(start).Take(take).ToList()) };
			});
		}

		/// <summary>
		/// The best `count` entries of tier. The stand-in service keeps no buckets, profiles or friend lists, so
		/// bucketId, includeProfiles, friendsOnly and useCache change nothing.
		/// </summary>
		public static void GetLeaderboardTierTopInfo(string board, int count, string tier, int? periodsAgo, string bucketId, bool includeProfiles, bool friendsOnly,
			bool useCache, Callback<LeaderboardTierBucketInfo> callback)
		{
			Answer(callback, () => new LeaderboardTierBucketInfo
			{
				Tier = tier,
				Entries = LeaderboardPlayerData.ListFrom(LeaderboardsServer.Ranked(board, periodsAgo ?? 0, tier).Take(count).ToList()),
			});
		}
	}
}
