using UnityEngine;

/// <summary>
/// A GesturesListener class that awaits an expansion event gesture.  Succeeds when a tap gesture on a certain
/// Vector2i expansion region on the gameboard is detected.
/// </summary>
public class ForcedExpansionFlow : IGestureListener
{
    private Vector2i _targetExpansion;

    /// <summary>
    /// The expansionKey vector of the expansion region to target.
    /// </summary>
    /// <param name="expansionKey">Expansion key.</param>
    public ForcedExpansionFlow(Vector2i expansionKey)
    {
        _targetExpansion = expansionKey;
    }

    /// <summary>
    /// Ensure the that event gesture is targetting expanable space succeeding.
    /// </summary>
    /// <param name="gesture">Gesture.</param>
    public bool HandleGesture(SVGestureEvent gesture)
    {
        bool success = false;
        // Only taps count, and only on the expansion whose X and Z match the target key. The
        // matching tap is passed on to the expansion before the flow completes. Other taps and all
        // non-tap gestures return false.
        if (gesture is SVTapEvent)
        {
            Vector3 worldPos = SVTouchManager.GroundPositionFromScreenAndColliders(gesture.Position, Heightmap.Current.GroundColliders);

            // Retrieve the expand bit key from the expansion index               
            ExpansionEntity gestureExpansion = LandExpansionManager.Instance.GetExpansionForWorldPoint(worldPos);

            if (gestureExpansion != null && 
                gestureExpansion.X == _targetExpansion.x && gestureExpansion.Z == _targetExpansion.z)
            {
                gestureExpansion.HandleTapOnExpansion(null);

                //end the forced flow listener
                ForcedQuestFlowState.Instance.ActionSatisfied();

                success = true;
            }
        }
        return success;
    }
}
