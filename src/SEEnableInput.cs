using UnityEngine;

/// <summary>
/// Enables player input which allows the player to play the game.
/// </summary>
public class SEEnableInput : SVSequenceEffect
{
    #region Base Class Overrides
    //--------------------------------------------------------------------------
    protected override void OnStart()
    {
        // Clears the flag that SEDisableInput sets and finishes at once.
        SVTouchManager.Instance.FTUEBlockingInput = false;
        Finish();
    }
    #endregion Base Class Overrides


}
