/*
 * Moves a Transform along a polyline path without physics. SteerAlongPath installs the path and
 * resets progress, and the owner must then call Update each frame. Update projects the character
 * onto the path, finds a look-ahead point m_lookAheadDistance further on, and ramps the speed
 * towards the target speed. It then moves the character straight towards that point and,
 * optionally, rotates it to face the point. Coming within m_arrivalDistance of the last path point
 * calls StopSteering and then the arrival callback. The segment indices that Update writes are
 * read by subclasses such as PeepSteeringAgent.
 */
using System;
using UnityEngine;

public class SteeringAgent
{
    protected float m_arrivalDistance = 2.0f;
    /// <summary>
    /// With the defaults, going from rest to speed 10 at 25 per second takes 0.4 seconds.
    /// </summary>
    protected float m_accelerationRate = 25.0f;
    protected float m_speed = 10.0f;
    protected float m_lookAheadDistance = 9.0f;
    /// <summary>
    /// About half a turn per second.
    /// </summary>
    protected float m_rotationSpeedInRadPerSecond = 3.14f;

    protected Color m_debugPathColor = Color.yellow;
    protected Color m_debugGoalColor = Color.red;
    protected bool m_debugShowPath = true;

    protected NavigationAgent navigationAgent;
    protected Transform m_character;
    protected SimpleAI.Steering.PolylinePathway m_path;
    /// <summary>
    /// True while idle; Update does nothing until SteerAlongPath clears it.
    /// </summary>
    bool m_bArrived;

    protected Vector3 m_velocity;
    protected Vector3 m_velocityDir;

    private Action _onArrived;
    private bool _isPaused;
    private bool _turn;

    protected bool _isTurning;
    protected Vector3 _desiredForwardDir;
    protected float _targetSpeed;
    protected float _distTraveled;
    protected float _distRemaining;
    protected SteeringGrid _steeringGrid;

    /// <summary>
    /// Index of the path point that starts the segment holding the look-ahead distance or the
    /// current distance; both are -1 after Reset.
    /// </summary>
    public int _lookaheadSegmentStartPoint;
    public int _currentSegmentStartPoint;
    
    public SteeringAgent(SteeringGrid grid)
    {
        _steeringGrid = grid;
        // A virtual call from the constructor, so a subclass's Reset override runs before that
        // subclass's constructor body.
        Reset();
    }

    public bool IsPaused
    {
        get
        {
            return _isPaused;
        }
        set
        {
            _isPaused = value;
            if (_isPaused)
            {
                // Update returns early while paused, so on resume the agent accelerates again from
                // rest.
                m_velocity = Vector3.zero;
            }
        }
    }

    public Vector3 VelocityDir
    {
        get { return m_velocityDir; }
    }
    
    public float ArrivalDistance
    {
        get { return m_arrivalDistance; }
        set{ m_arrivalDistance = value; }
    }

    public float Speed
    {
        get { return m_speed; }
        set { m_speed = value; }
    }

    public Vector3 Velocity
    {
        get { return m_velocity; }
    }

    public float TargetSpeed
    {
        get { return _targetSpeed; }
    }

    public float AccelerationRate
    {
        get { return m_accelerationRate; }
        set { m_accelerationRate = value; }
    }

    public float RotationSpeed
    {
        get { return m_rotationSpeedInRadPerSecond; }
        set { m_rotationSpeedInRadPerSecond = value; }
    }

    public float LookAheadDistance
    {
        get { return m_lookAheadDistance; }
        set { m_lookAheadDistance = value; }
    }

    public Transform Character
    {
        get { return m_character; }
    }

    public bool Arrived
    {
        get { return m_bArrived; }
    }

    public SimpleAI.Steering.PolylinePathway Path
    {
        get { return m_path; }
    }

    public float DistanceAlongPath
    {
        get { return _distTraveled; }
    }

    public float DistanceRemaining
    {
        get { return _distRemaining; }
    }

    public bool IsTurning
    {
        get { return _isTurning; }
    }

    public virtual void Reset()
    {
        m_path = null;
        m_bArrived = true;
        m_velocity = Vector3.zero;
        _lookaheadSegmentStartPoint = -1;
        _currentSegmentStartPoint = -1;
    }

    public virtual void SteerAlongPath(NavigationAgent navigationAgent, Transform character, Vector3[] path, 
        SimpleAI.Navigation.IPathTerrain pathTerrain, bool turn = true, Action onArrived = null, Vector3? initialVelocity = null)
    {
        this.navigationAgent = navigationAgent;
        m_character = character;
        m_bArrived = false;
        m_path = new SimpleAI.Steering.PolylinePathway(path.Length, path);
        _turn = turn;
        _isTurning = false;
        _onArrived = onArrived;
        _desiredForwardDir = character.forward;
        _targetSpeed = m_speed;

        _distTraveled = 0;
        _distRemaining = m_path.GetTotalPathLength();

        // Without initialVelocity, the previous m_velocity carries over; it is zero after
        // StopSteering or Reset.
        if (initialVelocity.HasValue)
        {
            m_velocity = initialVelocity.Value;
        }
    }

    public virtual void StopSteering()
    {
        m_bArrived = true;
        m_path = null;
        m_velocity = Vector3.zero;
        _isTurning = false;
        _targetSpeed = 0;
    }

    public virtual void OnDestroy()
    {
    }

	public float GetRemainingDistance()
	{
		return _distRemaining;
	}
	
