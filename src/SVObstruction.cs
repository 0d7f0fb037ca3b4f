using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The tiles an entity takes on the board: a sizeX by sizeZ footprint centred on its position,
/// with the sides swapped while the entity is rotated (currentSizeX/Z). Once added, its tiles are
/// marked in the obstruction map until it is removed; the entity adds itself at Start, and
/// placement removes and re-adds it around a move. Adding and removing raise
/// OnSVObstructionAdded and OnSVObstructionRemoved.
/// </summary>
public class SVObstruction : MonoBehaviour
{
	public static event Action<SVObstruction> OnSVObstructionAdded;
	public static event Action<SVObstruction> OnSVObstructionRemoved;

	private static readonly List<SVObstruction> _allObstructions = new List<SVObstruction>();

	/// <summary>
	/// Every obstruction that exists, added or not.
	/// </summary>
	public static List<SVObstruction> AllObstructions
	{
		get { return _allObstructions; }
	}

	public int sizeX = 1;
	public int sizeZ = 1;

	[SerializeField]
	private bool _isRotated;

	private bool _added;
	private WorldCellRect _addedRect;
	// Set once Add or Remove has been called; Start then leaves the obstruction alone.
	private bool _handled;

	public bool isRotated
	{
		get { return _isRotated; }
	}

	public int currentSizeX
	{
		get { return _isRotated ? sizeZ : sizeX; }
	}

	public int currentSizeZ
	{
		get { return _isRotated ? sizeX : sizeZ; }
	}

	/// <summary>
	/// Whether the obstruction's tiles are now marked on the board.
	/// </summary>
	public bool IsAdded
	{
		get { return _added; }
	}

	/// <summary>
	/// The tiles marked when it was added (world-cell indices, half open).
	/// </summary>
	public WorldCellRect AddedRect
	{
		get { return _addedRect; }
	}

	/// <summary>
	/// The entity's position snapped to the tile grid for its current size.
	/// </summary>
	public Vector3 SnappedPosition
	{
		get { return GetSnappedPositionForPosition(transform.position); }
	}

	void Awake()
	{
		if (!_allObstructions.Contains(this))
		{
			_allObstructions.Add(this);
		}
	}

	/// <summary>
	/// An entity that nothing has added or removed yet (one loaded or built in place) marks its
	/// tiles here, once all its parts are awake; one taken in hand by placement before it starts
	/// is added when placement puts it down.
	/// </summary>
	void Start()
	{
		if (!_handled)
		{
			Add();
		}
	}

	void OnDestroy()
	{
		Remove();
		_allObstructions.Remove(this);
	}

	/// <summary>
	/// Marks the footprint where the entity now stands. Does nothing when already added.
	/// </summary>
	public void Add()
	{
		_handled = true;
		if (_added)
		{
			return;
		}
		_added = true;
		_addedRect = GetFootprintRect(transform.position, currentSizeX, currentSizeZ);
		if (!_allObstructions.Contains(this))
		{
			_allObstructions.Add(this);
		}
		if (SVObstructionManager.Instance != null)
		{
			SVObstructionManager.Instance.Mark(_addedRect, 1);
		}
		if (OnSVObstructionAdded != null)
		{
			OnSVObstructionAdded(this);
		}
	}

	/// <summary>
	/// Frees the tiles marked by Add. Does nothing when not added.
	/// </summary>
	public void Remove()
	{
		_handled = true;
		if (!_added)
		{
			return;
		}
		if (SVObstructionManager.Instance != null)
		{
			SVObstructionManager.Instance.Mark(_addedRect, -1);
		}
		if (OnSVObstructionRemoved != null)
		{
			OnSVObstructionRemoved(this);
		}
		_added = false;
	}

	/// <summary>
	/// Swaps the footprint's sides (or swaps them back). An added obstruction is taken off and put
	/// back with its new footprint.
	/// </summary>
	public void SetIsRotated(bool rotated)
	{
		if (_isRotated == rotated)
		{
			return;
		}
		bool wasAdded = _added;
		Remove();
		_isRotated = rotated;
		if (wasAdded)
		{
			Add();
		}
	}

	/// <summary>
	/// The position snapped to the tile grid for this obstruction's current size, keeping its height.
	/// </summary>
	public Vector3 GetSnappedPositionForPosition(Vector3 position)
	{
		return GetSnappedPositionForPositionAndSize(position, currentSizeX, currentSizeZ, false);
	}

	/// <summary>
	/// The centre of the sizeX by sizeZ footprint nearest to position: tile centres for odd sizes,
	/// tile edges for even ones. With sampleHeight, the height is the ground's there.
	/// </summary>
	public static Vector3 GetSnappedPositionForPositionAndSize(Vector3 position, int sizeX, int sizeZ, bool sampleHeight)
	{
		int startX, startZ;
		SVObstructionManager.GetStartObstruction(position, sizeX, sizeZ, out startX, out startZ);
		Vector3 snapped = position;
		snapped.x = SVObstructionManager.ObstructionToIso(startX + sizeX * 0.5f);
		snapped.z = SVObstructionManager.ObstructionToIso(startZ + sizeZ * 0.5f);
		if (sampleHeight && Heightmap.Current != null)
		{
			snapped.y = Heightmap.Current.SampleHeight(snapped);
		}
		return snapped;
	}

	/// <summary>
	/// The world cells (indices from the board's minimum edge, half open) of a footprint of the
	/// given size centred on position.
	/// </summary>
	private static WorldCellRect GetFootprintRect(Vector3 position, int sizeX, int sizeZ)
	{
		WorldCellRect rect = new WorldCellRect();
		SVObstructionManager.GetStartObstruction(position, sizeX, sizeZ, out rect.X1, out rect.Z1);
		rect.X1 -= SVObstructionManager.WORLD_MIN_EDGE_X;
		rect.Z1 -= SVObstructionManager.WORLD_MIN_EDGE_Y;
		rect.X2 = rect.X1 + sizeX;
		rect.Z2 = rect.Z1 + sizeZ;
		return rect;
	}

	/// <summary>
	/// The added obstructions whose footprints overlap the rect (world-cell indices, half open).
	/// </summary>
	public static IEnumerable<SVObstruction> GetIntersectingObstructions(WorldCellRect rect)
	{
		List<SVObstruction> result = new List<SVObstruction>();
		foreach (SVObstruction obstruction in _allObstructions)
		{
			if (obstruction == null || !obstruction._added)
			{
				continue;
			}
			WorldCellRect r = obstruction._addedRect;
			if (r.X1 < rect.X2 && rect.X1 < r.X2 && r.Z1 < rect.Z2 && rect.Z1 < r.Z2)
			{
				result.Add(obstruction);
			}
		}
		return result;
	}
}
