// Stand-in for the maker's finder (matchmaking) service, the far side of WellezoFinder: it answers the requests
// under "finder/" that reach the service host. Documents are kept as files per app and index under
// Finder/ in ServiceHost.StoreRoot (the data folder); a player may put only the document keyed by their own id.
// A query returns the index's documents that pass its parameters ("excludePlayerIds" [{"playerId"}] drops those
// documents, "requiredProtoIds" [{"protoId"}] keeps those with a franchise of one of the protoIds,
// "fromTimestamp"/"toTimestamp" bound "lastUpdateTime"), newest first, paged by "from" and "size".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using Wellezo.Core.UnityUtil;

namespace ServiceStandIns
{
	public static class FinderServiceStandIn
	{
		public const string Route = "finder/";

		public static string RootFolder
		{
			get { return Path.Combine(ServiceHost.StoreRoot, "Finder"); }
		}

		[ModuleInitializer]
		internal static void Install()
		{
			ServiceHost.Register(Route, Handle);
		}

		// Paths: finder/app/{app}/index/{index}/document/{id} (PUT) and finder/app/{app}/index/{index}/query/{query} (POST).
		private static string Handle(string method, string path, Dictionary<string, object> body, string playerId, out int status)
		{
			string[] parts = path.Split('/');
			if (parts.Length != 7 || parts[1] != "app" || parts[3] != "index")
			{
				status = 404;
				return "{\"error\":\"unknown finder path\"}";
			}
			string indexFolder = Path.Combine(RootFolder, ServiceHost.SafeName(parts[2]), ServiceHost.SafeName(parts[4]));
			if (parts[5] == "document" && method == "PUT")
			{
				if (string.IsNullOrEmpty(playerId) || parts[6] != playerId)
				{
					status = 403;
					return "{\"error\":\"a player may only put their own document\"}";
				}
				Directory.CreateDirectory(indexFolder);
				File.WriteAllText(Path.Combine(indexFolder, ServiceHost.SafeName(parts[6]) + ".json"), Json.Serialize(body ?? new Dictionary<string, object>()));
				status = 200;
				return "{}";
			}
			if (parts[5] == "query" && method == "POST")
			{
				Dictionary<string, object> parameters = (body != null && body.ContainsKey("params") ? body["params"] as Dictionary<string, object> : null) ?? new Dictionary<string, object>();
				Dictionary<string, object> reply = new Dictionary<string, object>();
				reply["matches"] = Query(indexFolder, parameters);
				status = 200;
				return Json.Serialize(reply);
			}
			status = 404;
			return "{\"error\":\"unknown finder call\"}";
		}

		private static List<object> Query(string indexFolder, Dictionary<string, object> parameters)
		{
			HashSet<string> excluded = Values(parameters, "excludePlayerIds", "playerId");
			HashSet<string> protoIds = Values(parameters, "requiredProtoIds", "protoId");
			long from = Number(parameters, "fromTimestamp", long.MinValue);
			long to = Number(parameters, "toTimestamp", long.MaxValue);

			List<Dictionary<string, object>> found = new List<Dictionary<string, object>>();
			if (Directory.Exists(indexFolder))
			{
				foreach (string file in Directory.GetFiles(indexFolder, "*.json"))
				{
					Dictionary<string, object> document = Json.Deserialize(File.ReadAllText(file)) as Dictionary<string, object>;
					if (document == null || excluded.Contains(Convert.ToString(document.ContainsKey("_id") ? document["_id"] : null, CultureInfo.InvariantCulture)))
					{
						continue;
					}
					long updated = Number(document, "lastUpdateTime", 0);
					if (updated < from || updated > to)
					{
						continue;
					}
					if (protoIds.Count > 0 && !HasFranchiseOf(document, protoIds))
					{
						continue;
					}
					found.Add(document);
				}
			}
			found.Sort(delegate(Dictionary<string, object> a, Dictionary<string, object> b)
			{
				int byTime = Number(b, "lastUpdateTime", 0).CompareTo(Number(a, "lastUpdateTime", 0));
				return byTime != 0 ? byTime : string.CompareOrdinal(Convert.ToString(a["_id"], CultureInfo.InvariantCulture), Convert.ToString(b["_id"], CultureInfo.InvariantCulture));
			});

			int skip = (int)Math.Max(0, Number(parameters, "from", 0));
			int size = (int)Math.Max(0, Number(parameters, "size", found.Count));
			List<object> page = new List<object>();
			for (int i = skip; i < found.Count && page.Count < size; i++)
			{
				page.Add(found[i]);
			}
			return page;
		}

		private static bool HasFranchiseOf(Dictionary<string, object> document, HashSet<string> protoIds)
		{
			List<object> franchises = document.ContainsKey("franchises") ? document["franchises"] as List<object> : null;
			if (franchises == null)
			{
				return false;
			}
			foreach (object franchise in franchises)
			{
				Dictionary<string, object> dict = franchise as Dictionary<string, object>;
				if (dict != null && dict.ContainsKey("protoId") && protoIds.Contains(Convert.ToString(dict["protoId"], CultureInfo.InvariantCulture)))
				{
					return true;
				}
			}
			return false;
		}

		private static HashSet<string> Values(Dictionary<string, object> parameters, string listKey, string valueKey)
		{
			HashSet<string> values = new HashSet<string>();
			List<object> list = parameters.ContainsKey(listKey) ? parameters[listKey] as List<object> : null;
			if (list == null)
			{
				return values;
			}
			foreach (object entry in list)
			{
				Dictionary<string, object> dict = entry as Dictionary<string, object>;
				if (dict != null && dict.ContainsKey(valueKey))
				{
					values.Add(Convert.ToString(dict[valueKey], CultureInfo.InvariantCulture));
				}
			}
			return values;
		}

		private static long Number(Dictionary<string, object> dict, string key, long defaultValue)
		{
			object value;
			if (!dict.TryGetValue(key, out value) || value == null)
			{
				return defaultValue;
			}
			try
			{
				return Convert.ToInt64(value, CultureInfo.InvariantCulture);
			}
			catch (FormatException)
			{
				return defaultValue;
			}
		}
	}
}
