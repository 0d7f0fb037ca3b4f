/*
 * Destroys a game object found by a finder, then finishes at once. Validation fails the effect
 * when the finder is null or invalid, and OnStart does nothing after a failure.
 */
using UnityEngine;

public class SEDestroyObject : SVSequenceEffect
{
    [SerializeField,Tooltip("The identifier for the object to destroy")] protected GameObjectFinder _objectIdentifier;

    #region Base Class Overrides
    //--------------------------------------------------------------------------
    protected override void OnValidateTask()
    {
        base.OnValidateTask();
        if (_objectIdentifier == null || !_objectIdentifier.ValidateFinder())
        {
            Fail("No object identifier or id specified to create an object!");
            return;
        }
    }

    //--------------------------------------------------------------------------
    protected override void OnStart()
    {
        if (!Failed)
        {
            GameObject identifiedObject;
            // If the finder finds nothing, nothing is destroyed, but the effect still finishes
            // instead of failing.
            if (_objectIdentifier.TryGetTarget(out identifiedObject))
            {
                GameObject.Destroy(identifiedObject);
            }
            Finish();
        }
    }
    #endregion //Base Class Overrides
}
