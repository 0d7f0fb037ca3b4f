// Stand-in for PathAgentComponent (SimpleAI navigation library): asks its PathManagerComponent for paths and holds
// the answer: Planning while the request waits, then Path, or FailedToFindPath when no way was found.
using UnityEngine;
using SimpleAI.Navigation;

public class PathAgentComponent : MonoBehaviour
{
	private PathManagerComponent m_pathManager;

	public void Init(PathManagerComponent pathManager)
	{
		m_pathManager = pathManager;
	}

	public PathManagerComponent PathManager
	{
		get { return m_pathManager; }
	}

	/// <summary>The terrain paths are planned on, for steering along them.</summary>
	public IPathTerrain PathTerrain
	{
		get { return m_pathManager != null ? m_pathManager.PathTerrain : null; }
	}

	public bool Planning { get; private set; }
	public bool FailedToFindPath { get; private set; }
	/// <summary>The last path found, from start to goal; null before one is found or after a failure.</summary>
	public Vector3[] Path { get; private set; }

	/// <summary>
	/// Asks for a path; the answer comes on the manager's next Update. False (and nothing asked) when there is no
	/// manager or it has no terrain yet.
	/// </summary>
	public bool RequestPath(Vector3 start, Vector3 goal)
	{
		if (m_pathManager == null || !m_pathManager.RequestPath(this, start, goal))
		{
			return false;
		}
		Planning = true;
		FailedToFindPath = false;
		Path = null;
		return true;
	}

	internal void OnPathPlanned(Vector3[] path)
	{
		Planning = false;
		Path = path;
		FailedToFindPath = path == null;
	}
}
