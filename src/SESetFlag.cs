/*
 * Sets a named flag when _enableFlag is true and resets it when false, then finishes. Validation
 * requires a non-empty flag name.
 */
using UnityEngine;

public class SESetFlag : SVSequenceEffect
{
    [SerializeField] protected string _flag;
    [SerializeField] protected bool _enableFlag;

    protected override void OnValidateTask()
    {
        base.OnValidateTask();

        if (string.IsNullOrEmpty(_flag))
        {
            Fail("No flag specified!");
        }
    }

    protected override void OnStart()
    {
        base.OnStart();
        
        if (_enableFlag)
        {
            FlagsHelper.SetFlag(_flag);
        }
        else
        {
            FlagsHelper.ResetFlag(_flag);
        }
        Finish();
    }
}
