/*
 * Base for effects that run the SVSequenceEffect components on a serialized container object as a
 * single effect. GetEffects rebuilds the list from the container, and OnStart fails when the
 * container is missing or the list is null or empty. OnEvaluate is Finished only when every child
 * finishes and InProgress while any is still running. It stops at the first child failure, taking
 * over that child's message and resetting it.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class SVSequenceMultiEffect : SVSequenceEffect
{
    [SerializeField]
    protected GameObject _effectsContainer;

    protected override List<SVSequenceEffect> GetEffects()
    {
        var effectsCopy = effects;

        if ( ( _effectsContainer == null ) )
        {
            // With no container, the failure is recorded and the inherited effects list is
            // returned unchanged.
            Fail( "No effects owner specified in sequence ' " + ( ( Owner != null ) ? Owner.gameObject.name : "UNKNOWN" ) + " ' , at node : ' " + gameObject.name + " ' , in effect : " + GetType().Name );
        }
        else
        {
            effectsCopy = new List<SVSequenceEffect>( _effectsContainer.GetComponents<SVSequenceEffect>() );
        }

        return effectsCopy;
    }

    protected override void OnStart()
    {

        if ( ( _effectsContainer == null ) )
        {
            Fail( "No effects owner" );
        }
        else if ( effects == null )
        {
            Fail( "Null effects list" );
        }
        else if ( effects.Count == 0 )
        {
            Fail( "No effects in container" );
        }
        else
        {
            base.OnStart();
        }
    }

    protected override SequenceTaskResult OnEvaluate()
    {
        // Example: children returning Finished, InProgress, Finished give InProgress; a Failed
        // child ends the loop and overrides earlier results.
        SequenceTaskResult result = SequenceTaskResult.Finished;

        for ( int i = 0, c = effects.Count; i < c; i++ )
        {
            SVSequenceEffect effect = effects[i];
            SequenceTaskResult effectResult = effect.Evaluate();

            if ( effectResult == SequenceTaskResult.Failed )
            {
                result = effectResult;
                Fail( effect.lastFailureMessage );
                effect.ResetTask();
                break;
            }
            else if ( effectResult == SequenceTaskResult.InProgress )
            {
                result = effectResult;
            }
        }

        return result;
    }
}
