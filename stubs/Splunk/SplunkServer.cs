// Stand-in for the maker's log upload service (splunk), the far side of SplunkAppender: it answers the requests
// under "splunk/" that reach the service host and records every log event it receives, one JSON line each, in
// Splunk/events.jsonl under ServiceHost.StoreRoot (the data folder).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using Wellezo.Core.UnityUtil;

namespace ServiceStandIns
{
	public static class SplunkServer
	{
		public const string Route = "splunk/";

		public static string RecordFile
		{
			get { return Path.Combine(ServiceHost.StoreRoot, "Splunk", "events.jsonl"); }
		}

		[ModuleInitializer]
		internal static void Install()
		{
			ServiceHost.Register(Route, Handle);
		}

		private static string Handle(string method, string path, Dictionary<string, object> body, string playerId, out int status)
		{
			IList events = body != null && body.ContainsKey("events") ? body["events"] as IList : null;
			if (method != "POST" || events == null)
			{
				status = 400;
				return "{\"error\":\"expected POST {events: [...]}\"}";
			}
			StringBuilder lines = new StringBuilder();
			foreach (object logEvent in events)
			{
				lines.Append(Json.Serialize(logEvent)).Append('\n');
			}
			Directory.CreateDirectory(Path.GetDirectoryName(RecordFile));
			File.AppendAllText(RecordFile, lines.ToString());
			status = 200;
			return "{\"received\":" + events.Count + "}";
		}
	}
}
