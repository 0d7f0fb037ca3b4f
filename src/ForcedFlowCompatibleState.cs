using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Represents a gameState that can get added to during forced Flows.
/// </summary>
public class ForcedFlowCompatibleState : SVGameState
{
    private CityCameraController _cameraController;

    /// <summary>
    /// Adds a forced flow listener.
    /// The forced flow listener will be given order precedence
    /// over other listeners, specifically CityCameraController.
    /// </summary>
    /// <param name='forcedFlow'>
    /// Forced flow.
    /// </param>
    public void AddForcedFlowListener(IGestureListener forcedFlow)
    {
        // AddCameraController always puts the camera at index 0, so index 1 places the forced flow
        // right after it. When no camera was added, the flow goes to the front.
        if (_cameraController == null) //There may not be any camera controllers (i.e. in Pilotville)
        {
            this.InsertListener(forcedFlow, 0);
        }
        else
        {
            //place the forced flow ahead of the camera controller in the des chain
            this.InsertListener(forcedFlow, 1);
        }

    }

    /// <summary>
    /// Removes a forced flow listener.
    /// </summary>
    /// <param name='forcedFlow'>
    /// Forced flow.
    /// </param>
    public void RemoveForcedFlowListener(IGestureListener forcedFlow)
    {
        //need to remove listeners delayed until the end of the frame to avoid a crash that appears to only be in release builds
        StartCoroutine(RemoveListenerOnNextFrame(forcedFlow));
    }

    /// <summary>
    /// Removal waits for the end of the frame, so the listener stays in the chain for the rest of
    /// the current frame. If the removed listener is the camera, later forced flows go to index 0
    /// again.
    /// </summary>
    private IEnumerator RemoveListenerOnNextFrame(IGestureListener forcedFlow)
    {
        yield return new WaitForEndOfFrame();
        this.RemoveListener(forcedFlow);
        if (forcedFlow is CityCameraController)
        {
            _cameraController = null;
        }

    }

    /// <summary>
    /// The camera controller always goes in at index 0.
    /// </summary>
    public void AddCameraController(CityCameraController cameraController)
    {
        this._cameraController = cameraController;
        //Make sure mouse events buble up to the cameraController
        this.InsertListener(_cameraController, 0);
    }
}
