using System.Collections.Generic;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

/// <summary>
/// The notifications the device shows by itself, while the game is away: the city projects
/// manager's scheduled events (pushback projects when the app pauses, the next timed event) are
/// handed to the device's notification plugin through the Java bridge, to show at their time,
/// unless the player switched their type off. Also the player's settings for them: the
/// notification types switched off (NotificationToggle changes the list), and whether the player
/// sees the detailed notification settings (power user). Saved with the user blob.
/// </summary>
public class LocalNotificationManager : MonoBehaviour, IUserBlobCallbacks2
{
	private const string kDisabledKey = "disabled";
	private const string kPowerUserKey = "powerUser";
	private const string kPluginClass = "com.wellezo.LocalNotifications.LocalNotifications";
	private const string kLocPackage = "Notifications";
	private const string kPushbackNotifType = "city_project_pushback";
	private const string kTimedEventNotifType = "city_project_timed";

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

	/// <summary>
	/// One notification for the batch, at the first project's time, telling how many come.
	/// </summary>
	private void HandlePushbacksScheduled(Dictionary<string, long> pushbacks)
	{
		long first = long.MaxValue;
		foreach (long scheduledTime in pushbacks.Values)
		{
			first = System.Math.Min(first, scheduledTime);
		}
		Dictionary<string, object> contentData = new Dictionary<string, object>();
		contentData["count"] = pushbacks.Count;
		Schedule(kPushbackNotifType, first, contentData);
	}

	private void HandleTimedEventScheduled(long scheduledTime)
	{
		Schedule(kTimedEventNotifType, scheduledTime, null);
	}

	/// <summary>
	/// Hands the notification to the device, to show at the given Unix time; one of a type
	/// replaces the one scheduled before it. Nothing is scheduled for a type the player switched
	/// off, or for a time already past.
	/// </summary>
	private void Schedule(string notifType, long fireTime, Dictionary<string, object> contentData)
	{
		long delaySeconds = fireTime - SVTime.CurrentTime;
		if (DisabledNotifTypes.Contains(notifType) || delaySeconds <= 0)
		{
			return;
		}
		string text = ZLoc.T(kLocPackage, notifType, contentData);
		new AndroidJavaClass(kPluginClass).CallStatic("_ScheduleNotification", notifType, delaySeconds, text);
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
}
