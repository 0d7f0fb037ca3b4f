using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

/// <summary>
/// The notifications the device shows while the game is away, and the player's settings for them:
/// the notification types switched off (NotificationToggle changes the list), and whether the
/// player sees the detailed notification settings (power user). Saved with the user blob. City
/// projects tell when their pushback and timed events come (CityProjectsManager); each is handed to
/// the device's local notification plugin, unless its type is switched off.
/// </summary>
public class LocalNotificationManager : MonoBehaviour, IUserBlobCallbacks2
{
	private const string kDisabledKey = "disabled";
	private const string kPowerUserKey = "powerUser";
	private const string kCityProjectNotifType = "city_project";
	private const string kLocPackage = "Notifications";
	private const string kPluginClass = "com.wellezo.notifications.LocalNotifications";

	public static LocalNotificationManager Instance { get; private set; }

	public List<string> DisabledNotifTypes { get; private set; }

	public bool IsPowerUser { get; set; }

	public void Awake()
	{
		Instance = this;
		DisabledNotifTypes = new List<string>();
		SVGameManager.Instance.RegisterComponentForUserBlob(this);
		CityProjectsManager.OnPushbackScheduled += HandlePushbacksScheduled;
		CityProjectsManager.OnTimedEventScheduled += HandleTimedEventScheduled;
	}

	private void OnDestroy()
	{
		CityProjectsManager.OnPushbackScheduled -= HandlePushbacksScheduled;
		CityProjectsManager.OnTimedEventScheduled -= HandleTimedEventScheduled;
		if (Instance == this)
		{
			Instance = null;
		}
	}

	public BlobSaveDictionary GetBlobDataToSave()
	{
		BlobSaveDictionary data = new BlobSaveDictionary();
		data.Add(kDisabledKey, new BlobSaveList(DisabledNotifTypes.GetEnumerator(), true));
		data.Add(kPowerUserKey, IsPowerUser);
		return data;
	}

	public void RestoreFromBlobData(Dictionary<string, object> membersAndValues)
	{
		DisabledNotifTypes = WellezoUtil.GetList<string>(membersAndValues, kDisabledKey) ?? new List<string>();
		IsPowerUser = WellezoUtil.GetOrDefaultBoolean(membersAndValues, kPowerUserKey, false);
	}

	/// <summary>
	/// One notification for all the pushback projects scheduled, with their count, when the first comes.
	/// </summary>
	private void HandlePushbacksScheduled(Dictionary<string, long> pushbacks)
	{
		Dictionary<string, object> contentData = new Dictionary<string, object>();
		contentData["count"] = pushbacks.Count;
		ScheduleLocalNotification(kCityProjectNotifType, pushbacks.Values.Min(), "city_project_pushback", contentData);
	}

	private void HandleTimedEventScheduled(long scheduledTime)
	{
		ScheduleLocalNotification(kCityProjectNotifType, scheduledTime, "city_project_timed", null);
	}

	private void ScheduleLocalNotification(string type, long fireTime, string locKey, Dictionary<string, object> contentData)
	{
		if (DisabledNotifTypes.Contains(type))
		{
			return;
		}
		long delaySeconds = fireTime - SVTime.CurrentTime;
		new AndroidJavaClass(kPluginClass).CallStatic("scheduleNotification", type, delaySeconds, ZLoc.T(kLocPackage, locKey, contentData));
	}
}
