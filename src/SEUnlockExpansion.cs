/*
 * Instantly completes the expansion returned by an ExpansionFinder, then finishes. A null
 * expansion is skipped without failing the effect.
 */
using UnityEngine;

public class SEUnlockExpansion : SVSequenceEffect
{
    [SerializeField]
    protected ExpansionFinder _expansionFinder;

    protected override void OnValidateTask()
    {
        base.OnValidateTask();
        if (_expansionFinder == null)
        {
            Fail("No ExpansionFinder specified!");
            return;
        }
    }

    protected override void OnStart()
    {
        base.OnStart();
        ExpansionEntity expansion = _expansionFinder.GetExpansion();
        if (expansion != null)
        {
            // Called with true, true and a zero delay.
            expansion.CompleteExpansion(true, true, 0f);
        }
        Finish();
    }
}
