// Stand-in for the maker's "oops" notice service, the far side of SVOopsManager: it answers the requests under
// "oops/" that reach the service host. The notices are kept in Oops/notices.json under ServiceHost.StoreRoot (the
// data folder), a JSON list of {id, players: [playerId...] (absent or empty: every player), title, body, button
// ({locale: text}), currency, amount, scale}. "oops/notices" (GET) answers {notices: [...]} with the ones for the
// signed-in player that the player has not completed; "oops/complete" (POST {id}) records the notice as completed
// for the player in Oops/completed/{player}.json.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Wellezo.Core.UnityUtil;

namespace ServiceStandIns
{
	public static class OopsServer
	{
		public const string Route = "oops/";

		public static string NoticesFile
		{
			get { return Path.Combine(ServiceHost.StoreRoot, "Oops", "notices.json"); }
		}

		private static string CompletedFile(string playerId)
		{
			return Path.Combine(ServiceHost.StoreRoot, "Oops", "completed", ServiceHost.SafeName(playerId) + ".json");
		}

		[ModuleInitializer]
		internal static void Install()
		{
			ServiceHost.Register(Route, Handle);
		}

		private static string Handle(string method, string path, Dictionary<string, object> body, string playerId, out int status)
		{
			if (string.IsNullOrEmpty(playerId))
			{
				status = 401;
				return "{\"error\":\"no player\"}";
			}
			List<object> completed = ReadList(CompletedFile(playerId));
			if (path == Route + "notices" && method == "GET")
			{
				List<object> notices = new List<object>();
				foreach (object item in ReadList(NoticesFile))
				{
					Dictionary<string, object> notice = item as Dictionary<string, object>;
					if (notice == null || !notice.ContainsKey("id") || completed.Contains(notice["id"] as string))
					{
						continue;
					}
					IList players = notice.ContainsKey("players") ? notice["players"] as IList : null;
					if (players != null && players.Count > 0 && !players.Contains(playerId))
					{
						continue;
					}
					notices.Add(notice);
				}
				Dictionary<string, object> answer = new Dictionary<string, object>();
				answer["notices"] = notices;
				status = 200;
				return Json.Serialize(answer);
			}
			if (path == Route + "complete" && method == "POST")
			{
				string id = body != null && body.ContainsKey("id") ? body["id"] as string : null;
				if (string.IsNullOrEmpty(id))
				{
					status = 400;
					return "{\"error\":\"no notice id\"}";
				}
				if (!completed.Contains(id))
				{
					completed.Add(id);
					Directory.CreateDirectory(Path.GetDirectoryName(CompletedFile(playerId)));
					File.WriteAllText(CompletedFile(playerId), Json.Serialize(completed));
				}
				status = 200;
				return "{}";
			}
			status = 404;
			return "{\"error\":\"unknown oops request " + path + "\"}";
		}

		private static List<object> ReadList(string file)
		{
			if (!File.Exists(file))
			{
				return new List<object>();
			}
			return Json.Deserialize(File.ReadAllText(file)) as List<object> ?? new List<object>();
		}
	}
}
