using System;
using System.Collections.Generic;

namespace Wellezo.Dravalin.GuildsV2
{
	/// <summary>
	/// Client of the guilds service's player-to-player messages (guild notifications): SendMessageTo leaves a
	/// message in a player's inbox, TakeMessages collects and clears the signed-in player's.
	/// </summary>
	public class EventMessenger
	{
		public void SendMessageTo(string playerId, string text, Dictionary<string, object> data, Action<CallbackArgs> callback)
		{
			Guilds.Call(localId => GuildsServer.SendMessage(localId, playerId, text, data), r => new CallbackArgs(r), callback);
		}

		/// <summary>
		/// Each message is { "from", "text", "data", "ts" }; an empty list when none waits or on failure.
		/// </summary>
		public void TakeMessages(Action<List<Dictionary<string, object>>> callback)
		{
			Guilds.Call(localId => GuildsServer.TakeMessages(localId), r => r == null ? new List<Dictionary<string, object>>() : WellezoUtil.GetList(r, "messages"), callback);
		}
	}
}
