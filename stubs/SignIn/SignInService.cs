// Stand-in for the maker's sign-in service (the far side of anonymous sign-in): a device presents its secret
// user key and gets back a session for the account bound to that key, a new anonymous account with a new
// player id the first time. Accounts and session tokens are kept in files under RootFolder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Wellezo.Core.UnityUtil;

namespace ServiceStandIns
{
	public static class SignInService
	{
		/// <summary>
		/// How long a session token stays good.
		/// </summary>
		public static readonly TimeSpan SessionLifetime = TimeSpan.FromDays(30);

		private const long kFirstZid = 100000001;

		private static string s_rootFolder;

		/// <summary>
		/// Defaults to "SignIn" under ServiceHost.StoreRoot.
		/// </summary>
		public static string RootFolder
		{
			get { return string.IsNullOrEmpty(s_rootFolder) ? Path.Combine(ServiceHost.StoreRoot, "SignIn") : s_rootFolder; }
			set { s_rootFolder = value; }
		}

		private static string AccountsFile
		{
			get { return Path.Combine(RootFolder, "accounts.json"); }
		}

		private static string SessionsFile
		{
			get { return Path.Combine(RootFolder, "sessions.json"); }
		}

		/// <summary>
		/// Signs in the account bound to userKey, creating it when the key is new. status 200 with
		/// {"zid", "playerId", "token", "expires"}; 403 with null for an empty key; 0 with null when
		/// the network is down.
		/// </summary>
		public static Dictionary<string, object> AuthenticateAnonymous(string userKey, out int status)
		{
			if (!ServiceHost.Online)
			{
				status = 0;
				return null;
			}
			if (string.IsNullOrEmpty(userKey))
			{
				status = 403;
				return null;
			}

			Dictionary<string, object> accountsFile = ReadJson(AccountsFile);
			Dictionary<string, object> accounts = Accounts(accountsFile);
			string keyHash = Hash(userKey);
			Dictionary<string, object> account;
			object found;
			if (accounts.TryGetValue(keyHash, out found) && found is Dictionary<string, object>)
			{
				account = (Dictionary<string, object>)found;
			}
			else
			{
				long zid = accountsFile.ContainsKey("nextZid") ? Convert.ToInt64(accountsFile["nextZid"], CultureInfo.InvariantCulture) : kFirstZid;
				accountsFile["nextZid"] = zid + 1;
				account = new Dictionary<string, object>();
				account["zid"] = zid;
				account["playerId"] = zid.ToString(CultureInfo.InvariantCulture);
				accounts[keyHash] = account;
				WriteJson(AccountsFile, accountsFile);
			}

			status = 200;
			return IssueSession(account);
		}

		/// <summary>
		/// Binds userKey's account to the player that sessionToken belongs to (the device proves it
		/// plays as that player) and signs it in: status 200 with a new session as from
		/// AuthenticateAnonymous; 403 with null for an empty key or a token that is not good.
		/// </summary>
		public static Dictionary<string, object> Associate(string userKey, string sessionToken, out int status)
		{
			if (!ServiceHost.Online)
			{
				status = 0;
				return null;
			}
			string playerId = PlayerIdForToken(sessionToken);
			if (string.IsNullOrEmpty(userKey) || playerId == null)
			{
				status = 403;
				return null;
			}
			Dictionary<string, object> accountsFile = ReadJson(AccountsFile);
			Dictionary<string, object> accounts = Accounts(accountsFile);
			Dictionary<string, object> account = null;
			foreach (object other in accounts.Values)
			{
				Dictionary<string, object> candidate = other as Dictionary<string, object>;
				if (candidate != null && candidate["playerId"] as string == playerId)
				{
					account = candidate;
					break;
				}
			}
			if (account == null)
			{
				status = 403;
				return null;
			}
			accounts[Hash(userKey)] = account;
			WriteJson(AccountsFile, accountsFile);
			status = 200;
			return IssueSession(account);
		}

		private static Dictionary<string, object> IssueSession(Dictionary<string, object> account)
		{
			string token = Guid.NewGuid().ToString("N");
			string expires = (DateTime.UtcNow + SessionLifetime).ToString("o", CultureInfo.InvariantCulture);
			Dictionary<string, object> sessions = ReadJson(SessionsFile);
			foreach (string oldToken in new List<string>(sessions.Keys))
			{
				if (PlayerIdForToken(sessions, oldToken) == null)
				{
					sessions.Remove(oldToken);
				}
			}
			Dictionary<string, object> sessionEntry = new Dictionary<string, object>();
			sessionEntry["playerId"] = account["playerId"];
			sessionEntry["expires"] = expires;
			sessions[token] = sessionEntry;
			WriteJson(SessionsFile, sessions);

			Dictionary<string, object> reply = new Dictionary<string, object>();
			reply["zid"] = account["zid"];
			reply["playerId"] = account["playerId"];
			reply["token"] = token;
			reply["expires"] = expires;
			return reply;
		}

		/// <summary>
		/// The player a session token belongs to; null for a token never issued or expired.
		/// </summary>
		public static string PlayerIdForToken(string token)
		{
			if (string.IsNullOrEmpty(token))
			{
				return null;
			}
			return PlayerIdForToken(ReadJson(SessionsFile), token);
		}

		private static string PlayerIdForToken(Dictionary<string, object> sessions, string token)
		{
			object found;
			Dictionary<string, object> entry = sessions.TryGetValue(token, out found) ? found as Dictionary<string, object> : null;
			if (entry == null)
			{
				return null;
			}
			DateTime expires;
			if (!DateTime.TryParse(entry["expires"] as string, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out expires) || expires.ToUniversalTime() <= DateTime.UtcNow)
			{
				return null;
			}
			return entry["playerId"] as string;
		}

		private static Dictionary<string, object> Accounts(Dictionary<string, object> accountsFile)
		{
			Dictionary<string, object> accounts = accountsFile.ContainsKey("accounts") ? accountsFile["accounts"] as Dictionary<string, object> : null;
			if (accounts == null)
			{
				accounts = new Dictionary<string, object>();
				accountsFile["accounts"] = accounts;
			}
			return accounts;
		}

		private static string Hash(string text)
		{
			using (SHA256 sha = SHA256.Create())
			{
				byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text));
				StringBuilder sb = new StringBuilder();
				foreach (byte b in hash)
				{
					sb.Append(b.ToString("x2", CultureInfo.InvariantCulture));
				}
				return sb.ToString();
			}
		}

		private static Dictionary<string, object> ReadJson(string path)
		{
			if (!File.Exists(path))
			{
				return new Dictionary<string, object>();
			}
			return Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object> ?? new Dictionary<string, object>();
		}

		private static void WriteJson(string path, Dictionary<string, object> value)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, Json.Serialize(value));
		}
	}
}
