using System;
using System.Collections.Generic;
using System.Globalization;
using Wellezo.Core.UnityUtil;

namespace Wellezo.Dravalin
{
	/// <summary>
	/// A signed-in session on one social network: the account id (Zid), the game's player id, the
	/// session token the services accept, and when it expires (round-trip date text).
	/// </summary>
	public class WellezoUsersession
	{
		public ZDKSNID SnId;
		public long Zid;
		public string PlayerId;
		public string SessionToken;
		public string Expires;

		public bool IsExpired
		{
			get
			{
				DateTime expires;
				if (!DateTime.TryParse(Expires, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out expires))
				{
					return true;
				}
				return expires.ToUniversalTime() <= DateTime.UtcNow;
			}
		}

		public string ToJson()
		{
			Dictionary<string, object> dict = new Dictionary<string, object>();
			dict["snid"] = (long)SnId;
			dict["zid"] = Zid;
			dict["playerId"] = PlayerId;
			dict["token"] = SessionToken;
			dict["expires"] = Expires;
			return Json.Serialize(dict);
		}

		/// <summary>
		/// Null when text is not a session written by ToJson.
		/// </summary>
		public static WellezoUsersession FromJson(string text)
		{
			Dictionary<string, object> dict = Json.Deserialize(text) as Dictionary<string, object>;
			if (dict == null || !dict.ContainsKey("zid") || !dict.ContainsKey("token"))
			{
				return null;
			}
			WellezoUsersession session = new WellezoUsersession();
			session.SnId = dict.ContainsKey("snid") ? (ZDKSNID)Convert.ToInt32(dict["snid"], CultureInfo.InvariantCulture) : ZDKSNID.Anonymous;
			session.Zid = Convert.ToInt64(dict["zid"], CultureInfo.InvariantCulture);
			session.PlayerId = dict.ContainsKey("playerId") ? dict["playerId"] as string : null;
			session.SessionToken = dict["token"] as string;
			session.Expires = dict.ContainsKey("expires") ? dict["expires"] as string : null;
			return session;
		}
	}
}
