/*
 * Spawns the order board model with nine panel slots and a van child, and keeps each panel's
 * visual state in step with the active normal city projects reported by CityProjectsManager,
 * refreshing on many static project, resource and visit-mode events. Completed projects wait in a
 * queue filled by AddCompletedProject. A tap on the board collects them one per tap, or opens
 * JobBoardDialog when the queue is empty. StartCollectionFlow spawns a vehicle that drives to the
 * project entry street and shows the van again when it arrives. Setup and event subscriptions
 * happen in Start only outside visit mode, and OnDestroy undoes them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class JobBoardController : SVTouchBehavior
{
    // Instance
    private static JobBoardController _instance;
    public static JobBoardController Instance
    {
        get { return _instance; }
    }
    /// <summary>
    /// Counts only the queued projects still waiting to be collected: the count drops as taps
    /// collect them and goes to zero on a visit-mode change.
    /// </summary>
    public int NumCompletedProjects
    {
        get { return _completedProjects.Count; }
    }
    public Vector3 RewardSpawnWorldPosition { get; set; }

    /// <summary>
    /// A slot child is found by this prefix plus a 1-based index, so the loop looks up names ending
    /// in "service_orderboard_slot1" through "service_orderboard_slot9".
    /// </summary>
    private const string JOB_BOARD_SLOT_PATH = "service_orderboard_slot";
    private const string JOB_BOARD_VEHICLE_ID = "vehicle_20";
    /// <summary>
    /// Passed to FindTravelCellFromCell to choose the cell where the collection vehicle spawns,
    /// measured from the project entry street cell.
    /// </summary>
    private const int JOB_BOARD_VEHICLE_DISTANCE_TRAVELED = 10;
    /// <summary>
    /// Sets both the number of board panels here and the number of cards JobBoardDialog creates.
    /// </summary>
    public const int  JOB_BOARD_SIZE = 9;    
    
    [SerializeField]
    protected GameObject _boardPrefab;
    [SerializeField]
    protected GameObject _vanPrefab;
    [SerializeField]
    protected Vector3 _vanOffset = new Vector3(7.5f, 0f, 17.5f);

    private ProtoJobBoard jobBoardData;
    private JobBoardPanel[] _boardPanels;
    private List<CityProject> _completedProjects = new List<CityProject>();

    private GameObject _boardGameObject;
    private GameObject _vanGameObject;
    /// <summary>
    /// Set while a collection vehicle is on its way, so overlapping StartCollectionFlow calls spawn
    /// no second vehicle.
    /// </summary>
    private bool _collectionFlowStarted = false;

    void Start()
    {
        // In visit mode nothing is built or subscribed, and _boardPanels stays null.
        if (!SVVisitModeManager.VisitMode)
        {
            _instance = this;

            // Board GameObject
            _boardGameObject = (GameObject)Instantiate(_boardPrefab);
            if (_boardGameObject != null)
            {
                _boardGameObject.transform.position = gameObject.transform.position;

                // Spawn City Panels
                Transform[] slotTransforms = new Transform[JOB_BOARD_SIZE];
                _boardPanels = new JobBoardPanel[JOB_BOARD_SIZE];

                SVDataScript dataScript = gameObject.GetComponent<SVDataScript>();
                // The proto is chosen by the SVDataScript instance name; its boardPrefab field
                // names the panel prefab loaded next.
                jobBoardData = SVProtoDatabase.GetDataByTypeAndId<ProtoJobBoard>(dataScript.ProtoInstanceName);

                GameObject boardPanelPrefab = SVAssetManager.Load<GameObject>(jobBoardData.boardPrefab);

                for (int i = 0; i < slotTransforms.Length; ++i)
                {
                    // Project slot holders
                    slotTransforms[i] = UIHelper.GetChildByEnding(_boardGameObject, JOB_BOARD_SLOT_PATH + (i + 1)).transform;

                    // Project panels
                    if (boardPanelPrefab != null && slotTransforms[i] != null)
                    {
                        GameObject boardPanelGO = (GameObject)Instantiate(boardPanelPrefab);
                        Transform boardPanelTransform = boardPanelGO.transform;
                        // Parenting with zero local position and rotation makes each panel sit
                        // exactly on its slot.
                        boardPanelTransform.parent = slotTransforms[i];
                        boardPanelTransform.localPosition = Vector3.zero;
                        boardPanelTransform.localEulerAngles = Vector3.zero;
                        _boardPanels[i] = boardPanelGO.GetComponent<JobBoardPanel>();
                    }
                }
            }

            // Gives the panels their first state before any event has fired.
            UpdatePanelState();

            _vanGameObject = (GameObject)Instantiate(_vanPrefab);
            if (_vanGameObject != null)
            {
                Transform vanTransform = _vanGameObject.transform;
                // As a child, the van moves and is destroyed with the controller.
                vanTransform.parent = gameObject.transform;
                vanTransform.localPosition = _vanOffset;
                vanTransform.localRotation = Quaternion.identity;
            }
            // The van is shown only while a normal project can be completed. It is hidden again by
            // HandleCanCompleteNormalCityProjectChanged and shown by the collection vehicle's
            // finish callback.
            VanGameObjectSetActive(CityProjectsManager.Instance.CanCompleteNormalEvent());

            // Listen for visit mode changes
            SVVisitModeManager.VisitModeChanging += HandleVisitModeChanging;
            SVVisitModeManager.VisitModeChanged += HandleVisitModeChanged;
			
			SVEngineNotifications.ResourceChanged += HandleResourceChanged;
            CityProjectsManager.CityProjectCreated += HandleProjectChanged;
            CityProjectsManager.CityProjectCompleted += HandleProjectChanged;
            CityProjectsManager.CityProjectDeleted += HandleProjectChanged;
            CityProject.CityProjectStarted += HandleProjectChanged;
            CityProject.CityProjectDismissed += HandleProjectChanged;
            CityProjectsManager.CanCompleteNormalCityProjectChanged += HandleCanCompleteNormalCityProjectChanged;
            CityProject.CityProjectDismissRushed += HandleCityProjectDismissRushed;
        }
    }

    void OnDestroy()
    {
        if (_boardGameObject != null)
        {
            Destroy(_boardGameObject);
        }

        // Unsubscribe from visit mode changes
        SVVisitModeManager.VisitModeChanging -= HandleVisitModeChanging;
        SVVisitModeManager.VisitModeChanged -= HandleVisitModeChanged;
		
        SVEngineNotifications.ResourceChanged -= HandleResourceChanged;
        CityProjectsManager.CityProjectCreated -= HandleProjectChanged;
        CityProjectsManager.CityProjectCompleted -= HandleProjectChanged;
        CityProjectsManager.CityProjectDeleted -= HandleProjectChanged;
        CityProject.CityProjectStarted -= HandleProjectChanged;
        CityProject.CityProjectDismissed -= HandleProjectChanged;
        CityProjectsManager.CanCompleteNormalCityProjectChanged -= HandleCanCompleteNormalCityProjectChanged;
        CityProject.CityProjectDismissRushed -= HandleCityProjectDismissRushed;
    }

    /// <summary>
    /// Only a false value acts here. A true value leaves the van hidden until a collection flow
    /// finishes.
    /// </summary>
    private void HandleCanCompleteNormalCityProjectChanged(bool canComplete)
    {
        if (!canComplete)
        {
            VanGameObjectSetActive(false);
        }
    }

    private void HandleVisitModeChanging(bool visitMode)
    {
        // Reads the current VisitMode instead of the parameter. The queue is emptied, and passing
        // an empty list resets all nine panels to DEFAULT.
        if (!SVVisitModeManager.VisitMode)
        {
            // Clear all completed projects in case user was visiting another player's board
            _completedProjects.Clear();
            UpdatePanelsVisualState(new List<CityProject>());
        }
    }
    private void HandleVisitModeChanged(bool visitMode)
    {
        if (!SVVisitModeManager.VisitMode)
        {
            // When returning to player's city, refresh job board state
            UpdatePanelState();
        }
    }
    private void HandleProjectChanged(CityProject project)
    {
        UpdatePanelState();
    }
    private void HandleCityProjectDismissRushed(int hcSpent, CityProject cityProject)
    {
        UpdatePanelState();
    }
    /// <summary>
    /// Any resource change re-runs the full panel update, since READY depends on IsCompletable at
    /// the moment of the call.
    /// </summary>
    private void HandleResourceChanged(string inventoryName, string itemName, int amount, int delta, string reason)
    {
        UpdatePanelState();
    }

    /// <summary>
    /// Does nothing when CityProjectsManager has no instance yet.
    /// </summary>
    public void UpdatePanelState()
    {
        CityProjectsManager cpManager = CityProjectsManager.Instance;
        if (cpManager != null)
        {
            List<CityProject> activeNormalProjects = cpManager.GetActiveNormalProjects();
            UpdatePanelsVisualState(activeNormalProjects);
        }
    }

    /// <summary>
    /// Panel i shows project i in the manager's order. For example, with 4 projects, panels 0 to 3
    /// follow their projects and panels 4 to 8 become DEFAULT. Projects beyond the ninth get no
    /// panel.
    /// </summary>
    private void UpdatePanelsVisualState(List<CityProject> projects)
    {
        // Update panels visually based on active normal city projects and board size
        for (int panelCount = 0, numberOfPanels = _boardPanels.Length; panelCount < numberOfPanels; ++panelCount)
        {
            if (panelCount < projects.Count)
            {
                CityProject cityProject = projects[panelCount];

                // Order matters: an Idle project that is completable is READY, so the Idle test in
                // the next branch catches only Idle projects that are not completable.
                if (cityProject.State == CityProject.CityProjectState.Idle && (cityProject).IsCompletable())
                {
                    _boardPanels[panelCount].PanelState = JobBoardPanel.JobBoardPanelState.READY;
                }
                else if (cityProject.State == CityProject.CityProjectState.Idle || cityProject.State == CityProject.CityProjectState.Dismissed)
                {
                    _boardPanels[panelCount].PanelState = JobBoardPanel.JobBoardPanelState.AVAILABLE;
                }
                else if (cityProject.State == CityProject.CityProjectState.Complete || 
                    cityProject.State == CityProject.CityProjectState.InProgress)
                {
                    _boardPanels[panelCount].PanelState = JobBoardPanel.JobBoardPanelState.AVAILABLE;
                }
                else
                {
                    _boardPanels[panelCount].PanelState = JobBoardPanel.JobBoardPanelState.DEFAULT;
                }
            }
            else
            {
                _boardPanels[panelCount].PanelState = JobBoardPanel.JobBoardPanelState.DEFAULT;
            }
        }
    }

    private void VanGameObjectSetActive(bool active)
    {
        // Guards against a van that was never instantiated, as in visit mode.
        if (_vanGameObject != null)
        {
            _vanGameObject.SetActive(active);
        }
    }

    /// <summary>
    /// Only taps are consumed, returning true. Other gestures return false.
    /// </summary>
    public override bool OnTouch(SVGestureEvent gesture)
    {
        if (gesture is SVTapEvent) 
		{
            // If player has completed city projects, the job board should start its collection process when clicked;
            // else, bring up the job board dialog screen
            if (_completedProjects.Count > 0)
            {
                CollectCompletedProject();
            }
            else
            {
                JobBoardDialog.Open();
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Adding a project that is already queued changes nothing, so each project is collected once.
    /// </summary>
    public void AddCompletedProject(CityProject completedProject)
    {
        if (!_completedProjects.Contains(completedProject))
        {
            _completedProjects.Add(completedProject);
        }
    }

    public void RemoveCompletedProject(CityProject completedProject)
    {
        if (_completedProjects.Contains(completedProject))
        {
            _completedProjects.Remove(completedProject);
        }
    }

    /// <summary>
    /// Takes the oldest queued project and removes it before calling its click handler. With an
    /// empty queue nothing happens.
    /// </summary>
    public void CollectCompletedProject()
    {
        CityProject project = _completedProjects.FirstOrDefault();
        if (project != null)
        {
            RemoveCompletedProject(project);
            project.PickClickHandler();
        }
    }

    /// Starts the van navigation and shows the board's van again once the vehicle arrives.
    public void StartCollectionFlow(CityProject projectToComplete)
    {
        // only one vehicle should take the numerous commands to collect from the job board, so only do it on the first one that comes
        if (!_collectionFlowStarted)
        {
            // Set before the vehicle spawns, so calls arriving while it drives return at once.
            _collectionFlowStarted = true;
            WorldCell roadToRunOn = WorldCellManager.Instance.GetWorldCellAtIsoCoordinates(ProjectEntryStreetTile.Instance.transform.position);
            // The vehicle spawns at entryCell, and the interaction then drives it to roadToRunOn.
            // The interaction's _entryCell therefore holds the road cell, not this one.
            WorldCell entryCell = InteractionHelpers.FindTravelCellFromCell(roadToRunOn, false, JOB_BOARD_VEHICLE_DISTANCE_TRAVELED);
            ProtoVehicle vehicleProto = SVProtoDatabase.GetDataByTypeAndId<ProtoVehicle>(JOB_BOARD_VEHICLE_ID);
            Vehicle vehicle = TrafficManager.Instance.SpawnVehicle(vehicleProto, WorldCellManager.Instance.GetWorldPosition(entryCell));

            Interaction vehicleInteraction = new JobBoardVehicleInteraction(roadToRunOn, vehicle);
            // The callback shows the van again through Instance and clears the flag, so the next
            // collection can start a new vehicle.
            vehicle.RunInteraction(vehicleInteraction, delegate(Interaction i, GameObject g)
            {
                // finish the collection flow
                Instance.VanGameObjectSetActive(true);
                _collectionFlowStarted = false;
            });
        }
    }

    public WorldCell GetCityEntranceCell()
    {
        WorldCell projectEntry = WorldCellManager.Instance.GetWorldCellAtIsoCoordinates(ProjectEntryStreetTile.Instance.transform.position);
        // Uses the same lookup as StartCollectionFlow but with a travel distance of 30 instead of
        // JOB_BOARD_VEHICLE_DISTANCE_TRAVELED.
        WorldCell entryCell = InteractionHelpers.FindTravelCellFromCell(projectEntry, false, 30);
        return entryCell;
    }

    private class JobBoardVehicleInteraction : Interaction
    {
        private Vehicle _vehicle;
        private WorldCell _entryCell;

        public JobBoardVehicleInteraction (WorldCell entryCell, Vehicle vehicle)
        {
            _vehicle = vehicle;
            _entryCell = entryCell;
        }

        /// <summary>
        /// Run ends only when the blocking move coroutine finishes, that is, when the vehicle
        /// reaches the target cell.
        /// </summary>
        public override IEnumerator Run(InteractionController controller)
        {
            _vehicle.SetVisible(true);
            // Marks the vehicle's steering as a reckless driver before the move starts.
            _vehicle.VehicleSteering.RecklessDriver = true;
            // move to the entry cell
            yield return _vehicle.StartCoroutine(_vehicle.Navigation.MoveToPositionBlocking(WorldCellManager.Instance.GetWorldPosition(_entryCell), null));
        }
    }
}
