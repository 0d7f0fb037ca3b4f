using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

/// <summary>
/// GrantedResourcesManager is responsible for re-setting item caps an updating
/// inventory adjustments based on all structures that grant items or
/// items cap increase.
/// </summary>
public class GrantedResourcesManager : MonoBehaviour, IUserBlobCallbacksBase, IUserBlobCallbacks2
{
	private const string source = "GrantedResourcesManager";
	private int debugPopulation;
	private bool _updateFlag;
	private float _updateTime;

	public static GrantedResourcesManager Instance
	{
		get { return SVSingleton<GrantedResourcesManager>.Get(); }
	}

	public void Awake()
	{
		SVEntityChunkManager.LoadAddedEntitiesComplete += OnGameDidLoad;
		SVGameManager.Instance.RegisterComponentForUserBlob(this);
	}

	private void OnDestroy()
	{
		SVEntityChunkManager.LoadAddedEntitiesComplete -= OnGameDidLoad;
		ResourceGranterBuilding.GrantedResourcesChanged -= HandleGrantedResourcesChanged;
		WorldCellManager.OnObstructionRegister -= HandleBuildingsChanged;
		WorldCellManager.OnObstructionDeregister -= HandleBuildingsChanged;
		CappedInventory.ItemCapUpdated -= HandleItemCapUpdated;
		UpgradeableBuilding.UpgradeBuildingFinished -= HandleUpgradeBuildingFinished;
		ConstructableBuilding.BuildingConstructionFinished -= HandleBuildingConstructionFinished;
		PushbackEventTarget.LockStatusChanged -= OnProjectChanged;
	}

	private void OnGameDidLoad()
	{
		// Unsubscribe first so this runs once per load. The other handlers attach only now, so
		// events raised while entities are still loading do not schedule recomputes.
		SVEntityChunkManager.LoadAddedEntitiesComplete -= OnGameDidLoad;
		ResourceGranterBuilding.GrantedResourcesChanged += HandleGrantedResourcesChanged;
		WorldCellManager.OnObstructionRegister += HandleBuildingsChanged;
		WorldCellManager.OnObstructionDeregister += HandleBuildingsChanged;
		CappedInventory.ItemCapUpdated += HandleItemCapUpdated;
		UpgradeableBuilding.UpgradeBuildingFinished += HandleUpgradeBuildingFinished;
		ConstructableBuilding.BuildingConstructionFinished += HandleBuildingConstructionFinished;
		PushbackEventTarget.LockStatusChanged += OnProjectChanged;
		ScheduleUpdate();
	}

	public BlobSaveDictionary GetBlobDataToSave()
	{
		BlobSaveDictionary blob = new BlobSaveDictionary();
		blob.Add("pop", debugPopulation);
		return blob;
	}

	public void RestoreFromBlobData(Dictionary<string, System.Object> membersAndValues)
	{
		// If the key is missing, the current value is kept. The key must match the one written in
		// GetBlobDataToSave.
		debugPopulation = membersAndValues.GetOrDefaultInt32("pop", debugPopulation);
	}

	public void Debug_AddPopulation(int amount)
	{
		debugPopulation += amount;
		SVGameManager.RequestSaveUserBlob();
		ScheduleUpdate();
	}

	public void Debug_ResetPopulation()
	{
		debugPopulation = 0;
		SVGameManager.RequestSaveUserBlob();
		ScheduleUpdate();
	}

	private void HandleGrantedResourcesChanged(ResourceGranterBuilding obj)
	{
		ScheduleUpdate();
	}

	private void OnProjectChanged(GameObject building)
	{
		ScheduleUpdate();
	}

	private void HandleBuildingsChanged(SVObstruction obstruction)
	{
		// Only obstructions carrying a ResourceGranterBuilding trigger a recompute.
		ResourceGranterBuilding ctrl = obstruction.GetComponent<ResourceGranterBuilding>();

		if (ctrl == null)
		{
			return;
		}

		ScheduleUpdate();
	}

	private void HandleItemCapUpdated(string itemName, int delta)
	{
		ScheduleUpdate();
	}

	private void HandleUpgradeBuildingFinished(UpgradeableBuilding building, int upgradeLevel)
	{
		ResourceGranterBuilding ctrl = building.GetComponent<ResourceGranterBuilding>();

		if (ctrl == null)
		{
			return;
		}

		ScheduleUpdate();
	}

	private void HandleBuildingConstructionFinished(ConstructableBuilding building, string buildingId)
	{
		ResourceGranterBuilding ctrl = building.GetComponent<ResourceGranterBuilding>();

		if (ctrl == null)
		{
			return;
		}

		ScheduleUpdate();
	}

