/*
 * Attaches the bouncy arrow to a target found through _targetFinder and can also label it with
 * localized text. Validation requires a set finder that passes ValidateFinder. OnStart fails if no
 * target is found. Otherwise it attaches the arrow with the configured direction and offset and
 * finishes.
 */
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

public class SEShowArrow : SVSequenceEffect
{
    [SerializeField] protected GameObjectFinder _targetFinder;

    [Tooltip("The direction the arrow should point")]
    [SerializeField] protected BouncyArrow.ArrowDirection _arrowDirection;
    [Tooltip("Extra offset from the center of the attached object")]
    [SerializeField]
    private Vector3 _extraOffset;
    
    [SerializeField] protected SVCustomizableComponentLocData _locData;
    
    protected override void OnValidateTask()
    {
        base.OnValidateTask();

        if (!_targetFinder.IsValid)
        {
            Fail("No valid finder specified to choose a target for the arrow!");
            return;
        }

        if (!_targetFinder.ValidateFinder())
        {
            Fail("Validation failed for target finder!");
            return;
        }
    }

    protected override void OnStart()
    {
        base.OnStart();

        GameObject arrowTarget;
        if (!_targetFinder.TryGetTarget(out arrowTarget))
        {
            Fail("Could not find a target to attach the arrow to!");
            return;
        }
        // _extraOffset is added on top of the target's center, and _arrowDirection sets which way
        // the arrow points.
        BouncyArrow.AttachArrow(arrowTarget, _arrowDirection, _extraOffset);

        // A label is shown only when _locData exists and has both a package and a key; otherwise
        // the arrow has no text.
        if (_locData != null && !string.IsNullOrEmpty(_locData.labelPackage) && !string.IsNullOrEmpty(_locData.labelKey))
        {
            var text = ZLoc.T(_locData.labelPackage, _locData.labelKey);
            // The text is set on BouncyArrow.CurrentArrow, so this must come after AttachArrow.
            BouncyArrow.CurrentArrow.SetText(text);
        }
        Finish();
    }
}
