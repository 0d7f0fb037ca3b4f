using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Listening to gesture events and forcing the end of a forced flow when a target object is found is a common pattern
/// in this codebase. ForcedGameBoardFlow aims to make this pattern reusable.
/// </summary>
public class ForcedGameBoardFlow : IGestureListener
{
    private List<GameObject> _targets;
    private WorldCell? _worldCellTarget;

    /// <summary>
    /// This field initializer reads EntityTouchController.Instance at construction time, so that
    /// controller must already exist.
    /// </summary>
    private LayerMask _layerMask = EntityTouchController.Instance.InteractibleMask;
    private bool _handleWithEntityTouchController = true;
    private bool _allowOtherGestures = true;

    public ForcedGameBoardFlow(List<GameObject> targetObjects) 
    {
        _targets = targetObjects;
    }

    public ForcedGameBoardFlow(GameObject targetObject) 
    {
        _targets = new List<GameObject>();
        _targets.Add(targetObject);
    }

    /// <summary>
    /// Useful if you want to wait for a tap on the tile that a building is being placed on.
    /// </summary>
    /// <param name='worldCell'>
    /// World cell.
    /// </param>
    public ForcedGameBoardFlow(WorldCell worldCell)
    {
        _worldCellTarget = worldCell;
        _targets = null;
    }

    public LayerMask layerMask
    {
        get { return _layerMask; }
        set { _layerMask = value; }
    }

    public bool HandleWithEntityTouchController
    {
        get { return _handleWithEntityTouchController; }
        set { _handleWithEntityTouchController = value; }
    }

    public bool AllowOtherGestures
    {
        get { return _allowOtherGestures; }
        set { _allowOtherGestures = value; }
    }

    /// <summary>
    /// With HandleWithEntityTouchController on, a non-tap gesture is forwarded to the first live
    /// target it hits. For a cell target, it is raised as a gameboard touch when it lands on that
    /// cell. With the option off, it is consumed only when AllowOtherGestures is false. Unmatched
    /// non-tap gestures fall through to the target check below and can still complete the flow.
    /// </summary>
    public bool HandleGesture(SVGestureEvent gesture)
    {
        // If the gesture was a tap, check for target gameObjects (if there are any)...
        if (gesture is SVTapEvent == false)
        {
            if (_handleWithEntityTouchController)
            {
                if (_targets != null)
                {
                    for (int i = 0, len = _targets.Count; i < len; i++)
                    {
                        GameObject go = _targets[i];
                        if (go != null && EntityTouchController.Instance.GestureHitsObject(gesture, go, _layerMask))
                        {
                            return EntityTouchController.Instance.HandleGestureOnObject(gesture, go);
                        }
                    }
                }
                else if (_worldCellTarget != null)
                {
                    // Screen position with z set to 0, as needed to project onto the ground
                    // colliders.
                    Vector3 clickPos = new Vector3(gesture.Position.x, gesture.Position.y, 0.0f);
                    Vector3 groundPos = SVTouchManager.GroundPositionFromScreenAndColliders(clickPos, Heightmap.Current.GroundColliders);
                    WorldCell worldCell = WorldCellManager.Instance.GetWorldCellAtIsoCoordinates(groundPos);
                    if (worldCell == _worldCellTarget.GetValueOrDefault() && _worldCellTarget != null)
                    {
                        // Send a gameboard touched notification to children
                        SVGameNotifications.RaiseTouchedGameboard(gesture);

                        return true;
                    }
                }
            }
            else
            {
                return _allowOtherGestures == false;
            }
        }

        // A hit on any target completes the flow. It reports handled only when the gesture is
        // forwarded to EntityTouchController. A miss returns true while at least one target is
        // still alive, which blocks the gesture. If every entry is null, it returns false.
        if (_targets != null)
        {
            bool emptyTargets = true;

            for (int i = 0, len = _targets.Count; i < len; i++)
            {
                GameObject go = _targets[i];
                if (go != null)
                {
                    emptyTargets = false;
                }

                if (EntityTouchController.Instance.GestureHitsObject(gesture, go, _layerMask)) 
                {
                    ForcedQuestFlowState.Instance.ActionSatisfied();
                    if (_handleWithEntityTouchController)
                    {
                        EntityTouchController.Instance.HandleGestureOnObject(gesture, go);
                        return true;
                    }
                    return false;
                }
            }

            // If we have no targets, then do not send this gesture to any other flows.
            if (emptyTargets)
            {
                return false;
            }

            return true;
        }
    
        // A WorldCell target reaches this point with taps and with unmatched non-tap gestures, and
        // returns false for both.
        return false;
    }
}