    public virtual void Update(float deltaTime)
    {
        if (m_bArrived || m_path == null || _isPaused)
        {
            return;
        }

        // Distance along the path of the point nearest the character; this, not elapsed time,
        // drives progress.
        _distTraveled = m_path.MapPointToPathDistance(m_character.position);

        float dist = _distTraveled;
        float lookAheadDist = dist + m_lookAheadDistance;
        Vector3 lookAtPos = m_path.MapPathDistanceToPoint(lookAheadDist, out _lookaheadSegmentStartPoint);
        m_path.MapPathDistanceToPoint(dist, out _currentSegmentStartPoint);

        Vector3 desiredVelocity = Vector3.zero;

        Vector3 finalPosition = m_path.Points[m_path.Points.Length - 1];
        
        Vector3 myPosition = m_character.position;
        // Straight-line distance to the last point, so arrival fires whenever the character comes
        // within m_arrivalDistance of it, wherever it is along the path.
        float distToDest = Vector3.Distance(myPosition, finalPosition);
        _distRemaining = distToDest;
        if (distToDest <= m_arrivalDistance)
        {
            if (!m_bArrived)
            {
                desiredVelocity = Vector3.zero;
                _distRemaining = 0;
                OnArrived();
            }
        }
        else
        {
            Vector3 vecToLookAt = lookAtPos - myPosition;
            vecToLookAt.Normalize();

            float currentVelocity = m_velocity.magnitude;
            float velocityDelta = m_accelerationRate * deltaTime;
            float newVelocity = currentVelocity;

            // Speed moves towards _targetSpeed by at most AccelerationRate * deltaTime without
            // overshooting. For example, going from 4 towards 10 with a rate of 25 and deltaTime
            // 0.1 gives 6.5.
            if (_targetSpeed < currentVelocity)
            {
                velocityDelta *= -1;
                newVelocity = Mathf.Max(currentVelocity + velocityDelta, _targetSpeed); 
            }
            else
            {
                newVelocity = Mathf.Min(currentVelocity + velocityDelta, _targetSpeed); 
            }

            // Capping at m_speed lets a lower Speed take effect at once, even while _targetSpeed
            // is higher.
            newVelocity = Mathf.Min(newVelocity, m_speed);
            // The direction points at the look-ahead point rather than along the segment, so
            // corners are cut.
            m_velocityDir = vecToLookAt;
            desiredVelocity = vecToLookAt * newVelocity;
        }

        // Velocity is assigned, not blended, so direction changes instantly and only the magnitude
        // ramps.
        m_velocity = desiredVelocity;

        if (_turn)
        {
            UpdateTurning(m_character.position, lookAtPos, deltaTime);
        }

        Vector3 deltaPosition = deltaTime * m_velocity;
        m_character.position += deltaPosition;
    }

    private void OnArrived()
    {
        m_bArrived = true;
        // StopSteering clears the path before the callback, so a callback that starts a new path
        // is not overwritten afterwards.
        StopSteering();
        if(_onArrived != null)
        {
            _onArrived();
        }
    }

    /// <summary>
    /// Rotates the flattened forward direction towards the look-ahead point by at most rotation
    /// speed times Time.deltaTime. For example, an angle of 1 rad at 3.14 rad/s with Time.deltaTime
    /// 0.02 gives a Slerp ratio of 0.0628. Clamping the dot product keeps Acos from returning NaN
    /// on rounding error.
    /// </summary>
    private void UpdateTurning(Vector3 characterPos, Vector3 lookAtPos, float deltaTime)
    {
        _desiredForwardDir = lookAtPos - characterPos;
        _desiredForwardDir.y = 0;
        _desiredForwardDir = _desiredForwardDir.normalized;

        Vector3 currentForwardDir = m_character.forward;
        currentForwardDir.y = 0;
        currentForwardDir = currentForwardDir.normalized;

        float dot = Mathf.Clamp(Vector3.Dot(currentForwardDir, _desiredForwardDir), -1f, 1f);

        float angle = Mathf.Acos(dot);

        float rotationSpeed = m_rotationSpeedInRadPerSecond;

        if (Vector3.Distance(characterPos, lookAtPos) < LookAheadDistance * 0.5)
        {
            // When the look-ahead point is closer than half the look-ahead distance (4.5 with the
            // defaults), the huge speed makes the ratio 1, so the character snaps to face it.
            rotationSpeed = 100000f;
        }


        float desiredRotation = rotationSpeed * Time.deltaTime;
        float rotationRatio = Mathf.Clamp(desiredRotation / angle, 0, 1);

        Vector3 newForward = Vector3.Slerp(m_character.forward, _desiredForwardDir, rotationRatio);
        Vector3 lookAt = characterPos + (newForward * 10);
        m_character.LookAt(lookAt, Vector3.up);
        
        // Counts as turning while more than 0.1 rad (about 5.7°) off the desired direction.
        if(angle > 0.1f)
        {
            _isTurning = true;
        }
        else
        {
            _isTurning = false;
        }
        
    }

    /// <summary>
    /// Draws the path in yellow and a red sphere of arrival radius at the goal.
    /// </summary>
    public virtual void OnDrawGizmos()
    {
        if (m_debugShowPath)
        {
            if (m_path != null)
            {
                Gizmos.color = m_debugPathColor;

                for (int i = 1; i < m_path.Points.Length; ++i)
                {
                    Vector3 point1 = m_path.Points[i - 1];
                    Vector3 point2 = m_path.Points[i];
                    Gizmos.DrawLine(point1, point2);
                }

                Vector3 finalPosition = m_path.Points[m_path.Points.Length - 1];

                Gizmos.color = m_debugGoalColor;
                Gizmos.DrawSphere(finalPosition, m_arrivalDistance);
            }
        }
    }
}
