using System;
using UnityEngine;

/// <summary>
/// The ground of the board. The board is flat: its ground lies at this object's height, over the
/// whole obstruction map, and a box collider there (GroundColliders) is what a touch is cast
/// against to find the ground under it. Everything on the board is one region (1); outside it
/// the region is 0.
/// The latest enabled heightmap is Current. HeightmapGenerated is raised at Start, once the
/// ground is in place.
/// </summary>
public class Heightmap : MonoBehaviour
{
	private const short BOARD_REGION = 1;
	private const short NO_REGION = 0;

	public static event Action HeightmapGenerated;

	public static Heightmap Current
	{
		get { return SVSingleCurrent<Heightmap>.Current; }
	}

	private Collider[] _groundColliders;

	public Collider[] GroundColliders
	{
		get { return _groundColliders; }
	}

	void Awake()
	{
		float minX = SVObstructionManager.ObstructionToIso(SVObstructionManager.WORLD_MIN_EDGE_X);
		float minZ = SVObstructionManager.ObstructionToIso(SVObstructionManager.WORLD_MIN_EDGE_Y);
		float maxX = SVObstructionManager.ObstructionToIso(SVObstructionManager.WORLD_MAX_EDGE_X + 1);
		float maxZ = SVObstructionManager.ObstructionToIso(SVObstructionManager.WORLD_MAX_EDGE_Y + 1);

		GameObject ground = new GameObject("ground");
		ground.transform.parent = transform;
		ground.transform.localPosition = Vector3.zero;
		BoxCollider box = ground.AddComponent<BoxCollider>();
		// A thin slab whose top face is the ground.
		box.size = new Vector3(maxX - minX, 0.02f, maxZ - minZ);
		box.center = new Vector3((minX + maxX) * 0.5f, -0.01f, (minZ + maxZ) * 0.5f);
		_groundColliders = new Collider[] { box };
	}

	void OnEnable()
	{
		SVSingleCurrent<Heightmap>.OnEnable(this);
	}

	void OnDisable()
	{
		SVSingleCurrent<Heightmap>.OnDisable(this);
	}

	void Start()
	{
		if (HeightmapGenerated != null)
		{
			HeightmapGenerated();
		}
	}

	void OnDestroy()
	{
		SVSingleCurrent<Heightmap>.OnDestroy(this);
	}

	/// <summary>
	/// The ground height at the given world position.
	/// </summary>
	public float SampleHeight(Vector3 worldPosition)
	{
		return transform.position.y;
	}

	/// <summary>
	/// The region the given position lies in: the board's, or none off the board.
	/// </summary>
	public short SampleRegion(Vector3 position)
	{
		Vector3 local = transform.InverseTransformPoint(position);
		int x = SVObstructionManager.IsoToObstruction(local.x);
		int z = SVObstructionManager.IsoToObstruction(local.z);
		bool onBoard = x >= SVObstructionManager.WORLD_MIN_EDGE_X && x <= SVObstructionManager.WORLD_MAX_EDGE_X
			&& z >= SVObstructionManager.WORLD_MIN_EDGE_Y && z <= SVObstructionManager.WORLD_MAX_EDGE_Y;
		return onBoard ? BOARD_REGION : NO_REGION;
	}

	/// <summary>
	/// A point given on the heightmap's own ground, in the world.
	/// </summary>
	public Vector3 TransformPoint(Vector3 point)
	{
		Vector3 world = transform.TransformPoint(point);
		world.y = SampleHeight(world);
		return world;
	}
}
