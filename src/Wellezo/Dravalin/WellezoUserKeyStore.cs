using System;
using UnityEngine;

namespace Wellezo.Dravalin
{
	/// <summary>
	/// Keeps the device's own account key, and the player id it signed in as, in the player's
	/// preferences. The key is the device's anonymous identity: while it is kept, every sign-in
	/// returns the same player.
	/// </summary>
	public class WellezoUserKeyStore : MonoBehaviourSingleton<WellezoUserKeyStore>
	{
		private const string kUserKey = "WellezoUserKey";
		private const string kPlayerIdKey = "WellezoUserKeyPlayerId";

		/// <summary>
		/// Fields never stored are null.
		/// </summary>
		public UserKeyData RetrieveStoredUserKeyData()
		{
			UserKeyData data = new UserKeyData();
			data.userKey = Read(kUserKey);
			data.playerId = Read(kPlayerIdKey);
			return data;
		}

		/// <summary>
		/// The stored key; with none stored, null, or with createIfMissing a new random key that is
		/// stored at once.
		/// </summary>
		public string RetrieveStoredUserKey(bool createIfMissing)
		{
			string userKey = Read(kUserKey);
			if (userKey == null && createIfMissing)
			{
				userKey = Guid.NewGuid().ToString("N");
				PlayerPrefs.SetString(kUserKey, userKey);
				PlayerPrefs.Save();
			}
			return userKey;
		}

		/// <summary>
		/// Replaces what is stored; a null field is stored as none.
		/// </summary>
		public void StoreUserKeyData(UserKeyData data)
		{
			PlayerPrefs.SetString(kUserKey, data.userKey ?? string.Empty);
			PlayerPrefs.SetString(kPlayerIdKey, data.playerId ?? string.Empty);
			PlayerPrefs.Save();
		}

		private static string Read(string key)
		{
			string value = PlayerPrefs.GetString(key, string.Empty);
			return string.IsNullOrEmpty(value) ? null : value;
		}
	}
}
