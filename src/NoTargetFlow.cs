using UnityEngine;


/// <summary>
/// Any tap action causes this flow to succeed (in case state persistence isn't possible).
/// </summary>
public class NoTargetFlow : IGestureListener
{
    private bool _oldGuiSwallow;

    /// <summary>
    /// The swallow flag is turned off at construction, not when the flow is added. The first tap
    /// restores it, whether or not that tap satisfies the flow.
    /// </summary>
    public NoTargetFlow()
    {
        _oldGuiSwallow = SVTouchManager.Instance.guiTouchSwallow;
        SVTouchManager.Instance.guiTouchSwallow = false;
    }

    public bool HandleGesture(SVGestureEvent gesture)
    {
        SVTapEvent tapGesture = gesture as SVTapEvent;
        if (tapGesture != null)
        {
            // Do not satisfy on any taps if any ftue dialogs are open.
            foreach (SVDialog dialog in SVUIManager.Instance.GetOpenDialogs())
            {
                // A tap while an active FTUE dialog is open is consumed without completing the
                // flow.
                if (dialog != null && dialog.ftueEnabled && dialog.gameObject.activeInHierarchy)
                {
                    SVTouchManager.Instance.guiTouchSwallow = _oldGuiSwallow;
                    return true;
                }
            }

            SVTouchManager.Instance.guiTouchSwallow = _oldGuiSwallow;
            ForcedQuestFlowState.Instance.ActionSatisfied();
        }

        // Returns true for every gesture, taps or not, so all of them are reported as handled.
        return true;
    }
}
