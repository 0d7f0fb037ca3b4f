/*
 * Lets a building's UI step to the previous or next building of the same group, ordered left to
 * right as the main camera sees them. Static state caches the sorted list of valid buildings for
 * the last group used, plus the index last opened. CacheBuildingList rebuilds that list when the
 * group changes or the cache was cleared. The first rebuild subscribes to construction, placement
 * and entity-load events, whose handlers clear the cache so the next call sorts again.
 */
using UnityEngine;
using System.Collections.Generic;

public class NextButtonHelper
{
	static string _lastCheckedGroupName = null;
	static List<GameObject> _sortedValidBuildings = null;
	/// <summary>
	/// Position of the last opened building in _sortedValidBuildings; -1 after each rebuild or
	/// clear.
	/// </summary>
	static int _lastSelectedIndex = -1;
	/// <summary>
	/// Keeps FindAndSortBuildings from subscribing the handlers again until Reset removes them.
	/// </summary>
	static bool _listening = false;

	public static bool ShouldShowNextButton(SVDataScript fromBuilding)
	{
		ProtoBuilding protoData = fromBuilding.Data as ProtoBuilding;
		if (protoData == null)
		{
			return false;
		}

		return ShouldShowNextButton(protoData, fromBuilding.gameObject);
	}

	/// <summary>
	/// True only after FTUE completion, for non-storage buildings, when the group has at least one
	/// valid building other than buildingGO; the loop stops at the first match.
	/// </summary>
	public static bool ShouldShowNextButton(ProtoBuilding buildingData, GameObject buildingGO)
	{
		bool shouldShowNextButton = false;
		if (GoalsManager.Instance.FTUEComplete() &&  !(buildingData is ProtoStorage))
		{
			HashSet<GameObject> worldEntities = SVEntitiesManager.GetWorldEntitiesByGroupName(buildingData.groupName);
			if (worldEntities != null)
			{
				foreach (GameObject building in worldEntities)
				{
					if (IsInvalidBuilding(building))
						continue;

					if (building != buildingGO)
					{
						shouldShowNextButton = true;
						break;
					}
				}
			}
		}
		return shouldShowNextButton;
	}

	public static void SelectNextBuilding(bool next, SVDataScript fromBuilding)
	{
		ProtoBuilding protoData = fromBuilding.Data as ProtoBuilding;
		if (protoData == null)
		{
			return;
		}

		SelectNextBuilding(next, protoData, fromBuilding.gameObject);
	}

	public static void SelectNextBuilding(bool next, ProtoBuilding buildingData, GameObject buildingGO)
	{
		string groupName = buildingData.groupName;

		CacheBuildingList(groupName);
		if (_sortedValidBuildings != null)
		{
			// If the stored index is out of range or points at another object, the caller's
			// building is searched for. If it isn't found, the old index stays: after a rebuild
			// that is -1, so next opens index 0 and previous opens the last entry.
			if (_lastSelectedIndex < 0 || _lastSelectedIndex >= _sortedValidBuildings.Count || _sortedValidBuildings[_lastSelectedIndex] != buildingGO)
			{
				for (int i = 0; i < _sortedValidBuildings.Count; i++)
				{
					if (buildingGO == _sortedValidBuildings[i])
					{
						_lastSelectedIndex = i;
						break;
					}
				}
			}

			GameObject nextGO = null;
			if (next)
			{
				int nextIdx = _lastSelectedIndex + 1;
				// Wraps around: with 4 buildings, next from index 3 goes to 0, and previous from 0
				// goes to 3.
				if (nextIdx >= _sortedValidBuildings.Count) nextIdx = 0;
				nextGO = _sortedValidBuildings[nextIdx];

				_lastSelectedIndex = nextIdx;
			}
			else
			{
				int prevIdx = _lastSelectedIndex - 1;
				if (prevIdx < 0) prevIdx = _sortedValidBuildings.Count - 1;
				nextGO = _sortedValidBuildings[prevIdx];

				_lastSelectedIndex = prevIdx;
			}

			if (nextGO != null)
			{
				NextButtonHelper.OpenBuildingSpecificUI(nextGO);
			}
		}
		_lastCheckedGroupName = groupName;

		GeneralGameEventsUIManager.ForceUISwallowedTouch();
	}

	/// <summary>
	/// Tries an attraction UI, then a production dialog, then an action bar, and opens only the
	/// first one present. The camera is centred only for the attraction and action-bar cases.
	/// </summary>
	static void OpenBuildingSpecificUI(GameObject building)
	{
		AttractionController attractionController = building.GetComponent<AttractionController>();
		if (attractionController != null)
		{
			attractionController.SpawnAttractionUI();
			CenterOnSelect csbTemp = building.GetComponent<CenterOnSelect>();
			if (null != csbTemp)
			{
				csbTemp.CenterCamera(true, false);
			}
		}
		else
		{
			ProductionBuilding prodBuilding = building.GetComponent<ProductionBuilding>();
			if (prodBuilding != null)
			{
				prodBuilding.OpenDialog();
			}
			else
			{
				ActionBarController actionBarController = building.GetComponent<ActionBarController>();
				if (actionBarController != null)
				{
					actionBarController.SpawnActionBar(building);
					CenterOnSelect csbTemp = building.GetComponent<CenterOnSelect>();
					if (null != csbTemp)
					{
						csbTemp.CenterCamera(true, false);
					}
				}
			}
		}
	}

