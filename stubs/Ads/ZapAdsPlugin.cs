// Stand-in for the ad SDK's native plugin (the far side of Wellezo.ZAP.Unity's ads): no ad network. It records
// every request in Ads/ads.jsonl under the data folder (Application.persistentDataPath) and answers the way the
// plugin does, by UnitySendMessage to the receiver object it is given, with the ad's id as the message: a precache
// is answered "On{Type}AdLoaded"; a show is recorded as an ad shown and answered "On{Type}AdDisplayed", then
// "On{Type}AdDismissed" (the viewer closes it).
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Wellezo.Core.UnityUtil;

public static class ZapAdsPlugin
{
	private static readonly object s_fileLock = new object();

	public static string RecordFile
	{
		get { return Path.Combine(Application.persistentDataPath ?? string.Empty, "Ads", "ads.jsonl"); }
	}

	public static void Precache(string adType, string placement, string adId, string receiverObjectName)
	{
		Record("precache", adType, placement, adId);
		JavaStandIns.UnitySendMessage(receiverObjectName, "On" + adType + "AdLoaded", adId);
	}

	public static void Show(string adType, string placement, string adId, string receiverObjectName)
	{
		Record("show", adType, placement, adId);
		JavaStandIns.UnitySendMessage(receiverObjectName, "On" + adType + "AdDisplayed", adId);
		JavaStandIns.UnitySendMessage(receiverObjectName, "On" + adType + "AdDismissed", adId);
	}

	public static void Dispose(string adType, string adId)
	{
		Record("dispose", adType, null, adId);
	}

	private static void Record(string call, string adType, string placement, string adId)
	{
		Dictionary<string, object> record = new Dictionary<string, object>();
		record["call"] = call;
		record["type"] = adType;
		record["placement"] = placement;
		record["id"] = adId;
		lock (s_fileLock)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(RecordFile));
			File.AppendAllText(RecordFile, Json.Serialize(record) + "\n");
		}
	}
}
