// Stand-in for Facebook's app events service (the far side of WellezoMiSocialFacebook's event tracking): each
// event it receives is recorded as one JSON line ({"event", "valueToSum", "parameters"}) in
// FacebookAppEvents/events.jsonl under ServiceHost.StoreRoot (the data folder). Nothing leaves the device.
using System.Collections.Generic;
using System.IO;
using Wellezo.Core.UnityUtil;

namespace ServiceStandIns
{
	public static class FacebookAppEvents
	{
		public static string RecordFile
		{
			get { return Path.Combine(ServiceHost.StoreRoot, "FacebookAppEvents", "events.jsonl"); }
		}

		/// <summary>
		/// False when the network is down (the event is not recorded).
		/// </summary>
		public static bool LogEvent(string eventName, double? valueToSum, Dictionary<string, object> parameters)
		{
			if (!ServiceHost.Online)
			{
				return false;
			}
			Dictionary<string, object> line = new Dictionary<string, object>();
			line["event"] = eventName;
			if (valueToSum.HasValue)
			{
				line["valueToSum"] = valueToSum.Value;
			}
			line["parameters"] = parameters ?? new Dictionary<string, object>();
			Directory.CreateDirectory(Path.GetDirectoryName(RecordFile));
			File.AppendAllText(RecordFile, Json.Serialize(line) + "\n");
			return true;
		}
	}
}
