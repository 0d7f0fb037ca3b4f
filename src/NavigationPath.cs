using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The walk between a building's door and the street, put on a building (or a child of it): its
/// child transforms are the nodes, in child order, from the door (first) to the street entrance
/// (last). The static helpers answer for any object: a building without one starts and ends at
/// the nearest road cell beside its footprint, or at its own position.
/// </summary>
public class NavigationPath : MonoBehaviour
{
	/// <summary>
	/// The node positions, door first.
	/// </summary>
	public List<Vector3> NodePositions
	{
		get
		{
			List<Vector3> positions = new List<Vector3>(transform.childCount);
			for (int i = 0; i < transform.childCount; i++)
			{
				positions.Add(transform.GetChild(i).position);
			}
			return positions;
		}
	}

	private static NavigationPath Find(GameObject obj)
	{
		return obj != null ? obj.GetComponentInChildren<NavigationPath>() : null;
	}

	/// <summary>
	/// The object's walk, from the door out to the street (fromObject) or from the street in to
	/// the door; null when it has none.
	/// </summary>
	public static List<Vector3> GetNavigationPath(GameObject obj, bool fromObject = true)
	{
		NavigationPath path = Find(obj);
		if (path == null)
		{
			return null;
		}
		List<Vector3> positions = path.NodePositions;
		if (positions.Count == 0)
		{
			return null;
		}
		if (!fromObject)
		{
			positions.Reverse();
		}
		return positions;
	}

	/// <summary>
	/// Where the object's walk meets the street: the last node of its walk, else the middle of the
	/// nearest road cell beside its footprint, else its position.
	/// </summary>
	public static Vector3 GetStreetEntrance(GameObject obj)
	{
		List<Vector3> path = GetNavigationPath(obj);
		if (path != null)
		{
			return path[path.Count - 1];
		}
		return GetNearestRoadPosition(obj);
	}

	/// <summary>
	/// Where a pedestrian coming out of the object appears: the door (first node of its walk),
	/// else where its walk meets the street.
	/// </summary>
	public static Vector3 GetStartPosition(GameObject obj)
	{
		List<Vector3> path = GetNavigationPath(obj);
		if (path != null)
		{
			return path[0];
		}
		return GetStreetEntrance(obj);
	}

	private static Vector3 GetNearestRoadPosition(GameObject obj)
	{
		if (obj == null)
		{
			return Vector3.zero;
		}
		SVObstruction obstruction = obj.GetComponent<SVObstruction>();
		WorldCellManager cells = WorldCellManager.Instance;
		if (obstruction != null && cells != null)
		{
			WorldCell? road = cells.FindRoadNearObstruction(obstruction, 1, false);
			if (road.HasValue)
			{
				return cells.GetWorldPosition(road.Value);
			}
		}
		return obj.transform.position;
	}
}
