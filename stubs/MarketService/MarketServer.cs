// Stand-in for the maker's player market (auctions) service, the far side of Wellezo.Dravalin.WellezoMarket: it
// answers the requests under "auctions/" that reach the service host. Every listing is one JSON file
// Market/{appId}/{marketId}.json under ServiceHost.StoreRoot, so one player's listing is what another player's
// search finds. A listing has the keys WellezoMarketItem reads (appId, marketId, ownerId, style, entity, state,
// startTime; buyerId, buyTime and buys once bought; endTime once closed; times in Unix seconds).
// Paths under auctions/app/{appId}/:
//   player/{playerId}/market/{marketId}        PUT   lists {"entity", "style"} as the player's open listing
//   player/{playerId}/market/{marketId}/buy    PUT   the player buys an open listing
//   player/{playerId}/market/{marketId}/close  POST  the owner closes an open listing
//   market/{marketId}                          GET   the listing
//   market                                     POST  the listings of {"marketIds"} that exist, in that order
//   market/search                              POST  {"markets": listings whose fields equal each of "params"}
// A player may act only as themselves (the signed-in player); errors come back as {"error"} with an HTTP status.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using Wellezo.Core.UnityUtil;
using Wellezo.Dravalin;

namespace ServiceStandIns
{
	public static class MarketServer
	{
		public const string Route = "auctions/";

		public static string RootFolder
		{
			get { return Path.Combine(ServiceHost.StoreRoot, "Market"); }
		}

		[ModuleInitializer]
		internal static void Install()
		{
			ServiceHost.Register(Route, Handle);
		}

		private static string Handle(string method, string path, Dictionary<string, object> body, string playerId, out int status)
		{
			string[] parts = path.Split('/');
			if (parts.Length < 4 || parts[1] != "app")
			{
				return Error(404, "unknown market path", out status);
			}
			string appId = parts[2];
			string appFolder = Path.Combine(RootFolder, ServiceHost.SafeName(appId));

			if (parts[3] == "player" && parts.Length >= 7 && parts[5] == "market")
			{
				if (string.IsNullOrEmpty(playerId) || parts[4] != playerId)
				{
					return Error(403, "a player may only act as themselves", out status);
				}
				string action = parts.Length == 8 ? parts[7] : null;
				if (parts.Length == 7 && method == "PUT")
				{
					return Create(appFolder, appId, playerId, parts[6], body, out status);
				}
				if (action == "buy" && method == "PUT")
				{
					return Buy(appFolder, playerId, parts[6], out status);
				}
				if (action == "close" && method == "POST")
				{
					return Close(appFolder, playerId, parts[6], out status);
				}
			}
			else if (parts[3] == "market")
			{
				if (parts.Length == 4 && method == "POST")
				{
					return FetchMany(appFolder, body, out status);
				}
				if (parts.Length == 5 && parts[4] == "search" && method == "POST")
				{
					return Search(appFolder, body, out status);
				}
				if (parts.Length == 5 && method == "GET")
				{
					Dictionary<string, object> item = Load(appFolder, parts[4]);
					if (item == null)
					{
						return Error(404, "no listing " + parts[4], out status);
					}
					status = 200;
					return Json.Serialize(item);
				}
			}
			return Error(404, "unknown market call " + method + " " + path, out status);
		}

		private static string Create(string appFolder, string appId, string playerId, string marketId, Dictionary<string, object> body, out int status)
		{
			Dictionary<string, object> existing = Load(appFolder, marketId);
			if (existing != null && WellezoUtil.GetOrDefaultString(existing, "ownerId", null) != playerId)
			{
				return Error(409, "listing " + marketId + " belongs to another player", out status);
			}
			Dictionary<string, object> item = new Dictionary<string, object>();
			item["appId"] = appId;
			item["marketId"] = marketId;
			item["ownerId"] = playerId;
			item["style"] = body == null ? null : WellezoUtil.GetOrDefaultString(body, "style", null);
			item["entity"] = body == null ? null : WellezoUtil.GetDictionary(body, "entity");
			item["state"] = (int)WellezoMarketItemState.Open;
			item["buys"] = 0;
			item["startTime"] = Now();
			Save(appFolder, item);
			status = 200;
			return Json.Serialize(item);
		}

