using UnityEngine;

/// <summary>
/// Disables player input so NPC can control the game with sequences.
/// </summary>
public class SEDisableInput : SVSequenceEffect
{

    #region Base Class Overrides
    //--------------------------------------------------------------------------
    protected override void OnStart()
    {
        // Input stays blocked until a later step clears the flag, such as SEEnableInput.
        SVTouchManager.Instance.FTUEBlockingInput = true;
        Finish();

    }
    #endregion Base Class Overrides


}
