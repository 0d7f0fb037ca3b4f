// Stand-in for the maker's track (analytics) service, the far side of WellezoTrack: it answers the requests under
// "track/" that reach the service host, and records every stat it receives, one JSON line each
// ({"player", "event", "stat"}), in Track/events.jsonl under ServiceHost.StoreRoot (the data folder). Send-key
// requests ("buildSendKey", "rebuildSendKey") are answered with a new key, which is recorded too.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Wellezo.Core.UnityUtil;

namespace ServiceStandIns
{
	public static class TrackServiceStandIn
	{
		public const string Route = "track/";

		public static string RecordFile
		{
			get { return Path.Combine(ServiceHost.StoreRoot, "Track", "events.jsonl"); }
		}

		[ModuleInitializer]
		internal static void Install()
		{
			ServiceHost.Register(Route, Handle);
		}

		private static string Handle(string method, string path, Dictionary<string, object> body, string playerId, out int status)
		{
			string eventType = path.Substring(path.LastIndexOf('/') + 1);
			Dictionary<string, object> stat = body != null ? new Dictionary<string, object>(body) : new Dictionary<string, object>();

			string reply = "{\"success\":true}";
			if (eventType == "buildSendKey" || eventType == "rebuildSendKey")
			{
				string sendKey = Guid.NewGuid().ToString("N");
				stat["sendKey"] = sendKey;
				Dictionary<string, object> answer = new Dictionary<string, object>();
				answer["sendKey"] = sendKey;
				reply = Json.Serialize(answer);
			}

			Dictionary<string, object> record = new Dictionary<string, object>();
			record["player"] = playerId;
			record["event"] = eventType;
			record["stat"] = stat;
			Directory.CreateDirectory(Path.GetDirectoryName(RecordFile));
			File.AppendAllText(RecordFile, Json.Serialize(record) + "\n");

			status = 200;
			return reply;
		}
	}
}
