using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Buys from the market. InitiatePlacement builds the chosen record's entity near the middle of
/// the view and hands it to market placement; when the player confirms it, the cost is paid (or,
/// for the building storage tab, the building leaves storage) and construction starts, and when
/// placement is cancelled the entity is gone and nothing is paid. Only one purchase is pending at
/// a time (PendingInfoData).
/// Also answers the market's cap questions, and raises a market alert for each record that has
/// become buyable since the last check.
/// </summary>
public class MarketController : MonoBehaviour
{
	public const string MARKET_ALERT_CATEGORY = "Market";

	/// <summary>How far (in tiles) from the view's middle a free spot is looked for.</summary>
	private const int FREE_SPOT_SEARCH_RADIUS = 12;

	/// <summary>The market controller of the game; made on first use when the game has none.</summary>
	public static MarketController Instance
	{
		get
		{
			MarketController instance = SVSingleton<MarketController>.Get();
			if (instance == null)
			{
				instance = new GameObject("MarketController").AddComponent<MarketController>();
			}
			return instance;
		}
	}

	/// <summary>The record being bought, from InitiatePlacement until placement ends.</summary>
	public IProtoMarketInfo PendingInfoData { get; private set; }

	private GameObject _pendingEntity;
	private bool _pendingFromStorage;

	private HashSet<string> _unlockedMarketIds;

	private readonly Dictionary<string, MarketCapAndMax> _capCache = new Dictionary<string, MarketCapAndMax>();
	private readonly Dictionary<string, MarketCapType> _capTypeCache = new Dictionary<string, MarketCapType>();
	private int _capCacheFrame = -1;

	private void OnEnable()
	{
		SVEngineNotifications.PlacementDone += OnPlacementDone;
		SVEngineNotifications.GameDidLoad += CheckForAndNotifyOfMarketUnlocks;
	}

	private void OnDisable()
	{
		SVEngineNotifications.PlacementDone -= OnPlacementDone;
		SVEngineNotifications.GameDidLoad -= CheckForAndNotifyOfMarketUnlocks;
	}

	#region Placement

	/// <summary>
	/// Starts placing a bought record. Without a free builder or the resources to pay, the
	/// out-of-resources flow is offered instead and placement starts once they are bought.
	/// </summary>
	public void InitiatePlacement(IProtoMarketInfo info, string categoryId)
	{
		if (info == null || PendingInfoData != null)
		{
			return;
		}
		IProtoPrefab prefab = info as IProtoPrefab;
		if (prefab == null)
		{
			Debug.LogError("MarketController: " + info.id + " has no prefab to place");
			return;
		}

		bool fromStorage = MarketDialog.IsStorageTab(categoryId);
		ProtoItemAmount[] costs = info.marketInvestment != null ? info.marketInvestment.costs : null;
		if (!fromStorage && !BuilderManager.Instance.IsBuilderAvailable(info as IProtoBuildable))
		{
			InventoryHelper.OutOfResources(costs, true, true, "Market", delegate(int hcSpent, List<ProtoItemAmount> missingItems)
			{
				InitiatePlacement(info, categoryId);
			}, null);
			return;
		}
		if (!fromStorage && costs != null && !InventoryHelper.CheckItems(costs))
		{
			InventoryHelper.OutOfResources(costs, true, "Market", delegate(int hcSpent, List<ProtoItemAmount> missingItems)
			{
				InitiatePlacement(info, categoryId);
			});
			return;
		}

		CityCameraController cityCamera = CityCameraController.MainGameCamera;
		Vector3 focus = cityCamera != null ? cityCamera.GetCameraFocus() : Vector3.zero;
		SVEntity entity = SVEntitiesManager.CreateEntity(prefab, focus);
		GameObject go = entity != null ? entity.GameObject : null;
		if (go == null)
		{
			return;
		}
		go.layer = LayerMask.NameToLayer("Entities");
		SVObstruction obstruction = go.GetComponent<SVObstruction>();
		if (obstruction != null)
		{
			go.transform.position = FindFreeSpotNear(focus, obstruction.currentSizeX, obstruction.currentSizeZ);
		}

		PendingInfoData = info;
		_pendingEntity = go;
		_pendingFromStorage = fromStorage;

		PlacementMode mode = PlacementModeDelegator.Instance != null
			? PlacementModeDelegator.Instance.EnterPlacementMode(PlacementMode.MARKET_PLACEMENT, go, true, false)
			: PlacementMode.NONE;
		if (mode == PlacementMode.NONE)
		{
			// Placement refused the entity (the delegator destroys it when it selected another).
			if (go != null)
			{
				Destroy(go);
			}
			ClearPending();
		}
	}

