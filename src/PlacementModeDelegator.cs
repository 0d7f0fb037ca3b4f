/*
 * Routes placement-mode requests to one of two placement controllers and tracks which mode is
 * active. EnterPlacementMode picks a game state and a controller from the requested mode and the
 * selected entity's data, pushes that state on the game state manager, and hands the entity to the
 * controller. LeavePlacementMode pops the state again. While a controller is set, the Force and
 * Set methods and HandleGesture forward to it, and they do nothing when none is set.
 * ReplaceBuilding swaps a building for a newly created entity at the same position, and the
 * franchise helpers build on it.
 */
using Network;
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class PlacementModeDelegator : MonoBehaviour, IGestureListener
{
    /// <summary>
    /// Set in OnEnable and cleared in OnDisable only if it still points to this component, so
    /// disabling an older delegator does not wipe a newer one.
    /// </summary>
    public static PlacementModeDelegator Instance { get; private set; }
    public PlacementMode CurrentPlacementMode { get; private set; }

    [SerializeField]
    protected EntityPlacementController _entityPlacementController;
    [SerializeField]
    protected StampablePlacementController _stampablePlacementController;

    public event ReplacementEventHandler BuildingReplaced;
    public delegate void ReplacementEventHandler(GameObject newBuilding);

    private SVGameStateManager _gameStateManager;
    private MarketPlacementState _marketPlacementState;
    private EditState _editState;
    private VisitPlacementState _visitPlacementState;
    private StampablePlacementState _stampablePlacementState;
    /// <summary>
    /// Set when a mode is entered and cleared by LeavePlacementMode. Every forwarding method below
    /// checks it for null first.
    /// </summary>
    private PlacementControllerBase _currentController;
    private MoveState _currentPlacementState;

    private void OnEnable ()
    {
        Instance = this;

        // An empty serialized reference falls back to a component on the same GameObject, and
        // stays null if there is none.
        if (_entityPlacementController == null)
        {
            _entityPlacementController = gameObject.GetComponent<EntityPlacementController>();
        }

        if (_stampablePlacementController == null)
        {
            _stampablePlacementController = gameObject.GetComponent<StampablePlacementController>();
        }
    }

    private void OnDisable ()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void Start ()
    {
        // These singletons are read once here, so EnterPlacementMode depends on Start having
        // already run.
        _gameStateManager = SVGameStateManager.Instance;
        _marketPlacementState = MarketPlacementState.Instance;
        _editState = EditState.Instance;
        _visitPlacementState = VisitPlacementState.Instance;
        _stampablePlacementState = StampablePlacementState.Instance;
        CurrentPlacementMode = PlacementMode.NONE;
    }

    /// <summary>
    /// Returns the mode actually entered, or NONE if the request was refused. Only one mode can be
    /// active at a time, so a call made while a mode is active, or a request for NONE, returns NONE
    /// and changes nothing. The requested mode may be rewritten to STAMPABLE.
    /// </summary>
    public PlacementMode EnterPlacementMode (PlacementMode state, GameObject entityToSelect, bool isNew, bool enterEditModeFromGameboard)
    {
        if (CurrentPlacementMode != PlacementMode.NONE || state == PlacementMode.NONE)
        {
            return PlacementMode.NONE;
        }

        MoveState targetState = null;
        _currentController = null;
        SVDataScript data = null;

        // First get the SVDataScript component to find out what type of data entity it represents.
        if (entityToSelect != null)
        {
            data = entityToSelect.GetComponent<SVDataScript>();

            if (data == null)
            {
                // When the object has no SVDataScript of its own, the dataScript of its HoldToEdit
                // is used instead.
                HoldToEdit hold = entityToSelect.GetComponent<HoldToEdit>();
                
                if (hold != null)
                {
                    data = hold.dataScript;
                }
            }
        }

        // A non-null entity without data is rejected. A null entity is allowed and continues with
        // data set to null.
        if (data == null && entityToSelect != null)
        {
            Debug.LogError("Failed to find SVDataScript component on building:" + entityToSelect.name + " !");
            return PlacementMode.NONE;
        }


        // If building is stampable and state is stampable then switch to stampable placement
        if ((data != null && data.Data is IProtoStampable && (data.Data as IProtoStampable).IsStampable
            && (state == PlacementMode.STAMPABLE || state == PlacementMode.MARKET_PLACEMENT || state == PlacementMode.EDIT)) ||
            (data == null && state == PlacementMode.STAMPABLE))
        {
            targetState = _stampablePlacementState;
            state = PlacementMode.STAMPABLE;
            _currentController = _stampablePlacementController;
        }
        else if (state == PlacementMode.MARKET_PLACEMENT)
        {
            targetState = _marketPlacementState;
        }
        else if (state == PlacementMode.EDIT)
        {
            targetState = _editState;
        }
        else if (state == PlacementMode.VISIT)
        {
            targetState = _visitPlacementState;
        }

        // If no branch matched, nothing is pushed, and CurrentPlacementMode, still NONE, is
        // returned.
        if (targetState != null)
        {
            CurrentPlacementMode = state;
            _currentPlacementState = targetState;

            // Every mode except STAMPABLE uses the entity placement controller.
            if (_currentController == null)
            {
                _currentController = _entityPlacementController;
            }

            // The state is pushed before the controller enters, so the controller starts with the
            // placement state already on the stack.
            _gameStateManager.PushGameState(targetState);

            GameObject placementSelection = _currentController.EnterPlacementMode(entityToSelect, _currentPlacementState.PlacementHudPrefab, 
                isNew, CurrentPlacementMode, enterEditModeFromGameboard);

            // The controller returns the object it selected. If that differs from a non-null
            // requested entity, the entity is destroyed, the pushed state is popped, and the mode
            // resets, so the caller receives NONE. With a null entity, any selection is accepted.
            if (placementSelection != entityToSelect && entityToSelect != null)
            {
                Debug.LogError("Entity to select, ' " + entityToSelect.name + " ', does not equal selected entity for placement mode! This generally occurs due to missing components. Abandoning ship!!!");

                Destroy(entityToSelect);
                _gameStateManager.PopGameState(targetState);
                CurrentPlacementMode = PlacementMode.NONE;
            }
        }

        return CurrentPlacementMode;
    }

    /// <summary>
    /// Leaves only if the given mode matches the current one, and otherwise changes nothing.
    /// Returns the mode afterwards, which is NONE on success.
    /// </summary>
    public PlacementMode LeavePlacementMode (PlacementMode mode)
    {
        if (mode == CurrentPlacementMode)
        {
            _gameStateManager.PopGameState(_currentPlacementState);
            CurrentPlacementMode = PlacementMode.NONE;
            _currentPlacementState = null;
            _currentController = null;
        }

        return CurrentPlacementMode;
    }

    /// <summary>
    /// Returns whether a controller was present to receive the position, not whether the controller
    /// applied it.
    /// </summary>
    public bool ForcePlacementPosition (Vector3? forcedPosition, bool autoMove)
    {
        bool set = false;

        if (_currentController != null)
        {
            _currentController.SetForcedPlacementPosition(forcedPosition, autoMove);
            set = true;
        }

        return set;
    }

    public void ForcePlacementRotation (BuildingRotation.OrientationState state)
    {
        if (_currentController != null)
        {
            _currentController.SetForcedPlacementRotation(state);
        }
    }

    /// <summary>
    /// Returns null when no mode is active. Otherwise it returns whatever the controller's
    /// SetForcedPlacementDone returns.
    /// </summary>
    public GameObject ForcePlacementFinish (bool? confirm)
    {
        GameObject result = null;

        if (_currentController != null)
        {
            result = _currentController.SetForcedPlacementDone(confirm);
        }

        return result;
    }

    public void ForcePlacement (bool success = true)
    {
        if (_currentController != null)
        {
            _currentController.PlacementDone(success);
        }
    }

    /// <summary>
    /// Like the other setters in this group, this does nothing when no placement controller is set.
    /// </summary>
    public void SetCancelEnabled (bool cancelEnabled)
    {
        if (_currentController != null)
        {
            _currentController.SetCancelEnabled(cancelEnabled);
        }
    }

    public void SetRotateEnabled (bool rotateEnabled)
    {
        if (_currentController != null)
        {
            _currentController.SetRotateEnabled(rotateEnabled);
        }
    }

    public void SetStorageEnabled (bool storageEnabled)
    {
        if (_currentController != null)
        {
            _currentController.SetStorageEnabled(storageEnabled);
        }
    }

    public void TapToExitEnabled (bool tapToExitEnabled)
    {
        if (_currentController != null)
        {
            _currentController.SetTapOnGameboardEnabled(tapToExitEnabled);
        }
    }

    public void SelectOtherEntityEnabled(bool selectOtherEntityEnabled)
    {
        if (_currentController != null)
        {
            _currentController.SetSelectOtherEntityEnabled(selectOtherEntityEnabled);
        }
    }

    public void SetConfirmEnabled(bool confirmEnabled)
    {
        if (_currentController != null)
        {
            _currentController.EnableConfirmButton(confirmEnabled);
        }
    }
    
    public void SetHoldOnGameboardEnabled(bool holdOnGameboardEnabled)
    {
        if (_currentController != null)
        {
            _currentController.SetHoldOnGameboardEnabled(holdOnGameboardEnabled);
        }
    }

    /// <summary>
    /// Order matters here. The replacement is created at the old position, the old building's
    /// obstruction is removed, construction may start, the old emitter is reset, the caller's
    /// action runs, listeners are told, and finally the old building is destroyed. Returns true
    /// only if the replacement was created. On failure, the old building is left untouched.
    /// </summary>
    public bool ReplaceBuilding (GameObject building, string newBuildingProtoID, bool showConstruction, Action<GameObject> prePlacementBuildingAction = null)
    {
        Vector3 originalPosition = building.transform.position;
        IProtoPrefab emptyLotProto = SVProtoDatabase.GetDataByTypeAndId<IProtoPrefab>(newBuildingProtoID);
        GameObject replacement = SVEntitiesManager.CreateEntity(emptyLotProto, originalPosition, 1.0f).GameObject;

        if (replacement != null )
        {
            SVEntitiesManager.Instance.MoveEntity(replacement);
            SVObstruction locationObstruction = building.GetComponent<SVObstruction>();

            if (locationObstruction != null)
            {
                locationObstruction.Remove();
            }

            if (showConstruction)
            {
                ConstructableBuilding newBuilding = replacement.GetComponent<ConstructableBuilding>();
                newBuilding.StartFromStorageConstruction(0);
            }

            // Turn off emitter for this building
            ResourceGranterBuilding emitter = building.GetComponent<ResourceGranterBuilding>();
            if(emitter != null)
            {
                emitter.Reset();
            }

            // Runs before BuildingReplaced fires, so listeners receive a replacement that is
            // already configured by this action.
            if (prePlacementBuildingAction != null)
            {
                prePlacementBuildingAction(replacement);
            }

            // Let any listeners know that the building has been replaced.
            if(BuildingReplaced != null)
            {
                BuildingReplaced (replacement);
            }

            // Unity defers Destroy until the end of the frame, so the old object still exists for
            // the rest of this frame.
            Destroy(building);
        }
        else
        {
            Debug.LogError("Error creating building for proto id ' " + newBuildingProtoID + " ' to replace building ' " + building.name + " '!" );
        }

        return (replacement != null); 
    }

    public bool ReplaceBuildingWithEmptyLot(GameObject building)
    {
        // Always shows construction for the new empty lot.
        return ReplaceBuilding(building, "FranchiseEmptyLot", true);
    }

    public bool PlaceFranchise(GameObject lot, string franchiseId, string franchiseOwnerId, string protoId)
    {
        bool franchiseSet = false;

        // Apply franchise to newly placed business - will be applied prior to model are being applied
        Action<GameObject> prePlacementAction = (GameObject newBusiness) =>
        {
            FranchiseMember franchiseMemberScript = newBusiness.GetComponent<FranchiseMember>();

            if(franchiseMemberScript != null)
            {
                franchiseMemberScript.InitFranchise(franchiseId, franchiseOwnerId);
                franchiseSet = true;
            }
        };

        bool buildingPlaced = ReplaceBuilding(lot, protoId, true, prePlacementAction);

        // A replacement without a FranchiseMember still replaces the lot, but this returns false.
        return (buildingPlaced && franchiseSet);
    }

    #region IGestureListener

    /// <summary>
    /// Forwards the gesture to the active controller. Returns false, meaning not handled, when no
    /// mode is active.
    /// </summary>
    public bool HandleGesture (SVGestureEvent gesture)
    {
        bool eventHandled = false;

        if (_currentController != null)
        {
            eventHandled = _currentController.HandleGesture(gesture);
        }

        return eventHandled;
    }

    #endregion
}
