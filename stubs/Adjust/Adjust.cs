// Stand-in for the Adjust SDK (the attribution backend the user-acquisition Tracker reports to): nothing is sent;
// the session calls and every event it is given are recorded, one JSON line each, in Adjust/events.jsonl under
// the data folder (Application.persistentDataPath).
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Wellezo.Core.UnityUtil;

namespace AdjustSdk
{
	public static class Adjust
	{
		public static string RecordFile
		{
			get { return Path.Combine(Application.persistentDataPath ?? string.Empty, "Adjust", "events.jsonl"); }
		}

		public static void Start(string appToken, string environment, string userId)
		{
			Dictionary<string, object> record = new Dictionary<string, object>();
			record["call"] = "start";
			record["appToken"] = appToken;
			record["environment"] = environment;
			record["userId"] = userId;
			Record(record);
		}

		public static void OnPause()
		{
			Record(new Dictionary<string, object> { { "call", "pause" } });
		}

		public static void OnResume()
		{
			Record(new Dictionary<string, object> { { "call", "resume" } });
		}

		/// <summary>
		/// revenue and currency go together (a purchase); transactionId lets repeated purchases be told apart.
		/// </summary>
		public static void TrackEvent(string eventToken, Dictionary<string, object> parameters, double? revenue, string currency, string transactionId)
		{
			Dictionary<string, object> record = new Dictionary<string, object>();
			record["call"] = "trackEvent";
			record["eventToken"] = eventToken;
			record["parameters"] = parameters;
			if (revenue.HasValue)
			{
				record["revenue"] = revenue.Value;
				record["currency"] = currency;
			}
			record["transactionId"] = transactionId;
			Record(record);
		}

		private static void Record(Dictionary<string, object> record)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(RecordFile));
			File.AppendAllText(RecordFile, Json.Serialize(record) + "\n");
		}
	}
}
