/// <summary>
/// Enters or leaves the forced quest flow game state as sequence steps, finishing on success and
/// failing otherwise. The enter effect treats a null from ActivateState as failure. The exit effect
/// treats a false from DeactivateState as failure and puts the type of the current state into the
/// message.
/// </summary>
public class SEEnterForcedFlowState : SVSequenceEffect
{
    #region Base Class Overrides
    protected override void OnStart()
    {
        base.OnStart();
        ForcedQuestFlowState newState = ForcedQuestFlowState.ActivateState();
        if (newState != null)
        {
            Finish();
        }
        else
        {
            Fail("Could not activate ForcedQuestFlowState!");
        }
    }
    #endregion Base Class Overrides
}
//-----------------------
// SEExitForcedFlowState
//-----------------------
public class SEExitForcedFlowState : SVSequenceEffect
{
    #region Base Class Overrides
    protected override void OnStart()
    {
        base.OnStart();
        // pop the forced flow state from the stack.
        bool deactivated = ForcedQuestFlowState.DeactivateState();
        if(!deactivated)
        {
            // The state reported is whichever one is on top of the state manager at that moment.
            Fail("Tried to leave ForcedQuestFlowState when it was not on the game state stack! Active state is : " + SVGameStateManager.Instance.CurrentState().GetType().ToString());
        } else
        {
            Finish();
        }
    }
    #endregion Base Class Overrides
}
