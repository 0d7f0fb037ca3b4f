/*
 * Turns HUDTweenManager tweening on or off globally according to _setEnabled, then finishes.
 */
using UnityEngine;

public class SESetHudTweenEnabled : SVSequenceEffect
{
    [SerializeField]  [Tooltip("Whether to turn HUD tweening on or off")] protected bool _setEnabled;

    protected override void OnStart()
    {
        base.OnStart();

        HUDTweenManager.tweeningEnabled = _setEnabled;

        Finish();
    }
}
