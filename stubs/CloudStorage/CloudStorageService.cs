// Stand-in for the maker's cloud blob storage service (the far side of MobileStorageManager): blobs and append
// blobs per player and blob type, each with a CAS token that changes on every write, kept as files under
// RootFolder, so that what one call stores the next call reads back. A caller proves who it is with its session
// token (checked with the sign-in stand-in). Anyone may read a blob or add to an append blob; only the owner may
// write, create or clear one, and a write must carry the blob's current CAS token. A saved "guildEvent" blob is also
// handed to the leaderboards service, which keeps the guild's event score from it.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ServiceStandIns
{
	public static class CloudStorageService
	{
		// The status codes the game reads (WellezoConstants): served, no such blob, refused.
		public const string StatusSuccess = WellezoConstants.StorageStatusCodeSuccess;
		public const string StatusNotFound = WellezoConstants.StorageStatusCodeFailure;
		public const string StatusRefused = WellezoConstants.StorageStatusCodeFailureAuth;

		/// <summary>
		/// A blob read of type T also returns the pending entries of the append blob T + this suffix
		/// (as "appendBlob" inside a JSON-object blob).
		/// </summary>
		public const string AppendSuffix = "_append";

		private const string kBlobExt = ".blob";
		private const string kAppendExt = ".append";
		private const string kCasExt = ".cas";
		private const string kHeadersExt = ".headers";

		private static string s_rootFolder;

		/// <summary>
		/// Defaults to "CloudStorage" under ServiceHost.StoreRoot.
		/// </summary>
		public static string RootFolder
		{
			get { return string.IsNullOrEmpty(s_rootFolder) ? Path.Combine(ServiceHost.StoreRoot, "CloudStorage") : s_rootFolder; }
			set { s_rootFolder = value; }
		}

		/// <summary>
		/// A request-level answer: Status is 200 when the request was served (then Results holds one
		/// {"status_code", "data"} entry per player id), 403 when refused (bad session, another
		/// player's blob, CAS mismatch, blob already there), 0 when the network is down.
		/// </summary>
		public class Reply
		{
			public int Status;
			public string Error;
			public Dictionary<string, object> Results = new Dictionary<string, object>();
			internal string Requester;
		}

		/// <summary>
		/// The CAS tokens of these players' blobs (or append blobs); 404 for one that does not exist.
		/// </summary>
		public static Reply GetCas(string sessionToken, string blobType, List<string> playerIds, bool append)
		{
			Reply reply = Begin(sessionToken);
			if (reply.Status != 200)
			{
				return reply;
			}
			foreach (string playerId in playerIds)
			{
				string path = BlobPath(playerId, blobType, append);
				Dictionary<string, object> data = new Dictionary<string, object>();
				if (File.Exists(path))
				{
					data["cas"] = ReadCas(path);
					AddResult(reply, playerId, StatusSuccess, data);
				}
				else
				{
					AddResult(reply, playerId, StatusNotFound, data);
				}
			}
			return reply;
		}

		/// <summary>
		/// The contents and CAS tokens of these players' blobs (or append blobs). A missing blob is 404;
		/// a missing append blob is 404 with empty contents (nothing appended yet). With deleteOnGet,
		/// the caller's own pending append entries are cleared once read.
		/// </summary>
		public static Reply GetBlobs(string sessionToken, string blobType, List<string> playerIds, bool append, bool deleteOnGet)
		{
			Reply reply = Begin(sessionToken);
			if (reply.Status != 200)
			{
				return reply;
			}
			foreach (string playerId in playerIds)
			{
				string path = BlobPath(playerId, blobType, append);
				Dictionary<string, object> data = new Dictionary<string, object>();
				if (!File.Exists(path))
				{
					if (append)
					{
						data["blob"] = string.Empty;
					}
					AddResult(reply, playerId, StatusNotFound, data);
					continue;
				}
				string contents = File.ReadAllText(path);
				string pendingPath = append ? path : BlobPath(playerId, blobType + AppendSuffix, true);
				bool pendingDelivered = append;
				if (!append && File.Exists(pendingPath))
				{
					string merged = WithAppendBlob(contents, File.ReadAllText(pendingPath));
					pendingDelivered = merged != contents;
					contents = merged;
				}
				if (deleteOnGet && pendingDelivered && playerId == reply.Requester)
				{
					Write(pendingPath, string.Empty);
				}
				data["blob"] = contents;
				data["cas"] = ReadCas(path);
				AddResult(reply, playerId, StatusSuccess, data);
			}
			return reply;
		}

		/// <summary>
		/// Replaces the caller's own blob. casToken must be the blob's current token (empty for a
		/// blob that does not exist yet, which is then created). The request's headers (client
		/// version, conflict choice) are kept as the record of the last upload, in a file beside the
		/// blob (LastUploadHeaders).
		/// </summary>
		public static Reply SaveBlob(string sessionToken, string blobType, string playerId, string blob, string casToken, Dictionary<string, string> headers)
		{
			Reply reply = BeginOwnerWrite(sessionToken, playerId);
			if (reply.Status != 200)
			{
				return reply;
			}
			string path = BlobPath(playerId, blobType, false);
			string current = File.Exists(path) ? ReadCas(path) : string.Empty;
			if ((casToken ?? string.Empty) != current)
			{
				return Refuse(reply, "CAS mismatch: the blob was written since this token was read");
			}
			Dictionary<string, object> record = new Dictionary<string, object>();
			if (headers != null)
			{
				foreach (KeyValuePair<string, string> header in headers)
				{
					record[header.Key] = header.Value;
				}
			}
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path + kHeadersExt, Wellezo.Core.UnityUtil.Json.Serialize(record));
			if (blobType == LeaderboardsServer.GuildEventBlobType)
			{
				LeaderboardsServer.TakeGuildEventScore(blob);
			}
			return Stored(reply, playerId, path, blob ?? string.Empty);
		}

		/// <summary>
		/// Creates the caller's own blob; refused when it already exists.
		/// </summary>
		public static Reply CreateBlob(string sessionToken, string blobType, string playerId, string blob)
		{
			Reply reply = BeginOwnerWrite(sessionToken, playerId);
			if (reply.Status != 200)
			{
				return reply;
			}
			string path = BlobPath(playerId, blobType, false);
			if (File.Exists(path))
			{
				return Refuse(reply, "Data present");
			}
			return Stored(reply, playerId, path, blob ?? string.Empty);
		}

		/// <summary>
		/// Adds data at the end of any player's append blob, creating it when missing.
		/// </summary>
		public static Reply SaveAppendBlob(string sessionToken, string blobType, string playerId, string data)
		{
			Reply reply = Begin(sessionToken);
			if (reply.Status != 200)
			{
				return reply;
			}
			string path = BlobPath(playerId, blobType, true);
			string contents = File.Exists(path) ? File.ReadAllText(path) : string.Empty;
			return Stored(reply, playerId, path, contents + (data ?? string.Empty));
		}

		/// <summary>
		/// Removes the caller's own append blob; 404 when there was none.
		/// </summary>
		public static Reply DeleteAppendBlob(string sessionToken, string blobType, string playerId)
		{
			Reply reply = BeginOwnerWrite(sessionToken, playerId);
			if (reply.Status != 200)
			{
				return reply;
			}
			string path = BlobPath(playerId, blobType, true);
			if (!File.Exists(path))
			{
				AddResult(reply, playerId, StatusNotFound, new Dictionary<string, object>());
				return reply;
			}
			File.Delete(path);
			File.Delete(path + kCasExt);
			AddResult(reply, playerId, StatusSuccess, new Dictionary<string, object>());
			return reply;
		}

		/// <summary>
		/// The headers the last accepted SaveBlob of this blob carried; empty when none was made.
		/// </summary>
		public static Dictionary<string, object> LastUploadHeaders(string playerId, string blobType)
		{
			string path = BlobPath(playerId, blobType, false) + kHeadersExt;
			Dictionary<string, object> record = File.Exists(path) ? Wellezo.Core.UnityUtil.Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object> : null;
			return record ?? new Dictionary<string, object>();
		}

		// Checks the session; on success Status is 200 and Requester is the caller's player id.
		private static Reply Begin(string sessionToken)
		{
			Reply reply = new Reply();
			if (!ServiceHost.Online)
			{
				reply.Status = 0;
				reply.Error = "Service unreachable";
				return reply;
			}
			string requester = SignInService.PlayerIdForToken(sessionToken);
			if (requester == null)
			{
				return Refuse(reply, "Invalid or expired session");
			}
			reply.Status = 200;
			reply.Requester = requester;
			return reply;
		}

		private static Reply BeginOwnerWrite(string sessionToken, string playerId)
		{
			Reply reply = Begin(sessionToken);
			if (reply.Status != 200)
			{
				return reply;
			}
			if (reply.Requester != playerId)
			{
				return Refuse(reply, "A player may only write their own blobs");
			}
			return reply;
		}

		private static Reply Refuse(Reply reply, string error)
		{
			reply.Status = int.Parse(StatusRefused, CultureInfo.InvariantCulture);
			reply.Error = error;
			reply.Results.Clear();
			return reply;
		}

		private static Reply Stored(Reply reply, string playerId, string path, string contents)
		{
			Write(path, contents);
			Dictionary<string, object> data = new Dictionary<string, object>();
			data["cas"] = ReadCas(path);
			AddResult(reply, playerId, StatusSuccess, data);
			return reply;
		}

		private static void AddResult(Reply reply, string playerId, string statusCode, Dictionary<string, object> data)
		{
			Dictionary<string, object> entry = new Dictionary<string, object>();
			entry["status_code"] = statusCode;
			entry["data"] = data;
			reply.Results[playerId] = entry;
		}

		// A JSON-object blob gets the pending append text as its "appendBlob" member; other blobs and
		// empty append text are returned as they are.
		private static string WithAppendBlob(string blob, string appendText)
		{
			if (string.IsNullOrEmpty(appendText))
			{
				return blob;
			}
			Dictionary<string, object> dict = Wellezo.Core.UnityUtil.Json.Deserialize(blob) as Dictionary<string, object>;
			if (dict == null)
			{
				return blob;
			}
			dict["appendBlob"] = appendText;
			return Wellezo.Core.UnityUtil.Json.Serialize(dict);
		}

		private static string BlobPath(string playerId, string blobType, bool append)
		{
			return Path.Combine(RootFolder, ServiceHost.SafeName(playerId), ServiceHost.SafeName(blobType) + (append ? kAppendExt : kBlobExt));
		}

		private static string ReadCas(string path)
		{
			string casPath = path + kCasExt;
			return File.Exists(casPath) ? File.ReadAllText(casPath) : string.Empty;
		}

		// Writes the contents and a new CAS token: the write count, then a digest of the contents.
		private static void Write(string path, string contents)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			string oldCas = ReadCas(path);
			long version = 0;
			int dot = oldCas.IndexOf('.');
			if (dot > 0)
			{
				long.TryParse(oldCas.Substring(0, dot), NumberStyles.Integer, CultureInfo.InvariantCulture, out version);
			}
			File.WriteAllText(path, contents);
			File.WriteAllText(path + kCasExt, (version + 1).ToString(CultureInfo.InvariantCulture) + "." + Digest(contents));
		}

		private static string Digest(string contents)
		{
			using (SHA1 sha = SHA1.Create())
			{
				byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(contents));
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < 6; i++)
				{
					sb.Append(hash[i].ToString("x2", CultureInfo.InvariantCulture));
				}
				return sb.ToString();
			}
		}
	}
}
