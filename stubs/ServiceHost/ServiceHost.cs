// Stand-in for the maker's service host (the "api" hostname the game builds from its WellezoServiceHostname
// setting): requests are never dialled; the in-process stand-in servers answer them. Holds whether the
// network is up, the folder the stand-in servers keep their state in, and the routes of the REST services.
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Wellezo.Core.UnityUtil;

namespace ServiceStandIns
{
	public static class ServiceHost
	{
		/// <summary>
		/// Answers a request for a path under the service URL. status is an HTTP status; the
		/// return value is the reply's JSON text (null when there is none).
		/// </summary>
		public delegate string Handler(string method, string path, Dictionary<string, object> body, string playerId, out int status);

		private static readonly List<KeyValuePair<string, Handler>> s_routes = new List<KeyValuePair<string, Handler>>();
		private static string s_storeRoot;

		/// <summary>
		/// False takes the network down: nothing is reachable and requests fail as a lost
		/// connection does (status 0).
		/// </summary>
		public static bool Online = true;

		/// <summary>
		/// Where the stand-in servers keep their files. Defaults to "Services" in the data folder;
		/// two data folders given the same root share one server side (one player on two devices).
		/// </summary>
		public static string StoreRoot
		{
			get
			{
				if (string.IsNullOrEmpty(s_storeRoot))
				{
					return Path.Combine(Application.persistentDataPath, "Services");
				}
				return s_storeRoot;
			}
			set { s_storeRoot = value; }
		}

		public static bool IsReachable(string hostOrUrl)
		{
			return Online && !string.IsNullOrEmpty(hostOrUrl);
		}

		/// <summary>
		/// Routes requests whose path starts with pathPrefix to handler; a later registration for
		/// the same prefix replaces the earlier one.
		/// </summary>
		public static void Register(string pathPrefix, Handler handler)
		{
			s_routes.RemoveAll(r => r.Key == pathPrefix);
			s_routes.Add(new KeyValuePair<string, Handler>(pathPrefix, handler));
		}

		/// <summary>
		/// Delivers a request to the longest matching route. url may be absolute (scheme and host
		/// are dropped) or a path. The body crosses as JSON text, as on the wire, so the handler
		/// gets plain JSON values and not the caller's objects.
		/// </summary>
		public static string Dispatch(string method, string url, Dictionary<string, object> body, string playerId, out int status)
		{
			if (!Online)
			{
				status = 0;
				return null;
			}
			string path = PathOf(url);
			KeyValuePair<string, Handler> best = default(KeyValuePair<string, Handler>);
			foreach (KeyValuePair<string, Handler> route in s_routes)
			{
				if (path.StartsWith(route.Key) && (best.Key == null || route.Key.Length > best.Key.Length))
				{
					best = route;
				}
			}
			if (best.Value == null)
			{
				status = 404;
				return "{\"error\":\"no service at " + path + "\"}";
			}
			Dictionary<string, object> sent = body == null ? null : Json.Deserialize(Json.Serialize(body)) as Dictionary<string, object>;
			return best.Value(method, path, sent, playerId, out status);
		}

		private static string PathOf(string url)
		{
			if (url == null)
			{
				return string.Empty;
			}
			int scheme = url.IndexOf("://");
			if (scheme >= 0)
			{
				int slash = url.IndexOf('/', scheme + 3);
				url = slash < 0 ? string.Empty : url.Substring(slash + 1);
			}
			return url.TrimStart('/');
		}

		/// <summary>
		/// A file-name-safe form of an id or type name (keeps letters, digits, '-', '_' and '.').
		/// </summary>
		public static string SafeName(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return "_";
			}
			char[] chars = name.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				char c = chars[i];
				if (!(char.IsLetterOrDigit(c) || c == '-' || c == '_' || c == '.'))
				{
					chars[i] = '_';
				}
			}
			string safe = new string(chars);
			return safe == "." || safe == ".." ? "_" + safe : safe;
		}
	}
}
