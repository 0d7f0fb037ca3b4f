using System;
using System.Collections.Generic;
using Wellezo.Dravalin.GuildsModelV2;

namespace Wellezo.Dravalin.GuildsV2
{
	/// <summary>
	/// Client of the guilds service: membership of the signed-in player and, for leaders, of others.
	/// </summary>
	public static class Members
	{
		public static void Leave(string guildId, Action<CallbackArgs> callback)
		{
			Guilds.Call(playerId => GuildsServer.Leave(guildId, playerId), r => new CallbackArgs(r), callback);
		}

		public static void Kick(string guildId, string memberId, Action<CallbackArgs> callback)
		{
			Guilds.Call(playerId => GuildsServer.Kick(guildId, playerId, memberId), r => new CallbackArgs(r), callback);
		}

		/// <summary>
		/// Makes memberId a leader (leader true) or a plain member.
		/// </summary>
		public static void SetLeader(string guildId, string memberId, bool leader, Action<CallbackArgs> callback)
		{
			Guilds.Call(playerId => GuildsServer.SetRole(guildId, playerId, memberId, leader ? "leader" : "member"), r => new CallbackArgs(r), callback);
		}

		/// <summary>
		/// Stores the signed-in player's entry of the guild's shared campaign record.
		/// </summary>
		public static void SetData(string guildId, Dictionary<string, object> data, Action<CallbackArgs<FullGuildDataModel>> callback)
		{
			Guilds.Call(playerId => GuildsServer.SetMemberData(guildId, playerId, data), r => new CallbackArgs<FullGuildDataModel>(r), callback);
		}

		/// <summary>
		/// Adds amount to the signed-in player's daily counter stat ("donated" or "received") in the guild record.
		/// </summary>
		public static void AddStat(string guildId, string stat, int amount, Action<CallbackArgs> callback)
		{
			long day = SVTime.CurrentUnix() / 86400L;
			Guilds.Call(playerId => GuildsServer.AddMemberStat(guildId, playerId, stat, amount, day), r => new CallbackArgs(r), callback);
		}
	}
}