	private void ScheduleUpdate()
	{
		if (_updateFlag)
		{
			// Already scheduled
			return;
		}

		// The flag folds any burst of events into one pending coroutine. It stays set until the
		// recompute actually runs, so events that arrive during a throttle or visit-mode wait are
		// absorbed by that same run.
		_updateFlag = true;
		StartCoroutine(UpdateTask());
	}

	private IEnumerator UpdateTask()
	{
		// _updateTime is set to one second after the last recompute, so runs happen at most once
		// per second. On the first run it is zero, the delay is negative and no wait happens.
		float delay = _updateTime - Time.time;
		// Throttle max updates per second.
		if (delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}
		delay = 1f;

		for (; ; )
		{
			// Granted resources are never recomputed while visiting or loading a visit. The loop
			// polls every second until both flags clear.
			if (!SVVisitModeManager.VisitMode && !SVVisitModeManager.VisitModeLoading)
			{
				UpdateGrantedResources();
				// The flag is cleared only after the recompute, so a new event can schedule the
				// next run.
				_updateFlag = false;
				_updateTime = Time.time + delay;
				break;
			}

			yield return new WaitForSeconds(delay);
		}
	}

	private void UpdateGrantedResources()
	{
		HashSet<GameObject> protoBuildings = SVEntitiesManager.GetWorldEntitiesByType<ProtoBuilding>();
		Dictionary<string, int> grantedResourcesForBuildings = new Dictionary<string, int>();
		Dictionary<string, int> grantedResourcesForCappedResources = new Dictionary<string, int>();

		// It's better to do this here instead of in HandleUpgradeBuildingFinished() etc. because
		// it is an entirely recalculative function.
		foreach (var building in protoBuildings)
		{
			// Inactive buildings grant nothing.
			if (!building.activeSelf)
			{
				continue;
			}

			var granter = building.GetComponent<ResourceGranterBuilding>();
			if (granter == null)
			{
				continue;
			}

			var grantedResources = granter.GetGrantedResources();
			if (grantedResources == null)
			{
				continue;
			}

			foreach (var amount in grantedResources)
			{
				var item = amount.item;

				// Watch out for negative resources
				int amt = amount.amount;
				// Zero or negative grants are skipped, so a building can never lower a cap or a
				// count below what other buildings grant.
				if (amt <= 0)
				{
					continue;
				}

				// Each granter's amounts go either toward raising caps or toward item counts,
				// never both.
				if (granter.UpdateItemCap)
				{
					if (grantedResourcesForCappedResources.ContainsKey(item))
					{
						grantedResourcesForCappedResources[item] += amt;
					}
					else
					{
						grantedResourcesForCappedResources.Add(item, amt);
					}
				}
				else
				{
					if (grantedResourcesForBuildings.ContainsKey(item))
					{
						grantedResourcesForBuildings[item] += amt;
					}
					else
					{
						grantedResourcesForBuildings.Add(item, amt);
					}
				}
			}
		}


		// Go update the counters, as needed
		foreach (var pair in grantedResourcesForCappedResources)
		{
			var item = pair.Key;
			var delta = pair.Value;

			CappedInventory inventory = InventoryHelper.GetInventoryForItem(item) as CappedInventory;

			if (inventory != null)
			{
				int initialCap = inventory.GetInitialCapForItem(item);
				int cap = inventory.GetItemCap(item);

				// UpdateCapForItem() will add to the current item cap for a 'delta' counter, so we reset it to avoid adding more
				// than we want if we already previously set the cap for this item previously.
				if (delta + initialCap != cap)
				{
					inventory.ResetCapForItem(item);
					inventory.UpdateCapForItem(item, delta);
				}
			}
			else
			{
				Debug.LogError("No capped inventory for " + item);
			}
		}

		foreach (var pair in grantedResourcesForBuildings)
		{
			var item = pair.Key;
			// The granted count is clamped to the inventory cap. For example, 30 granted with a
			// cap of 20 sets the count to 20.
			int amount = Mathf.Min(pair.Value, InventoryHelper.GetInventoryCap(item));
			int curCount = InventoryHelper.GetItemCount(item);

			// There is no method for explicitly setting item counts (probably because, in the interests of integrity,
			// it's a terrible idea to do so).  As such, our only option is removing everything and readding only
			// what should be there.  It's ugly, but it works fine.
			if (amount != curCount)
			{
				// The removal must come before the add so the final count equals the amount rather
				// than the current count plus the amount. Items that no longer appear in any grant
				// are not touched here.
				InventoryHelper.RemoveItem(new ProtoItemAmount(item, curCount), source);
				InventoryHelper.AddItem(new ProtoItemAmount(item, amount), source);
			}
		}
	}
}
