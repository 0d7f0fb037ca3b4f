using System;

namespace Wellezo.Dravalin.Services.Common
{
	/// <summary>
	/// The identity a service client signs its requests with: the device's user key, account id,
	/// social network and user id on it, the game's player id once known, and the session token
	/// with its expiry.
	/// </summary>
	public class ServiceSession
	{
		public ServiceSession(string userKey, Zid zid, Snid snid, Snuid snuid)
		{
			UserKey = userKey;
			Zid = zid;
			Snid = snid;
			Snuid = snuid;
		}

		public string UserKey { get; private set; }
		public Zid Zid { get; private set; }
		public Snid Snid { get; private set; }
		public Snuid Snuid { get; private set; }
		public Pid? PlayerId { get; private set; }
		public string Token { get; private set; }
		public DateTime Expires { get; private set; }

		public void SetPlayerId(Pid playerId)
		{
			PlayerId = playerId;
		}

		public void SetToken(string token, DateTime expires)
		{
			Token = token;
			Expires = expires;
		}
	}
}
