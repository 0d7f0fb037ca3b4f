/*
 * Steers a vehicle along a VehicleAnimationPath. Each frame it sets a target speed that follows
 * the vehicle ahead on that path and stops short of an occupied final cell, then the base
 * SteeringAgent update moves the vehicle. AnimationPath must be set before Update runs.
 */
using SimpleAI.Navigation;
using System;
using UnityEngine;

public class VehicleAnimationPathSteeringAgent : SteeringAgent
{
    private VehicleAnimationPath _animationPath;

    public VehicleAnimationPathSteeringAgent(SteeringGrid steeringGrid) 
        : base(steeringGrid)
    {
    }

    public VehicleAnimationPath AnimationPath
    {
        get { return _animationPath; }
        set { _animationPath = value; }
    }

    public override void SteerAlongPath(NavigationAgent navigationAgent, Transform character, Vector3[] path, IPathTerrain pathTerrain, bool turn = true, Action onArrived = null, Vector3? initialVelocity = default(Vector3?))
    {
        base.SteerAlongPath(navigationAgent, character, path, pathTerrain, turn, onArrived, initialVelocity);
    }

    public override void Update(float deltaTime)
    {
        if (WorldCellManager.Instance == null || m_character == null)
        {
            return;
        }

        // Each later rule overrides the earlier ones: own speed, then the leader's target speed,
        // then half of that within 1.5 tiles, then zero near a blocked end. Example: a leader
        // targeting 6 and one tile away gives 3.
        _targetSpeed = m_speed;

        // find the vehicle in front of me
        Vehicle nextVehicle = _animationPath.FindVehicleInFrontOf(navigationAgent.Vehicle);
        if (nextVehicle != null)
        {
            _targetSpeed = nextVehicle.Navigation.Steering.TargetSpeed;

            // if we're near the next vehicle, slow down a bit
            float distToNextVehicle = (nextVehicle.Navigation.Steering.Character.position - m_character.position).magnitude;
            if (distToNextVehicle < SVObstructionManager.tileSize * 1.5f)
            {
                _targetSpeed = nextVehicle.Navigation.Steering.TargetSpeed / 2.0f;
            }
        }

        // check to see if we're near the end and if the last cell is blocked
        float distToDest = this.m_path.GetTotalPathLength() - this._distTraveled;
        // Within two tiles of the path's end, a vehicle already in the steering cell of the last
        // path point halts this one.
        if (distToDest < 2.0f * SVObstructionManager.tileSize)
        {
            if (IsDestinationTransitionCellBlocked())
            {
                _targetSpeed = 0.0f;
            }
        }

        base.Update(deltaTime);
    }

    private bool IsDestinationTransitionCellBlocked()
    {
        Vector3 destPos = m_path.Points[m_path.Points.Length - 1];
        SteeringGrid.Cell cell = _steeringGrid.GetCell(destPos);

        if (cell.vehicle != null )
        {
            return true;
        }

        return false;
    }
}
