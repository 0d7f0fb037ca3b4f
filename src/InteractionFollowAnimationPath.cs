/*
 * Hands a vehicle over to a steering agent that follows a fixed animation path, then hands it
 * back. Run copies the current steering's tuning onto the path agent, swaps it in, steers along
 * the path and registers the vehicle with the path. It then yields each frame until navigation
 * reports arrival or the vehicle stands in the path's end cell. OnExit restores the original
 * steering and unregisters the vehicle, undoing Run's swap.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

public class InteractionFollowAnimationPath : Interaction
{
    private Vehicle _vehicle;
    private VehicleAnimationPathSteeringAgent _animationPathSteeringAgent = null;
    private SteeringAgent _initialSteering;
    private VehicleAnimationPath _animationPath;
    private GameObject _me;

    public InteractionFollowAnimationPath(VehicleAnimationPath animationPath)
    {
        _animationPath = animationPath;
    }

    public override IEnumerator Run(InteractionController controller)
    {
        _me = controller.gameObject;
        _vehicle = _me.GetComponent<Vehicle>();

        _initialSteering = _vehicle.Navigation.Steering;

        // The path agent is built once and reused by later runs of this interaction; it needs the
        // scene's steering grid.
        if (_animationPathSteeringAgent == null)
        {
            SteeringGridComponent sgc = UnityEngine.Object.FindObjectOfType<SteeringGridComponent>();
            _animationPathSteeringAgent = new VehicleAnimationPathSteeringAgent(sgc.SteeringGrid);
        }

        // Copying these keeps speed, acceleration, turning and look-ahead unchanged across the
        // swap.
        _animationPathSteeringAgent.Speed = _initialSteering.Speed;
        _animationPathSteeringAgent.AccelerationRate = _initialSteering.AccelerationRate;
        _animationPathSteeringAgent.RotationSpeed = _initialSteering.RotationSpeed;
        _animationPathSteeringAgent.LookAheadDistance = _initialSteering.LookAheadDistance;
        _animationPathSteeringAgent.AnimationPath = _animationPath;

        _initialSteering.OnDestroy();

        _vehicle.Navigation.Init(_animationPathSteeringAgent.Speed, false);
        _vehicle.Navigation.Steering = _animationPathSteeringAgent;
        // Steering starts from the path's second point and carries over the old agent's velocity.
        _vehicle.Navigation.SteerAlongPath(_animationPath.PathPoints.Skip(1).ToArray(), true, _initialSteering.Velocity);

        _animationPath.AddVehicle(_vehicle);

        Vector3? endPos = _animationPath.EndWorldCellPos;

        WorldCell? endCell = null;

        if (endPos != null)
        {
            endCell = WorldCellManager.Instance.GetWorldCellAtIsoCoordinates(endPos.Value);
        }

        while (!_vehicle.Navigation.Arrived)
        {
            if (_vehicle.Navigation.Steering.Path == null)
            {
                yield return null;
            }
            else
            {
                // Entering the end cell ends the interaction before Navigation.Arrived is set;
                // with no end position, only arrival ends the loop.
                if (endCell != null)
                {
                    WorldCell cellUnderMe = WorldCellManager.Instance.GetWorldCellAtIsoCoordinates(_vehicle.transform.position);

                    if (endCell == cellUnderMe && endCell != null)
                    {
                        break;
                    }
                }

                yield return null;
            }
        }

    }

    protected override void OnExit ()
    {
        // Run may not have looked up the vehicle yet, and then there is nothing to restore.
        if (_vehicle == null)
        {
            return;
        }

        _vehicle.Navigation.Steering = _initialSteering;
        _animationPath.RemoveVehicle(_vehicle);
    }

}
