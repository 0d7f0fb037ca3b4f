using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The "new" markers of the game (new friends, followers, visitors, market items...): each alert
/// has a unique id and belongs to a category; ids are kept in the order they were added. The
/// alerts are static, so any part of the game can set and clear them; the component saves them
/// with the user blob and restores them.
/// </summary>
public class SVAlertManager : MonoBehaviour, IUserBlobCallbacks2
{
	private const string kAlertsKey = "alerts";
	private const string kIdKey = "id";
	private const string kCategoryKey = "category";

	private static readonly List<KeyValuePair<string, string>> _alerts = new List<KeyValuePair<string, string>>();

	public void Awake()
	{
		SVGameManager.Instance.RegisterComponentForUserBlob(this);
	}

	/// <summary>
	/// Adds the alert; an id already present moves to the given category.
	/// </summary>
	public static void AddAlert(string id, string category)
	{
		if (id == null)
		{
			return;
		}
		int index = IndexOf(id);
		if (index >= 0)
		{
			_alerts[index] = new KeyValuePair<string, string>(id, category);
			return;
		}
		_alerts.Add(new KeyValuePair<string, string>(id, category));
	}

	public static bool AlertExistsForId(string id)
	{
		return IndexOf(id) >= 0;
	}

	public static void RemoveAlertById(string id)
	{
		int index = IndexOf(id);
		if (index >= 0)
		{
			_alerts.RemoveAt(index);
		}
	}

	public static void RemoveAlertByCategory(string category)
	{
		_alerts.RemoveAll(alert => alert.Value == category);
	}

	public static int NumAlertsForCategory(string category)
	{
		return GetAlertsForCategory(category).Count;
	}

	/// <summary>
	/// The ids of the category's alerts, oldest first.
	/// </summary>
	public static List<string> GetAlertsForCategory(string category)
	{
		List<string> ids = new List<string>();
		foreach (KeyValuePair<string, string> alert in _alerts)
		{
			if (alert.Value == category)
			{
				ids.Add(alert.Key);
			}
		}
		return ids;
	}

	private static int IndexOf(string id)
	{
		return _alerts.FindIndex(alert => alert.Key == id);
	}

	public BlobSaveDictionary GetBlobDataToSave()
	{
		BlobSaveList list = new BlobSaveList();
		foreach (KeyValuePair<string, string> alert in _alerts)
		{
			BlobSaveDictionary entry = new BlobSaveDictionary();
			entry.Add(kIdKey, alert.Key);
			entry.Add(kCategoryKey, alert.Value);
			list.Add(entry);
		}
		BlobSaveDictionary data = new BlobSaveDictionary();
		data.Add(kAlertsKey, list);
		return data;
	}

	public void RestoreFromBlobData(Dictionary<string, object> membersAndValues)
	{
		_alerts.Clear();
		object entries;
		if (!membersAndValues.TryGetValue(kAlertsKey, out entries) || !(entries is System.Collections.IEnumerable))
		{
			return;
		}
		foreach (object item in (System.Collections.IEnumerable)entries)
		{
			Dictionary<string, object> entry = item as Dictionary<string, object>;
			if (entry == null)
			{
				continue;
			}
			string id = WellezoUtil.GetOrDefaultString(entry, kIdKey, null);
			if (id != null)
			{
				AddAlert(id, WellezoUtil.GetOrDefaultString(entry, kCategoryKey, null));
			}
		}
	}
}
