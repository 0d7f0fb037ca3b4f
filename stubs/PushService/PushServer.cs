// Stand-in for the maker's push notification service, the far side of PushNotificationManager: it answers the
// requests under "push/" that reach the service host. "push/preferences" (PUT {disabled: [notifId...]}) keeps the
// sender's switched-off notification ids in Push/preferences/{player}.json; "push/send" (POST {to, notifId, text,
// phylum, class}) records the notification, with its sender and time, as one JSON line in Push/{to}.jsonl under
// ServiceHost.StoreRoot (the data folder), unless the recipient switched that id off (then it is dropped, status 200
// with "delivered": false).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using Wellezo.Core.UnityUtil;

namespace ServiceStandIns
{
	public static class PushServer
	{
		public const string Route = "push/";

		public static string RootFolder
		{
			get { return Path.Combine(ServiceHost.StoreRoot, "Push"); }
		}

		public static string InboxFile(string playerId)
		{
			return Path.Combine(RootFolder, ServiceHost.SafeName(playerId) + ".jsonl");
		}

		private static string PreferencesFile(string playerId)
		{
			return Path.Combine(RootFolder, "preferences", ServiceHost.SafeName(playerId) + ".json");
		}

		[ModuleInitializer]
		internal static void Install()
		{
			ServiceHost.Register(Route, Handle);
		}

		private static string Handle(string method, string path, Dictionary<string, object> body, string playerId, out int status)
		{
			if (string.IsNullOrEmpty(playerId) || body == null)
			{
				status = 400;
				return "{\"error\":\"a signed-in player and a body are needed\"}";
			}
			if (path == Route + "preferences" && method == "PUT")
			{
				Directory.CreateDirectory(Path.GetDirectoryName(PreferencesFile(playerId)));
				File.WriteAllText(PreferencesFile(playerId), Json.Serialize(body));
				status = 200;
				return "{}";
			}
			if (path == Route + "send" && method == "POST")
			{
				string to = body.ContainsKey("to") ? body["to"] as string : null;
				if (string.IsNullOrEmpty(to))
				{
					status = 400;
					return "{\"error\":\"no recipient\"}";
				}
				long notifId = body.ContainsKey("notifId") ? Convert.ToInt64(body["notifId"], CultureInfo.InvariantCulture) : -1;
				if (IsDisabled(to, notifId))
				{
					status = 200;
					return "{\"delivered\":false}";
				}
				Dictionary<string, object> record = new Dictionary<string, object>(body);
				record["from"] = playerId;
				record["time"] = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
				Directory.CreateDirectory(RootFolder);
				File.AppendAllText(InboxFile(to), Json.Serialize(record) + "\n");
				status = 200;
				return "{\"delivered\":true}";
			}
			status = 404;
			return "{\"error\":\"unknown push request " + path + "\"}";
		}

		private static bool IsDisabled(string playerId, long notifId)
		{
			string file = PreferencesFile(playerId);
			if (!File.Exists(file))
			{
				return false;
			}
			Dictionary<string, object> preferences = Json.Deserialize(File.ReadAllText(file)) as Dictionary<string, object>;
			IList disabled = preferences != null && preferences.ContainsKey("disabled") ? preferences["disabled"] as IList : null;
			if (disabled == null)
			{
				return false;
			}
			foreach (object id in disabled)
			{
				if (Convert.ToInt64(id, CultureInfo.InvariantCulture) == notifId)
				{
					return true;
				}
			}
			return false;
		}
	}
}
