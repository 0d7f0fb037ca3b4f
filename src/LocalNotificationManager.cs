using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's settings for the notifications the device shows while the game is away: the
/// notification types switched off (NotificationToggle changes the list), and whether the player
/// sees the detailed notification settings (power user). Saved with the user blob. Nothing in the
/// game hands a notification to the device, so nothing here schedules one.
/// </summary>
public class LocalNotificationManager : MonoBehaviour, IUserBlobCallbacks2
{
	private const string kDisabledKey = "disabled";
	private const string kPowerUserKey = "powerUser";

	public static LocalNotificationManager Instance { get; private set; }

	public List<string> DisabledNotifTypes { get; private set; }

	public bool IsPowerUser { get; set; }

	public void Awake()
	{
		Instance = this;
		DisabledNotifTypes = new List<string>();
		SVGameManager.Instance.RegisterComponentForUserBlob(this);
	}

	private void OnDestroy()
	{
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
}
