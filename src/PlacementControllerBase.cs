/*
 * Runs interactive placement of one game-board entity at a time. Entering placement mode selects
 * an entity, resolves the object that owns its data, and takes its obstruction off the grid while
 * it is moved. The entity is parented under a container that follows this controller's transform,
 * and a placement HUD is built. HandleGesture turns gestures into taps, drags and finger-down
 * feedback; drags snap the controller to grid cells through MoveToNewPosition, and each cell
 * change refreshes the footprints and confirm button in UpdateUI. PlacementDone checks the static
 * ShouldPlacementEnd hook, then commits the move or restores or destroys the entity, and
 * deselects. Subclasses supply the abstract tap, drag-end, empty-selection and exit handlers.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public abstract class PlacementControllerBase : MonoBehaviour, IGestureListener 
{
    /// <summary>
    /// Phases sent to PlacementDragEvent subscribers: START_DRAG once when a drag grabs the
    /// selected entity, DRAGGING for each later update of that drag, and END_DRAG when the drag
    /// finishes or a second touch interrupts it.
    /// </summary>
    public enum DRAG_EVENT_PHASE
    {
        START_DRAG = 0,
        DRAGGING,
        END_DRAG
    }

    public delegate
    void
    PlacementDragEventHandler(DRAG_EVENT_PHASE dragPhase, GameObject selecteEntity, PlacementControllerBase placementController);

    /// <summary>
    /// Static, so subscribers hear drags from every placement controller; the controller passed as
    /// the third argument tells them apart. Only RaisePlacementDragEvent raises it, after a null
    /// check.
    /// </summary>
    public static event PlacementDragEventHandler PlacementDragEvent;
    
    public delegate
    bool
    ShouldPlacementEndDelegate(GameObject selectedEntity, bool confirm);

    /// <summary>
    /// Optional static veto read by CanExitPlacementMode. When null, placement may always end;
    /// otherwise its result for the selected entity and confirm flag decides whether PlacementDone
    /// goes on. It is a plain field, so assigning it replaces any earlier hook.
    /// </summary>
    public static ShouldPlacementEndDelegate ShouldPlacementEnd;

    /// <summary>
    /// Fraction of the shorter screen side used as the edge-scroll band; for example 0.12 on a
    /// 1080-pixel side gives Floor(129.6) = 129 pixels.
    /// </summary>
    [RangeAttribute(0, 1)]
    [SerializeField]
    protected float _scrollEdgeSize = .12f;

    /// <summary>
    /// Scroll speed reached at the very screen edge; HandleEdgeScrolling ramps it linearly from
    /// zero at the inner edge of the band.
    /// </summary>
    [SerializeField]
    protected float _scrollEdgeSpeed = 10f;

    /// <summary>
    /// When false, HandleGesture ignores drag gestures entirely, including the first-input
    /// repositioning used in PICK mode.
    /// </summary>
    [SerializeField]
    protected bool _allowDragging = true;

    /// <summary>
    /// These flags are written through the Set...Enabled methods; this class never reads them.
    /// ExitPlacementMode resets the tap and select-other flags to true, but not the hold flag.
    /// </summary>
    protected bool _tapOnGameboardEnabled = true;
    protected bool _selectOtherEntityEnabled = true;
    protected bool _holdOnGameboardEnabled = true;

    /// <summary>
    /// Prefab created by CreateDefaultRoadAtGesturePosition.
    /// </summary>
    [SerializeField]
    protected GameObject _defaultRoadPrefab;

    /// <summary>
    /// Main footprint. Its IsObstructed value enables or disables the confirm button, and decides
    /// on reselect and on exit whether the entity must go back. It also stores the forced placement
    /// position.
    /// </summary>
    [SerializeField]
    protected EntityFootprint _footprintObject;

    /// <summary>
    /// Extra footprint that is shown, hidden and updated together with the main one, but whose
    /// state gates nothing here.
    /// </summary>
    [SerializeField]
    protected EntityFootprint _obsFootprintObject;

    /// <summary>
    /// Grid footprint that UpdateUI draws 6 cells wider and 6 cells deeper than the entity.
    /// </summary>
    [SerializeField]
    protected EntityFootprint _gridFootprintObject;

    /// <summary>
    /// Parent of the selected entity while it is being placed. AttachSelectedEntity moves the
    /// entity under it, and DeselectEntity moves it back to this controller's parent.
    /// </summary>
    [SerializeField]
    protected GameObject _selectedEntityContainer;
    /// <summary>
    /// Enlarged hit box used both for grab detection and for finger-down squish feedback. It is
    /// enabled and sized only while a selected entity has an obstruction.
    /// </summary>
    [SerializeField]
    protected BoxCollider _resizedDragCollider;

    /// <summary>
    /// Cells added to the obstruction's X and Z size when sizing the drag collider; a 2x3
    /// obstruction with modifier 1 gives a 3x4-tile box.
    /// </summary>
    [SerializeField]
    protected int _resizeCollizerXZObsSizeModifier;

    /// <summary>
    /// Height of the drag collider in tiles. The collider is centred at half this height, so its
    /// base sits at the entity's origin.
    /// </summary>
    [SerializeField]
    protected float _resizeCollizerYSizeModifier;

    /// <summary>
    /// Prefab that CreatePlacementHUD instantiates. EnterPlacementMode replaces it only when given
    /// a non-null HUD, so otherwise the previous prefab is reused.
    /// </summary>
    protected GameObject _placementHudPrefab;
    /// <summary>
    /// The object that is tapped and moved.
    /// </summary>
    protected GameObject _selectedEntity;
    /// <summary>
    /// The object that carries data, obstruction and rotation. It equals _selectedEntity unless
    /// that entity has no SVDataScript but a HoldToEdit with a constructable building, in which
    /// case it is that building.
    /// </summary>
    protected GameObject _selectedEntityOwner;

    /// <summary>
    /// Colliders on the selected entity's root only (GetComponents, not children).
    /// IsDraggingSelectedEntities tests them, and DeselectEntity clears them.
    /// </summary>
    protected Collider[] _collidersOnSelectedEntity;
    
    /// <summary>
    /// Every entity attached since the last ReenableMeshMergeObjects. Their MeshMergeObject
    /// components were disabled on attach and are re-enabled together later, after which the list
    /// is emptied.
    /// </summary>
    private List<GameObject> _historySelectedEntities;
        
    /// <summary>
    /// Data, obstruction and rotation are read from the owner; the vertex animator is read from the
    /// selected entity itself.
    /// </summary>
    protected SVObstruction         _selectedEntityObstruction;
    protected SVDataScript          _selectedEntityDataScript;
    protected BuildingRotation      _selectedEntityRotationScript;
    protected VertexAnimator   _selectedEntityVertAnimator;

    /// <summary>
    /// Position and rotation captured by AttachSelectedEntity before snapping. UndoMovement and
    /// SelectEntity restore them, and the save handlers swap them with the live transform for the
    /// length of a save.
    /// </summary>
    protected Vector3 _oldEntityLocation;
    protected BuildingRotation.OrientationState _oldRotationState;

    /// <summary>
    /// Set in PICK mode so the first drag or finger-down moves the entity under the finger before
    /// normal handling starts.
    /// </summary>
    protected bool _setPositionOnFirstInput;
    /// <summary>
    /// True from the moment a drag grabs the selected entity until that drag ends. While it is set,
    /// HandleDrag skips the grab hit test and moves the entity using _touchOffset.
    /// </summary>
    protected bool _dragging;

    protected GameObject _entityHUD;
    protected PlacementHUD  _entityPlacementHudComp;
    private SVUIFollowTarget _placementHudFollowTarget;

    /// <summary>
    /// Starts empty; Init ORs in the Entities layer bit. HandleTap's raycasts use it.
    /// </summary>
    protected LayerMask _movableMask;        //Mask for what can we move.

    /// <summary>
    /// True while the confirm squish plays after placement. HandleGesture and HandleDrag reject
    /// input until ConfirmAnimateComplete or OnMarketSelectionComplete clears it.
    /// </summary>
    protected bool _placingAnimationPlaying;
    /// <summary>
    /// Set by StartExitPlacementMode and reported by the PlacementDone and PlacementDoneStarted
    /// notifications. DeselectEntity reads whatever value was stored last, so a deselect before any
    /// exit reports the default false.
    /// </summary>
    private bool   _placementConfirmed;

    protected PlacementMode _currentPlacementMode;

    /// <summary>
    /// When set, HandleTap looks through all hits for an entity whose data type equals this type
    /// exactly; derived types do not match. Null means the nearest hit wins.
    /// </summary>
    private Type _pickTypeFilter;

    /// <summary>
    /// Screen offset from the finger to the entity's projected position when a drag starts. It is
    /// added to every later finger position so the entity keeps its grab point instead of jumping
    /// under the finger.
    /// </summary>
    private Vector2 _touchOffset;

    #region Properties
    public GameObject SelectedEntity
    {
        get
        {
            return _selectedEntity;
        }
    }

    public PlacementMode PlacementMode
    {
        get
        {
            return _currentPlacementMode;
        }
    }
    #endregion Properties

    protected virtual void Start()
    {
        Init();
    }

    /// <summary>
    /// Must run before any SelectEntity call, because it creates the history list that SelectEntity
    /// adds to; a subclass overriding Start has to keep calling this. The |= keeps any mask bits
    /// set earlier.
    /// </summary>
    protected void Init()
    {
        _movableMask |= (1 << LayerMask.NameToLayer("Entities"));
        _historySelectedEntities = new List<GameObject>();
        if(_resizedDragCollider != null)
        {
            _resizedDragCollider.enabled = false;
        }
    }

    #region Controller Methods

    /// <summary>
    /// Switches the main camera to its placement mode, then either selects the given entity (which
    /// builds the HUD) or, for null, builds the HUD, lets the subclass set it up for an empty
    /// selection, and tweens in only the confirm button. Returns the selected entity, or null when
    /// none was given.
    /// </summary>
    public
    virtual
    GameObject
    EnterPlacementMode(GameObject newSelectedEntity, GameObject placementHud, bool isNew, PlacementMode currentPlacementMode, bool enterEditModeFromGameboard)
    {
        if (placementHud != null)
        {
            _placementHudPrefab = placementHud;
        }

        _currentPlacementMode = currentPlacementMode;
        _placingAnimationPlaying = false;

        CityCameraController cityCamController = Camera.main.GetComponent<CityCameraController>();
        if (cityCamController != null)
        {
            CityPlacementCameraMode placementMode = cityCamController.GetComponent<CityPlacementCameraMode>();
            // Entering the camera mode changes rotation in every mode except PICK.
            placementMode.changeRotationOnModeEnter = _currentPlacementMode != PlacementMode.PICK;
            // The camera rotation is recorded only when placement starts from the game board.
            if(enterEditModeFromGameboard)
            {
                placementMode.RecordCameraRotation();
            }
            // Sets the mode only when it differs from the current one.
            if (cityCamController.CameraMode != placementMode)
            {
                cityCamController.SetCameraMode(placementMode, false);
            }
        }

	    if (newSelectedEntity != null)
        {
            SelectEntity(newSelectedEntity, isNew);

            // Only STAMPABLE zooms onto the entity; every other mode zooms to the camera's current
            // focus point, which keeps the view where it is.
            if(currentPlacementMode == PlacementMode.STAMPABLE)
            {
                FocusCameraOnSelected(_selectedEntity);
            }
            else
            {
                FocusCameraOnSelected(null);
            }
            
            // Coming from the game board, PICK hides the action bar at once while other modes
            // tween it in. Otherwise the HUD jumps straight to its placement state. The CTA label
            // is hidden in every case.
            if(enterEditModeFromGameboard)
            {
                if(_currentPlacementMode == PlacementMode.PICK)
                {
                    _entityPlacementHudComp.HideActionBarInstant();
                }
                else
                {
                    _entityPlacementHudComp.PlayEnterPlacementModeTween();
                }
            }
            else
            {
                _entityPlacementHudComp.EnterPlacementModeInstant();
            }
            _entityPlacementHudComp.HideCTALabelInstant();
        }
        else
        {
            // With nothing selected, the HUD has to be created here, because only SelectEntity
            // creates it otherwise.
            CreatePlacementHUD();
            UpdatePlacementHUDForNullSelection(false);
            FocusCameraOnSelected(null);
            _entityPlacementHudComp.HideActionBarInstant();
            _entityPlacementHudComp.PlayShowConfirmButtonTween();
        }

        SVSoundManager.Instance.PlaySoundEvent(enterPlacementSoundId, null, 0f);
	    
        return _selectedEntity;       // giving back a reference to the selected entity
    }

    protected abstract
    void
    UpdatePlacementHUDForNullSelection(bool disableSell);

    /// <summary>
    /// Makes newEntity the selection; it must be non-null and Init must have run. Steps, in order:
    /// put back a previous entity left on an obstructed spot, deselect it, resolve the owner and
    /// its components, build the HUD, attach and snap, take the obstruction off the grid, show the
    /// footprints, then notify listeners, run hooks, play animations and raise notifications.
    /// Returns the selected entity, unchanged when newEntity is already selected.
    /// </summary>
    protected
    GameObject
    SelectEntity(GameObject newEntity, bool isNewlyCreatedEntity)
    {
        if (_selectedEntity != null)
        {
            if(newEntity == _selectedEntity)
            {
                //SelectEntity isn't supposed to be called when we already have the selected entity
                return _selectedEntity;
            }
            // A previous entity left on an obstructed spot returns to where it was picked up, with
            // its old rotation, before DeselectEntity adds its obstruction back. This way an
            // invalid spot is never kept.
            if (_footprintObject != null && _footprintObject.IsObstructed)
            {
                MoveToNewPosition(_oldEntityLocation);
                if (_selectedEntityRotationScript != null)
                {
                    _selectedEntityRotationScript.SetState(_oldRotationState);
                }
            }

            // remove previous selected entity
            DeselectEntity();
        }

        _placingAnimationPlaying = false;
        _selectedEntity = newEntity;
        // Only colliders on the root object are cached for grab detection.
        _collidersOnSelectedEntity = _selectedEntity.gameObject.GetComponents<Collider>();
        // Recorded so its mesh merging, disabled in AttachSelectedEntity, can be re-enabled in
        // ReenableMeshMergeObjects.
        _historySelectedEntities.Add(_selectedEntity);
        _selectedEntityOwner = _selectedEntity;
        // Owner example: a construction scaffold with no SVDataScript whose HoldToEdit points to a
        // constructable building makes that building the owner. Its obstruction, data and rotation
        // are then used, while the scaffold is the thing dragged.
        if (_selectedEntity.GetComponent<SVDataScript>() == null)
        {
            HoldToEdit he = _selectedEntity.GetComponent<HoldToEdit>();
            if (he != null && he.constructableBuilding != null)
            {
                _selectedEntityOwner = he.constructableBuilding.gameObject;
            }
        }

        // Subscribes to the last construction stage so that finishing construction reselects the
        // finished building. DeselectEntity unsubscribes from the same stage.
        ConstructionStageSequence stageSequence = _selectedEntity.GetComponent<ConstructionStageSequence>();
        if (stageSequence != null)
        {
            int lastStageIndex = stageSequence.StageCount - 1;
            ConstructionStage[] stages = stageSequence.GetStages();
            ConstructionStage lastStage = stages[lastStageIndex];
            lastStage.ConstructionStageEvent += HandleSelectedEntityFinishedConstruction;
        }
        _selectedEntityDataScript = _selectedEntityOwner.GetComponent<SVDataScript>();
        _selectedEntityObstruction = _selectedEntityOwner.GetComponent<SVObstruction>();
        // Only logs; later obstruction-dependent steps are skipped, so no drag collider or
        // footprints appear.
        if(_selectedEntityObstruction == null)
        {
            Debug.LogError("No SVObstruction script found on entity " + _selectedEntityOwner.name + "! Please make sure that buildings have SVObstructions!!");
        }
        _selectedEntityRotationScript       = _selectedEntityOwner.GetComponent<BuildingRotation>();
        _selectedEntityVertAnimator         = _selectedEntity.GetComponent<VertexAnimator>();

        // The HUD must exist before AttachSelectedEntity, because that method points the follow
        // target found by CreatePlacementHUD at this controller.
        UpdatePlacementHUD();
	           
        // Attaching snaps the entity using its obstruction, so it happens before the obstruction
        // is taken off the grid.
        AttachSelectedEntity();
        
        
        if (_selectedEntityObstruction != null)
        {
            // Frees the cells the entity occupied while it is moved; DeselectEntity adds the
            // obstruction back.
            _selectedEntityObstruction.Remove();
            if(_resizedDragCollider != null)
            {
                _resizedDragCollider.enabled = true;
                // Example: obstruction 2x3 with XZ modifier 1 and Y modifier 2 gives a box 3, 2
                // and 4 tiles in size (times tileSize), centred 1 tile up.
                _resizedDragCollider.size = new Vector3((_selectedEntityObstruction.sizeX + _resizeCollizerXZObsSizeModifier)*SVObstructionManager.tileSize, _resizeCollizerYSizeModifier * SVObstructionManager.tileSize, 
                                                        (_selectedEntityObstruction.sizeZ + _resizeCollizerXZObsSizeModifier)*SVObstructionManager.tileSize);
                _resizedDragCollider.center = new Vector3(0, _resizeCollizerYSizeModifier * .5f * SVObstructionManager.tileSize, 0);
            }
            if (_footprintObject != null)
            {
                _footprintObject.gameObject.SetActive(true);
            }
            if (_obsFootprintObject != null)
            {
                _obsFootprintObject.gameObject.SetActive(true);
            }
            if (_gridFootprintObject != null)
            {
                _gridFootprintObject.gameObject.SetActive(true);
            }
        }
        else
        {
            Debug.LogError("Could not find entity's SVObstruction script.");
        }

        // Positions the footprints at the snapped location and sets the confirm button from the
        // obstruction state.
        UpdateUI();

        IEntityPlacementListener listener = _selectedEntity.GetComponent(typeof(IEntityPlacementListener)) as IEntityPlacementListener;
        if (listener != null)
        {
            listener.OnSelect();
        }

        // HandleSelectedEntity runs for every selection; HandleSelectNewEntity also runs when the
        // entity was just created.
        HandleSelectedEntity();
        if (isNewlyCreatedEntity)
        {
            HandleSelectNewEntity();
        }
        
        // Pulsing starts first, then a Drop animation plays for new entities and a Squish for
        // existing ones.
        if (_selectedEntityVertAnimator != null)
        {
            _selectedEntityVertAnimator.StartPulsing(true);
        }
            
        if (_selectedEntityVertAnimator != null)
        {
            if (isNewlyCreatedEntity == true)
            {
                _selectedEntityVertAnimator.PlayAnimation(VertexAnimationConstants.Instance.DropAnimationData, true);
            }
            else
            {
                _selectedEntityVertAnimator.PlayAnimation(VertexAnimationConstants.Instance.SquishAnimationData, true);
            }
        }
        // Each selection adds one EntityBeforeSave subscription, and DeselectEntity removes it, so
        // the pair stays balanced.
        SVEngineNotifications.RaisePlacementStarted(_selectedEntityOwner);
        SVEngineNotifications.EntityBeforeSave += OnEntityBeforeSave;
        return _selectedEntity;
    }
    
    /// <summary>
    /// A null target zooms to the camera's own current focus, so the view keeps its focus point.
    /// </summary>
    protected void FocusCameraOnSelected(GameObject target)
    {
        CityCameraController cityCamController = Camera.main.GetComponent<CityCameraController>();
        if (cityCamController != null)
        {
            CityPlacementCameraMode placementMode = cityCamController.GetComponent<CityPlacementCameraMode>();
            
            Vector3 targetPosition = (target != null) ? target.transform.position : placementMode.CityCam.GetCameraFocus();
            placementMode.ZoomToTarget(targetPosition, 0, true);
        }
    }

    /// <summary>
    /// When the owner is saved mid-placement, swaps its live position and rotation with the stored
    /// old ones, so the save records where the entity stood before the move. OnEntityDidSave
    /// performs the same swap back. Example: picked up at (0,0,0) and dragged to (4,0,2): during
    /// the save the owner sits at (0,0,0) and _oldEntityLocation holds (4,0,2); afterwards they are
    /// reversed again.
    /// </summary>
    private
    void
    OnEntityBeforeSave(GameObject go)
    {        
        if(go == _selectedEntityOwner)
        {          
            Vector3 temp                = _selectedEntityOwner.transform.position;
            _selectedEntityOwner.transform.position  = _oldEntityLocation;
            _oldEntityLocation          = temp;
            
            if(_selectedEntityRotationScript != null)
            {
                BuildingRotation.OrientationState tempState      = _selectedEntityRotationScript.State;
                _selectedEntityRotationScript.SetState(_oldRotationState); 
                _oldRotationState = tempState;              
            }

            // One-shot subscription; OnEntityDidSave removes it after the matching save.
            SVEngineNotifications.EntityDidSave += OnEntityDidSave;
        }
    }    

    /// <summary>
    /// Repeats the swap from OnEntityBeforeSave, which returns the owner to its in-progress
    /// position and restores the stored old values. Saves of other objects leave the handler
    /// subscribed.
    /// </summary>
    private
    void
    OnEntityDidSave(GameObject go)
    {        
        if(go == _selectedEntityOwner)
        {
            Vector3 temp                = _selectedEntityOwner.transform.position;
            _selectedEntityOwner.transform.position  = _oldEntityLocation;
            _oldEntityLocation          = temp;
            
            if(_selectedEntityRotationScript != null)
            {
                BuildingRotation.OrientationState tempState      = _selectedEntityRotationScript.State;
                _selectedEntityRotationScript.SetState(_oldRotationState); 
                _oldRotationState = tempState;              
            }

            SVEngineNotifications.EntityDidSave -= OnEntityDidSave;
        }
    }

    protected
    virtual
    void
    HandleSelectNewEntity()
    {
    }

    protected
    virtual
    void
    HandleSelectedEntity()
    {
    }

    /// <summary>
    /// Does nothing when nothing is selected. Otherwise it undoes SelectEntity: stops pulsing,
    /// reparents the entity, notifies its listener, adds the obstruction back, unsubscribes from
    /// construction, disables the drag collider, clears the selection fields, hides the footprints,
    /// destroys the HUD and raises PlacementDone for the owner. The rotation script and vertex
    /// animator references stay set.
    /// </summary>
    protected
    virtual
    void
    DeselectEntity()
    {
        if (_selectedEntity != null)
        {
            if (_selectedEntityVertAnimator != null)
            {
                _selectedEntityVertAnimator.EndPulsing();
            }

            // Moves the entity back beside this controller, out of _selectedEntityContainer.
            _selectedEntity.transform.parent = transform.parent;
            IEntityPlacementListener listener = _selectedEntity.GetComponent(typeof(IEntityPlacementListener)) as IEntityPlacementListener;
            if (listener != null)
            {
                listener.OnDeselect();
            }

            if (_selectedEntityObstruction != null)
            {
                _selectedEntityObstruction.Add();
            }
            ConstructionStageSequence stageSequence = _selectedEntity.GetComponent<ConstructionStageSequence>();
            if (stageSequence != null)
            {
                int lastStageIndex = stageSequence.StageCount - 1;
                ConstructionStage[] stages = stageSequence.GetStages();
                ConstructionStage lastStage = stages[lastStageIndex];
                lastStage.ConstructionStageEvent -= HandleSelectedEntityFinishedConstruction;
            }
            // The owner is captured before the fields are cleared so the notification can still
            // report it.
            GameObject deselectedEntity = _selectedEntityOwner;
            if(_resizedDragCollider != null)
            {
                _resizedDragCollider.enabled = false;
            }
            _selectedEntity = null;
            _selectedEntityOwner = null;
            _selectedEntityDataScript = null;
            _collidersOnSelectedEntity  = null;
            _selectedEntityObstruction = null;
            // Runs after the fields are cleared, so UpdateUI takes its null branch and hides all
            // footprints.
            UpdateUI();
            Destroy(_entityHUD);
            _entityHUD = null;
            SVEngineNotifications.EntityBeforeSave -= OnEntityBeforeSave;
            SVEngineNotifications.RaisePlacementDone(deselectedEntity, _placementConfirmed);
        }
    }

    /// <summary>
    /// Captures the unsnapped position and the rotation first, so undo returns to the exact
    /// original spot. Then it snaps the entity, moves this controller onto the entity's local
    /// position and parents the entity under the container, so moving the controller moves the
    /// entity. Finally it disables the entity's mesh merging.
    /// </summary>
    private
    void
    AttachSelectedEntity()
    {
        if (_currentPlacementMode == PlacementMode.PICK)
        {
            // PICK entities are placed under the finger on the first input.
            _setPositionOnFirstInput = true;
        }

        _oldEntityLocation = _selectedEntity.transform.position;
        if (_selectedEntityRotationScript != null)
        {
            _oldRotationState = _selectedEntityRotationScript.State;
        }
        else
        {
            // Entities without a rotation script record Identity so that restoring is still well
            // defined.
            _oldRotationState = BuildingRotation.OrientationState.Identity;
        }

        if (_selectedEntityObstruction != null)
        {
            _selectedEntity.transform.position = _selectedEntityObstruction.GetSnappedPositionForPosition(_selectedEntity.transform.position);
        }
        transform.localPosition = _selectedEntity.transform.localPosition;
        _selectedEntity.transform.parent = _selectedEntityContainer.transform;
        if(_placementHudFollowTarget != null)
        {
            _placementHudFollowTarget.Target = transform;
        }
        // With zero delay the coroutine never yields, so the MeshMergeObjects are disabled within
        // this call.
        StartCoroutine(DelayedMeshMergeObjectSetEnabled(0.0f, false, _selectedEntity));
    }
    #endregion Controller Methods

    #region Handle Pick
    /// <summary>
    /// Returns whether the gesture was handled. Input is rejected while the confirm animation plays
    /// or when the subclass refuses it. Tap and hold go to HandleTap, single-finger drags to
    /// HandleDrag, and finger-down only gives squish feedback. A finger-up with no HUD deselects
    /// and rejects the gesture.
    /// </summary>
    public
    bool
    HandleGesture(SVGestureEvent gesture)
    {
        if (_placingAnimationPlaying || ShouldRecieveGestures() == false)
        {
            return false;
        }
        
        bool handled = false;

        if (gesture is SVFingerUpEvent)
        {
            if(_entityHUD != null)
            {
                HandleFingerUp();
            }
            else
            {
                Debug.LogError("PlacementControllerBase: Entity Hud is null?");
                DeselectEntity();
                return false;
            }
        }
       
        // Tap and hold share HandleTap, which tells them apart only when nothing interactable was
        // hit.
        if (gesture is SVTapEvent || gesture is SVHoldEvent)
        {
            handled = HandleTap(gesture);
        }
        else if (gesture is SVDragEvent && _allowDragging)
        {            
            // First input in PICK mode: the entity is snapped under the last UI event position
            // before the drag is processed.
            if (_setPositionOnFirstInput)
            {
                var x = UICamera.lastEventPosition.x;
                var y = UICamera.lastEventPosition.y;
                Vector3 touchPosition = SVTouchManager.GroundPositionFromScreenAndColliders(new Vector3(x, y), Heightmap.Current.GroundColliders);
                MoveToNewPosition(touchPosition);
                _setPositionOnFirstInput = false;
            }
            // A second touch ends an active drag as if it had finished: squish, HandleDragEnd,
            // END_DRAG and edge scrolling stopped. handled stays false.
            if (Input.touchCount < 2)
            {
                handled = HandleDrag(gesture as SVDragEvent);
            }
            else
            {
                if (_dragging && _selectedEntity != null)
                {
                    _dragging = false;

                    if (_selectedEntityVertAnimator != null)
                    {
                        _selectedEntityVertAnimator.PlayAnimation(VertexAnimationConstants.Instance.SquishAnimationData, true);
                    }
                    HandleDragEnd();
                    RaisePlacementDragEvent(DRAG_EVENT_PHASE.END_DRAG);
                    CancelEdgeScrolling();
                }
            }
        }
        else if (gesture is SVFingerDownEvent)
        {
            // Finger-down applies the same first-input repositioning as a drag.
            if (_setPositionOnFirstInput)
            {
                var x = UICamera.lastEventPosition.x;
                var y = UICamera.lastEventPosition.y;
                Vector3 touchPosition = SVTouchManager.GroundPositionFromScreenAndColliders(new Vector3(x, y), Heightmap.Current.GroundColliders);
                MoveToNewPosition(touchPosition);
                _setPositionOnFirstInput = false;
            }
            if (_selectedEntity != null)
            {
                // Clicked on, but not dragging

                Ray ray = Camera.main.ScreenPointToRay(gesture.Position);

                RaycastHit hit;
                // Squish plays only when the press hits the enlarged drag collider; the gesture is
                // still reported as unhandled.
                if (_resizedDragCollider != null && _resizedDragCollider.Raycast(ray, out hit, float.PositiveInfinity))
                {
                    if (_selectedEntityVertAnimator != null)
                    {
                        _selectedEntityVertAnimator.PlayAnimation(VertexAnimationConstants.Instance.SquishAnimationData, true);
                    }
                }
            }
        }
        return handled;
    }
    
    /// <summary>
    /// Returns true for every drag update while the entity is being dragged and false otherwise.
    /// The grab test uses position minus delta, which is where the finger was before this movement,
    /// so a fast first movement still grabs the entity it started on.
    /// </summary>
    private
    bool
    HandleDrag(SVDragEvent gesture)
    {
        if (_placingAnimationPlaying)
        {
            return false;
        }

        Vector2 gesturePosition = gesture.Position;
        Vector2 gestureDelta    = gesture.Delta;

        if (!_dragging && IsDraggingSelectedEntities(gesturePosition, gestureDelta))
        {
            _dragging = true;
            // Example: the entity projects to (500,300) and the finger is at (480,320), so the
            // offset is (20,-20); a later finger at (600,400) moves the entity to the ground under
            // (620,380).
            _touchOffset = Camera.main.WorldToScreenPoint(_selectedEntity.transform.position) - (Vector3)(gesture.Position);
            if (_selectedEntityVertAnimator != null)
            {
                _selectedEntityVertAnimator.PlayAnimation(VertexAnimationConstants.Instance.SquishAnimationData, true);
            }

            RaisePlacementDragEvent(DRAG_EVENT_PHASE.START_DRAG);
        }

        if (_dragging)
        {
            // MoveToNewPosition only acts when the snapped cell changes, so many updates inside
            // one cell cost nothing.
            Vector3 newLocalPosition = SVTouchManager.GroundPositionFromScreenAndColliders(gesturePosition + _touchOffset, Heightmap.Current.GroundColliders);                        
            MoveToNewPosition(newLocalPosition);

            // End phase: drop the grab, squish, let the subclass react, report END_DRAG and stop
            // camera scrolling.
            if (gesture.Phase == GesturePhase.End)
            {
                _dragging = false;
                if (_selectedEntityVertAnimator != null)
                {
                    _selectedEntityVertAnimator.PlayAnimation(VertexAnimationConstants.Instance.SquishAnimationData, true);
                }
                HandleDragEnd();
                RaisePlacementDragEvent(DRAG_EVENT_PHASE.END_DRAG);
                CancelEdgeScrolling();
            }
            else
            {
                RaisePlacementDragEvent(DRAG_EVENT_PHASE.DRAGGING);
                // Order: the DRAGGING event, then edge scrolling, then the subclass hook.
                HandleEdgeScrolling(gesture);
                HandleDragging();
            }
            return true;
        }     

        return false;
    }

    /// <summary>
    /// Sets camera scroll velocity from how deep the finger is in the edge band: zero inside the
    /// screen, negative toward the left or bottom, positive toward the right or top, scaled by
    /// _scrollEdgeSpeed. Example: 1920x1080, band 129, speed 10: x = 0 gives (0-129)/129*10 = -10,
    /// x = 64.5 gives -5, x = 1920 gives (1920-1791)/129*10 = +10.
    /// </summary>
    private
    void
    HandleEdgeScrolling(SVDragEvent gesture)
    {
        CityPlacementCameraMode placementCameraMode = Camera.main.GetComponent<CityPlacementCameraMode>();
        if(placementCameraMode == null)
        {
            return;
        }

        float smallestDimension = (Screen.width >= Screen.height) ? Screen.height : Screen.width;
        float edgeCutoff = Mathf.Floor(smallestDimension * _scrollEdgeSize);

        Vector3 screenPosition = gesture.Position;
        // Clamping keeps each component within plus or minus _scrollEdgeSpeed even when the finger
        // leaves the screen.
        screenPosition.x = Mathf.Clamp(screenPosition.x, 0, Screen.width);
        screenPosition.y = Mathf.Clamp(screenPosition.y, 0, Screen.height);

        Vector3 newVelocity = Vector3.zero;
        if(screenPosition.x < edgeCutoff)
        {
            newVelocity.x = ((screenPosition.x - edgeCutoff) / edgeCutoff) * _scrollEdgeSpeed;
        }
        else if(screenPosition.x > (Screen.width - edgeCutoff))
        {
            newVelocity.x = ((screenPosition.x - (Screen.width - edgeCutoff)) / edgeCutoff) * _scrollEdgeSpeed;
        }
        if(screenPosition.y < edgeCutoff)
        {
            newVelocity.y = ((screenPosition.y - edgeCutoff) / edgeCutoff) * _scrollEdgeSpeed;
        }
        else if(screenPosition.y > (Screen.height - edgeCutoff))
        {
            newVelocity.y = ((screenPosition.y - (Screen.height - edgeCutoff)) / edgeCutoff) * _scrollEdgeSpeed;
        }

        placementCameraMode.SetScrollVelocity(newVelocity);
    }

    /// <summary>
    /// Stops any edge scroll; called wherever a drag ends.
    /// </summary>
    private
    void
    CancelEdgeScrolling()
    {
        CityPlacementCameraMode placementCameraMode = Camera.main.GetComponent<CityPlacementCameraMode>();
        if(placementCameraMode == null)
        {
            return;
        }
        placementCameraMode.SetScrollVelocity(Vector3.zero);
    }

    /// <summary>
    /// Without a filter, the closest hit on the movable mask is resolved to its HoldToEdit entity.
    /// With a filter, all hits are checked for an exact data-type match, and if none matches, the
    /// first array element is used as a different-kind tap. If nothing interactable results, a tap
    /// goes to HandleTapOnGameBoard and a hold to HandleHoldOnGameBoard.
    /// </summary>
    private
    bool
    HandleTap(SVGestureEvent gesture)
    {
        bool handled = false;

        var gesturePosition = gesture.Position;
        Ray ray = Camera.main.ScreenPointToRay(gesturePosition);

        bool hitSomething = false;

        if(_pickTypeFilter == null)
        {
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, Mathf.Infinity, _movableMask))
            {
                // A hit on a collider that resolves to no interactable entity (locked expansion or
                // no HoldToEdit) counts as a board tap.
                GameObject entity = GetInteractableEntityFromCollider(hit.collider);
                if (entity != null)
                {
                    handled = HandleTapOnEntity(entity, gesture.Position);
                    hitSomething = true;
                }
                entity = null;
            }
        }
        else
        {
            RaycastHit[] hits = Physics.RaycastAll(ray, Mathf.Infinity, _movableMask);
            if(hits.Length > 0)
            {
                for(int i = 0; i < hits.Length; i++)
                {
                    var hit = hits[i];
                    GameObject entity = GetInteractableEntityFromCollider(hit.collider);
                    if(entity != null)
                    {
                        SVDataScript script = entity.GetComponent<SVDataScript>();
                        // Exact type comparison: data of a derived type does not match the filter.
                        if(script != null && script.Data != null && script.Data.GetType() == _pickTypeFilter)
                        {
                            handled = HandleTapOnEntity(entity, gesture.Position);
                            hitSomething = true;
                            break;
                        }  
                        script = null;                      
                    }
                    entity = null;
                }        
                // Fallback: the first element of the hit array qualifies if it has data or is
                // under construction. Because && binds tighter than ||, a construction sequence
                // alone qualifies, and the handler may then receive a null script.
                if(!hitSomething)
                {
                    GameObject entity = GetInteractableEntityFromCollider(hits[0].collider);
                    if (entity != null)
                    {
                        SVDataScript script = entity.GetComponent<SVDataScript>();
                        ConstructionStageSequence stageSequence = entity.GetComponent<ConstructionStageSequence>();
                        if (script != null && script.Data != null || stageSequence != null)
                        {
                            handled = HandleTapOnDifferentKindEntity(entity, script, gesture.Position);
                            hitSomething = true;
                        }
                        script = null;
                    }
                    entity = null;
                }
            }
        }
        if(!hitSomething)
        {
            if(gesture is SVTapEvent)
            {               
                handled = HandleTapOnGameBoard(gesture.Position);
            }
            else if(gesture is SVHoldEvent)
            {
                handled = HandleHoldOnGameBoard(gesture.Position);
            }
        }
        return handled;
    }

    /// <summary>
    /// Returns null when the land expansion at the collider's position is locked. Otherwise it
    /// returns the collider's own object if that has HoldToEdit, else the nearest ancestor with
    /// HoldToEdit, else null.
    /// </summary>
    private
    GameObject
    GetInteractableEntityFromCollider(Collider colliderObject)
    {
        GameObject gameObject = null;
        GameObject colliderGameObject = colliderObject.gameObject;
        if (LandExpansionManager.Instance.IsExpansionUnlockedAt(colliderGameObject.transform.position))
        {
            if (colliderGameObject.GetComponent<HoldToEdit>() != null)
            {
                gameObject = colliderGameObject;
            }
            else
            {
                GameObject parentIterator = colliderGameObject;
                while (parentIterator.transform.parent != null)
                {
                    parentIterator = parentIterator.transform.parent.gameObject;
                    if (parentIterator.GetComponent<HoldToEdit>() != null)
                    {
                        gameObject = parentIterator;
                        break;
                    }
                }
            }

        }
        return gameObject;
    }

    /// <summary>
    /// True when the ray through the finger's previous position hits the drag collider or any
    /// cached root collider of the selection. Null entries are skipped, and a null collider array
    /// is logged and treated as a miss.
    /// </summary>
    private
    bool
    IsDraggingSelectedEntities(Vector2 gesturePosition, Vector2 gestureDelta)
    {
        if (_selectedEntity == null)
        {
            return false;
        }

        Ray ray = Camera.main.ScreenPointToRay(gesturePosition - gestureDelta);

        RaycastHit hit;
        if (_resizedDragCollider != null && _resizedDragCollider.Raycast(ray, out hit, Mathf.Infinity) )
        {
            return true;
        }

        if (_collidersOnSelectedEntity == null)
        {
            Debug.LogError("No colliders on selected entity");
            return false;
        }

        for (int i = 0; i < _collidersOnSelectedEntity.Length; i++)
        {
            Collider c = _collidersOnSelectedEntity[i];
            if (c != null && c.Raycast(ray, out hit, Mathf.Infinity) )
            {
                return true;
            }
        }

        return false;
    }

    protected virtual void HandleFingerUp()
    {
    }

    protected virtual void HandleDragging()
    {
    }
    #endregion Handle Pick

    /// <summary>
    /// Builds the HUD only once while _entityHUD is null, so repeated calls are harmless. It
    /// registers this controller as the HUD's delegate, enables cancel, and finds the follow target
    /// on the root first, then in its children.
    /// </summary>
    protected void CreatePlacementHUD()
    {
        if(_entityHUD == null)
        {
            _entityHUD = SVUIManager.Instance.CreateUIElement(_placementHudPrefab);
            PlacementHUD placementHudComp = _entityHUD.GetComponent<PlacementHUD>();
            placementHudComp.Delegate = this;
            placementHudComp.EnableButton(placementHudComp.CancelButton, true, true);
            _entityPlacementHudComp = placementHudComp;
            _placementHudFollowTarget = _entityHUD.GetComponent<SVUIFollowTarget>();
            if(_placementHudFollowTarget == null)
            {
                _placementHudFollowTarget = _entityHUD.GetComponentInChildren<SVUIFollowTarget>();
            }
        }
    }

    #region UI Methods
    /// <summary>
    /// Rotate and storage buttons follow CanRotate and CanStore, which are both false in this
    /// class; a disabled storage button is also hidden.
    /// </summary>
    private void UpdatePlacementHUD()
    {
        CreatePlacementHUD();
        bool rotateEnabled = CanRotate();
        _entityPlacementHudComp.EnableButton(_entityPlacementHudComp.RotateButton, rotateEnabled, true);
        bool storageEnabled = CanStore();
        _entityPlacementHudComp.EnableButton(_entityPlacementHudComp.StorageButton, storageEnabled, true);
        _entityPlacementHudComp.ShowButton(_entityPlacementHudComp.StorageButton, storageEnabled);
        SetupBuildingHeadingUI();
    }

    /// <summary>
    /// The heading is hidden for decoration and storage data. Area-of-effect UI is set up only when
    /// the data implements IProtoAreaOfEffect with a type other than NONE and an obstruction
    /// exists; with no data script, the AOE UI is left as it was.
    /// </summary>
    protected virtual
    void
    SetupBuildingHeadingUI()
    {
        bool hideHeading = _selectedEntityDataScript != null && (_selectedEntityDataScript.Data is ProtoDecoration || _selectedEntityDataScript.Data is ProtoStorage);
        if (_selectedEntityDataScript != null)
        {
            IProtoAreaOfEffect protoAoe = _selectedEntityDataScript.Data as IProtoAreaOfEffect;
            if (protoAoe != null && _selectedEntityObstruction != null && protoAoe.areaOfEffect != null && protoAoe.areaOfEffect.aoeType != AreaOfEffectType.NONE)
            {
                SetupAreaOfEffectSourceUI(protoAoe, _selectedEntityObstruction);
            }
            else
            {
                HideAreaOfEffectSourceUI();
            }
        }
        _entityPlacementHudComp.BuildingHeadingInstance.gameObject.SetActive(!hideHeading);
    }

    private
    void
    SetupAreaOfEffectSourceUI(IProtoAreaOfEffect protoAoe, SVObstruction obstruction)
    {
        _entityPlacementHudComp.BuildingHeadingInstance.ItemAOE.SetAOESourceController(protoAoe, obstruction);
    }

    private
    void
    HideAreaOfEffectSourceUI()
    {
        _entityPlacementHudComp.BuildingHeadingInstance.ItemAOE.RemoveAOESourceController();
    }

    /// <summary>
    /// Stores the target in the main footprint, where IsOnForcedPosition reads it. A null target
    /// only clears it. With autoMove the entity snaps to the target, and if it ends on the target,
    /// an arrow points at the confirm button.
    /// </summary>
    public
    virtual
    void
    SetForcedPlacementPosition(Vector3? forcedPosition, bool autoMove)
    {
        _footprintObject.forcedPlacementPosition = forcedPosition;

        if (forcedPosition != null)
        {
            if (autoMove)
            {
                MoveToNewPosition(forcedPosition.Value);              
            }
            UpdateUI();

            bool onForcedPosition = IsOnForcedPosition();
            if (onForcedPosition == true)
            {
                BouncyArrow.AttachArrow(_entityPlacementHudComp.ConfirmButton.gameObject, BouncyArrow.ArrowDirection.Down, 0f);
            }
        }
    }

    /// <summary>
    /// The rotation component is read from the obstruction's object, which is the owner. Without
    /// one, nothing happens.
    /// </summary>
    public void SetForcedPlacementRotation(BuildingRotation.OrientationState state)
    {
        if(_selectedEntityObstruction == null)
        {
            return;
        }
        BuildingRotation rotation = _selectedEntityObstruction.GetComponent<BuildingRotation>();
        if(rotation == null)
        {
            return;
        }
        rotation.SetState(state);
    }

    /// <summary>
    /// Three-way HUD lock. true: only rotate, plus confirm when on the forced spot, stay enabled,
    /// and the confirm button is returned. false: confirm and rotate are disabled, cancel, storage
    /// and sell are enabled, and the sell button is returned. null: every button is enabled and
    /// null is returned.
    /// </summary>
    public
    virtual
    GameObject
    SetForcedPlacementDone(bool? confirm)
    {
        GameObject returnObject = null;
        if (confirm != null)
        {
            if (confirm.Value)
            {
                bool onForcedPosition = IsOnForcedPosition();
                _entityPlacementHudComp.EnableButton(_entityPlacementHudComp.ConfirmButton, onForcedPosition, false);
                _entityPlacementHudComp.EnableButton(_entityPlacementHudComp.CancelButton, false, false);
                _entityPlacementHudComp.EnableButton(_entityPlacementHudComp.StorageButton, false, false);
                _entityPlacementHudComp.EnableButton(_entityPlacementHudComp.SellButton, false, false);
                _entityPlacementHudComp.EnableButton(_entityPlacementHudComp.RotateButton, true, false);

                returnObject = _entityPlacementHudComp.ConfirmButton.gameObject;
            }
            else
            {
                _entityPlacementHudComp.EnableButton(_entityPlacementHudComp.ConfirmButton, false, false);
                _entityPlacementHudComp.EnableButton(_entityPlacementHudComp.CancelButton, true, false);
                _entityPlacementHudComp.EnableButton(_entityPlacementHudComp.StorageButton, true, false);
                _entityPlacementHudComp.EnableButton(_entityPlacementHudComp.SellButton, true, false);
                _entityPlacementHudComp.EnableButton(_entityPlacementHudComp.RotateButton, false, false);
                
                returnObject = _entityPlacementHudComp.SellButton.gameObject;
            }
        }
        else
        {
            _entityPlacementHudComp.EnableButton(_entityPlacementHudComp.ConfirmButton, true, false);
            _entityPlacementHudComp.EnableButton(_entityPlacementHudComp.CancelButton, true, false);
            _entityPlacementHudComp.EnableButton(_entityPlacementHudComp.StorageButton, true, false);
            _entityPlacementHudComp.EnableButton(_entityPlacementHudComp.SellButton, true, false);
            _entityPlacementHudComp.EnableButton(_entityPlacementHudComp.RotateButton, true, false);
        }
        return returnObject;
    }

    /// <summary>
    /// True when no forced position is set. Otherwise it compares the controller's local position
    /// with the target snapped by the selected obstruction.
    /// </summary>
    private
    bool
    IsOnForcedPosition()
    {
        bool onForcedPosition = true;
        if (_footprintObject.forcedPlacementPosition != null)
        {
            Vector3 adjustedPosition = _selectedEntityObstruction.GetSnappedPositionForPosition(_footprintObject.forcedPlacementPosition.Value);
            onForcedPosition = (transform.localPosition == adjustedPosition);
        }

        return onForcedPosition;
    }

    /// <summary>
    /// Snaps newPosition through the obstruction and does nothing without one or when the snapped
    /// cell equals the current one. Otherwise it moves this controller (carrying the entity through
    /// the container), moves the owner as well when it is a different object, plays the move sound,
    /// tells the subclass the previous position and refreshes the footprints.
    /// </summary>
    protected
    void
    MoveToNewPosition(Vector3 newPosition)
    {
        if (_selectedEntityObstruction != null)
        {
            Vector3 snappedPosition = _selectedEntityObstruction.GetSnappedPositionForPosition(newPosition);
            if (snappedPosition != transform.localPosition)
            {
                Vector3 oldPosition = transform.localPosition;
                transform.localPosition = snappedPosition;
                
                if(_selectedEntityOwner != _selectedEntity)
                {
                    _selectedEntityOwner.transform.localPosition = snappedPosition;
                }
                SVSoundManager.Instance.PlaySoundEvent(draggingSoundId, null, 0f);
                HandleDragIntoNewCell(oldPosition);
                UpdateUI();
            }
        }

    }

    /// <summary>
    /// Hooks for subclasses: ShouldRecieveGestures gates HandleGesture; HandleDragIntoNewCell runs
    /// once per cell change; the tap and hold handlers return whether they handled the gesture.
    /// </summary>
    abstract protected bool ShouldRecieveGestures();
    abstract protected void HandleDragIntoNewCell(Vector3 oldPosition);
    abstract protected void HandleDragEnd();
    abstract protected bool HandleTapOnGameBoard(Vector3 gesturePosition);
    abstract protected bool HandleTapOnEntity(GameObject entity, Vector3 gesturePosition);
    abstract protected bool HandleTapOnDifferentKindEntity(GameObject entity, SVDataScript dataScript, Vector3 gesturePosition);
    abstract protected bool HandleHoldOnGameBoard(Vector3 gesturePosition);

    protected void RaisePlacementDragEvent(DRAG_EVENT_PHASE dragPhase)
    {
        if (PlacementDragEvent != null)
        {
            PlacementDragEvent(dragPhase, _selectedEntity, this);
        }
    }

    /// <summary>
    /// With a selection and obstruction, places all footprints at the current cell using the
    /// obstruction's current size (the grid 6 larger per axis) and enables confirm only when the
    /// main footprint is clear. Otherwise it deactivates the footprints; SelectEntity is what turns
    /// them on again.
    /// </summary>
    protected
    virtual
    void
    UpdateUI()
    {

        if (_selectedEntity != null && _selectedEntityObstruction != null)
        {
            if (_footprintObject != null)
            {
                _footprintObject.UpdateFootprint(transform.localPosition, _selectedEntityObstruction.currentSizeX, _selectedEntityObstruction.currentSizeZ);
                EnableConfirmButton(!_footprintObject.IsObstructed);
            }

            if (_obsFootprintObject != null)
            {
                _obsFootprintObject.UpdateFootprint(transform.localPosition, _selectedEntityObstruction.currentSizeX, _selectedEntityObstruction.currentSizeZ);
            }

            if (_gridFootprintObject != null)
            {
                _gridFootprintObject.UpdateFootprint(transform.localPosition, _selectedEntityObstruction.currentSizeX + 6, _selectedEntityObstruction.currentSizeZ + 6);
            }
        }
        else
        {
            if (_footprintObject != null)
            {
                _footprintObject.gameObject.SetActive(false);
            }
            if (_obsFootprintObject != null)
            {
                _obsFootprintObject.gameObject.SetActive(false);
            }
            if (_gridFootprintObject != null)
            {
                _gridFootprintObject.gameObject.SetActive(false);
            }
        }
    }    
    #endregion UI Methods

    #region IPlacementController    
    /// <summary>
    /// With a forced position set, attaches the arrow when the entity is on the spot. It removes
    /// the arrow only if the arrow points at the confirm button, so arrows aimed elsewhere stay.
    /// </summary>
    public void EnableConfirmButton(bool enabled)
    {
        _entityPlacementHudComp.EnableButton(_entityPlacementHudComp.ConfirmButton, enabled, true);
        if (_footprintObject.forcedPlacementPosition != null)
        {
            bool onForcedPosition = IsOnForcedPosition();
            if (onForcedPosition == true)
            {
                BouncyArrow.AttachArrow(_entityPlacementHudComp.ConfirmButton.gameObject, BouncyArrow.ArrowDirection.Down, 0f);
            }
            else if (BouncyArrow.CurrentArrow.Target == _entityPlacementHudComp.ConfirmButton.gameObject)
            {
                BouncyArrow.RemoveArrow();
            }
        }

    }
    
    /// <summary>
    /// Exit runs only when CanExitPlacementMode allows it; otherwise the call has no effect.
    /// </summary>
    public virtual void PlacementDone(bool confirm)
    {        
        if(CanExitPlacementMode(confirm))
        {
            StartExitPlacementMode(confirm);
        }
    }

    public
    virtual
    bool
    CanExitPlacementMode(bool confirm)
    {
        return ShouldPlacementEnd == null || ShouldPlacementEnd(_selectedEntity, confirm);
    }

    /// <summary>
    /// Destroys the HUD and follow target, clears the forced position and restores the default
    /// camera. Outside PICK mode, a cancel or an obstructed spot undoes the move, and if even the
    /// original spot is obstructed, the entity is destroyed. A surviving entity is committed
    /// through SVEntitiesManager and then either finishes the pick or deselects with a locking
    /// squish.
    /// </summary>
    private
    void
    StartExitPlacementMode(bool confirm)
    {
        if(_placementHudFollowTarget != null)
        {
            // Destroy entity follow target since the game object will be calling the destroy isntruction on itself
            Destroy(_placementHudFollowTarget.gameObject);
            _placementHudFollowTarget = null;
        }
        if (_footprintObject != null)
        {
            _footprintObject.forcedPlacementPosition = null;
        }
        
        Destroy(_entityHUD);
        _entityHUD = null;
        
        CityCameraController cityCamController = Camera.main.GetComponent<CityCameraController>();
        if (cityCamController != null)
        {
            cityCamController.SetCameraMode(cityCamController.GetComponent<CityDefaultCameraMode>(), false);
        }
        // && binds tighter than ||: either the user cancelled, or a footprint exists and is
        // obstructed.
        if (confirm == false || _footprintObject != null && _footprintObject.IsObstructed == true)
        {
            if (_currentPlacementMode != PlacementMode.PICK)
            {
                UndoMovement();
                
                // Checked after UndoMovement has refreshed the footprint, so true means the
                // original spot is blocked as well.
                if (_footprintObject.IsObstructed)
                {
                    GameObject entityToDestroy = _selectedEntity;
                    SVObstruction obstructionToRemove = _selectedEntityObstruction;
                    // DeselectEntity adds the obstruction back; it is then removed again so the
                    // destroyed entity leaves no occupied cells.
                    DeselectEntity();
                    if (obstructionToRemove != null)
                    {
                        obstructionToRemove.Remove();
                    }
                    Destroy(entityToDestroy);
                    _selectedEntity = null;
                    UpdateUI();
                }
            }
        }
        if (_selectedEntity != null)
        {
            GameObject entityToMove = _selectedEntity;
            // Stored before any DeselectEntity so the PlacementDone notification carries this
            // exit's confirm value.
            _placementConfirmed = confirm;
            InventoryHelper.AddProgress(1);
            SVEntitiesManager.Instance.MoveEntity(entityToMove);
            if (_currentPlacementMode == PlacementMode.PICK)
            {
                OnMarketSelectionComplete();
            }
            else
            {
                // The animator is kept in a local before DeselectEntity. The squish is played with
                // blockOtherAnimations set.
                VertexAnimator localSelectedEntityVertAnimator = _selectedEntityVertAnimator;
                DeselectEntity();
                if (localSelectedEntityVertAnimator != null)
                {
                    VertexAnimationDataParams vadp = new VertexAnimationDataParams();
                    vadp.blockOtherAnimations = true;
                    if (localSelectedEntityVertAnimator.PlayAnimation(VertexAnimationConstants.Instance.SquishAnimationData, vadp, true))
                    {
                        // Input stays locked until the squish finishes. Removing the handler
                        // before adding it keeps it registered only once.
                        _placingAnimationPlaying = true;
                        _selectedEntityVertAnimator.AnimationFinished -= ConfirmAnimateComplete;
                        _selectedEntityVertAnimator.AnimationFinished += ConfirmAnimateComplete;
                    }
                }
                
                ExitPlacementMode();
            }

            SVEngineNotifications.RaisePlacementDoneStarted(gameObject, _placementConfirmed);
        }
        else
        {
            ExitPlacementMode();
        }

        // The exit sound plays only in EDIT mode.
        if(_currentPlacementMode == PlacementMode.EDIT)
        {
            SVSoundManager.Instance.PlaySoundEvent(exitPlacementSoundId, null, 0f);
        }
    }

    /// <summary>
    /// Reacts only to the end of a DROP animation, then finishes the pick and unsubscribes itself.
    /// </summary>
    private void MarketConfirmAnimateComplete(VertexAnimator animator, VertexAnimationName animationType)
    {
        if(VertexAnimationName.DROP == animationType)
        {
            OnMarketSelectionComplete();
            _selectedEntityVertAnimator.AnimationFinished -= MarketConfirmAnimateComplete;
        }
    }

    /// <summary>
    /// Ends the input lock only when a SQUISH finishes. It re-enables the merged meshes of every
    /// entity in the history and unsubscribes; other animation endings are ignored.
    /// </summary>
    private
    void
    ConfirmAnimateComplete(VertexAnimator animator, VertexAnimationName animationType)
    {
        if(VertexAnimationName.SQUISH == animationType)
        {
            _placingAnimationPlaying = false;
            ReenableMeshMergeObjects();
            if (_selectedEntityVertAnimator != null)
            {
                _selectedEntityVertAnimator.AnimationFinished -= ConfirmAnimateComplete;
            }
        }
    }

    /// <summary>
    /// Merged meshes are re-enabled only after a confirmed pick; otherwise the history list is
    /// kept.
    /// </summary>
    private void OnMarketSelectionComplete()
    {
        DeselectEntity();
        _placingAnimationPlaying = false;
        if(_placementConfirmed == true)
        {
            ReenableMeshMergeObjects();
        }
    }

    /// <summary>
    /// Unity's overloaded != treats a destroyed controller as null, so a destroyed controller skips
    /// starting coroutines. Each entry gets a zero-delay coroutine, which finishes at once, and a
    /// destroyed entity makes its coroutine exit early. The list is then cleared.
    /// </summary>
    private
    void
    ReenableMeshMergeObjects()
    {
        if(this != null && _historySelectedEntities != null)
        {
            foreach(GameObject go in _historySelectedEntities)
            {
                StartCoroutine(DelayedMeshMergeObjectSetEnabled(0f, true, go));
            }
            _historySelectedEntities.Clear();
        }
    }

    /// <summary>
    /// Resets the HUD to all buttons enabled, clears the forced position without moving, and
    /// re-enables cancel, storage, board taps and selecting other entities before the subclass hook
    /// runs.
    /// </summary>
    protected void ExitPlacementMode()
    {
        SetForcedPlacementDone(null);
        SetForcedPlacementPosition(null, true);

        SetCancelEnabled(true);
        SetStorageEnabled(true);
        SetTapOnGameboardEnabled(true);
        SetSelectOtherEntityEnabled(true);

        OnExitPlacementMode();
    }

    abstract protected void OnExitPlacementMode();

    public
    virtual
    bool
    CanRotate()
    {
        return false;
    }

    /// <summary>
    /// Works only with a rotation script that can mirror or rotate by 90 degrees. After cycling the
    /// state, MoveToNewPosition re-snaps the current position so a changed footprint lands on valid
    /// cells. The final UpdateUI refreshes the footprints even when the snapped cell did not
    /// change.
    /// </summary>
    public void Rotate()
    {
        if (_selectedEntityRotationScript == null || (!_selectedEntityRotationScript.CanBeMirrored && !_selectedEntityRotationScript.CanBeRotatedBy90DegreeIncrements))
        {
            return;
        }

        SVSoundManager.Instance.PlaySoundEvent("sndBuildingRotate", _selectedEntity, 0f);
        _selectedEntityRotationScript.CycleState();
        MoveToNewPosition(transform.localPosition);
        SVEngineNotifications.RaisePlacementRotated(_selectedEntityOwner);
        UpdateUI();
    }

    public abstract void Delete();

    public virtual void ShowHelp()
    {
               
    }

    public
    virtual
    bool
    CanStore()
    {
        return false;
    }

    public virtual void Store()
    {
        
    }

    public
    virtual
    void
    UndoMovement()
    {
        // Rotation is restored first, so the old location is snapped with the original
        // orientation's footprint.
        if (_selectedEntityRotationScript != null)
        {
            _selectedEntityRotationScript.SetState(_oldRotationState);
        }
        MoveToNewPosition(_oldEntityLocation);
        UpdateUI();
    }

    public
    virtual
    void
    OnDeleteRelease()
    {

    }

    public virtual void SelectRow()
    {
    }

    public virtual void SetCancelEnabled(bool cancelEnabled)
    {
    }

    public virtual void SetRotateEnabled(bool rotateEnabled)
    {
    }

    public virtual void SetStorageEnabled(bool storeEnabled)
    {
    }

    public virtual void SetTapOnGameboardEnabled(bool tapToExitEnabled)
    {
        _tapOnGameboardEnabled = tapToExitEnabled;
    }

    public virtual void SetSelectOtherEntityEnabled(bool selectOtherEntityEnabled)
    {
        _selectOtherEntityEnabled = selectOtherEntityEnabled;
    }

    public virtual void SetHoldOnGameboardEnabled(bool holdOnGameboardEnabled)
    {
        _holdOnGameboardEnabled = holdOnGameboardEnabled;
    }
    #endregion IPlacementController
    
    /// <summary>
    /// Collects the MeshMergeObjects, including inactive ones, before any wait, and exits if go is
    /// null. A delay of zero means it never yields, so the change happens inside StartCoroutine.
    /// </summary>
    protected IEnumerator DelayedMeshMergeObjectSetEnabled(float delay, bool shouldEnable, GameObject go)
    {
        if(go == null)
        {
            yield break;
        }
        MeshMergeObject[] meshMergeObjects = go.GetComponentsInChildren<MeshMergeObject>(true);
        if(delay > 0.0f)
        {
            yield return new WaitForSeconds(delay);
        }
        SVComponentUtil.SetComponentsEnabled(meshMergeObjects, shouldEnable);
    }

    /// <summary>
    /// Null removes the filter and restores nearest-hit picking in HandleTap.
    /// </summary>
    public void SetPickFilterType(Type newType)
    {
        _pickTypeFilter = newType;
    }
    
    protected GameObject CreateDefaultRoadAtGesturePosition(Vector3 gesturePosition)
    {
        return CreateEntityAtGesturePosition(_defaultRoadPrefab, gesturePosition);
    }

    /// <summary>
    /// Snaps the ground point under the gesture to a 1x1 cell and returns null if the prefab is
    /// null or that cell is obstructed.
    /// </summary>
    protected GameObject CreateEntityAtGesturePosition(GameObject newEntityPrefab, Vector3 gesturePosition)
    {
        GameObject newObject = null;
        if (newEntityPrefab != null)
        {            
            Vector3 groundPosition = SVTouchManager.GroundPositionFromScreenAndColliders(gesturePosition, Heightmap.Current.GroundColliders);    
            groundPosition = SVObstruction.GetSnappedPositionForPositionAndSize(groundPosition, 1, 1, true);
            if(SVObstructionManager.Instance.IsObstructed(groundPosition) == false)
            {
                newObject = CreateEntityAtWorldPosition(newEntityPrefab, groundPosition);
            }
        }
        return newObject;
    }

    protected GameObject CreateEntityAtWorldPosition(GameObject newEntityPrefab, Vector3 worldPosition)
    {
        GameObject newObject = null;
        if (newEntityPrefab != null)
        {       
            // The instance is placed with identity rotation, and only its root is moved to the
            // Entities layer, which makes it a target for the tap raycasts in HandleTap.
            newObject = Instantiate(newEntityPrefab, worldPosition, Quaternion.identity) as GameObject;
            newObject.layer = LayerMask.NameToLayer("Entities");
        }
        return newObject;
    }

    /// <summary>
    /// Reselects the finished constructable building. SelectEntity deselects the current entity,
    /// which already unsubscribes this stage; the second removal is then a harmless no-op for a C#
    /// event.
    /// </summary>
    private
    void
    HandleSelectedEntityFinishedConstruction(string eventName, ConstructionStage stage)
    {
        SelectEntity(stage.constructableBuilding.gameObject, false);
        stage.ConstructionStageEvent -= HandleSelectedEntityFinishedConstruction;
    }

    #region Private Members
    private const int   GRID_FOOTPRINT_RANGE = 6;
    /// <summary>
    /// Sound ids for entering placement, each cell change in MoveToNewPosition, and exiting from
    /// EDIT mode.
    /// </summary>
    private const string enterPlacementSoundId = "sndTap";
    private const string draggingSoundId = "sndUIMove";
    private const string exitPlacementSoundId = "sndBuildingBoxBounce";
    private const string ENTITIES_LAYER_NAME = "Entities";
    #endregion Private Members
}
