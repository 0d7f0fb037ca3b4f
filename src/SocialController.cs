/*
 * Central point for placing social items. It owns static events that other code raises through its
 * Raise methods. It remembers the last opened social category. It caches filtered social info per
 * category and clears that cache on every level-up. Subscriptions made in Start are removed in
 * OnDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SocialController : MonoBehaviour
{
	public delegate void SocialItemPlaceEventHandler(string itemId, bool canceled);

	public delegate void SocialItemStartPlaceHandler(string itemId);

	private PlacementModeDelegator _placementController;

	private GameObject _pendingItem;

	private Dictionary<string, int> _cachedSocialTabLastIndex;

	private Dictionary<string, IEnumerable<IProtoSocialInfo>> _categoryIdToFilteredInfo;

	public static GameObject PlacementLocationGuideObject;

	private string _cachedCurrentOpenCategoryId;

	public static SocialController Instance
	{
		get
		{
			return SVSingleton<SocialController>.Get();
		}
	}

	public IProtoSocialInfo PendingInfoData { get; private set; }

	public static event SocialItemPlaceEventHandler OnSocialItemPlaceEvent;

	public static event SocialItemStartPlaceHandler OnSocialItemStartPlace;

	/// <summary>
	/// Static helpers, so callers outside this class can raise the events. The null check skips the
	/// call when there are no listeners.
	/// </summary>
	public static void RaiseSocialItemPlaceEvent(string itemId, bool canceled)
	{
		if (OnSocialItemPlaceEvent != null)
		{
			OnSocialItemPlaceEvent(itemId, canceled);
		}
	}

	public static void RaiseSocialItemStartPlace(string itemId)
	{
		if (OnSocialItemStartPlace != null)
		{
			OnSocialItemStartPlace(itemId);
		}
	}

	private void Start()
	{
		SVGameNotifications.SocialAdd += OnSocialAdd;
		SVGameNotifications.SocialOpen += OnSocialOpen;
		SVLevelManager.ReachLevel += OnLevelUp;
		// The caches are created in Start, so GetLastIndexForCategory will throw a
		// NullReferenceException if called before Start has run.
		_cachedSocialTabLastIndex = new Dictionary<string, int>();
		_categoryIdToFilteredInfo = new Dictionary<string, IEnumerable<IProtoSocialInfo>>();
	}

	private void OnDestroy()
	{
		SVGameNotifications.SocialAdd -= OnSocialAdd;
		SVGameNotifications.SocialOpen -= OnSocialOpen;
		SVLevelManager.ReachLevel -= OnLevelUp;
	}

	private void OnSocialAdd(string itemId, IProtoSocialInfo addableInfo, string category, bool wasOnTap)
	{
		if (!(_pendingItem != null) && addableInfo != null)
		{
		}
	}

	/// <summary>
	/// No pending item counts as affordable. Otherwise the result comes from checking the pending
	/// item's investment costs against the inventory.
	/// </summary>
	private bool CanAffordResources()
	{
		return PendingInfoData == null || InventoryHelper.CheckItems(PendingInfoData.socialInvestment.costs);
	}

	private void ReEnterPlacementMode()
	{
		if (_placementController != null)
		{
			_placementController.EnterPlacementMode(PlacementMode.SOCIAL, _pendingItem, false, true);
		}
	}

	/// <summary>
	/// Destroys the pending object and clears its info, so a later placement starts empty.
	/// </summary>
	public void CancelPendingItem()
	{
		UnityEngine.Object.Destroy(_pendingItem);
		PendingInfoData = null;
	}

	private void OnSocialOpen(string categoryId, int itemCount)
	{
		_cachedCurrentOpenCategoryId = categoryId;
	}

	/// <summary>
	/// Returns 0 for any category without a stored index.
	/// </summary>
	public int GetLastIndexForCategory(string categoryId)
	{
		if (_cachedSocialTabLastIndex.ContainsKey(categoryId))
		{
			return _cachedSocialTabLastIndex[categoryId];
		}
		return 0;
	}

	public string GetLastOpenCategory()
	{
		return _cachedCurrentOpenCategoryId;
	}

	/// <summary>
	/// Filtered lists can change with the level, so every cached entry is dropped.
	/// </summary>
	private void OnLevelUp(int level)
	{
		_categoryIdToFilteredInfo.Clear();
	}
}
