using System;
using System.Collections.Generic;
using Wellezo.Dravalin.GuildsModelV2;

namespace Wellezo.Dravalin.GuildsV2
{
	/// <summary>
	/// Client of the guilds service: guild records. Requests go as the signed-in player
	/// (SVGameManager.PlayerIDString); each answer reaches its callback on a later frame. Without a signed-in
	/// player the service cannot be reached and the answer is NetworkFail.
	/// </summary>
	public static class Guilds
	{
		internal static string LocalPlayerId
		{
			get { return SVGameManager.PlayerIDString; }
		}

		/// <summary>
		/// Runs request against the service as the signed-in player and hands wrap(reply) to callback later.
		/// </summary>
		internal static void Call<TArgs>(Func<string, Dictionary<string, object>> request, Func<Dictionary<string, object>, TArgs> wrap, Action<TArgs> callback)
		{
			string playerId = LocalPlayerId;
			Dictionary<string, object> reply = string.IsNullOrEmpty(playerId) ? null : request(playerId);
			ServiceReplies.Deliver(() =>
			{
				TArgs args = wrap(reply);
				if (callback != null)
				{
					callback(args);
				}
			});
		}

		public static void Create(string name, string description, string banner, bool open, int minLevel, Action<CallbackArgs<FullGuildDataModel>> callback)
		{
			Call(playerId => GuildsServer.Create(playerId, name, description, banner, open, minLevel), r => new CallbackArgs<FullGuildDataModel>(r), callback);
		}

		public static void Edit(string guildId, string description, string banner, bool open, int minLevel, Action<CallbackArgs<FullGuildDataModel>> callback)
		{
			Call(playerId => GuildsServer.Edit(guildId, playerId, description, banner, open, minLevel), r => new CallbackArgs<FullGuildDataModel>(r), callback);
		}

		public static void Get(string guildId, Action<CallbackArgs<FullGuildDataModel>> callback)
		{
			Call(playerId => GuildsServer.GetGuild(guildId), r => new CallbackArgs<FullGuildDataModel>(r), callback);
		}

		/// <summary>
		/// The guild playerId belongs to; PLAYER_NOT_IN_GUILD when none.
		/// </summary>
		public static void GetForPlayer(string playerId, Action<CallbackArgs<FullGuildDataModel>> callback)
		{
			Call(localId => GuildsServer.GetGuildOfPlayer(playerId), r => new CallbackArgs<FullGuildDataModel>(r), callback);
		}

		/// <summary>
		/// Guilds whose name contains name (all when empty) open to players of maxLevel; ResponseContainer.Items.
		/// </summary>
		public static void Search(string name, int maxLevel, int limit, Action<CallbackArgs<FullGuildDataModel>> callback)
		{
			Call(playerId => GuildsServer.Search(name, maxLevel, limit), r => new CallbackArgs<FullGuildDataModel>(r, "guilds"), callback);
		}
	}
}
