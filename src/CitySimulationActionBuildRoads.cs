using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays road for the simulator so that new buildings find frontage: from every dead end of the
/// road network the road is carried straight on, away from the road it ends, over free open land
/// (a completed expansion), up to ROAD_LENGTH tiles, paying each tile's market cost. The road is
/// the market's road record (the one whose id contains "Road"; the first by id).
/// </summary>
public static class CitySimulationActionBuildRoads
{
	public const int ROAD_LENGTH = 6;

	private static readonly int[] DX = { 1, -1, 0, 0 };
	private static readonly int[] DZ = { 0, 0, 1, -1 };

	public static void BuildRoads()
	{
		WorldCellManager cells = WorldCellManager.Instance;
		if (cells == null || cells.StreetTiles == null || SVObstructionManager.Instance == null)
		{
			return;
		}
		IProtoPrefab road = FindRoadProto();
		if (road == null)
		{
			return;
		}
		IProtoMarketInfo market = road as IProtoMarketInfo;
		ProtoItemAmount[] costs = market != null && market.marketInvestment != null ? market.marketInvestment.costs : null;
		bool free = CitySimulationManager.Instance != null && CitySimulationManager.Instance.freeMarketPurchases;

		// The dead ends and the way each one points, found before any road is laid.
		List<KeyValuePair<WorldCell, int>> ends = new List<KeyValuePair<WorldCell, int>>();
		for (int x = 0; x < cells.Dimensions.x; x++)
		{
			for (int z = 0; z < cells.Dimensions.z; z++)
			{
				if (cells.StreetTiles[x, z] == null)
				{
					continue;
				}
				int neighbours = 0;
				int from = -1;
				for (int d = 0; d < 4; d++)
				{
					if (IsRoad(cells, x + DX[d], z + DZ[d]))
					{
						neighbours++;
						from = d;
					}
				}
				if (neighbours == 1)
				{
					// Carry on away from the one neighbour: the opposite direction.
					int away = from ^ 1;
					ends.Add(new KeyValuePair<WorldCell, int>(new WorldCell(x, z), away));
				}
			}
		}

		foreach (KeyValuePair<WorldCell, int> end in ends)
		{
			int x = end.Key.X;
			int z = end.Key.Z;
			for (int step = 0; step < ROAD_LENGTH; step++)
			{
				x += DX[end.Value];
				z += DZ[end.Value];
				Vector3 position;
				if (!CanLay(cells, x, z, out position))
				{
					break;
				}
				if (!free && costs != null)
				{
					if (!InventoryHelper.CheckItems(costs))
					{
						return;
					}
					InventoryHelper.RemoveItems(costs, "StartBuilding", HudResourceUpdateActionType.Instant);
				}
				SVEntity entity = SVEntitiesManager.CreateEntity(road, position);
				if (entity == null || entity.GameObject == null)
				{
					return;
				}
				SVObstruction obstruction = entity.GameObject.GetComponent<SVObstruction>();
				if (obstruction != null)
				{
					obstruction.Add();
				}
				SVEntitiesManager.Instance.MoveEntity(entity.GameObject);
			}
		}
	}

	private static IProtoPrefab FindRoadProto()
	{
		IProtoPrefab found = null;
		string foundId = null;
		foreach (KeyValuePair<string, IProtoMarketInfo> entry in SVProtoDatabase.GetDataByType<IProtoMarketInfo>())
		{
			IProtoPrefab prefab = entry.Value as IProtoPrefab;
			if (prefab != null && entry.Key.Contains("Road") && (foundId == null || string.CompareOrdinal(entry.Key, foundId) < 0))
			{
				found = prefab;
				foundId = entry.Key;
			}
		}
		return found;
	}

	private static bool IsRoad(WorldCellManager cells, int x, int z)
	{
		return x >= 0 && z >= 0 && x < cells.Dimensions.x && z < cells.Dimensions.z && cells.StreetTiles[x, z] != null;
	}

	private static bool CanLay(WorldCellManager cells, int x, int z, out Vector3 position)
	{
		position = Vector3.zero;
		if (x < 0 || z < 0 || x >= cells.Dimensions.x || z >= cells.Dimensions.z)
		{
			return false;
		}
		Vector3 center = new Vector3(
			SVObstructionManager.ObstructionToIso(SVObstructionManager.WORLD_MIN_EDGE_X + x + 0.5f),
			0f,
			SVObstructionManager.ObstructionToIso(SVObstructionManager.WORLD_MIN_EDGE_Y + z + 0.5f));
		if (SVObstructionManager.Instance.IsObstructed(center, 1, 1))
		{
			return false;
		}
		if (LandExpansionManager.Instance != null && !LandExpansionManager.Instance.IsExpansionUnlockedAt(center))
		{
			return false;
		}
		position = SVObstruction.GetSnappedPositionForPositionAndSize(center, 1, 1, true);
		return true;
	}
}
