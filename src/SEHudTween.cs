/*
 * Drives HUD tweens from a sequence step, either on a single object or across the whole HUD. When
 * _overrideTweenObject is set, the step finds that object's HUDTween and calls it directly.
 * Otherwise it broadcasts through HUDTweenManager. In both paths, Tween corresponds to hiding and
 * Reset to showing again. The step finishes only if nothing has failed.
 */
using UnityEngine;

public class SEHudTween : SVSequenceEffect
{
    protected enum HUDTweenAction
    {
        Tween,
        Reset
    }

    [SerializeField] protected HUDTweenAction _tweenAction;
    [SerializeField] protected HUDTweenType _tweenType;
    [SerializeField] protected GameObjectFinder _overrideTweenObject;

    protected override void OnValidateTask()
    {
        base.OnValidateTask();

        // The override finder is optional, so it is validated only when it has been set.
        if (_overrideTweenObject.IsValid && !_overrideTweenObject.ValidateFinder())
        {
            Fail("An override tween object was specified, but it's finder failed validation!");
        }
    }

    protected override void OnStart()
    {
        base.OnStart();

        //If a gameobject was specified we'll tween it, otherwise we'll tween all animations arriving/leaving the screen
        if (_overrideTweenObject.IsValid)
        {
            GameObject overrideTarget;
            bool targetFound = _overrideTweenObject.TryGetTarget(out overrideTarget);
            if (!targetFound || overrideTarget == null)
            {
                Fail("Failed to get override target to tween!");
                return;
            }

            HUDTween tween = overrideTarget.GetComponent<HUDTween>();
            if (tween == null)
            {
                Fail("No HUDTween component found on override object ' " + overrideTarget.name + " '!");
                return;
            }

            // On a single object, Tween calls OnHideHUD and Reset calls OnShowHUD, both for the
            // chosen _tweenType.
            if (_tweenAction == HUDTweenAction.Tween)
            {
                tween.OnHideHUD(_tweenType);
            }
            else if (_tweenAction == HUDTweenAction.Reset)
            {
                tween.OnShowHUD(_tweenType);
            }
        }
        else
        {
            if (_tweenAction == HUDTweenAction.Tween)
            {
                HUDTweenManager.RaiseTween(_tweenType);
            }
            else if (_tweenAction == HUDTweenAction.Reset)
            {
                HUDTweenManager.RaiseReset(_tweenType);
            }
        }

        // The early returns above already skip Finish on a lookup failure; this also covers a
        // failure recorded earlier in the step.
        if (!Failed)
        {
            Finish();
        }
    }
}
