using System;
using System.Collections.Generic;
using System.Globalization;
using ServiceStandIns;

namespace Wellezo.Dravalin
{
	/// <summary>
	/// Anonymous sign-in: the device signs in with its own secret user key and gets the session of
	/// the player bound to it, a new player the first time. UseSession makes a session the device's
	/// own (stored, and the one DapiClientV2 calls under). Callbacks get (session, null) or
	/// (null, error message).
	/// </summary>
	public static class WellezoMiSocialAnonymous
	{
		/// <summary>
		/// Signs in with the device's key (made and stored first if the device has none); the
		/// session in use does not change.
		/// </summary>
		public static void Authenticate(Action<WellezoUsersession, string> callback)
		{
			string userKey = WellezoUserKeyStore.Singleton.RetrieveStoredUserKey(true);
			int status;
			Dictionary<string, object> reply = SignInService.AuthenticateAnonymous(userKey, out status);
			Answer(reply, status, callback);
		}

		/// <summary>
		/// Binds the device's key to the player of session (a session of that player the device
		/// holds), so later sign-ins return that player; the callback gets a new session for it,
		/// which is not put in use.
		/// </summary>
		public static void Associate(WellezoUsersession session, Action<WellezoUsersession, string> callback)
		{
			string userKey = WellezoUserKeyStore.Singleton.RetrieveStoredUserKey(true);
			int status;
			Dictionary<string, object> reply = SignInService.Associate(userKey, session.SessionToken, out status);
			Answer(reply, status, callback);
		}

		/// <summary>
		/// Stores session as the device's anonymous session, remembers its player with the key, and
		/// makes it the session DapiClientV2 calls under.
		/// </summary>
		public static void UseSession(WellezoUsersession session)
		{
			UserKeyData keyData = WellezoUserKeyStore.Singleton.RetrieveStoredUserKeyData();
			keyData.playerId = session.PlayerId;
			WellezoUserKeyStore.Singleton.StoreUserKeyData(keyData);
			WellezoUsersessionManager.Singleton.StoreSession(session);
			DapiClientV2.Singleton.SetToUserContext(session);
		}

		/// <summary>
		/// Drops the device's player and signs in as a new anonymous player, whose session is put in
		/// use. The old key and sessions are forgotten only once the new player exists; on failure
		/// nothing changes.
		/// </summary>
		public static void DeleteStoredSessions(Action<WellezoUsersession, string> callback)
		{
			string userKey = Guid.NewGuid().ToString("N");
			int status;
			Dictionary<string, object> reply = SignInService.AuthenticateAnonymous(userKey, out status);
			Answer(reply, status, delegate(WellezoUsersession session, string error)
			{
				if (session != null)
				{
					foreach (ZDKSNID snid in Enum.GetValues(typeof(ZDKSNID)))
					{
						WellezoUsersessionManager.Singleton.DeleteSession(snid);
					}
					UserKeyData keyData = new UserKeyData();
					keyData.userKey = userKey;
					WellezoUserKeyStore.Singleton.StoreUserKeyData(keyData);
					UseSession(session);
				}
				callback(session, error);
			});
		}

		private static void Answer(Dictionary<string, object> reply, int status, Action<WellezoUsersession, string> callback)
		{
			if (reply == null)
			{
				callback(null, status == 0 ? "Sign-in service unreachable" : "Sign-in refused, status " + status);
				return;
			}
			WellezoUsersession session = new WellezoUsersession();
			session.SnId = ZDKSNID.Anonymous;
			session.Zid = Convert.ToInt64(reply["zid"], CultureInfo.InvariantCulture);
			session.PlayerId = reply["playerId"] as string;
			session.SessionToken = reply["token"] as string;
			session.Expires = reply["expires"] as string;
			callback(session, null);
		}
	}
}
