/*
 * Base class for one step of a building's construction, driven through a small state machine. Run
 * marks the stage Running and calls the subclass OnRun. It then rushes at once if the building is
 * already rushed, plays an optional sound and raises STAGE_STARTED_EVENT. Finish moves a stage to
 * Finished once and reports it to the ConstructableBuilding; Skip instead runs OnSkip and OnFinish
 * without that report. Stage components such as colliders and displays are looked up on the parent
 * object cached in Awake.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class ConstructionStage : SVTouchBehavior
{
    public delegate void ConstructionStageEventHandler(string eventName, ConstructionStage stage);

    public event ConstructionStageEventHandler ConstructionStageEvent;

    protected enum State
    {
        NotStarted,
        Running,
        Skipping,
        Finished
    }
    protected State _state {
        get;
        private set;
    }
    public bool Active {
        get {
            // Skipping counts as active, so BuildConstructionStage.GetSaveData keeps the live
            // finish time during a skip.
            return _state == State.Running || _state == State.Skipping;
        }
    }

    public virtual bool ShouldSaveState
    {
        get
        {
            return false;
        }
    }

    protected const string ERROR_PREFIX = "Construction Error -- ";

    public const string  STAGE_STARTED_EVENT = "ConstructionStageStarted";

    [SerializeField]
    protected bool                  _raiseEventsOnSkip = false;
    [SerializeField]
    protected string                _soundToPlay = null;

    [HideInInspector]
    public ConstructableBuilding    constructableBuilding = null;
    
    protected bool  ConstructionRushed {
        get { return constructableBuilding != null && constructableBuilding.Rushed; }
    }

    public GameObject CachedStageSequence {
        get { return _cachedStageSequence; }
        private set { _cachedStageSequence = value; }
    }
    private GameObject _cachedStageSequence = null;

    protected virtual void Awake() {
        _state = State.NotStarted;
        // Requires the stage to sit under a parent transform; that parent is the object
        // GetStageComponent searches.
        _cachedStageSequence = gameObject.transform.parent.gameObject;
    }

    public virtual BlobSaveDictionary GetSaveData()
    {
        return null;
    }


    public void Run(Dictionary<string, object> runData = null)
    {
        _state = State.Running;
        OnRun(runData);

        // Runs after OnRun, so OnRush sees the state that OnRun set up.
        if (ConstructionRushed == true)
        {
            Rush();
        }

        if (string.IsNullOrEmpty(_soundToPlay) == false)
        {
            SVSoundManager.Instance.PlaySoundEvent(_soundToPlay, gameObject);
        }
        
        // Raised even if OnRun already called Finish, as BoxDropConstructionStage and
        // AttractPeepsStage do, because RaiseEvent filters only on Skipping.
        RaiseEvent(STAGE_STARTED_EVENT);
    }
    
    protected virtual void OnRun(Dictionary<string, object> runData) {}
    
    public void Skip()
    {
        _state = State.Skipping;
        OnSkip();

        if (ConstructionRushed == true)
        {
            Rush();
        }

        // Finish is not called on this path, so constructableBuilding.FinishConstructionStage is
        // not told about a skipped stage. The Skipping state also turns any Finish from OnSkip or
        // OnRush into a no-op.
        _state = State.Finished;
        OnFinish();
    }
    
    protected virtual void OnSkip() {}

    public void Finish()
    {
        // Blocks a second finish, such as a rush followed by the timer coroutine.
        if (_state != State.Finished && _state != State.Skipping)
        {
            _state = State.Finished;
            OnFinish();
            constructableBuilding.FinishConstructionStage(this);
        }
    }

    protected virtual void OnFinish() {}

    public void Rush()
    {
        OnRush();
    }

    protected virtual void OnRush() {}

    protected void RaiseEvent(string eventName)
    {
        // Events are dropped during Skip unless _raiseEventsOnSkip is set.
        if (_state != State.Skipping || _raiseEventsOnSkip)
        {
            if (ConstructionStageEvent != null)
            {
                ConstructionStageEvent(eventName, this);
            }
        }
    }

    protected T GetStageComponent<T>() where T : Component
    {        
        return _cachedStageSequence.GetComponent<T>();
    }

    public override bool OnTouch(SVGestureEvent gesture)
    {
        // Subclasses that accept touches override this; the base only logs and reports the gesture
        // as unhandled.
        Debug.LogError(gesture.GetType().Name + " gesture received, but construction stage " + GetType().Name + " is not set up to handle the event!");
        return false;
    }
}
