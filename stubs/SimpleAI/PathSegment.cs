// Stand-in for PathSegment (SimpleAI navigation library): a fixed path through the object's child transforms, in
// child order. With CreateRoadConnectivity set, an enabled segment links its first node to its last in
// ConnectivityNodePairs (the game joins the streets at both ends, as for a tunnel).
using System.Collections.Generic;
using UnityEngine;

public class PathSegment : MonoBehaviour
{
	private static readonly Dictionary<Transform, Transform> s_connectivityNodePairs = new Dictionary<Transform, Transform>();

	public bool CreateRoadConnectivity = false;

	public static Dictionary<Transform, Transform> ConnectivityNodePairs
	{
		get { return s_connectivityNodePairs; }
	}

	public Vector3[] PathNodePositions
	{
		get
		{
			Vector3[] positions = new Vector3[transform.childCount];
			for (int i = 0; i < positions.Length; ++i)
			{
				positions[i] = transform.GetChild(i).position;
			}
			return positions;
		}
	}

	public Transform GetFirstNode()
	{
		return transform.childCount > 0 ? transform.GetChild(0) : null;
	}

	public Transform GetLastNode()
	{
		return transform.childCount > 0 ? transform.GetChild(transform.childCount - 1) : null;
	}

	private void OnEnable()
	{
		Transform first = GetFirstNode();
		Transform last = GetLastNode();
		if (CreateRoadConnectivity && first != null && last != first)
		{
			s_connectivityNodePairs[first] = last;
		}
	}

	private void OnDisable()
	{
		ClearPath();
	}

	/// <summary>Takes the segment's link out of ConnectivityNodePairs.</summary>
	public void ClearPath()
	{
		Transform first = GetFirstNode();
		if (first != null)
		{
			s_connectivityNodePairs.Remove(first);
		}
	}
}
