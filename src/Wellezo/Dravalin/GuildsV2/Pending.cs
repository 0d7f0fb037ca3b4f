using System;
using Wellezo.Dravalin.GuildsModelV2;

namespace Wellezo.Dravalin.GuildsV2
{
	/// <summary>
	/// Client of the guilds service: join requests. An open guild takes a requester at once
	/// (REQUEST_JOIN_OPEN_GUILD_SUCCEEDED); a closed one keeps the request for a leader to answer
	/// (REQUEST_JOIN_CLOSED_GUILD_SUCCEEDED).
	/// </summary>
	public static class Pending
	{
		/// <summary>
		/// The signed-in player asks to join guildId. With a playerId, a leader lets that player in instead
		/// (accepting the player's request).
		/// </summary>
		public static void PostRequestOrInvite(string guildId, string playerId, Action<CallbackArgs<GuildMembersDataModel>> callback)
		{
			if (playerId == null)
			{
				Guilds.Call(localId => GuildsServer.RequestJoin(guildId, localId), r => new CallbackArgs<GuildMembersDataModel>(r), callback);
			}
			else
			{
				Guilds.Call(localId => GuildsServer.AnswerRequest(guildId, localId, playerId, true), r => new CallbackArgs<GuildMembersDataModel>(r), callback);
			}
		}

		public static void Get(string guildId, Action<CallbackArgs<GuildMembersDataModel>> callback)
		{
			Guilds.Call(localId => GuildsServer.GetRequesters(guildId), r => new CallbackArgs<GuildMembersDataModel>(r), callback);
		}

		public static void Deny(string guildId, string playerId, Action<CallbackArgs> callback)
		{
			Guilds.Call(localId => GuildsServer.AnswerRequest(guildId, localId, playerId, false), r => new CallbackArgs(r), callback);
		}

		/// <summary>
		/// Withdraws all of the signed-in player's open join requests.
		/// </summary>
		public static void DeleteMine(Action<CallbackArgs> callback)
		{
			Guilds.Call(localId => GuildsServer.DeleteRequestsOfPlayer(localId), r => new CallbackArgs(r), callback);
		}
	}
}
