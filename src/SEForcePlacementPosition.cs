/*
 * Moves the placement under way in MoveState to a fixed serialized position and finishes at once.
 * It fails when the current game state is not a MoveState.
 */
using UnityEngine;

//-----------------------
// SEForcePlacementPosition
//-----------------------
public class SEForcePlacementPosition : SVSequenceEffect
{
    /// <summary>
    /// World-space position passed to ForcePlacementPosition.
    /// </summary>
    [SerializeField] protected Vector3 _placementPosition;
    protected override void OnStart()
    {
        base.OnStart();
        SVGameStateManager stateManager = SVGameStateManager.Instance;
        SVGameState curState = stateManager.CurrentState();
        if (!(curState is MoveState))
        {
            Fail("Must be in a MoveState to force placement position.");
            return;
        }
        
        PlacementModeDelegator.Instance.ForcePlacementPosition(_placementPosition, true);
        Finish();
    }
}
