using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Buys a building from the market and puts it on the board, where construction starts.
///
/// A place is a free footprint on open land (a completed expansion) inside the board; houses,
/// businesses and the other buildings need a connected road beside it, decorations do not. With
/// PlacementStyle.First the first such place is taken (scanning the board from its low corner);
/// with BestAOE an area-of-effect source takes the place where it gives the most bonus, and a
/// decoration whose best place gives none is not built (failReason NoAOEBonusApplied). No place
/// at all fails with NoBuildableSpace.
/// </summary>
public class CitySimulationActionBuild : CitySimulationAction
{
	private readonly IProtoMarketInfo _marketInfo;
	private readonly PlacementStyle _placementStyle;

	public CitySimulationActionBuild(IProtoMarketInfo marketInfo, ActionType actionType, PlacementStyle placementStyle)
	{
		this.actionType = actionType;
		_marketInfo = marketInfo;
		_placementStyle = placementStyle;

		ProtoItemAmount[] costs = Costs;
		canAfford = costs == null || InventoryHelper.CheckItems(costs) || FreePurchase;
		overBankCap = costs != null && InventoryHelper.CheckItemsAboveCap(costs);
		costsHearts = CostsItem(costs, "Hearts");
	}

	public IProtoMarketInfo MarketInfo
	{
		get { return _marketInfo; }
	}

	private ProtoItemAmount[] Costs
	{
		get { return _marketInfo != null && _marketInfo.marketInvestment != null ? _marketInfo.marketInvestment.costs : null; }
	}

	private static bool FreePurchase
	{
		get { return CitySimulationManager.Instance != null && CitySimulationManager.Instance.freeMarketPurchases; }
	}

	/// <summary>
	/// Whether the costs ask for any of the item.
	/// </summary>
	public static bool CostsItem(ProtoItemAmount[] costs, string item)
	{
		if (costs == null)
		{
			return false;
		}
		for (int i = 0; i < costs.Length; i++)
		{
			if (costs[i] != null && costs[i].item == item && costs[i].amount > 0)
			{
				return true;
			}
		}
		return false;
	}

	public override bool Execute()
	{
		IProtoPrefab prefab = _marketInfo as IProtoPrefab;
		if (prefab == null || SVObstructionManager.Instance == null || WorldCellManager.Instance == null)
		{
			return false;
		}
		ProtoItemAmount[] costs = Costs;
		bool free = FreePurchase;
		if (!free && costs != null && !InventoryHelper.CheckItems(costs))
		{
			return false;
		}

		SVEntity entity = SVEntitiesManager.CreateEntity(prefab, Vector3.zero);
		GameObject building = entity != null ? entity.GameObject : null;
		SVObstruction obstruction = building != null ? building.GetComponent<SVObstruction>() : null;
		if (obstruction == null)
		{
			if (building != null)
			{
				Object.Destroy(building);
			}
			return false;
		}

		IProtoAreaOfEffect aoeSource = _marketInfo as IProtoAreaOfEffect;
		bool needsRoad = _marketInfo.groupName != "decoration";
		float bonus;
		Vector3? place = FindPlace(building, obstruction, needsRoad, aoeSource, out bonus);
		if (!place.HasValue)
		{
			failReason = ActionFailure.NoBuildableSpace;
			Object.Destroy(building);
			return false;
		}
		if (_placementStyle == PlacementStyle.BestAOE && actionType == ActionType.BuyDecoration
			&& aoeSource != null && aoeSource.areaOfEffect != null && bonus <= 0f)
		{
			failReason = ActionFailure.NoAOEBonusApplied;
			Object.Destroy(building);
			return false;
		}

		if (!free && costs != null)
		{
			InventoryHelper.RemoveItems(costs, "StartBuilding", HudResourceUpdateActionType.Instant);
		}
		building.transform.position = place.Value;
		obstruction.Add();
		SVEntitiesManager.Instance.MoveEntity(building);

		ConstructableBuilding construction = building.GetComponent<ConstructableBuilding>();
		if (construction != null)
		{
			construction.StartConstruction(true);
		}
		CitySimulationManager.Instance.TestAndStoreGameObject(building);
		return true;
	}

	/// <summary>
	/// The place to build on, or null. For BestAOE sources, bonus is what the source gives there.
	/// </summary>
	private Vector3? FindPlace(GameObject building, SVObstruction obstruction, bool needsRoad, IProtoAreaOfEffect aoeSource, out float bonus)
	{
		bonus = 0f;
		WorldCellManager cells = WorldCellManager.Instance;
		int sizeX = obstruction.currentSizeX;
		int sizeZ = obstruction.currentSizeZ;
		bool bestAoe = _placementStyle == PlacementStyle.BestAOE && aoeSource != null && aoeSource.areaOfEffect != null;

		Vector3? best = null;
		float bestBonus = float.MinValue;
		for (int x = 0; x + sizeX <= cells.Dimensions.x; x++)
		{
			for (int z = 0; z + sizeZ <= cells.Dimensions.z; z++)
			{
				Vector3 center = new Vector3(
					SVObstructionManager.ObstructionToIso(SVObstructionManager.WORLD_MIN_EDGE_X + x + sizeX * 0.5f),
					0f,
					SVObstructionManager.ObstructionToIso(SVObstructionManager.WORLD_MIN_EDGE_Y + z + sizeZ * 0.5f));
				if (!IsBuildable(center, sizeX, sizeZ, needsRoad))
				{
					continue;
				}
				Vector3 position = SVObstruction.GetSnappedPositionForPositionAndSize(center, sizeX, sizeZ, true);
				if (!bestAoe)
				{
					return position;
				}
				building.transform.position = position;
				float here = AreaOfEffectManager.GetSourceBonus(aoeSource.areaOfEffect, obstruction);
				if (here > bestBonus)
				{
					bestBonus = here;
					best = position;
				}
			}
		}
		if (best.HasValue)
		{
			bonus = bestBonus;
		}
		return best;
	}

	private static bool IsBuildable(Vector3 center, int sizeX, int sizeZ, bool needsRoad)
	{
		if (SVObstructionManager.Instance.IsObstructed(center, sizeX, sizeZ))
		{
			return false;
		}
		LandExpansionManager expansions = LandExpansionManager.Instance;
		if (expansions != null)
		{
			// Every corner of the footprint must lie on open land.
			float halfX = SVObstructionManager.ObstructionToIso(sizeX) * 0.5f - 0.01f;
			float halfZ = SVObstructionManager.ObstructionToIso(sizeZ) * 0.5f - 0.01f;
			if (!expansions.IsExpansionUnlockedAt(center + new Vector3(-halfX, 0f, -halfZ))
				|| !expansions.IsExpansionUnlockedAt(center + new Vector3(halfX, 0f, -halfZ))
				|| !expansions.IsExpansionUnlockedAt(center + new Vector3(-halfX, 0f, halfZ))
				|| !expansions.IsExpansionUnlockedAt(center + new Vector3(halfX, 0f, halfZ)))
			{
				return false;
			}
		}
		return !needsRoad || WorldCellManager.Instance.CountConnectedRoadsAdjacentToObstruction(center, sizeX, sizeZ, true) > 0;
	}

	public override string ToString()
	{
		return string.Format("[{0} {1}]", actionType, _marketInfo != null ? _marketInfo.id : "none");
	}
}