		private static string Buy(string appFolder, string playerId, string marketId, out int status)
		{
			Dictionary<string, object> item = Load(appFolder, marketId);
			if (item == null)
			{
				return Error(404, "no listing " + marketId, out status);
			}
			if (WellezoUtil.GetOrDefaultInt32(item, "state", 0) != (int)WellezoMarketItemState.Open)
			{
				return Error(409, "listing " + marketId + " is not open", out status);
			}
			item["state"] = (int)WellezoMarketItemState.Sold;
			item["buyerId"] = playerId;
			item["buyTime"] = Now();
			item["buys"] = WellezoUtil.GetOrDefaultInt32(item, "buys", 0) + 1;
			Save(appFolder, item);
			status = 200;
			return Json.Serialize(item);
		}

		private static string Close(string appFolder, string playerId, string marketId, out int status)
		{
			Dictionary<string, object> item = Load(appFolder, marketId);
			if (item == null)
			{
				return Error(404, "no listing " + marketId, out status);
			}
			if (WellezoUtil.GetOrDefaultString(item, "ownerId", null) != playerId)
			{
				return Error(403, "only the owner closes a listing", out status);
			}
			if (WellezoUtil.GetOrDefaultInt32(item, "state", 0) != (int)WellezoMarketItemState.Open)
			{
				return Error(409, "listing " + marketId + " is not open", out status);
			}
			item["state"] = (int)WellezoMarketItemState.Closed;
			item["endTime"] = Now();
			Save(appFolder, item);
			status = 200;
			return Json.Serialize(item);
		}

		private static string FetchMany(string appFolder, Dictionary<string, object> body, out int status)
		{
			List<object> found = new List<object>();
			List<string> ids = body == null ? null : WellezoUtil.GetList<string>(body, "marketIds");
			if (ids != null)
			{
				foreach (string id in ids)
				{
					Dictionary<string, object> item = Load(appFolder, id);
					if (item != null)
					{
						found.Add(item);
					}
				}
			}
			status = 200;
			return Json.Serialize(found);
		}

		private static string Search(string appFolder, Dictionary<string, object> body, out int status)
		{
			Dictionary<string, object> parameters = (body == null ? null : WellezoUtil.GetDictionary(body, "params")) ?? new Dictionary<string, object>();
			List<object> found = new List<object>();
			if (Directory.Exists(appFolder))
			{
				string[] files = Directory.GetFiles(appFolder, "*.json");
				Array.Sort(files, StringComparer.Ordinal);
				foreach (string file in files)
				{
					Dictionary<string, object> item = Json.Deserialize(File.ReadAllText(file)) as Dictionary<string, object>;
					if (item != null && Matches(item, parameters))
					{
						found.Add(item);
					}
				}
			}
			Dictionary<string, object> reply = new Dictionary<string, object>();
			reply["markets"] = found;
			status = 200;
			return Json.Serialize(reply);
		}

		// Each parameter must equal the listing's field of the same name (numbers and text compared as text).
		private static bool Matches(Dictionary<string, object> item, Dictionary<string, object> parameters)
		{
			foreach (KeyValuePair<string, object> parameter in parameters)
			{
				object value;
				if (!item.TryGetValue(parameter.Key, out value) || Text(value) != Text(parameter.Value))
				{
					return false;
				}
			}
			return true;
		}

		private static string Text(object value)
		{
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		private static long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}

		private static Dictionary<string, object> Load(string appFolder, string marketId)
		{
			string file = Path.Combine(appFolder, ServiceHost.SafeName(marketId) + ".json");
			return File.Exists(file) ? Json.Deserialize(File.ReadAllText(file)) as Dictionary<string, object> : null;
		}

		private static void Save(string appFolder, Dictionary<string, object> item)
		{
			Directory.CreateDirectory(appFolder);
			File.WriteAllText(Path.Combine(appFolder, ServiceHost.SafeName((string)item["marketId"]) + ".json"), Json.Serialize(item));
		}

		private static string Error(int code, string message, out int status)
		{
			status = code;
			Dictionary<string, object> reply = new Dictionary<string, object>();
			reply["error"] = message;
			return Json.Serialize(reply);
		}
	}
}
