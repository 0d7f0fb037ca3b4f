using UnityEngine;

namespace Wellezo.Dravalin
{
	/// <summary>
	/// The sessions the device holds, one per social network, kept in the player's preferences so
	/// that they outlive the run.
	/// </summary>
	public class WellezoUsersessionManager : MonoBehaviourSingleton<WellezoUsersessionManager>
	{
		private const string kKeyPrefix = "WellezoUsersession.";

		/// <summary>
		/// The stored session for snid, or null. An expired one is returned only with allowExpired.
		/// </summary>
		public WellezoUsersession GetSession(ZDKSNID snid, bool allowExpired = true)
		{
			WellezoUsersession session = WellezoUsersession.FromJson(PlayerPrefs.GetString(kKeyPrefix + snid, string.Empty));
			if (session == null || (!allowExpired && session.IsExpired))
			{
				return null;
			}
			return session;
		}

		public void StoreSession(WellezoUsersession session)
		{
			PlayerPrefs.SetString(kKeyPrefix + session.SnId, session.ToJson());
			PlayerPrefs.Save();
		}

		public void DeleteSession(ZDKSNID snid)
		{
			PlayerPrefs.SetString(kKeyPrefix + snid, string.Empty);
			PlayerPrefs.Save();
		}
	}
}
