/*
 * Sequence node whose effects are every SVSequenceEffect component on its own GameObject, run
 * together as one step. Validation validates each effect in turn. Evaluation combines the effects'
 * results each time it is polled: the node is Finished only when every effect finishes, InProgress
 * while any runs, and it stops at the first BreakEvaluation or Failed result.
 */
using UnityEngine;
using System.Collections.Generic;
// component that owns effect tasks ( components )
public class SVSequenceNodeController : SVSequenceEffectsOwner
{
    public const string CURRENT_MARK = " <---Current";

    public bool logStat = false;

    [System.NonSerialized]
    public System.String statToLog;

    protected override List<SVSequenceEffect> GetEffects()
    {
        return new List<SVSequenceEffect>( this.GetComponents<SVSequenceEffect>() );
    }

    protected override void OnStart()
    {
        base.OnStart();
        ToggleMarkCurrent( true );
    }

    protected override void OnReset()
    {
        base.OnReset();
        ToggleMarkCurrent( false );
    }

    protected override void OnValidateTask()
    {
        base.OnValidateTask();

        // test if any result is false
        for ( int i = 0; i < effects.Count; i++ )
        {
            SVSequenceEffect effect = effects[i];
            effect.ValidateTask();
            // Fail keeps only the first message, so later failing effects are still reset but
            // their messages are not recorded on the node.
            if ( effect.Failed )
            {
                Fail( effect.lastFailureMessage );
                effect.ResetTask();
            }
        }
    }

    protected override SequenceTaskResult OnEvaluate()
    {
        SequenceTaskResult result = SequenceTaskResult.Failed;

        // Reached when the node was never started or was reset; SVSequenceTask.Evaluate already
        // handles finished and failed nodes before calling this.
        if ( !IsRunning )
        {
            Fail( "Evaluating non-running task : " + gameObject.name );
        }
        else
        {
            // determine result
            result = SequenceTaskResult.Finished;
            for ( int i = 0, c = effects.Count; i < c; i++ )
            {
                SVSequenceEffect effect = effects[i];
                SequenceTaskResult effectResult = effect.Evaluate();

                // BreakEvaluation is passed up unchanged. SVSequenceTask.Evaluate neither finishes
                // nor fails the node on it, so the node stays running.
                if ( effectResult == SequenceTaskResult.BreakEvaluation )
                {
                    effect.ResetTask();
                    result = effectResult;
                    break;
                }
                else if ( effectResult == SequenceTaskResult.Failed )
                {
                    Fail( effect.lastFailureMessage );
                    effect.ResetTask();
                    result = effectResult;
                    break;
                }
                else if ( effectResult == SequenceTaskResult.InProgress )
                {
                    result = effectResult;
                }
            }
        }

        return result;
    }

    public void ToggleMarkCurrent( bool showMark )
    {

    }
}
