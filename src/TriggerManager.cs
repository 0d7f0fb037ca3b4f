using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Routes game events to listeners registered per trigger type and game object. A listener whose
/// state already holds fires immediately. Otherwise it is stored and fires on every matching event
/// from its object.
/// </summary>
public class TriggerManager : MonoBehaviour
{

    private Dictionary<TriggerType, List<TriggerListener>> _eventHandlers = new Dictionary<TriggerType, List<TriggerListener>>();
    private Dictionary<TriggerType, EventStateDelegate> _stateDelegates = new Dictionary<TriggerType, EventStateDelegate>();
    private Dictionary<TriggerType, EventStateDelegate> _readyDelegates = new Dictionary<TriggerType, EventStateDelegate>();

    private List<TriggerListener> _pendingEventStateReadyListeners = new List<TriggerListener>();

    public static TriggerManager Instance
    {
        get;
        private set;
    }

    void Awake()
    {
        // Only the first instance is kept. Later ones log an error and remove this component, not
        // its GameObject.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Debug.LogError("Duplicate instance of TriggerManager!");
            Destroy(this);
        }
    }

    void Start()
    {
        TouchAnimation.OnTouchAnimationComplete += (TouchAnimation component) =>
        {
            HandleEvent(TriggerType.TouchAnimationComplete, component.gameObject);
        };

        FundableBuilding.OnFund += (FundableBuilding component) =>
        {
            HandleEvent(TriggerType.FundBuilding, component.gameObject);
        };

        // Funding counts as already done when the building is active and not yet harvestable, so a
        // late listener fires at once.
        _stateDelegates[TriggerType.FundBuilding] = (gameObject) =>
        {
            HarvestableBuilding component = gameObject.GetComponent<HarvestableBuilding>();
            return component != null && component.IsActive && !component.IsHarvestable;
        };

        RushableBuilding.BuildingRushed += (RushableBuilding component, int secondsLeft, int hcSpent) =>
        {
            HandleEvent(TriggerType.RushBuilding, component.gameObject);
        };

        FundableBuilding.OnDefund += (FundableBuilding component) =>
        {
            HandleEvent(TriggerType.DefundBuilding, component.gameObject);
        };

        // Defunding counts as already done when the building is inactive.
        _stateDelegates[TriggerType.DefundBuilding] = (gameObject) =>
        {
            HarvestableBuilding component = gameObject.GetComponent<HarvestableBuilding>();
            return component != null && !component.IsActive;
        };

        SVEngineNotifications.PlacementStarted += (GameObject movingBuilding) => 
        { 
            HandleEvent(TriggerType.PlacementStarted, movingBuilding); 
        };

        // A false result in either placement phase is reported as PlacementCancelled.
        SVEngineNotifications.PlacementDoneStarted += (GameObject movingBuilding, bool result) =>
        {
            if (result)
            {
                HandleEvent(TriggerType.PlacementDoneStarted, movingBuilding);
            }
            else
            {
                HandleEvent(TriggerType.PlacementCancelled, movingBuilding);
            }
        };

        SVEngineNotifications.PlacementDone += (GameObject movingBuilding, bool result) =>
        {
            if( result )
            {
                HandleEvent(TriggerType.PlacementDoneFinished, movingBuilding);
            }
            else
            {
                HandleEvent(TriggerType.PlacementCancelled, movingBuilding);
            }
        };

        SVGameNotifications.HarvestableState += (HarvestableBuilding building) => 
        { 
            HandleEvent( TriggerType.HarvestableBuilding, building.gameObject );
        };

        PathObjectStopListener.OnPathObjectStopped += (PathObjectStopListener listener) => 
        { 
            HandleEvent(TriggerType.PathObjectStopped, listener.gameObject);
        };
    }

    void Update()
    {
        // update list of EventStateDelegate<T> to make sure we receive the event once the ready state is satisfied.
        // remove items when the check state is satisfied.
        for( int index = _pendingEventStateReadyListeners.Count - 1 ; index >= 0; index -- )
        {
           if( CheckEventStateReadyDelegate( _pendingEventStateReadyListeners[index]))
           {
                // keep track of listener we're processing
                TriggerListener currentListener = _pendingEventStateReadyListeners[index];

                // this call may just add the listener to a new list of state listeners
                // (if the actual state is wrong, i.e. a social tower check state result of false)
                ProcessEventStateDelegate( _pendingEventStateReadyListeners[index] );

                // This callback may have added it to the regular event state delegates list, if the CheckEventStateReadyDelegate condition has since been met.
                // So only remove it, if it's still in this pending event state ready list
                if( _pendingEventStateReadyListeners.Contains(currentListener))
                {
                    // The callback can change the list's size, so the index is rechecked before
                    // removal.
                    if (_pendingEventStateReadyListeners.Count > index)
                    {
                         _pendingEventStateReadyListeners.RemoveAt(index);
                    }
                    else
                    {
                        Debug.LogError("TriggerManager.Update _pendingEventStateReadyListeners index out of bounds");
                    }
                }
           }
        }
    }

    private bool ProcessEventStateDelegate(TriggerListener triggerListener)
    {
        bool eventCheckResult = CheckEventStateDelegate(triggerListener);
        if (eventCheckResult)
        {
            // An already satisfied listener fires once and is not stored, so later events never
            // reach it.
            triggerListener.callback();
        }
        else
        {
            // add it to the list of items that we need to check every Update until execution required state is met
            AddEventHandler(triggerListener);
        }
        return eventCheckResult;
    }

    private bool CheckEventStateDelegate(TriggerListener triggerListener)
    {
        if( ! _stateDelegates.ContainsKey( triggerListener.triggerType ))
        {
            // Types without a state delegate are never satisfied in advance; their listeners
            // always wait for an event.
            return false;
        }

        return _stateDelegates[triggerListener.triggerType]( triggerListener.listenerObject );
    }

    private bool CheckEventStateReadyDelegate(TriggerListener triggerListener)
    {
        if( ! _readyDelegates.ContainsKey( triggerListener.triggerType ))
        {
            // just do normal process if  this listener doesn't have a ready-gate
            return true;
        }
        return _readyDelegates[triggerListener.triggerType]( triggerListener.listenerObject );
    }

    public void StartListening(TriggerType triggerType, Action callback, GameObject listenerGameObject)
    {
        TriggerListener triggerListener = new TriggerListener();
        triggerListener.triggerType = triggerType;
        triggerListener.listenerObject = listenerGameObject;
        triggerListener.callback = callback;            

        // With no ready gate for the type, the state is checked immediately.
        if( CheckEventStateReadyDelegate( triggerListener ))
        {
            ProcessEventStateDelegate( triggerListener );
        }
        else
        {
            // event state must become ready before processing listener condition into the document
            _pendingEventStateReadyListeners.Add( triggerListener );
        }
    }

    private void AddEventHandler(TriggerListener triggerListener)
    {
        List<TriggerListener> listeners;
        if (!_eventHandlers.TryGetValue(triggerListener.triggerType, out listeners))
        {
            listeners = new List<TriggerListener>();
        }

        listeners.Add(triggerListener);
        // Reassigning stores a newly created list; for an existing list it is a no-op.
        _eventHandlers[triggerListener.triggerType] = listeners;
    }

    //Stop listening for any triggers of the given type for the given game object.
    public void StopListening(TriggerType triggerType, GameObject listenerGameObject)
    {
        List<TriggerListener> listeners = null;

        // Stop listening to triggers that have been fulfilled
        if (_eventHandlers.TryGetValue(triggerType, out listeners) && listeners.Count > 0)
        {
            for( int i = listeners.Count-1; i >= 0; -- i)
            {
                TriggerListener listener = listeners[i];
                if (listener.listenerObject == listenerGameObject)
                {
                    // Removes every listener of this type registered for the object, not just one.
                    listeners.RemoveAt(i);
                }
            }
        }

        // Stop listening to triggers that have not been fulfilled
        if( _readyDelegates.ContainsKey( triggerType ))
        {
            for( int i = _pendingEventStateReadyListeners.Count-1; i >= 0; -- i)
            {
                if( _pendingEventStateReadyListeners[i].listenerObject == listenerGameObject )
                {
                    _pendingEventStateReadyListeners.RemoveAt(i);
                }
            }
        }
        else if( listeners == null )
        {
            // Logged only when no handler list exists for this type and the type has no ready
            // gate.
            Debug.LogError("TriggerListener not found for TriggerType " + triggerType);
        }
    }

    private void HandleEvent(TriggerType triggerType, GameObject triggerGameObject)
    {
        List<TriggerListener> listeners = null;

        if (_eventHandlers.TryGetValue(triggerType, out listeners) && listeners.Count > 0)
        {
            // Listeners stay registered after firing, so they run again on each matching event
            // until StopListening.
            TriggerListener[] snapshot = listeners.ToArray();
            for (int i = snapshot.Length - 1; i >= 0; --i)
            {
                TriggerListener listener = snapshot[i];
                if (listener.listenerObject == triggerGameObject && listeners.Contains(listener))
                {
                    listener.callback();
                }
            }
        }
    }
}
