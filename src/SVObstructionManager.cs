using System;
using UnityEngine;

/// <summary>
/// The obstruction map: the board's grid of tiles, each counting the obstructions standing on it.
/// A tile is obstructed when anything stands on it, or while the land expansion it lies in is
/// still locked.
/// Grid (obstruction) coordinates run from WORLD_MIN_EDGE to WORLD_MAX_EDGE on each axis, both
/// inclusive; a tile's low corner lies at ObstructionToIso of its coordinate in the world.
/// The map is built at Start, and ObstructionMapGenerated is raised then; obstructions added
/// before that are marked at once.
/// </summary>
public class SVObstructionManager : MonoBehaviour
{
	public const int WORLD_MIN_EDGE_X = 0;
	public const int WORLD_MIN_EDGE_Y = 0;
	public const int WORLD_MAX_EDGE_X = 95;
	public const int WORLD_MAX_EDGE_Y = 95;

	public static event Action ObstructionMapGenerated;

	public static SVObstructionManager Instance { get; private set; }

	private static float _tileSize = -1f;

	/// <summary>
	/// The width of one tile in world units (the "tileSize" setting, 1 without one).
	/// </summary>
	public static float tileSize
	{
		get
		{
			if (_tileSize <= 0f)
			{
				// Kept once the game data has it; asked again until then.
				ProtoSetting setting = SVProtoDatabase.instance != null ? SVProtoDatabase.GetSetting("tileSize") : null;
				if (setting == null || (float)setting <= 0f)
				{
					return 1f;
				}
				_tileSize = (float)setting;
			}
			return _tileSize;
		}
	}

	// Obstructions standing on each tile, by [x - WORLD_MIN_EDGE_X, z - WORLD_MIN_EDGE_Y].
	private int[,] _counts;

	public bool MapGenerated
	{
		get { return _counts != null; }
	}

	void Awake()
	{
		Instance = this;
	}

	void Start()
	{
		GenerateMap();
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>
	/// Builds an empty map, marks the obstructions already added and raises ObstructionMapGenerated.
	/// </summary>
	public void GenerateMap()
	{
		_counts = new int[WORLD_MAX_EDGE_X - WORLD_MIN_EDGE_X + 1, WORLD_MAX_EDGE_Y - WORLD_MIN_EDGE_Y + 1];
		foreach (SVObstruction obstruction in SVObstruction.AllObstructions)
		{
			if (obstruction != null && obstruction.IsAdded)
			{
				Mark(obstruction.AddedRect, 1);
			}
		}
		if (ObstructionMapGenerated != null)
		{
			ObstructionMapGenerated();
		}
	}

	public static float ObstructionToIso(int obstructionCoordinate)
	{
		return obstructionCoordinate * tileSize;
	}

	public static float ObstructionToIso(float obstructionCoordinate)
	{
		return obstructionCoordinate * tileSize;
	}

	public static int IsoToObstruction(float isoCoordinate)
	{
		return Mathf.FloorToInt(isoCoordinate / tileSize);
	}

	/// <summary>
	/// The grid coordinates of the low corner of a footprint of the given size centred on position.
	/// </summary>
	public static void GetStartObstruction(Vector3 position, int sizeX, int sizeZ, out int x, out int z)
	{
		x = Mathf.FloorToInt(position.x / tileSize - sizeX * 0.5f + 0.5f);
		z = Mathf.FloorToInt(position.z / tileSize - sizeZ * 0.5f + 0.5f);
	}

	/// <summary>
	/// True when the tile under position is taken, or lies off the board.
	/// </summary>
	public bool IsObstructed(Vector3 position)
	{
		return IsObstructed(IsoToObstruction(position.x), IsoToObstruction(position.z));
	}

	/// <summary>
	/// True when the tile at grid coordinates x, z is taken, lies off the board, or lies on a land
	/// expansion not yet unlocked.
	/// </summary>
	public bool IsObstructed(int x, int z)
	{
		int ix = x - WORLD_MIN_EDGE_X;
		int iz = z - WORLD_MIN_EDGE_Y;
		if (_counts == null || ix < 0 || iz < 0 || ix >= _counts.GetLength(0) || iz >= _counts.GetLength(1))
		{
			return true;
		}
		return _counts[ix, iz] > 0 || IsOnLockedLand(x, z);
	}

	private static bool IsOnLockedLand(int x, int z)
	{
		if (LandExpansionManager.Instance == null)
		{
			return false;
		}
		ExpansionEntity expansion = LandExpansionManager.Instance.GetExpansionEntity(LandExpansionManager.ObstructionToExpansion(x), LandExpansionManager.ObstructionToExpansion(z));
		return expansion != null && !expansion.Complete;
	}

	/// <summary>
	/// True when any tile of the footprint of the given size centred on position is taken or off
	/// the board.
	/// </summary>
	public bool IsObstructed(Vector3 position, int sizeX, int sizeZ)
	{
		int startX, startZ;
		GetStartObstruction(position, sizeX, sizeZ, out startX, out startZ);
		for (int x = startX; x < startX + sizeX; x++)
		{
			for (int z = startZ; z < startZ + sizeZ; z++)
			{
				if (IsObstructed(x, z))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Adds delta to each tile of the rect (world-cell indices, half open) that lies on the board.
	/// </summary>
	internal void Mark(WorldCellRect rect, int delta)
	{
		if (_counts == null)
		{
			return;
		}
		int maxX = _counts.GetLength(0);
		int maxZ = _counts.GetLength(1);
		for (int x = Math.Max(0, rect.X1); x < Math.Min(maxX, rect.X2); x++)
		{
			for (int z = Math.Max(0, rect.Z1); z < Math.Min(maxZ, rect.Z2); z++)
			{
				_counts[x, z] = Math.Max(0, _counts[x, z] + delta);
			}
		}
	}
}
