/*
 * Forced-flow listener that disables pick clicking as soon as it is built and waits for the
 * engine's placement-done notification, which re-enables picks, unsubscribes and satisfies the
 * forced quest step.
 */
using UnityEngine;

public class ForcedPlacementDoneFlow : IGestureListener
{
    bool _swallowDragGestures;

    public ForcedPlacementDoneFlow(bool swallowDragGestures)
    {
        SVGuitarPickManager.Instance.disablePickClicking();
        SVEngineNotifications.PlacementDoneStarted += OnPlacementDone;
        _swallowDragGestures = swallowDragGestures;
    }

    public bool HandleGesture(SVGestureEvent gesture)
    {
        bool swallowed=false;
        // Only drags can be swallowed; every other gesture returns false and passes on.
        if(gesture is SVDragEvent)
        {
            swallowed=_swallowDragGestures;
        }
        return swallowed;
    }

    private void OnPlacementDone(GameObject item,bool result)
    {
        SVGuitarPickManager.Instance.enablePickClicking();
        SVEngineNotifications.PlacementDoneStarted -= OnPlacementDone;
        ForcedQuestFlowState.Instance.ActionSatisfied();
    }
}
