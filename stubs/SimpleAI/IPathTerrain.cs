// Stand-in for SimpleAI.Navigation.IPathTerrain (SimpleAI navigation library): a graph of path nodes that the path
// planner searches, and that callers ask about nodes near a point.
using System.Collections.Generic;
using UnityEngine;

namespace SimpleAI.Navigation
{
	public interface IPathTerrain
	{
		int NumberOfNodes { get; }
		int GetNearestPathNodeIndex(Vector3 pos);
		bool IsNodeBlocked(int index);
		Vector3 GetPathNodePos(int index);
		/// <summary>Fills neighbors with the nodes reachable in one step from index.</summary>
		void GetNeighbors(int index, List<int> neighbors);
		/// <summary>Cost of the step between two neighboring nodes.</summary>
		float GetGCost(int from, int to);
		/// <summary>Estimate of the cost from a node to the goal, never above the real cost.</summary>
		float GetHCost(int from, int goal);
	}
}
