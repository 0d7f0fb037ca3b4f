using System;
using System.Collections;
using UnityEngine;
using SimpleAI.Navigation;

/// <summary>
/// Moves a pedestrian or a vehicle through the city: asks the object's PathAgentComponent for a
/// path (the answer comes on the path manager's next update: Planning, then Path or
/// FailedToFindPath) and follows a path with its steering agent.
///
/// Init sets the speed (0 keeps the steering's own) and who steps the steering: a vehicle's agent
/// steps it itself every frame; a pedestrian's interactions step it through MovementUpdate while
/// they walk (manualUpdate). A pedestrian's path gets pathNoise: the corners in between move by up
/// to that much (at most a quarter of a path cell), so pedestrians on the same street do not walk
/// one line.
/// </summary>
public class NavigationAgent : MonoBehaviour
{
	/// <summary>
	/// The steering that follows the path (Steering).
	/// </summary>
	public SteeringAgent _steeringAgent;

	/// <summary>
	/// How far the corners of a planned path are moved, at most, on each axis (never more than a
	/// quarter of a path cell).
	/// </summary>
	public float pathNoise;

	private bool _manualUpdate;
	private PathAgentComponent _pathAgent;
	private Animation _animation;
	private Peep _peep;
	private Vehicle _vehicle;
	private Vector3[] _plannedPath;
	private Vector3[] _noisyPath;

	public SteeringAgent Steering
	{
		get { return _steeringAgent; }
		set { _steeringAgent = value; }
	}

	public bool Arrived
	{
		get { return _steeringAgent == null || _steeringAgent.Arrived; }
	}

	public bool Planning
	{
		get { return PathAgent != null && PathAgent.Planning; }
	}

	public bool FailedToFindPath
	{
		get { return PathAgent == null || PathAgent.FailedToFindPath; }
	}

	/// <summary>
	/// The last path planned, start first, with pathNoise applied; null before one is found.
	/// </summary>
	public Vector3[] Path
	{
		get
		{
			Vector3[] planned = PathAgent != null ? PathAgent.Path : null;
			if (planned == null)
			{
				return null;
			}
			if (!ReferenceEquals(planned, _plannedPath))
			{
				_plannedPath = planned;
				_noisyPath = ApplyNoise(planned);
			}
			return _noisyPath;
		}
	}

	public Animation Animation
	{
		get
		{
			if (_animation == null)
			{
				_animation = GetComponentInChildren<Animation>();
			}
			return _animation;
		}
	}

	public Peep Peep
	{
		get
		{
			if (_peep == null)
			{
				_peep = GetComponent<Peep>();
			}
			return _peep;
		}
	}

	public Vehicle Vehicle
	{
		get
		{
			if (_vehicle == null)
			{
				_vehicle = GetComponent<Vehicle>();
			}
			return _vehicle;
		}
	}

	private PathAgentComponent PathAgent
	{
		get
		{
			if (_pathAgent == null)
			{
				_pathAgent = GetComponent<PathAgentComponent>();
			}
			return _pathAgent;
		}
	}

	private IPathTerrain PathTerrain
	{
		get { return PathAgent != null ? PathAgent.PathTerrain : null; }
	}

	void Awake()
	{
		if (_steeringAgent == null)
		{
			_steeringAgent = new SteeringAgent(null);
		}
	}

	/// <summary>
	/// Sets the speed (when above 0) and whether the walker's interactions step the steering
	/// (MovementUpdate) instead of this agent's own Update.
	/// </summary>
	public void Init(float speed, bool manualUpdate = false)
	{
		_manualUpdate = manualUpdate;
		if (_steeringAgent == null)
		{
			_steeringAgent = new SteeringAgent(null);
		}
		if (speed > 0f)
		{
			_steeringAgent.Speed = speed;
		}
		_plannedPath = null;
		_noisyPath = null;
	}

	/// <summary>
	/// Asks for a path from start to goal; false when nothing could be asked (no path agent, no
	/// path manager or terrain yet).
	/// </summary>
	public bool RequestPath(Vector3 start, Vector3 goal)
	{
		if (PathAgent == null)
		{
			return false;
		}
		return PathAgent.RequestPath(start, goal);
	}

	public void SteerAlongPath(Vector3[] path, bool turn = true, Vector3? initialVelocity = null)
	{
		if (path == null || path.Length == 0 || _steeringAgent == null)
		{
			return;
		}
		_steeringAgent.SteerAlongPath(this, transform, path, PathTerrain, turn, null, initialVelocity);
	}

	/// <summary>
	/// Steps the steering by deltaTime (the walker's interactions call this each frame).
	/// </summary>
	public void MovementUpdate(float deltaTime)
	{
		if (_steeringAgent != null)
		{
			_steeringAgent.Update(deltaTime);
		}
	}

	/// <summary>
	/// Plans a path from where it stands to the position and follows it to the end; ends early
	/// when no path is found. onArrived runs once it is there.
	/// </summary>
	public IEnumerator MoveToPositionBlocking(Vector3 position, Action onArrived = null)
	{
		if (!RequestPath(transform.position, position))
		{
			yield break;
		}
		while (Planning)
		{
			yield return null;
		}
		Vector3[] path = Path;
		if (FailedToFindPath || path == null || path.Length == 0)
		{
			yield break;
		}

		SteerAlongPath(path);
		while (!Arrived)
		{
			if (_manualUpdate)
			{
				MovementUpdate(Time.deltaTime);
			}
			yield return null;
		}
		if (onArrived != null)
		{
			onArrived();
		}
	}

	/// <summary>
	/// Stops following the path where it is.
	/// </summary>
	public void Stop()
	{
		if (_steeringAgent != null)
		{
			_steeringAgent.StopSteering();
		}
	}

	/// <summary>
	/// Turns to look at the position (level, about the up axis).
	/// </summary>
	public void Face(Vector3 position)
	{
		Vector3 direction = position - transform.position;
		direction.y = 0f;
		if (direction.sqrMagnitude > 0.0001f)
		{
			transform.rotation = Quaternion.LookRotation(direction.normalized, Vector3.up);
		}
	}

	void Update()
	{
		if (!_manualUpdate && _steeringAgent != null && !_steeringAgent.Arrived)
		{
			_steeringAgent.Update(Time.deltaTime);
		}
	}

	void OnDestroy()
	{
		if (_steeringAgent != null)
		{
			_steeringAgent.OnDestroy();
		}
	}

	private Vector3[] ApplyNoise(Vector3[] path)
	{
		Vector3[] result = (Vector3[])path.Clone();
		// A corner stays within a quarter of its path cell, so the walk keeps to the cells planned.
		SimpleAI.Grid grid = PathTerrain as SimpleAI.Grid;
		float noise = grid != null ? Mathf.Min(pathNoise, grid.CellSize * 0.25f) : pathNoise;
		if (noise <= 0f)
		{
			return result;
		}
		// The ends stay where they were asked for.
		for (int i = 1; i < result.Length - 1; i++)
		{
			result[i].x += UnityEngine.Random.Range(-noise, noise);
			result[i].z += UnityEngine.Random.Range(-noise, noise);
		}
		return result;
	}
}
