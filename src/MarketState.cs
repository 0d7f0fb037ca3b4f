/*
 * Game state for the market: while it is on top, every HUD collider is disabled, gestures go to
 * the main camera controller, and a tap that no listener handles closes the target market dialog
 * unless a drag was flagged. Entering and exiting raise the static EnteringMarketState and
 * ExitingMarketState hooks, and exit re-enables the HUD colliders and clears targetMarket.
 */
using UnityEngine;

/// <summary>
/// The Market State is a state that will only allow
/// market specific interactions.
/// 
/// IE: No Picks can not be clicked on, Non-Market Dialogs cannot
/// be displayed.
/// </summary>
public class MarketState : ForcedFlowCompatibleState
{
    public MarketDialog targetMarket;
    /// <summary>
    /// Set elsewhere to mark that a drag happened; the next unhandled tap resets it instead of
    /// closing the market.
    /// </summary>
    public bool anyDrag;

    #region Static instance
    /// <summary>
    /// Gets a singleton instance.
    /// </summary>
    public static MarketState Instance
    {
        get { return SVSingleton<MarketState>.Get(); }
    }
    #endregion

    /// <summary>
    /// Uses AddListener rather than the base AddCameraController, so the controller is not stored
    /// as the base's _cameraController.
    /// </summary>
    public override void Setup()
    {
        CityCameraController cameraController = CityCameraController.MainGameCamera;
        if (cameraController != null)
        {
            AddListener(cameraController);
        }
    }

    public override void OnEnterState()
    {
        base.OnEnterState();
        if (SVUIManager.Instance.CurrentHud)
        {
            Collider[] colliders = SVUIManager.Instance.CurrentHud.GetComponentsInChildren<Collider>();
            foreach (Collider collider in colliders)
            {
                collider.enabled = false;
            }
        }

        if (EnteringMarketState != null)
        {
            EnteringMarketState();
        }
    }

    public static System.Action EnteringMarketState;

    public override void OnExitState()
    {
        base.OnExitState();
        if (SVUIManager.Instance.CurrentHud)
        {
            Collider[] colliders = SVUIManager.Instance.CurrentHud.GetComponentsInChildren<Collider>();
            foreach (Collider collider in colliders)
            {
                // Re-enables every HUD collider, including any that were already disabled before
                // entry.
                collider.enabled = true;
            }
        }

        if (ExitingMarketState != null)
        {
            ExitingMarketState();
        }

        targetMarket = null;
    }

    public static System.Action ExitingMarketState;

    public override bool HandleGesture(SVGestureEvent gesture)
    {
        var handled = base.HandleGesture(gesture);

        if (!handled)
        {
            // Dialogs flagged mustManuallyClose stay open when the player taps outside them.
            if (targetMarket != null && !targetMarket.mustManuallyClose)
            {
                if (gesture is SVTapEvent)
                {
                    if (!anyDrag)
                    {
                        // Clicking off the market or FTULessonDialog (in case state persistence fails)
                        targetMarket.CloseDialog(false, false);
                    }

                    anyDrag = false;
                }
            }
        }

        return handled;
    }
}
