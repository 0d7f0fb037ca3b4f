/*
 * Marks a PathSegment as a scripted vehicle route that can be gated on a gateway building being
 * unlocked. It keeps an ordered list of the vehicles on the route so each one can find the vehicle
 * ahead. TryGetPath finds a path by position, matching a world cell against each path's first
 * node, and uses a static cache of all paths in the scene. The unlock state is read from world
 * entities on the first query and is afterwards changed only by the GatewayUnlocked event.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleAI.Navigation;

[RequireComponent(typeof(PathSegment))]
public class VehicleAnimationPath : MonoBehaviour
{
    // Static list of paths for optimization
    private static VehicleAnimationPath[] _vehicleAnimationPaths = null;

    private PathSegment _pathSegment;
    /// <summary>
    /// Kept in insertion order; FindVehicleInFrontOf treats a lower index as further ahead.
    /// </summary>
    private List<Vehicle> _vehiclesOnPath;

    /// <summary>
    /// Makes CheckUnlocked run at most once per instance.
    /// </summary>
    private bool _hasChecked = false;
    private bool _isUnlocked = false;

    [SerializeField]
    protected string _requiredGateway = null;

    public Vector3[] PathPoints
    {
        get
        {
            return _pathSegment.PathNodePositions;
        }
    }

    public Vector3? StartWorldCellPos
    {
        get
        {
            if (_pathSegment == null)
            {
                return null;
            }

            Transform firstNode = _pathSegment.GetFirstNode();

            if (firstNode == null)
            {
                return null;
            }

            return firstNode.position;
        }
    }

    public Vector3? EndWorldCellPos
    {
        get
        {
            if (_pathSegment == null)
            {
                return null;
            }

            Transform lastNode = _pathSegment.GetLastNode();
            if (lastNode == null)
            {
                return null;
            }

            return lastNode.position;
        }
    }

    public bool IsUnlocked
    {
        get
        {
            if (!_hasChecked)
            {
                CheckUnlocked();
            }

            return _isUnlocked;
        }
    }

    private void Awake()
    {
        // Any path waking up clears the static cache, so the next lookup rescans the scene and
        // includes this path.
        _vehicleAnimationPaths = null;
        _vehiclesOnPath = new List<Vehicle>();
        _pathSegment = GetComponent<PathSegment>();

        if (!string.IsNullOrEmpty(_requiredGateway))
        {
            // Only gated paths subscribe; the unsubscribe in OnDestroy does nothing for paths that
            // never added the handler.
            GatewayBuilding.GatewayUnlocked += OnGatewayUnlocked;
        }
    }

    private void OnDestroy()
    {
        GatewayBuilding.GatewayUnlocked -= OnGatewayUnlocked;
    }

    private void OnGatewayUnlocked(GatewayBuilding gb)
    {
        // This only ever sets true, so once unlocked a path stays unlocked.
        if (gb.GatewayId == _requiredGateway)
        {
            _isUnlocked = true;
        }
    }

    private void CheckUnlocked()
    {
        if (string.IsNullOrEmpty(_requiredGateway))
        {
            _isUnlocked = true;
        }
        else
        {
            HashSet<GameObject> gateways = SVEntitiesManager.GetWorldEntitiesByProtoId(_requiredGateway);
            // Only the first entity the set yields decides the result, because the loop breaks
            // after it. An empty set leaves _isUnlocked false.
            foreach (GameObject gatewayObj in gateways)
            {
                GatewayBuilding gatewayComp = gatewayObj.GetComponent<GatewayBuilding>();
                if (gatewayComp != null && gatewayComp.IsUnlocked)
                {
                    _isUnlocked = true;
                }
                else
                {
                    _isUnlocked = false;
                }

                break;
            }
        }

        _hasChecked = true;
    }

    public void AddVehicle(Vehicle vehicle)
    {
        // A duplicate is logged and ignored, so each vehicle appears at most once.
        if (_vehiclesOnPath.Contains(vehicle))
        {
            Debug.LogError("Trying to add the same vehicle multiple times on a single VehicleAnimationPath.");
            return;
        }

        _vehiclesOnPath.Add(vehicle);
    }

    public void RemoveVehicle(Vehicle vehicle)
    {
        if (_vehiclesOnPath.Contains(vehicle))
        {
            _vehiclesOnPath.Remove(vehicle);
        }
        else
        {
            Debug.LogError("Trying to remove a vehicle from a VehicleAnimationPath, but that vehicle does not exist on this path");
        }
    }

    public Vehicle FindVehicleInFrontOf(Vehicle vehicle)
    {
        Vehicle frontVehicle = null;
        // Walks from the back and stops at index 1, so the vehicle at index 0, or one not on the
        // path, gets null. Example: with [A, B, C], asking for C returns B.
        for (int i = _vehiclesOnPath.Count - 1; i >= 1; --i)
        {
            if (_vehiclesOnPath[i] == vehicle)
            {
                frontVehicle = _vehiclesOnPath[i - 1];
                break;
            }
        }

        return frontVehicle;
    }

    public static VehicleAnimationPath[] GetVehicleAnimationPaths()
    {
        if (_vehicleAnimationPaths == null)
        {
            // Scanned once and cached until some path's Awake clears the cache.
            _vehicleAnimationPaths = (VehicleAnimationPath[])GameObject.FindObjectsOfType(typeof(VehicleAnimationPath));
        }

        return _vehicleAnimationPaths;
    }

    public static VehicleAnimationPath TryGetPath(Vector3 position)
    {
        WorldCell cell = WorldCellManager.Instance.GetWorldCellAtIsoCoordinates(position);
        VehicleAnimationPath[] paths = VehicleAnimationPath.GetVehicleAnimationPaths();

        for (int i = 0; i < paths.Length; ++i)
        {
            Vector3? startWorldPosition = paths[i].StartWorldCellPos;

            if (!startWorldPosition.HasValue)
            {
                continue;
            }

            WorldCell animationPathWorldCell = WorldCellManager.Instance.GetWorldCellAtIsoCoordinates(startWorldPosition.Value);
            // The first path whose start cell matches decides the result: it is returned if
            // unlocked, otherwise null comes back without checking other paths on the same cell.
            if (animationPathWorldCell == cell)
            {
                if (paths[i] != null && paths[i].IsUnlocked)
                {
                    return paths[i];
                }
                else
                {
                    return null;
                }
            }
        }

        return null;
    }
}