	/// <summary>
	/// The snapped position nearest to center, ring by ring, whose footprint is free; center
	/// itself when there is none within the search radius.
	/// </summary>
	private static Vector3 FindFreeSpotNear(Vector3 center, int sizeX, int sizeZ)
	{
		Vector3 snappedCenter = SVObstruction.GetSnappedPositionForPositionAndSize(center, sizeX, sizeZ, true);
		SVObstructionManager obstructions = SVObstructionManager.Instance;
		if (obstructions == null)
		{
			return snappedCenter;
		}
		float tile = SVObstructionManager.tileSize;
		for (int ring = 0; ring <= FREE_SPOT_SEARCH_RADIUS; ring++)
		{
			for (int dx = -ring; dx <= ring; dx++)
			{
				for (int dz = -ring; dz <= ring; dz++)
				{
					if (Mathf.Max(Mathf.Abs(dx), Mathf.Abs(dz)) != ring)
					{
						continue;
					}
					Vector3 candidate = SVObstruction.GetSnappedPositionForPositionAndSize(
						snappedCenter + new Vector3(dx * tile, 0f, dz * tile), sizeX, sizeZ, true);
					if (!obstructions.IsObstructed(candidate, sizeX, sizeZ))
					{
						return candidate;
					}
				}
			}
		}
		return snappedCenter;
	}

	private void OnPlacementDone(GameObject entity, bool confirmed)
	{
		if (PendingInfoData == null || entity == null || entity != _pendingEntity)
		{
			return;
		}
		IProtoMarketInfo info = PendingInfoData;
		bool fromStorage = _pendingFromStorage;
		// Read while the purchase is still pending: a price that depends on how many are owned
		// (ProtoHouse) leaves the pending one out, and it already stands on the board.
		ProtoItemAmount[] costs = info.marketInvestment != null ? info.marketInvestment.costs : null;
		ClearPending();
		if (!confirmed)
		{
			return;
		}

		ConstructableBuilding construction = entity.GetComponent<ConstructableBuilding>();
		if (fromStorage)
		{
			BuildingStorageManager.Instance.UnstoreBuilding(info.id, entity);
			if (construction != null)
			{
				construction.StartFromStorageConstruction();
			}
		}
		else
		{
			bool free = CitySimulationManager.Instance != null && CitySimulationManager.Instance.freeMarketPurchases;
			if (!free && costs != null)
			{
				InventoryHelper.RemoveItems(costs, "StartBuilding", HudResourceUpdateActionType.Instant, string.Empty, entity);
			}
			if (construction != null)
			{
				construction.StartConstruction(true);
			}
		}
		SVSoundManager.Instance.PlaySoundEvent("sndBuildingBoxBounce", entity, 0f);
	}

	private void ClearPending()
	{
		PendingInfoData = null;
		_pendingEntity = null;
		_pendingFromStorage = false;
	}

	#endregion

	#region Caps

	/// <summary>
	/// The record's cap state; maxCap is how many may be owned now, buildingCap how many once
	/// every cap prerequisite is met. Worked out once per frame per record.
	/// </summary>
	public MarketCapType GetCachedCapFromMarketInfo(IProtoMarketInfo marketInfo, out int maxCap, out int buildingCap)
	{
		maxCap = 0;
		buildingCap = 0;
		if (marketInfo == null)
		{
			return MarketCapType.NoCap;
		}
		if (_capCacheFrame != Time.frameCount)
		{
			_capCache.Clear();
			_capTypeCache.Clear();
			_capCacheFrame = Time.frameCount;
		}
		MarketCapAndMax cam;
		MarketCapType capType;
		if (!_capTypeCache.TryGetValue(marketInfo.id, out capType))
		{
			capType = marketInfo.CalculateCapInfo(out cam);
			_capTypeCache[marketInfo.id] = capType;
			_capCache[marketInfo.id] = cam;
		}
		cam = _capCache[marketInfo.id];
		maxCap = cam.cap;
		buildingCap = cam.max;
		return capType;
	}

	/// <summary>
	/// As above; buildingCap is how many may be owned now.
	/// </summary>
	public MarketCapType GetCachedCapFromMarketInfo(IProtoMarketInfo marketInfo, out int buildingCap)
	{
		int ultimateCap;
		return GetCachedCapFromMarketInfo(marketInfo, out buildingCap, out ultimateCap);
	}

	#endregion

	#region Unlocks

	/// <summary>
	/// Compares the unlocked market records with those of the last check; each newly unlocked one
	/// gets a market alert (the cards show it as "new"). The first check (when the game has
	/// loaded) only records.
	/// </summary>
	public void CheckForAndNotifyOfMarketUnlocks()
	{
		HashSet<string> unlocked = new HashSet<string>();
		foreach (IProtoMarketInfo info in SVProtoDatabase.GetDataByType<IProtoMarketInfo>(true).Values)
		{
			if (info.IsMarketInfoUnlocked())
			{
				unlocked.Add(info.id);
			}
		}
		if (_unlockedMarketIds != null)
		{
			foreach (string id in unlocked)
			{
				if (!_unlockedMarketIds.Contains(id) && !SVAlertManager.AlertExistsForId(id))
				{
					SVAlertManager.AddAlert(id, MARKET_ALERT_CATEGORY);
				}
			}
		}
		_unlockedMarketIds = unlocked;
	}

	#endregion
}
