// Stand-in for PathManagerComponent (SimpleAI navigation library): takes path requests from PathAgentComponents and,
// on its next Update, answers each with an A* search over its path terrain. Nodes other than the start and the goal
// must be unblocked; the path is the positions of the nodes from start to goal.
using System.Collections.Generic;
using UnityEngine;
using SimpleAI.Navigation;

public class PathManagerComponent : MonoBehaviour
{
	private class Request
	{
		public PathAgentComponent agent;
		public Vector3 start;
		public Vector3 goal;
	}

	protected PathTerrainComponent m_pathTerrainComponent;

	private readonly List<Request> m_requests = new List<Request>();

	public IPathTerrain PathTerrain
	{
		get { return m_pathTerrainComponent != null ? m_pathTerrainComponent.PathTerrain : null; }
	}

	protected virtual void Awake()
	{
	}

	protected virtual void Start()
	{
		Initialize();
	}

	/// <summary>
	/// Starts planning on the current terrain; requests made for an earlier terrain are answered as failed.
	/// </summary>
	public void Initialize()
	{
		Request[] pending = m_requests.ToArray();
		m_requests.Clear();
		foreach (Request request in pending)
		{
			if (request.agent != null)
			{
				request.agent.OnPathPlanned(null);
			}
		}
	}

	/// <summary>
	/// Queues a request, replacing one the agent still has waiting; false when there is no terrain to plan on.
	/// </summary>
	internal bool RequestPath(PathAgentComponent agent, Vector3 start, Vector3 goal)
	{
		if (PathTerrain == null)
		{
			return false;
		}
		m_requests.RemoveAll(r => r.agent == agent);
		Request request = new Request();
		request.agent = agent;
		request.start = start;
		request.goal = goal;
		m_requests.Add(request);
		return true;
	}

	private void Update()
	{
		if (m_requests.Count == 0)
		{
			return;
		}
		Request[] pending = m_requests.ToArray();
		m_requests.Clear();
		IPathTerrain terrain = PathTerrain;
		foreach (Request request in pending)
		{
			// An agent destroyed while it waited gets no answer.
			if (request.agent == null)
			{
				continue;
			}
			Vector3[] path = terrain == null ? null : FindPath(terrain, request.start, request.goal);
			request.agent.OnPathPlanned(path);
		}
	}

	/// <summary>
	/// A* from the node nearest start to the node nearest goal; null when no way leads there.
	/// </summary>
	public static Vector3[] FindPath(IPathTerrain terrain, Vector3 start, Vector3 goal)
	{
		int startNode = terrain.GetNearestPathNodeIndex(start);
		int goalNode = terrain.GetNearestPathNodeIndex(goal);
		int count = terrain.NumberOfNodes;
		if (startNode < 0 || goalNode < 0 || startNode >= count || goalNode >= count)
		{
			return null;
		}

		float[] gCost = new float[count];
		int[] cameFrom = new int[count];
		bool[] closed = new bool[count];
		for (int i = 0; i < count; ++i)
		{
			gCost[i] = float.MaxValue;
			cameFrom[i] = -1;
		}
		PriorityQueue<int, float> open = new PriorityQueue<int, float>();
		List<int> neighbors = new List<int>(4);

		gCost[startNode] = 0f;
		open.Enqueue(startNode, terrain.GetHCost(startNode, goalNode));
		while (open.Count > 0)
		{
			int node = open.Dequeue();
			if (closed[node])
			{
				continue;
			}
			if (node == goalNode)
			{
				break;
			}
			closed[node] = true;
			terrain.GetNeighbors(node, neighbors);
			foreach (int next in neighbors)
			{
				if (closed[next] || (next != goalNode && terrain.IsNodeBlocked(next)))
				{
					continue;
				}
				float g = gCost[node] + terrain.GetGCost(node, next);
				if (g < gCost[next])
				{
					gCost[next] = g;
					cameFrom[next] = node;
					open.Enqueue(next, g + terrain.GetHCost(next, goalNode));
				}
			}
		}

		if (goalNode != startNode && cameFrom[goalNode] < 0)
		{
			return null;
		}
		List<Vector3> path = new List<Vector3>();
		for (int node = goalNode; node >= 0; node = cameFrom[node])
		{
			path.Add(terrain.GetPathNodePos(node));
		}
		path.Reverse();
		return path.ToArray();
	}
}
