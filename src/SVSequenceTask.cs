/*
 * Base state machine for sequence tasks. StartTask marks the task running and activates its
 * GameObject, and Evaluate is polled and delegates to OnEvaluate until the result turns Finished
 * or Failed. ResetTask clears the state, drops finish listeners and deactivates the object. Done
 * and Failed latch: once either is set, Evaluate returns the stored result without calling
 * OnEvaluate, and Finish and Fail act only on their first call.
 */
using UnityEngine;

// abstract base task that is an action to accomplish
public abstract class SVSequenceTask : MonoBehaviour
{
	// sequence owning this task
	public SVSequence Owner { get; protected set; }

	public bool Failed { get; private set; }
	public bool Done { get; private set; }
    public string lastFailureMessage;
    private bool _running;
    
    public bool IsRunning
    {
        get
        {
            // True only between StartTask and the first finish, failure or reset.
            return _running && ( !Done && !Failed );
        }
    }

    // what to do right after starting a node
    public void StartTask ()
    {
		Done = false;
		Failed = false;
        _running = true;

        gameObject.SetActive( true );

        if ( !Failed )
        {
            OnStart();
        }
    }

	// "evaluate" result of task
	// call it at each update during the lifetime of the node or after each child node is finished (e.g. only then a "switch" node would be finished)
	public SequenceTaskResult Evaluate ()
	{
		SequenceTaskResult result = SequenceTaskResult.Failed;

		if ( Failed )
		{
			result = SequenceTaskResult.Failed;
		}
		else if ( Done )
		{
			result = SequenceTaskResult.Finished;
		}
		else
		{
		    // delegate to derived eval
		    result = OnEvaluate();
            if ( result == SequenceTaskResult.Finished )
            {
                Finish();
            }
            else if ( result == SequenceTaskResult.Failed )
            {
                // Fail ignores repeat calls, so when OnEvaluate already failed with its own
                // message, that message stands.
                Fail( lastFailureMessage == null ? "Evaluation Failure" : lastFailureMessage );
            }

        }

        return result;
	}

    public void ResetTask()
    {
        lastFailureMessage = string.Empty;
        Failed = false;
        Done = false;
        _running = false;
        // Finish listeners are cleared on every reset, so they must be added again before the next
        // run.
        _onFinishDelegates = null;
        gameObject.SetActive( false );

        OnReset();
    }

    public void ValidateTask()
    {
        // OnInit runs again before each validation, not only in Init.
        OnInit();
        OnValidateTask();
    }

    public void LeaveNode()
    {
        OnLeaveNode();
    }

    public delegate void FinishDelegate();
    private FinishDelegate _onFinishDelegates;
    public void AddFinishListener( FinishDelegate listener )
    {
        _onFinishDelegates += listener;
    }

    public void RemoveFinishListener( FinishDelegate listener )
    {
        _onFinishDelegates -= listener;
    }

    protected abstract SequenceTaskResult OnEvaluate();

    protected void Finish()
    {
        if ( !Done )
        {
            // Done is set before listeners run, so a listener that reaches Finish again can't
            // trigger a second notification.
            Done = true;

            if ( _onFinishDelegates != null )
            {
                _onFinishDelegates();
            }
        }
    }

    protected void Fail( string message )
    {
        if ( !Failed )
        {
            // The message is prefixed with the concrete type name. When a node adopts an effect's
            // message, the prefixes nest, for example "SVSequenceNodeController : EffectName :
            // text".
            lastFailureMessage = GetType().Name + " : " + message;
            Failed = true;
        }
    }

    protected virtual void OnReset()
    { }

    protected virtual void OnStart()
    { }

    protected virtual void OnLeaveNode()
    { }

    protected virtual void OnInit()
    { }

    protected virtual void OnValidateTask()
    { }

    public void Init( SVSequence sequence )
    {
        Owner = sequence;
        OnInit();
        // Tasks stay inactive after Init until StartTask activates them.
        gameObject.SetActive( false );
    }
}
