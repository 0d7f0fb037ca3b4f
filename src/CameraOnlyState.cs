/*
 * Game state that turns off the touch manager's guiTouchSwallow flag and sends gestures to the
 * main camera's CityCameraController; on exit it restores the earlier flag and detaches the
 * controller.
 */
using UnityEngine;

/// <summary>
/// A state with only camera interaction.
/// </summary>
public class CameraOnlyState : SVGameState
{
    private bool _oldGuiSwallow;

    #region static instance
    /// <summary>
    /// Gets a singleton instance.
    /// </summary>
    public static CameraOnlyState Instance
    {
        get { return SVSingleton<CameraOnlyState>.Get(); }
    }
    #endregion

    public override void OnEnterState()
    {
        base.OnEnterState();

        // Saved so OnExitState can put back whatever value was set before entry, rather than
        // forcing true.
        _oldGuiSwallow = SVTouchManager.Instance.guiTouchSwallow;
        SVTouchManager.Instance.guiTouchSwallow = false;

        this.AddListener(Camera.main.GetComponent<CityCameraController>());
    }

    public override void OnExitState()
    {
        base.OnExitState();

        SVTouchManager.Instance.guiTouchSwallow = _oldGuiSwallow;

        this.RemoveListener(Camera.main.GetComponent<CityCameraController>());
    }

}
