using System;
using System.Collections.Generic;
using System.Globalization;
using ServiceStandIns;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

/// <summary>
/// Push notifications between players, through the maker's push service under the service
/// host's "push/" route. A notification is sent with its id (the id of the game data's ProtoNotif
/// that lists its type), its text localized from the given package and key with the content
/// data filled in, and its tracking names. The player's switched-off notification ids
/// (DisabledNotifTypes, which NotificationToggle changes) are saved with the user blob and given
/// to the service whenever they change, so it holds back those notifications sent to this player.
/// </summary>
public class PushNotificationManager : MonoBehaviour, IUserBlobCallbacks2
{
	private const string kDisabledKey = "disabled";
	/// <summary>
	/// The notification type of "a player started following you".
	/// </summary>
	private const string kFollowNotifType = "follow";
	private const string kFollowLocKey = "started_following";
	private const string kLocPackage = "Notifications";

	public static PushNotificationManager Instance { get; private set; }

	public List<int> DisabledNotifTypes { get; private set; }

	private string _sentPreferences;
	private string _sentPreferencesPlayerId;

	public void Awake()
	{
		Instance = this;
		DisabledNotifTypes = new List<int>();
		SVGameManager.Instance.RegisterComponentForUserBlob(this);
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>
	/// The id of the push notification (not local) the game data lists the type under; -1 when
	/// there is none.
	/// </summary>
	public int GetNotifIdForType(string type)
	{
		if (SVProtoDatabase.instance == null)
		{
			return -1;
		}
		foreach (ProtoNotif notif in SVProtoDatabase.GetDataByType<ProtoNotif>(true).Values)
		{
			int id;
			if (!notif.isLocal && notif.notifTypes != null && Array.IndexOf(notif.notifTypes, type) >= 0
				&& int.TryParse(notif.id, NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
			{
				return id;
			}
		}
		return -1;
	}

	/// <summary>
	/// The local player's name as others see it, or else the city's name.
	/// </summary>
	public string GetPlayerOrCityName()
	{
		string name = SocialManager.Instance != null ? SocialManager.Instance.AnonymousPlayerName : null;
		if (string.IsNullOrEmpty(name) && PlayerManager.Instance != null)
		{
			name = PlayerManager.Instance.CityName;
		}
		return name ?? string.Empty;
	}

	public void PushNotification(Friend friend, int notifId, string locPackage, string locKey, Dictionary<string, object> contentData, string trackingPhylum, string trackingClass)
	{
		if (friend == null || string.IsNullOrEmpty(friend.PlayerID))
		{
			return;
		}
		Dictionary<string, object> body = new Dictionary<string, object>();
		body["to"] = friend.PlayerID;
		body["notifId"] = notifId;
		body["text"] = ZLoc.T(locPackage, locKey, contentData);
		body["phylum"] = trackingPhylum;
		body["class"] = trackingClass;
		int status;
		ServiceHost.Dispatch("POST", "push/send", body, SVGameManager.PlayerIDString, out status);
		if (status < 200 || status >= 300)
		{
			Debug.LogWarning("PushNotificationManager: notification " + notifId + " to " + friend.PlayerID + " not sent, status " + status);
		}
	}

	/// <summary>
	/// Tells the followed player, when the game data has a notification for it.
	/// </summary>
	public void StartedFollowing(string friendPlayerId)
	{
		int notifId = GetNotifIdForType(kFollowNotifType);
		Friend friend = SocialManager.Instance != null ? SocialManager.Instance.GetFriendByPID(friendPlayerId) : null;
		if (notifId == -1 || friend == null)
		{
			return;
		}
		Dictionary<string, object> contentData = new Dictionary<string, object>();
		contentData["playerName"] = GetPlayerOrCityName();
		PushNotification(friend, notifId, kLocPackage, kFollowLocKey, contentData, "activesocial_follow", "started_following");
	}

	private void Update()
	{
		string playerId = SVGameManager.PlayerIDString;
		if (playerId == "0")
		{
			return;
		}
		DisabledNotifTypes.Sort();
		string preferences = string.Join(",", DisabledNotifTypes.ConvertAll(id => id.ToString(CultureInfo.InvariantCulture)).ToArray());
		if (preferences == _sentPreferences && playerId == _sentPreferencesPlayerId)
		{
			return;
		}
		Dictionary<string, object> body = new Dictionary<string, object>();
		body["disabled"] = new List<object>(DisabledNotifTypes.ConvertAll(id => (object)id));
		int status;
		ServiceHost.Dispatch("PUT", "push/preferences", body, playerId, out status);
		if (status >= 200 && status < 300)
		{
			_sentPreferences = preferences;
			_sentPreferencesPlayerId = playerId;
		}
	}

	public BlobSaveDictionary GetBlobDataToSave()
	{
		BlobSaveDictionary data = new BlobSaveDictionary();
		data.Add(kDisabledKey, new BlobSaveList(DisabledNotifTypes.GetEnumerator(), true));
		return data;
	}

	public void RestoreFromBlobData(Dictionary<string, object> membersAndValues)
	{
		List<int> disabled = new List<int>();
		object values;
		if (membersAndValues.TryGetValue(kDisabledKey, out values) && values is System.Collections.IEnumerable)
		{
			foreach (object value in (System.Collections.IEnumerable)values)
			{
				disabled.Add(Convert.ToInt32(value, CultureInfo.InvariantCulture));
			}
		}
		DisabledNotifTypes = disabled;
	}
}
