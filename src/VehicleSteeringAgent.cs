/*
 * Drives a car along a grid path. The path is first shifted sideways into a lane. Each frame the
 * car reserves steering-grid cells around and ahead of it, so other cars can see it in those
 * cells. Update runs the stuck timer, refreshes the reservations and picks a target speed: zero
 * for pedestrians ahead or a blocked intersection, and matched or halved for a car ahead. It then
 * lets the base steering move the car and swaps animations when a turn starts or the speed changes
 * a lot. Reservations are released on StopSteering and OnDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleAI.Navigation;
using SimpleAI;

public class VehicleSteeringAgent : SteeringAgent
{
	public const string kIdleAnimName = "anim_car_rumble";
	const string kTurnLeftAnimName = "anim_car_turnLeft";
	const string kTurnRightAnimName = "anim_turnRight";
	const string kAccelerateAnimName = "anim_car_accelerate";
	const string kDecelerateAnimName = "anim_car_decelerate";
	public const float kMaxSecondsToWait = 8.0f;

	public VehicleAnimations animationMap;
	/// <summary>
	/// When a VehicleAnimations map is assigned, its clip names are used; otherwise the constant
	/// names above are.
	/// </summary>
	string IdleAnimName		 => (animationMap != null) ? animationMap.IdleAnim.name : kIdleAnimName;
	string TurnLeftAnimName  => (animationMap != null) ? animationMap.TurnLeftAnim.name : kTurnLeftAnimName;
	string TurnRightAnimName => (animationMap != null) ? animationMap.TurnRightAnim.name : kTurnRightAnimName;
	string AccelerateAnimName=> (animationMap != null) ? animationMap.AccelerateAnim.name : kAccelerateAnimName;
	string DecelerateAnimName=> (animationMap != null) ? animationMap.DecelerateAnim.name : kDecelerateAnimName;

	/// <summary>
	/// Cells this car holds in the steering grid, each marked through SetInCell; ClearOccupiedCells
	/// unmarks them all and empties the list.
	/// </summary>
	List<SteeringGrid.Cell> _occupiedCells = new List<SteeringGrid.Cell>(4);
	SteeringGrid.Cell _targetSteeringCell;
	Vector3 _targetPos;
	/// <summary>
	/// One entry per path segment, filled in SteerAlongPath and read by GetDirection.
	/// </summary>
	DIRECTIONS[] _pathDirections;
	bool _isFastCar = false;
	VehicleSteeringAgent _avoidVehicle = null;
	/// <summary>
	/// Time steering began or the target speed last exceeded 0.1; Update compares its age with
	/// MaxSecondsToWait.
	/// </summary>
	float _lastTimeMoved;

	Action<VehicleSteeringAgent> _onStuck;

	public float MaxSecondsToWait = kMaxSecondsToWait;
	public bool RecklessDriver = false;

	public Action<VehicleSteeringAgent> OnStuck 
	{ 
		set { _onStuck = value; }
	}

	public VehicleSteeringAgent(SteeringGrid steeringGrid) : base(steeringGrid)
	{
	}
	
	public override void Reset()
	{
		base.Reset(); 
		RecklessDriver = false;
		MaxSecondsToWait = kMaxSecondsToWait; 
		m_lookAheadDistance = 10f; 
		m_accelerationRate = 50f; 
		m_rotationSpeedInRadPerSecond = 3.14f; 
		_occupiedCells.Clear();
		_lastTimeMoved = Time.time;
	}

	public override void SteerAlongPath(NavigationAgent navigationAgent, Transform character, Vector3[] path, IPathTerrain pathTerrain, bool turn=true, Action onArrived=null, Vector3? initialVelocity = null)
	{
		_lastTimeMoved = Time.time;
		_isFastCar = false;
		// Cars with m_speed above 40 reserve a window a quarter longer in
		// UpdateOccupiedCellsWhileMoving.
		if (m_speed > 40f)
		{
			_isFastCar = true;
		}
		// CopyTo copies the Vector3 values, so the lane offsets below leave the caller's array as
		// it was.
		Vector3[] adjustedPath = new Vector3[path.Length];
		path.CopyTo(adjustedPath, 0);

		DIRECTIONS prevDirection = DIRECTIONS.INVALID;
		_pathDirections = new DIRECTIONS[path.Length - 1];
		// Each segment moves its points 5 units to one side of its heading: north is +x, south is
		// -x, west is +z and east is -z. For example, (0,0,0) to (0,0,10) becomes (5,0,0) to
		// (5,0,10). A corner between a north and an east segment gets both shifts, x+5 then z-5.
		for (int i = 0; (i + 1) < path.Length; ++i)
		{
			// Get the direction to face
			Vector3 start = path[i], end = path[i + 1];
			// A segment moving no more than 0.1 on both axes gets no offset and repeats the
			// previous direction, which is INVALID if it comes first.
			bool vertical = Mathf.Abs(end.z - start.z) > 0.1f;
			bool horizontal = Mathf.Abs(end.x - start.x) > 0.1f;
			if (vertical)
			{
				if (end.z < start.z)
				{
					// Decrease Z
					if (prevDirection != DIRECTIONS.SOUTH)
					{
						// The start point is shifted only on a change of direction. On a straight
						// run it was already shifted as the previous segment's end, and shifting
						// it again would double the offset.
						adjustedPath[i].x -= 5;
					}
					adjustedPath[i + 1].x -= 5;
					prevDirection = DIRECTIONS.SOUTH;
				}
				else
				{
					// Increase Z
					if (prevDirection != DIRECTIONS.NORTH)
					{
						adjustedPath[i].x += 5;
					}
					adjustedPath[i + 1].x += 5;
					prevDirection = DIRECTIONS.NORTH;
				}
			}
			else if (horizontal)
			{
				if (end.x < start.x)
				{
					// Decrease X
					if (prevDirection != DIRECTIONS.WEST)
					{
						adjustedPath[i].z += 5;
					}
					adjustedPath[i + 1].z += 5;
					prevDirection = DIRECTIONS.WEST;
				}
				else
				{
					// Increase X
					if (prevDirection != DIRECTIONS.EAST)
					{
						adjustedPath[i].z -= 5;
					}
					adjustedPath[i + 1].z -= 5;
					prevDirection = DIRECTIONS.EAST;
				}
			}
			_pathDirections[i] = prevDirection;
		}

		base.SteerAlongPath(navigationAgent, character, adjustedPath, pathTerrain, turn, onArrived, initialVelocity);

		// Fade in
		Vehicle vehicle = navigationAgent.Vehicle;
		// A hidden vehicle is placed at the first steering point, faced along the first segment
		// and faded in.
		if (!vehicle.IsVisible)
		{
			// Set up a quick mock forward direction, otherwise the first tree can get blown over due to the vehicle rotating in place
			if (path.Length >= 2)
			{
				Vector3 desiredForward = (path[1] - path[0]).normalized;
				character.forward = desiredForward;
				character.up = Vector3.up;
				character.right = Vector3.Cross(Vector3.up, desiredForward);
			}

			character.position = m_path.Points[0];
			vehicle.SetVisible(true);
			vehicle.FadeIn(1);
		}
	}

	public override void StopSteering()
	{
		base.StopSteering();
		ClearOccupiedCells();
		return;
	}

	public override void Update(float deltaTime)
	{
		if (WorldCellManager.Instance == null || m_character == null)
		{
			return;
		}
		// Resetting the timer after the callback makes OnStuck fire at most once per
		// MaxSecondsToWait while the car stays stuck.
		if (Time.time - _lastTimeMoved > MaxSecondsToWait && _onStuck != null)
		{
			_onStuck(this);
			_lastTimeMoved = Time.time;
		}
		bool stopAtIntersection = false;
		// Only a car on a path that has not arrived goes on to pick a speed. A stationary car just
		// holds the cells under it and skips the base update.
		if (m_path != null && !Arrived)
		{
			UpdateOccupiedCellsWhileMoving(out _targetSteeringCell, out _targetPos, out stopAtIntersection);
		}
		else
		{
			UpdateOccupiedCellsWhileStationary();
			return;
		}


		// These values are captured before they are overwritten. previousDist decides whether
		// another car is ahead, and the old target speed feeds the animation choice.
		float previousDist = _distTraveled;
		float previousCurrentSpeed = _targetSpeed;

		_targetSpeed = m_speed;
		// The cell at the end of the reserved window. A vehicle other than this one in it is the
		// car to follow.
		SteeringGrid.Cell unitIsInCell = _steeringGrid.GetCell(_targetPos);
		_avoidVehicle = unitIsInCell.vehicle;
		if (_avoidVehicle == this)
		{
			_avoidVehicle = null;
		}

		if (_targetSpeed > 0.01f && !RecklessDriver)
		{
			// Looks two cells ahead along the path for pedestrians. RecklessDriver skips this
			// check.
			Vector3 endPos = m_path.MapPathDistanceToPoint(_distTraveled + (_steeringGrid.CellSize*2f));
			SteeringGrid.Cell endCell = _steeringGrid.GetCell(endPos);
			if (endCell.HasPeeps())
			{
				_targetSpeed = 0f;
			}
		}

		if (stopAtIntersection)
		{
			_targetSpeed = 0f;
		}
			
		if (_avoidVehicle != null && _targetSpeed > 0.01f)
		{
			float targetVehicleDist = m_path.MapPointToPathDistance(_avoidVehicle.Character.position);
			// Only a car further along this path than this car was last frame is followed; one
			// behind is ignored.
			if (targetVehicleDist > previousDist)
			{
				_targetSpeed = _avoidVehicle._targetSpeed;
				float d = (_avoidVehicle.Character.position - m_character.position).magnitude;
				// For example, a car ahead with target speed 20 sets this car's target to 20, or
				// to 10 if the two are closer than 1.5 tiles.
				if (d < SVObstructionManager.tileSize * 1.5f)
				{
					_targetSpeed = _avoidVehicle._targetSpeed / 2;
				}
			}
		}

		// A target speed of 0.1 or less does not renew the timer, so a car held at zero longer
		// than MaxSecondsToWait triggers OnStuck.
		if (_targetSpeed > 0.1f)
		{
			_lastTimeMoved = Time.time;
		}

		// _isTurning is sampled around base.Update so the frame where a turn starts can be
		// detected.
		bool wasTurning = _isTurning;
		base.Update(deltaTime);
		bool isTurning = _isTurning;

		// Swap out the animation if the vehicle turns or the target speed changes
		UpdateAnimations(wasTurning, isTurning, previousCurrentSpeed, _targetSpeed);
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		ClearOccupiedCells();
	}

	public override void OnDrawGizmos()
	{
		base.OnDrawGizmos();
		Gizmos.color = Color.magenta;
		if (_targetSteeringCell != null)
		{
			Gizmos.DrawSphere(_targetPos, 1f);
		}
		if (_avoidVehicle != null && m_character != null && _avoidVehicle.Character != null)
		{
			Gizmos.DrawLine(m_character.position, _avoidVehicle.Character.position);
		}
	}

	public DIRECTIONS GetMyDirection()
	{
		if (m_character == null)
		{
			return DIRECTIONS.INVALID;
		}
		return GetDirection(m_character.position);
	}

	public DIRECTIONS GetDirection(Vector3 point)
	{
		// With one point or fewer there are no segments, so INVALID is returned; otherwise the
		// base path maps the point to its segment index.
		if (m_path == null || m_path.PointCount <= 1)
		{
			return DIRECTIONS.INVALID;
		}
		int segment = 0;
		m_path.MapPointToPathSegment(point, out segment);
		return _pathDirections[segment];
	}

	void UpdateAnimations(bool wasTurning, bool isTurning, float previousTargetSpeed, float currentTargetSpeed)
	{
		if (navigationAgent.Animation == null)
		{
			return;
		}

		if (isTurning && !wasTurning)
		{
			// About to turn
			string leftRight = TurnLeftAnimName;
			// The turn is to the right when the clockwise angle from the desired direction to the
			// current forward is the larger of the two.
			if (PathUtils.CalcClockwiseAngle(_desiredForwardDir, m_character.forward) > PathUtils.CalcClockwiseAngle(m_character.forward, _desiredForwardDir))
			{
				leftRight = TurnRightAnimName;
			}

			if (!navigationAgent.Animation.IsPlaying(leftRight))
			{
				if (navigationAgent.Animation.GetClip(leftRight) != null)
				{
					navigationAgent.Animation.CrossFadeQueued(leftRight, 0.3f, QueueMode.PlayNow);
				}
				if (navigationAgent.Animation.GetClip(IdleAnimName) != null)
				{
					navigationAgent.Animation.CrossFadeQueued(IdleAnimName, 0.3f, QueueMode.CompleteOthers);
				}
			}
		}
		else if (Mathf.Abs(currentTargetSpeed - previousTargetSpeed) > (m_speed - 0.1f))
		{
			// Only a change larger than m_speed - 0.1, such as from 0 to full speed, reaches here.
			// Even then an accelerate or decelerate clip plays only about 70% of the time.
			float chance = UnityEngine.Random.Range(0.0f, 1.0f);
			if (chance <= 0.7)
			{
				string accelerateDecelerateAnim = AccelerateAnimName;
				if (currentTargetSpeed < previousTargetSpeed)
				{
					// Decelarate
					accelerateDecelerateAnim = DecelerateAnimName;
				}

				// A running accelerate or decelerate clip is never restarted; idle is queued to
				// follow the new clip.
				if (!navigationAgent.Animation.IsPlaying(AccelerateAnimName) &&
					!navigationAgent.Animation.IsPlaying(DecelerateAnimName))
				{
					if (navigationAgent.Animation.GetClip(accelerateDecelerateAnim) != null)
					{
						navigationAgent.Animation.Play(accelerateDecelerateAnim);
					}
					if (navigationAgent.Animation.GetClip(IdleAnimName) != null)
					{
						navigationAgent.Animation.CrossFadeQueued(IdleAnimName, 0.3f, QueueMode.CompleteOthers);
					}
				}
			}
		}
	}

	void OccupyCells()
	{
		for (int i = 0; i < _occupiedCells.Count; ++i)
		{
			_steeringGrid.SetInCell(_occupiedCells[i], this, true);
		}
	}

	void ClearOccupiedCells()
	{
		if (_occupiedCells != null)
		{
			for (int i = 0; i < _occupiedCells.Count; ++i)
			{
				_steeringGrid.SetInCell(_occupiedCells[i], this, false);
			}
			_occupiedCells.Clear();
		}
	}

	/// <summary>
	/// Scans one tile length along the car's forward, starting a third of a tile behind it and
	/// snapped to a cell center. It claims street cells that are free or already its own.
	/// </summary>
	void UpdateOccupiedCellsWhileStationary()
	{
		ClearOccupiedCells();
		float cellHeight = SVObstructionManager.tileSize;
		Vector3 startPos = m_character.position - (m_character.forward * (cellHeight / 3));
		startPos = _steeringGrid.GetNearestCellCenter(startPos);
		float dist = 0;
		float max = cellHeight;
		while (dist < max)
		{
			Vector3 cellPos = startPos + (dist * m_character.forward);
			SteeringGrid.Cell cell = _steeringGrid.GetCell(cellPos);
			WorldCell wc = WorldCellManager.Instance.GetWorldCellAtIsoCoordinates(cellPos);
			if (WorldCellManager.Instance.HasStreetTile(wc) && !_occupiedCells.Contains(cell))
			{
				if (cell.vehicle == null || cell.vehicle == this)
				{
					_occupiedCells.Add(cell);
				}
			}
			dist += _steeringGrid.CellSize;
		}
		OccupyCells();
	}

	List<Vector3> occupiedCellPositions = new List<Vector3>(4);

	/// <summary>
	/// Reserves path cells from half a window behind to a window ahead, stopping at the first cell
	/// another vehicle holds. Its outputs are the cell and point to steer toward and whether to
	/// stop short of a blocked intersection.
	/// </summary>
	void UpdateOccupiedCellsWhileMoving(out SteeringGrid.Cell targetSteeringCell, out Vector3 targetCellPos, out bool stopAtIntersection)
	{
		targetSteeringCell = null;
		targetCellPos = Vector3.zero;
		stopAtIntersection = false;

		ClearOccupiedCells();
		if (m_character == null)
		{
			return;
		}
		
		// Get cell height - every cell is up to this length away from the current pos and in the forward direction
		// This will return the first unobstructed cell (ie. stop at the first non-null vehicle cell)
		float cellHeight = SVObstructionManager.tileSize;
		if (_isFastCar)	// Fast cars occupy more cells ahead of them
		{
			// For a tile size T, a fast car looks ahead 1.25T instead of T.
			cellHeight += cellHeight/4;
		}
		
		// Search behind and in front
		float currentDistTraveled = _distTraveled;
		float max = Mathf.Min(currentDistTraveled + cellHeight, m_path.GetTotalPathLength());
		float dist = Mathf.Max(currentDistTraveled - (cellHeight/2), 0);
		Vector3 startPos = m_path.MapPathDistanceToPoint(dist);
		startPos = _steeringGrid.GetNearestCellCenter(startPos);
		// The start is snapped to a cell center and mapped back to a path distance, so each
		// CellSize step samples near cell centers.
		dist = m_path.MapPointToPathDistance(startPos);
		
		// Clear the intersections
		WorldCell? intersection = null;
		WorldCell? blockingCar = null;
		occupiedCellPositions.Clear();
		while (dist < max)
		{
			Vector3 cellPos = m_path.MapPathDistanceToPoint(dist);
			SteeringGrid.Cell cell = _steeringGrid.GetCell(cellPos);
			WorldCell wc = WorldCellManager.Instance.GetWorldCellAtIsoCoordinates(cellPos);
			bool isIntersection = IsIntersection(wc);
			if (isIntersection)
			{
				intersection = wc;
				// Inside an intersection the window reaches the path end, so the car keeps
				// reserving until it is off the intersection or blocked on it.
				max = m_path.GetTotalPathLength();		// if there is an intersection on the path, read all the way to the end of the path (above will check for obstructions)
			}
			else if (intersection != null)
			{
				// Past the intersection the normal window returns; if the scan is already beyond
				// it, reserving stops here.
				max = Mathf.Min(currentDistTraveled + cellHeight, m_path.GetTotalPathLength());
				intersection = null;

				if (dist >= max)
				{
					break;
				}
			}
			// Cells seen twice are added once. _occupiedCells and occupiedCellPositions grow
			// together, so their entries stay paired by index.
			if (cell.vehicle == null || cell.vehicle == this)
			{
				if (!_occupiedCells.Contains(cell))
				{
					_occupiedCells.Add(cell);
					occupiedCellPositions.Add(cellPos);
				}
			}
			else
			{
				if (isIntersection)
				{
					blockingCar = wc;
				}
				break;
			}
			dist += _steeringGrid.CellSize;
		}

		// If we found a blocking car after an intersection, we need to back up so that we don't leave a road cell unoccupied
		if (blockingCar != null)
		{
			// Walks the reserved cells back from the newest, dropping each one on the blocking
			// intersection tile and moving the target back one cell per drop. It stops at the
			// first cell off that tile.
			for (int i = occupiedCellPositions.Count - 1; i >= 0; --i)
			{
				Vector3 cellPos = occupiedCellPositions[i];
				WorldCell wc = WorldCellManager.Instance.GetWorldCellAtIsoCoordinates(cellPos);
				
				// Remove the last cell if it's on the intersection that the blocking car is on.
				if (wc == blockingCar && blockingCar.HasValue)
				{
					SteeringGrid.Cell cellToRemove = _occupiedCells[_occupiedCells.Count - 1];
					_occupiedCells.RemoveAt(_occupiedCells.Count - 1);
					if (cellToRemove.vehicle == this)
					{
						Debug.LogError("Removing ownership of intersection steering cell");
						cellToRemove.vehicle = null;
					}
					occupiedCellPositions.RemoveAt(occupiedCellPositions.Count - 1);
					dist -= _steeringGrid.CellSize;
				}
				// Remove the cells between the intersection and this.
				// Work backward until we are OFF the intersection
				else
				{
					break;
				}
			}
			// Never go to the next cell because it would not be on the intersection
			stopAtIntersection = true;
		}

		// The target point sits at the final scan distance: the blocking cell, the first distance
		// past the window, or that distance moved back by the dropped cells.
		targetCellPos = m_path.MapPathDistanceToPoint(dist);
		targetSteeringCell = _steeringGrid.GetCell(targetCellPos);
		OccupyCells();
	}

	bool IsIntersection(WorldCell cell)
	{
		// A world cell is an intersection only if it has a street tile that reports
		// IsIntersection.
		StreetTile streetTile = WorldCellManager.Instance.GetStreetTile(cell);
		return streetTile != null && streetTile.IsIntersection();
	}
}
