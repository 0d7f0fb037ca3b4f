// Stand-in for the Java class com.wellezo.notifications.LocalNotifications (the local notification plugin reached
// through Android's Java bridge, device stand-in): the device's schedule of notifications is Notifications/
// scheduled.jsonl in the data folder, one {type, delaySeconds, text} a line; nothing is shown.
using System.Collections.Generic;
using System.IO;
using Wellezo.Core.UnityUtil;

namespace UnityEngine
{
	internal class LocalNotificationsStandIn : JavaClassStandIn
	{
		public static string ScheduleFile
		{
			get { return Path.Combine(Application.persistentDataPath ?? string.Empty, "Notifications", "scheduled.jsonl"); }
		}

		public override object CallStatic(string methodName, object[] args)
		{
			if (methodName == "scheduleNotification")
			{
				Dictionary<string, object> notification = new Dictionary<string, object>();
				notification["type"] = args[0];
				notification["delaySeconds"] = args[1];
				notification["text"] = args[2];
				Directory.CreateDirectory(Path.GetDirectoryName(ScheduleFile));
				File.AppendAllText(ScheduleFile, Json.Serialize(notification) + "\n");
			}
			return null;
		}
	}
}