	static List<GameObject> CacheBuildingList(string groupName)
	{
		// Same group reuses the cached list unless it was cleared; a different group rebuilds it,
		// which also resets the index.
		if (groupName == _lastCheckedGroupName)
		{
			if (_sortedValidBuildings == null)
			{
				FindAndSortBuildings(_lastCheckedGroupName);
			}
		}
		else
		{
			_lastCheckedGroupName = groupName;
			FindAndSortBuildings(_lastCheckedGroupName);
		}
		return _sortedValidBuildings;
	}

	static void FindAndSortBuildings(string groupName)
	{
		HashSet<GameObject> buildings = SVEntitiesManager.GetWorldEntitiesByGroupName(groupName);
		_sortedValidBuildings = SortLeftToRight(buildings);
		_lastSelectedIndex = -1;

		if (!_listening)
		{
			ConstructableBuilding.BuildingConstructionStarted += OnConstructionEvent;
			ConstructableBuilding.BuildingConstructionFinished += OnConstructionEvent;
			SVEngineNotifications.PlacementStarted += OnPlacementStarted;
			SVEntityChunkManager.LoadAddedEntitiesComplete += OnEntitiesLoaded;

			_listening = true;
		}
	}

	static List<GameObject> SortLeftToRight(HashSet<GameObject> buildings)
	{
		// Positions are compared in the main camera's local space, so the order follows the
		// current view. X gives left to right and z breaks ties.
		Transform camTransform = Camera.main.transform;
		List<GameObject> sortedBuildings = new List<GameObject>(buildings);
		sortedBuildings.RemoveAll(IsInvalidBuilding);
		sortedBuildings.Sort((a, b) =>
		{
			Vector3 posA = camTransform.InverseTransformPoint(a.transform.position);
			Vector3 posB = camTransform.InverseTransformPoint(b.transform.position);

			// Differences within 0.001 count as equal. For example, camera-space x of 3.0 versus
			// 1.0 gives delta 2, which puts the first building after the second.
			float delta = posA.x - posB.x;
			if (delta > 0.001f)
				return 1;
			if (delta < -0.001f)
				return -1;

			delta = posA.z - posB.z;
			if (delta > 0.001f)
				return 1;
			if (delta < -0.001f)
				return -1;

			return 0;
		});
		return sortedBuildings;
	}

	/// <summary>
	/// Skipped if off road, locked out by a pushback event, under active construction, or locked by
	/// a feature or expansion lock. Missing components don't exclude a building.
	/// </summary>
	static bool IsInvalidBuilding(GameObject building)
	{
		StreetDetector streetDetector = building.GetComponent<StreetDetector>();
		if (streetDetector != null && !streetDetector.IsAdjacentToRoads)
			return true;

		PushbackEventTarget pushbackTarget = building.GetComponent<PushbackEventTarget>();
		if (pushbackTarget != null && pushbackTarget.IsLockedOut)
			return true;

		ConstructableBuilding constructableBuilding = building.GetComponent<ConstructableBuilding>();
		if (constructableBuilding != null && constructableBuilding.Active)
			return true;

		FeatureLock featureLock = building.GetComponent<FeatureLock>();
		if (featureLock != null && featureLock.IsLocked())
			return true;

		FeatureLockByExpansion expansionLock = building.GetComponent<FeatureLockByExpansion>();
		if (expansionLock != null && expansionLock.IsLocked())
			return true;

		return false;
	}

	static void OnConstructionEvent(ConstructableBuilding building, string buildingId)
	{
		// Only construction in the cached group clears the cache.
		if (!string.IsNullOrEmpty(_lastCheckedGroupName) && _sortedValidBuildings != null)
		{
			ProtoBuilding protoData = building.Data as ProtoBuilding;
			if (protoData != null && _lastCheckedGroupName == protoData.groupName)
			{
				Reset();
			}
		}
	}

	static void OnPlacementStarted(GameObject movedItem)
	{
		Reset();
	}

	static void OnEntitiesLoaded()
	{
		// Clears the cache but keeps the subscriptions, unlike Reset.
		_lastCheckedGroupName = null;
		_sortedValidBuildings = null;
		_lastSelectedIndex = -1;
	}

	static void Reset()
	{
		_lastCheckedGroupName = null;
		_sortedValidBuildings = null;
		_lastSelectedIndex = -1;

		// With these removed and _listening false, the next rebuild subscribes again.
		ConstructableBuilding.BuildingConstructionStarted -= OnConstructionEvent;
		ConstructableBuilding.BuildingConstructionFinished -= OnConstructionEvent;
		SVEngineNotifications.PlacementStarted -= OnPlacementStarted;

		_listening = false;
	}

	private void OnDestroy()
	{
		SVEntityChunkManager.LoadAddedEntitiesComplete -= OnEntitiesLoaded;
	}
}
