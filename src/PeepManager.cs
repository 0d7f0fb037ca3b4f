using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Instance is set in Awake; the static footprint and radius queries read _allPeeps through it.
/// </summary>
public class PeepManager : MonoBehaviour {

    // ---- Constants ------------------------------------------------------
    private const long TIME_BETWEEN_SPAWNS = 1;
    public const float VIEWPORT_THRESHOLD_PEEP_DEACTIVATE = 1.2f;
    public const float VIEWPORT_THRESHOLD_PEEP_REACTIVATE = 1.2f;
    public const float VIEWPORT_THRESHOLD_PEEP_DESPAWN = 1.5f;
    private const int PEEP_DESTROY_DELAY_SECS = 30; //wait 30 secs before freeing inactive peeps.
    private const int REMOVE_SPAWN_DATA_DELAY_SECS = 30;
    private const long BUSINESS_OPEN_PEEP_SPAWN_DELAY = 10;
    private const int MAX_PEEPS = 150;
    public const string PEEP_MANAGER_KEY = "PeepManager";


    // public: -------------------------------------------------------------
    private int _currentPeepLimit;
    public static PeepManager Instance { get; private set; }

    public bool IsSpawnerActive( GameObject go ) {
        if ( go == null ) { return false; }
        PeepSpawner outPs;
        // A building that stopped being a spawner keeps a null entry here.
        return _peepSpawnerDictionary.TryGetValue( go, out outPs ) && outPs != null && outPs.CanSpawnPeeps;
    }

    public GameObject PeepContainer { get { return _peepContainer; } }

    // Debug code
    public bool DisablePeepSpawn { get; set; }

    public int CurrentPeepLimit { get { return _currentPeepLimit; } }

    /// <summary>
    /// The limit set here lasts only until the next UpdatePeepLimit, which runs on any business,
    /// funding, placement or upgrade event. SpawnAmbientPeep stops once the count reaches the
    /// limit.
    /// </summary>
    public void DebugSetCurrentPeepLimit( int limit ) {
        _currentPeepLimit = limit;

        for ( int i = 0; i < _currentPeepLimit; i++ ) {
            PeepSpawner rndPs = GetRandomSpawner();
            if ( rndPs != null ) {
                SpawnAmbientPeep( rndPs );
            }
        }

    }
    // Debug code end

    public int CurrentPeepCount {
        // Inactive peeps count too. A deactivated peep keeps its slot until it is reused or
        // destroyed by CheckDestroyPeep after PEEP_DESTROY_DELAY_SECS.
        get { return _allPeeps.Count + _inactivePeeps.Count; }
    }

    // Private members: ------------------------------------------------------
    private long _nextSpawnTime;
    private ProtoPeepManager _managerData; // for object pooling settings

    private List<GameObject> _inactivePeeps = new List<GameObject>();
    private List<Peep> _allPeeps;   // master list of peeps active in the game
    private List<Peep> _peepsToProcessNextFrame;
    private List<PeepSpawnData> _peepSpawnPoints; // queue of peeps spawning
    private Dictionary<GameObject, PeepSpawner> _peepSpawnerDictionary;
    private int _numFundedBusinesses;


    private Dictionary<short, List<PeepSpawner>> _spawnersByRegion; // for faster spawn point sorting

    static private Vector3[] _offsets = {
        new Vector3( 1, 0, 1 ),
        new Vector3( -1, 0, 1 ),
        new Vector3( -1, 0, -1 ),
        new Vector3( 1, 0, -1 )
    };

    private GameObject _peepContainer;
    private bool _peepsEnabled = false;
    private CityCameraController _camera;
    private List<ProtoPeep> _cachedPeepData;
    private Dictionary<string, List<ProtoPeep>> _cachedPeepDataByArchetype;
    private Dictionary<string, ProtoPeep> _cachedCustomPeepData; // string is proto id
    private Dictionary<string, GameObject> _customPeeps; // string is proto id

    private void Awake() {
        Instance = this;
        _currentPeepLimit = 0;

        // The lists are built here so they exist before any of the handlers below are subscribed.
        CreatePeepLists();

        _peepContainer = new GameObject();
        _peepContainer.name = "PeepContainer";
        SVEngineNotifications.EntityDidLoadWithPin += OnEntityDidLoad;

        NavigationNotifications.PeepDestroyed += RemovePeep;
        NavigationNotifications.PeepDeactivated += HandlePeepDeactivated;

        ConstructableBuilding.BuildingConstructionFinished += OnConstructionFinished;
        FundableBuilding.OnFund += OnFundingEvent;
        SVEngineNotifications.PlacementStarted += OnPlacementStarted;
        PlacementControllerBase.PlacementDragEvent += OnPlacementDrag;
        SVEngineNotifications.PlacementDone += OnPlacementDone;
        UpgradeableBuilding.UpgradedBuildingStarted += OnUpgrade;
        UpgradeableBuilding.UpgradeBuildingFinished += OnUpgradeFinished;
        HarvestableBuilding.BuildingBecameHarvestable += OnHarvestEvent;
        HarvestableBuilding.BuildingHarvestTimerStarted += OnHarvestEvent;
        HarvestableBuilding.BuildingHarvested += OnHarvestEvent;

        FlagsHelper.FlagEnabled += OnFlagSet;

        SVVisitModeManager.VisitModeChanging += HandleVisitModeChanging;
        SVVisitModeManager.VisitModeChanged += HandleVisitModeChanged;
    }

    private void Start() {
        CityDefconManager.Instance.RegisterDefconChangedHandler( HandleOnDefconChanged );

        _nextSpawnTime = SVTime.CurrentTime;

        _managerData = SVProtoDatabase.GetDataByTypeAndId<ProtoPeepManager>( PEEP_MANAGER_KEY );

        // _managerData must be loaded first, because this call ends in UpdatePeepLimit, which
        // reads it.
        UpdateNumActiveBusinesses();

        // SpawnFlaggedPeeps waits for the load event when entities are still loading.
        if ( !SVEntityChunkManager.AllEntitiesLoaded ) {
            SVEntityChunkManager.LoadAddedEntitiesComplete += SpawnFlaggedPeeps;
        } else {
            SpawnFlaggedPeeps();
        }
    }

    private void OnDestroy() {
        // InstantiatePeep parents every peep under this container, so destroying it takes all
        // peeps with it.
        Destroy( _peepContainer );
        SVEngineNotifications.EntityDidLoadWithPin -= OnEntityDidLoad;
        NavigationNotifications.PeepDestroyed -= RemovePeep;
        NavigationNotifications.PeepDeactivated -= HandlePeepDeactivated;

        ConstructableBuilding.BuildingConstructionFinished -= OnConstructionFinished;
        FundableBuilding.OnFund -= OnFundingEvent;
        SVEngineNotifications.PlacementStarted -= OnPlacementStarted;
        PlacementControllerBase.PlacementDragEvent -= OnPlacementDrag;
        SVEngineNotifications.PlacementDone -= OnPlacementDone;
        UpgradeableBuilding.UpgradedBuildingStarted -= OnUpgrade;
        UpgradeableBuilding.UpgradeBuildingFinished -= OnUpgradeFinished;
        HarvestableBuilding.BuildingBecameHarvestable -= OnHarvestEvent;
        HarvestableBuilding.BuildingHarvestTimerStarted -= OnHarvestEvent;
        HarvestableBuilding.BuildingHarvested -= OnHarvestEvent;

        SVVisitModeManager.VisitModeChanging -= HandleVisitModeChanging;
        SVVisitModeManager.VisitModeChanged -= HandleVisitModeChanged;


        FlagsHelper.FlagEnabled -= OnFlagSet;

        SVEntityChunkManager.LoadAddedEntitiesComplete -= SpawnFlaggedPeeps;

        CityDefconManager defconMgr = CityDefconManager.Instance;
        if ( defconMgr != null ) {
            defconMgr.UnregisterDefconChangedHandler( HandleOnDefconChanged );
        }
    }

    private void CreatePeepLists() {
        _peepSpawnPoints = new List<PeepSpawnData>();
        _allPeeps = new List<Peep>();
        _spawnersByRegion = new Dictionary<short, List<PeepSpawner>>();
        _peepSpawnerDictionary = new Dictionary<GameObject, PeepSpawner>();
        _peepsToProcessNextFrame = new List<Peep>();
        _customPeeps = new Dictionary<string, GameObject>();

        // cache the peep data
        Dictionary<string, ProtoPeep> peepData = SVProtoDatabase.GetDataByType<ProtoPeep>( true );
        _cachedPeepData = new List<ProtoPeep>();
        _cachedPeepDataByArchetype = new Dictionary<string, List<ProtoPeep>>();
        _cachedCustomPeepData = new Dictionary<string, ProtoPeep>();
        if ( peepData != null ) {
            foreach ( ProtoPeep p in peepData.Values ) {
                // Custom peeps go only to _cachedCustomPeepData, so random and pattern spawns
                // never pick them; they appear only through SpawnCustomPeep.
                if ( p.custom ) {
                    _cachedCustomPeepData[p.id] = p;
                    continue;
                }
                _cachedPeepData.Add( p );
                // Peeps with no bodyType can still be picked at random, but never by body type.
                if ( p.bodyType != null ) {
                    if ( !_cachedPeepDataByArchetype.ContainsKey( p.bodyType ) ) {
                        _cachedPeepDataByArchetype.Add( p.bodyType, new List<ProtoPeep>() );
                    }
                    _cachedPeepDataByArchetype[p.bodyType].Add( p );
                }
            }
        }
    }


    private void OnHarvestEvent( HarvestableBuilding building ) {
        UpdateNumActiveBusinesses();
    }

    private void OnConstructionFinished( ConstructableBuilding building, string buildingId ) {
        UpdateSpawnerValidity( building.gameObject );

        // if the completed building is adjacent to roads, let them know about their neighbors
        StreetDetector theStreetDetector = building.gameObject.GetComponent<StreetDetector>();
        if ( theStreetDetector != null ) {
            theStreetDetector.HandleConstructionComplete();
        }

        UpdateNumActiveBusinesses();
    }

    private void OnFundingEvent( FundableBuilding building ) {
        UpdateNumActiveBusinesses();
    }

    // Peep Event Handler
    private void RemovePeep( GameObject navObject ) {
        // this is called when the peep hits their end of their path -
        // we remove them from all lists and add them to our inactive list for
        // later reuse
        for ( int i = 0; i < _allPeeps.Count; i++ ) {
            if ( _allPeeps[i] == null || _allPeeps[i].gameObject == null ) {
                _allPeeps.RemoveAt( i );
            } else if ( _allPeeps[i].gameObject == navObject ) {
                _allPeeps.RemoveAt( i );
                break;
            }
        }

        if ( _inactivePeeps.Contains( navObject ) == false ) {
            _inactivePeeps.Add( navObject );
            StartCoroutine( CheckDestroyPeep( navObject ) );
        }
    }

    /// <summary>
    /// DeactivatePeep adds the peep to _inactivePeeps first; the Contains check in RemovePeep then
    /// keeps it from being added twice.
    /// </summary>
    private void HandlePeepDeactivated( GameObject navObject ) {
        DeactivatePeep( navObject );
        RemovePeep( navObject );
    }

    private void OnEntityDidLoad( GameObject entity, string pin ) {
        UpdateSpawnerValidity( entity );
    }

    // spawn number should equal PEEP_DESTROY_DELAY_SECS
    private IEnumerator RemovePeepSpawnData() {
        yield return new WaitForSeconds( PEEP_DESTROY_DELAY_SECS );
        if ( _peepSpawnPoints.Count > 0 ) {
            _peepSpawnPoints.RemoveAt( 0 );
        }
    }

    private void Update() {
        if ( DisablePeepSpawn ) {
            return;
        }

        // Nothing runs until SpawnFlaggedPeeps has set _peepsEnabled, after all entities are
        // loaded.
        if ( _peepsEnabled == true ) {
            // The camera lookup is retried every frame until a CityCameraController exists.
            if ( _camera == null && Camera.main != null ) {
                _camera = Camera.main.GetComponent<CityCameraController>();
            }

            if ( _camera == null ) {
                return;
            }

            // for now, delete any peeps that have marked themselves for destruction
            for ( int i = _peepsToProcessNextFrame.Count - 1; i >= 0; i-- ) {
                Peep p = _peepsToProcessNextFrame[i];
                if ( p != null && p.Controller.CurrentInteraction == null ) {
                    p.DespawnImmediate();
                }
            }
            _peepsToProcessNextFrame.Clear();

            CheckSpawnPeep();
        }
    }

    private void UpdateNumActiveBusinesses() {
        _numFundedBusinesses = 0;
        HashSet<GameObject> businesses = SVEntitiesManager.GetWorldEntitiesByGroupName( "business" );
        foreach ( GameObject building in businesses ) {
            HarvestableBuilding harv = building.GetComponent<HarvestableBuilding>();
            if ( harv != null && harv.IsActive ) {
                _numFundedBusinesses++;
            }
        }

        UpdatePeepLimit();
    }

    private void CheckAwakePeeps() {
        // iterate through all the inactive peeps and turn them on.
        // if the peep is out of the viewport at this point, they are immediately destroyed
        for ( int i = _inactivePeeps.Count - 1; i >= 0; i-- ) {
            GameObject p = _inactivePeeps[i];
            if ( p == null ) {
                _inactivePeeps.RemoveAt( i );
            } else if ( SVCameraUtil.IsInView( Camera.main, p.transform.localPosition, VIEWPORT_THRESHOLD_PEEP_REACTIVATE ) ) {
                p.SetActive( true );
                _inactivePeeps.RemoveAt( i );
                _allPeeps.Add( p.GetComponent<Peep>() );
            }
        }

        // now check all our spawn points - any that are visible, spawn a new ambient peep without the random location startup
        for ( int i = _peepSpawnPoints.Count - 1; i >= 0; i-- ) {
            PeepSpawnData psd = _peepSpawnPoints[i];
            if ( SVCameraUtil.IsInView( Camera.main, psd.pos, VIEWPORT_THRESHOLD_PEEP_REACTIVATE ) ) {
                _peepSpawnPoints.RemoveAt( i );
                SpawnAmbientPeep( psd.spawner );
            }
        }
    }

    private PeepSpawner GetRandomSpawner() {
        if ( _peepSpawnerDictionary.Count == 0 ) {
            return null;
        }
        // Copies the keys so ineligible ones can be struck off. Each key is tried at most once,
        // and null is returned when none can spawn.
        List<GameObject> spawnerKeysList = new List<GameObject>( _peepSpawnerDictionary.Keys );

        while ( spawnerKeysList.Count > 0 ) {
            int rnd = UnityEngine.Random.Range( 0, spawnerKeysList.Count );
            GameObject go = spawnerKeysList[rnd];
            // Unity's == null is also true for destroyed GameObjects.
            if ( null == go ) {
                spawnerKeysList.RemoveAt( rnd );
                continue;
            }
            PeepSpawner ps;
            if ( _peepSpawnerDictionary.TryGetValue( go, out ps ) && ps != null && ps.CanSpawnPeeps ) {
                return ps;
            }
            spawnerKeysList.RemoveAt( rnd );
        }
        return null;
    }


    private Vector3 GetRandomSpawnerCorner( GameObject spawnerObject ) {
        Vector3 pos = spawnerObject.transform.localPosition;

        // live area is ( x / 2 ) - 1 where x is the block width in sim units
        // by default, all buildings are 1 block (will pick random of out 4 corners. so we use half block and -1 since it's still a 1x1 block)
        // the other part of this is the spawning logic in PeepManager.SpawnAmbientPeep - where the peep is "jostled" to a randomized position within the
        //   live area of the building that it's spawning from.

        SVObstruction obstruction = spawnerObject.GetComponent<SVObstruction>();
        int width = 1;
        int height = 1;
        if ( obstruction != null ) {
            width = obstruction.currentSizeX;
            height = obstruction.currentSizeZ;
        }

        // The mid-point of the four side faces will end up matching the "corners" of a 1x1 block.
        // This loses us the corners of 2x2 buildings, but overall it looks completely fine, and even keeps peeps from
        // disappearing occassionally on corner s.
        // To mitigate this - I'm just making sure the target positions are far enough in their randomization to not trigger
        // the "jostle" code if they are in inhospitable land.

        float x = SVObstructionManager.ObstructionToIso( width * 0.5f );
        float z = SVObstructionManager.ObstructionToIso( height * 0.5f );

        // Picks one of the four diagonal offsets in _offsets, each scaled by half the footprint
        // size on its axis.
        int index = UnityEngine.Random.Range( 0, 4 );

        Vector3 adjPos = pos;
        adjPos.x += _offsets[index].x * x;
        adjPos.z += _offsets[index].z * z;

        return adjPos;
    }

    private IEnumerator CheckDestroyPeep( GameObject peep ) {
        yield return new WaitForSeconds( PEEP_DESTROY_DELAY_SECS );

        // A peep reused during the wait is active and not destroyed. Remove on a list that no
        // longer holds it does nothing.
        if ( peep != null && !peep.activeInHierarchy ) {
            Destroy( peep );
        }
        _inactivePeeps.Remove( peep );
    }

    private void CheckSpawnPeep() {
        // Spawns at most once per TIME_BETWEEN_SPAWNS. The time advances even when no spawner
        // qualifies, so a failed pick also waits.
        if ( CurrentPeepCount < _currentPeepLimit * _managerData.buildingPeepLimitMultiplier && SVTime.CurrentTime >= _nextSpawnTime ) {
            PeepSpawner randSpawner = GetRandomSpawner();
            if ( randSpawner != null ) {
                SpawnAmbientPeep( randSpawner );
            }
            _nextSpawnTime = SVTime.CurrentTime + TIME_BETWEEN_SPAWNS;
        }
    }

    private PeepSpawner GetSpawner( GameObject obj ) {
        PeepSpawner spawner;
        _peepSpawnerDictionary.TryGetValue( obj, out spawner );
        return spawner;
    }

    public List<Peep> SpawnPeepsNearby( GameObject proximalObject, int numPeeps, string bodyType = "", string prefabPattern = "", bool checkLimit = true ) {
        List<Peep> retval = new List<Peep>();
        var objPos = proximalObject.transform.localPosition;

        // We'll cache the 2 * requested spawn point distances and then randomly select 'em after we find that many
        int buffer = numPeeps * 2;

        var nearestPeepSpawners = new SortedList<float, PeepSpawner>();
        float furthestDist = 0;
        int validSpawnerCnt = 0;
        // pre-select all spawn points in a simple 'near-est' list
        short proximalRegion = proximalObject == null ? (short)0 : Heightmap.Current.SampleRegion( proximalObject.transform.localPosition );

        // Region 0 never gets a list (see UpdateSpawnerRegion), so an object outside any region
        // gets no peeps.
        if ( !_spawnersByRegion.ContainsKey( proximalRegion ) ) {
            return retval;
        }

        for ( int i = _spawnersByRegion[proximalRegion].Count - 1; i >= 0; i-- ) {
            PeepSpawner spawner = _spawnersByRegion[proximalRegion][i];
            // make sure any spawners in the list are still valid (this is an effective cleanup of hte lists everytime this gets called)
            if ( spawner.entity == null ) {
                _spawnersByRegion[proximalRegion].Remove( spawner );
                continue;
            }

            // no dupes
            if ( spawner.entity == proximalObject ) {
                continue;
            }

            // check to see if this spawn point is in our nearest list
            var distvec = spawner.entity.transform.localPosition - objPos;
            var distsqr = Vector3.SqrMagnitude( distvec );
            if ( validSpawnerCnt < buffer ) {
                // Always just add 'em until we have 2 x the number needed
                if ( !nearestPeepSpawners.ContainsKey( distsqr ) ) {
                    nearestPeepSpawners.Add( distsqr, spawner );
                    if ( distsqr > furthestDist ) {
                        furthestDist = distsqr;
                    }
                    ++validSpawnerCnt;
                }
            } else {
                // This will cause a lot of overwrites, but at this point, overwrites will not actually grow the list any larger, so that could end up being faster than checking for dupes
                if ( distsqr < furthestDist  ) {
                    if ( !nearestPeepSpawners.ContainsKey( distsqr ) ) {
                        nearestPeepSpawners.Add( distsqr, spawner );
                        // The list holds buffer entries before the Add, so afterwards the furthest
                        // sits at index buffer. Dropping it restores the size, and the new
                        // furthest is at buffer - 1. For example, numPeeps 3 gives a buffer of 6:
                        // seven keys briefly, then six again.
                        nearestPeepSpawners.RemoveAt( buffer ); // remove the furthest, since we just added a closer
                        furthestDist = nearestPeepSpawners.Keys[buffer - 1];
                    }
                }
            }
        }

        // now spawn peeps at random spots and send them off to the objPos
        for ( int j = 0; j < numPeeps; j++ ) {
            if ( checkLimit && CurrentPeepCount >= _currentPeepLimit ) {
                break;
            }

            if ( nearestPeepSpawners.Count == 0 ) {
                break;
            }

            PeepSpawner nearestPs = null;
            // Picks at random among the kept nearest spawners instead of always the closest, so
            // peeps arrive from several directions. The same spawner can be picked more than once.
            int rnd = UnityEngine.Random.Range( 0, nearestPeepSpawners.Count );

            nearestPs = nearestPeepSpawners[nearestPeepSpawners.Keys[rnd]];

            GameObject peepGameObj = null;

            if ( string.IsNullOrEmpty( bodyType ) && string.IsNullOrEmpty( prefabPattern ) ) {
                peepGameObj = SpawnRandomPeep( nearestPs.entity );
            } else {
                ProtoPeep peepData = null;
                peepData = GetPeepData( bodyType, prefabPattern );
                peepGameObj = SpawnPeep( peepData, nearestPs.entity );
            }

            if ( peepGameObj == null ) {
                Debug.LogError( "Could not spawn peep" );
                continue;
            }

            retval.Add( peepGameObj.GetComponent<Peep>() );
        }

        return retval;
    }

    private void OnFlagSet( string flagName ) {
        GameObject customPeep = GetCustomPeep( flagName );
        if ( customPeep == null && _cachedCustomPeepData.ContainsKey( flagName ) ) {
            SpawnCustomPeep( flagName, true );
        }
    }

    /// <summary>
    /// Runs once per load: it removes itself from LoadAddedEntitiesComplete, and custom peeps
    /// already in _customPeeps are not spawned again.
    /// </summary>
    private void SpawnFlaggedPeeps() {
        // Update does nothing until this is set.
        _peepsEnabled = true;
        foreach ( string targetID in _cachedCustomPeepData.Keys ) {
            if ( FlagsHelper.IsFlagSet( targetID ) && GetCustomPeep( targetID ) == null ) {
                SpawnCustomPeep( targetID, true );
            }
        }

        SVEntityChunkManager.LoadAddedEntitiesComplete -= SpawnFlaggedPeeps;
    }

    public GameObject GetCustomPeep( string protoID ) {
        GameObject retObj = null;

        if ( _customPeeps.TryGetValue( protoID, out retObj ) ) {
            return retObj;
        }            

        return null;
    }

    // This spawns a specific peep by ID, useful for mission specific or one of peeps
    public GameObject SpawnCustomPeep( string protoID, bool placeRandomlyInWorld ) {
        // look for the id in the cached dictionary
        ProtoPeep peepData;
        // Only custom proto ids are accepted.
        if ( !_cachedCustomPeepData.TryGetValue( protoID, out peepData ) || peepData == null ) {
            return null;
        }

        GameObject inst = InstantiatePeep( peepData );

        if ( inst == null ) {
            return null;
        }

        // optional parameter - should the peep be placed randomly in the world?
        if ( placeRandomlyInWorld ) {
            // Without any spawner that can spawn, the peep starts at the bus stop.
            PeepSpawner rndPs = GetRandomSpawner();
            if ( rndPs != null ) {
                Vector3 pos = GetRandomSpawnerCorner( rndPs.entity );
                inst.transform.position = pos;
            } else {
                inst.transform.position = BusStopController.Instance.transform.position;
            }
            PeepInteractionController pic = inst.GetComponent<PeepInteractionController>();
            pic.RunInteraction( new PIWalkForever(), null, true );
        }

        // Store it for future reference
        _customPeeps[protoID] = inst;

        return inst;
    }

    private GameObject InstantiatePeep( ProtoPeep peepData ) {
        // Get the prefab and create an instance of it 
        GameObject prefab = SVAssetManager.Load<GameObject>( peepData.prefab );

        if ( prefab == null ) {
            Debug.LogError( "There is no peep with id: " + peepData.id + " please remove this peep from the proto data" );
            return null;
        }

        GameObject newObj = Instantiate( prefab, Vector3.zero, Quaternion.identity ) as GameObject;
        // A random suffix of 0..9999 tells instances apart by name, though names can still repeat.
        newObj.name = newObj.name + UnityEngine.Random.Range( 0, 10000 );
        newObj.transform.parent = _peepContainer.transform;

        Peep p = newObj.GetComponent<Peep>();
        p.PeepData = peepData;
        // Stays false until SpawnAmbientPeep gives the peep a walk.
        p.Available = false;

        OptimizedAnimator anim = newObj.GetComponent<OptimizedAnimator>();
        if ( anim != null ) {
            anim.Hide( false );
        }

        p.NavAgent.Init( 0, true );
        p.NavAgent.pathNoise = 5;

        // listen for when they complete their interactions (this will be our removal from hte world)
        InteractionController ic = newObj.GetComponent<InteractionController>();
        // A pooled instance keeps this subscription when reused, since reuse does not go through
        // InstantiatePeep.
        ic.InteractionComplete += OnInteractionComplete;

        return newObj;
    }

    private void OnInteractionComplete( Interaction interaction, GameObject go ) {
        Peep p = go.GetComponent<Peep>();
        // Queued for Update rather than despawned inside the event. The Contains check keeps one
        // entry per peep.
        if ( !_peepsToProcessNextFrame.Contains( p ) ) {
            _peepsToProcessNextFrame.Add( p );
        }
    }

    public GameObject SpawnRandomPeepByBodyType( string bodyType = null ) {
        if ( bodyType == null ) {
            return SpawnRandomPeep( null );
        }
        ProtoPeep peep = GetRandomPeepData( bodyType );
        if ( peep == null ) {
            return null;
        }
        return InstantiatePeep( peep );
    }

    public GameObject SpawnRandomPeep( GameObject startObject = null ) {
        GameObject newObj = null;

        // check the inactive list first
        // loop through in case any become null objects
        while ( _inactivePeeps.Count > 0 ) {
            newObj = _inactivePeeps[0];
            _inactivePeeps.RemoveAt( 0 );

            if ( newObj == null ) {
                continue;
            }
            newObj.SetActive( true );
            InitPeep( newObj, startObject );

            HandlePeepSpawned( newObj.GetComponent<Peep>() );
            break;
        }

        // newObj is null here only when the inactive list ran out without a live peep.
        if ( newObj == null ) {
            ProtoPeep peepData = GetRandomPeepData( null );
            newObj = SpawnPeep( peepData, startObject );
        }

        return newObj;
    }

    public ProtoPeep GetRandomPeepData( string bodyType = null ) {
        if ( !string.IsNullOrEmpty( bodyType ) ) {
            List<ProtoPeep> outList;
            // An unknown body type returns null rather than falling back to any peep.
            if ( _cachedPeepDataByArchetype.TryGetValue( bodyType, out outList ) && outList != null && outList.Count > 0 ) {
                int rnd = UnityEngine.Random.Range( 0, outList.Count );
                return outList[rnd];
            }
        } else if ( _cachedPeepData != null && _cachedPeepData.Count > 0 ) {
            int rnd = UnityEngine.Random.Range( 0, _cachedPeepData.Count );
            return _cachedPeepData[rnd];
        }
        return null;
    }

    public ProtoPeep GetPeepData( string bodyType, string prefabPattern ) {
        if ( string.IsNullOrEmpty( prefabPattern ) ) {
            return GetRandomPeepData( bodyType );
        }

        if ( _cachedPeepData != null && _cachedPeepData.Count > 0 ) {
            // Returns the first match in cache order. An empty bodyType matches any, and
            // prefabPattern is a case-sensitive substring of the prefab name. Custom peeps never
            // match, since they are not in _cachedPeepData.
            foreach ( ProtoPeep p in _cachedPeepData ) {
                if ( !string.IsNullOrEmpty( bodyType ) && p.bodyType != bodyType ) {
                    continue;
                }
                if ( p.prefab.Contains( prefabPattern ) ) {
                    return p;
                }
            }
        }

        return null;
    }

    public GameObject SpawnPeep( ProtoPeep peepData, GameObject startObject ) {
        if ( peepData == null ) {
            Debug.LogError( "Could not spawn peep; null peepData" );
            return null;
        }

        GameObject newObj = InstantiatePeep( peepData );

        if ( newObj == null ) {
            Debug.LogError( "Could not spawn peep; InstantiatePeep returned null" );
            return null;
        }

        InitPeep( newObj, startObject );

        return newObj;
    }

    private void InitPeep( GameObject peep, GameObject startObject ) {
        // initiate the peep with the start position, if available.  Otherwise, it will start somewhere random
        if ( startObject != null ) {
            Vector3 startPos = NavigationPath.GetStartPosition( startObject );
            peep.transform.localPosition = startPos;
        }

        NavigationAgent na = peep.GetComponent<NavigationAgent>();
        na.Init( 0, true );
    }

    // NOTE: This function will NOT automatically have any behavior for the peep,
    //      including running off to a random end point or removing itself upon
    //      disappearing from the edge of the viewport.
    //      This is primarily  function for use with the initial savedata to 
    //      repopulate the world.
    public GameObject SpawnPeep( ProtoPeep peepData ) {
        if ( peepData == null ) {
            return null;
        }

        GameObject newObj = InstantiatePeep( peepData );

        if ( newObj != null ) {
            NavigationAgent na = newObj.GetComponent<NavigationAgent>();
            na.Init( 0, true );
        }

        return newObj;
    }

    public GameObject SpawnPeep( string bodyType, string prefabPattern ) {
        if ( string.IsNullOrEmpty( bodyType ) && string.IsNullOrEmpty( prefabPattern )) {
            return SpawnRandomPeep();
        }
        return SpawnPeep( GetPeepData( bodyType, prefabPattern ) );
    }


    // Spawn Event Handler
    public void HandlePeepSpawned( Peep peep ) {
        if ( _allPeeps.Contains( peep ) ) {
            Debug.LogError( "PeepManager.HandlePeepSpawned: trying to add a duplicate peep " + peep.name );
        } else {
            _allPeeps.Add( peep );
        }

        UpdatePeepLimit();
    }

    private void DeactivatePeep( GameObject peep ) {
        // if a peep runs out of the screen view, it should be destroyed after a few seconds
        // if it hasn't been recycled during that time, it means it's beyond the immediate viewport, and should be destroyed
        peep.SetActive( false );
        _inactivePeeps.Add( peep );
        StartCoroutine( CheckDestroyPeep( peep ) );
    }

    private GameObject SpawnAmbientPeep( PeepSpawner startSpawner ) {
        if ( DisablePeepSpawn || CurrentPeepCount >= _currentPeepLimit ) {
            return null;
        }
        var startObj = startSpawner.entity;
        GameObject newObj = null;

        // first see if we can reuse an inactive peep
        GameObject inst = SpawnRandomPeep( startObj );

        if ( inst != null ) {
            // Starts this spawner's own cooldown.
            startSpawner.SpawnedPeep();
            PeepSpawner endSpawner = ChooseEndPoint( startSpawner.entity );
            if ( endSpawner != null ) {
                PeepInteractionController pic = inst.GetComponent<PeepInteractionController>();
                pic.RunInteraction( new PIWalkTo( startObj, endSpawner.entity, null, true ), null, true );
                inst.GetComponent<Peep>().Available = true;
                // Let them walk forever - they get removed from the world via the viewport anyway

            } else {
                // If we don't have any end points that can accept peeps, then just immediately get rid of this one, since we don't need anymore
                inst.GetComponent<Peep>().DespawnImmediate();
            }
        }

        return newObj;
    }


    public PeepSpawner ChooseEndPoint( GameObject startEntity ) {
        // Region 0 applies when there is no heightmap or start entity. Region 0 has no list, so
        // the whole-map search below is used.
        short proximalRegion = Heightmap.Current == null || startEntity == null ? (short)0 : Heightmap.Current.SampleRegion( startEntity.transform.localPosition );
        PeepSpawner ps = null;
        if ( _spawnersByRegion.ContainsKey( proximalRegion ) ) {
            List<PeepSpawner> spawnerKeysList = new List<PeepSpawner>( _spawnersByRegion[proximalRegion] );

            while ( spawnerKeysList.Count > 0 ) {
                int rnd = UnityEngine.Random.Range( 0, spawnerKeysList.Count );
                ps = spawnerKeysList[rnd];
                // The start entity is excluded, and candidates must accept peeps.
                if ( ps.entity != startEntity && ps.CanReceivePeeps && ps.entity != null ) {
                    break;
                }

                spawnerKeysList.RemoveAt( rnd );
                ps = null;
            }
        }

        // If we did not find a spawner in our region, search the whole map for one
        if ( ps == null && _peepSpawnerDictionary.Count > 0 ) {
            // Works well enough, but it might be better to search the neighbors for a valid first
            List<PeepSpawner> spawnerValsList = new List<PeepSpawner>( _peepSpawnerDictionary.Values );
            ps = spawnerValsList[UnityEngine.Random.Range( 0, spawnerValsList.Count )];
        }

        return ps;
    }

    private void UpdateSpawnerRegion( PeepSpawner ps, short targetRegion ) {
        // The spawner leaves the list for its old region first, so a region change never leaves it
        // in two lists.
        if ( _spawnersByRegion.ContainsKey( ps.region ) && _spawnersByRegion[ps.region].Contains( ps ) ) {
            _spawnersByRegion[ps.region].Remove( ps );
        }
        ps.region = targetRegion;
        // Region 0 keeps the spawner out of every region list; this is how UpdateSpawnerValidity
        // retires one.
        if ( targetRegion != 0 ) {
            if ( !_spawnersByRegion.ContainsKey( targetRegion ) ) {
                _spawnersByRegion[targetRegion] = new List<PeepSpawner>();
            }
            if ( !_spawnersByRegion[targetRegion].Contains( ps ) ) {
                _spawnersByRegion[targetRegion].Add( ps );
            }
        }
    }

    private void UpdateSpawnerValidity( GameObject building ) {
        bool isSpawner = IsSpawner( building );
        var spawner = GetSpawner( building );

        if ( isSpawner ) {
            // The region is resampled on every call, so a moved building ends up in the list for
            // its new position.
            short region = Heightmap.Current == null || building == null ? (short)0 : Heightmap.Current.SampleRegion( building.transform.localPosition );
            if ( spawner == null ) {
                SVDataScript ds = building.GetComponent<SVDataScript>();
                IProtoNavigationPoint navPoint = SVProtoDatabase.GetDataByTypeAndId<IProtoNavigationPoint>( ds.ProtoInstanceName );
                // this is a new entry to our dictionary
                spawner = new PeepSpawner( building, navPoint );
                _peepSpawnerDictionary[building] = spawner;
            }
            UpdateSpawnerRegion( spawner, region );
        } else if ( spawner != null ) {
            // The key is kept with a null value rather than removed. Every reader of
            // _peepSpawnerDictionary must check values for null, as IsSpawnerActive and
            // GetRandomSpawner do.
            _peepSpawnerDictionary[building] = null;

            UpdateSpawnerRegion( spawner, 0 );
        }

        // This also recomputes the peep limit through UpdatePeepLimit.
        UpdateNumActiveBusinesses();
    }

    private void OnPlacementStarted( GameObject movedItem ) {
        UpdateSpawnerValidity( movedItem );

        // find any peeps that are currently walking in the footprint of the item we're placing
        AlertPeepsOfBuildingPlacement( movedItem );
    }

    private void OnPlacementDrag( PlacementControllerBase.DRAG_EVENT_PHASE dragPhase, GameObject selectedEntity, PlacementControllerBase pcb ) {
        AlertPeepsOfBuildingPlacement( selectedEntity );
    }

    private void AlertPeepsOfBuildingPlacement( GameObject entityMoving ) {
        if ( entityMoving != null ) {
            List<Peep> affectedPeeps = new List<Peep>();
            
            SVObstruction obs = entityMoving.GetComponent<SVObstruction>();
            // The 100 margin widens the box on each side, and 0.51 reaches slightly past half the
            // footprint. At most 10 peeps are alerted per call.
            float width = 100;
            float height = 100;
            if ( obs != null ) {
                width += SVObstructionManager.ObstructionToIso( obs.currentSizeX * 0.51f );
                height += SVObstructionManager.ObstructionToIso( obs.currentSizeZ * 0.51f );
            }

            GetPeepsWithinFootprint( entityMoving.transform.position, width, height, ref affectedPeeps, 10 );

            for ( int i = affectedPeeps.Count - 1; i >= 0; i-- ) { // In reverse order to avoid out of order iteration because we'll be potentially removing things
                Peep p = affectedPeeps[i];
                if ( p != null && p.CanInterrupt ) {
                    p.Controller.RunInteraction( new PILookAtBuilding( entityMoving ), null, true );
                }
            }
        }
    }

    public void AlertPeepsOfLevelUp( bool flag ) {
        // The static flag is stored even when false; false starts no interaction.
        PICelebrateLevelUp.keepRunning = flag;
        if ( flag ) {
            List<Peep> affectedPeeps = _allPeeps;

            for ( int i = 0; i < affectedPeeps.Count; i++ ) {
                Peep p = affectedPeeps[i];
                if ( p != null && p.CanInterrupt ) {
                    p.Controller.RunInteraction( new PICelebrateLevelUp(), null, true );
                }
            }
        }
    }

    private void OnPlacementDone( GameObject item, bool result ) {
        // Road adjacency is refreshed before the spawner is re-checked at the new spot.
        StreetDetector theStreetDetector = item.GetComponent<StreetDetector>();
        if ( theStreetDetector != null ) {
            theStreetDetector.CheckForAdjacentRoads();
        }
        UpdateSpawnerValidity( item );
    }

    private void OnUpgrade( UpgradeableBuilding building, int level, bool isSkip ) {
        UpdateSpawnerValidity( building.gameObject );
    }

    private void OnUpgradeFinished( UpgradeableBuilding building, int level ) {
        UpdateSpawnerValidity( building.gameObject );
    }

    private bool IsSpawner( GameObject entity ) {
        SVDataScript ds = entity.GetComponent<SVDataScript>();

        if ( ds == null ) {
            return false;
        }

        ProtoBuilding protoB = SVProtoDatabase.GetDataByTypeAndId<ProtoBuilding>( ds.ProtoInstanceName );

        if ( protoB == null ) {
            return false;
        }

        IProtoNavigationPoint navPoint = SVProtoDatabase.GetDataByTypeAndId<IProtoNavigationPoint>( ds.ProtoInstanceName );

        // A missing peepSpawnBehavior counts as spawning, since only "none" and "decoration" are
        // excluded.
        if ( navPoint != null && protoB != null && protoB.peepSpawnBehavior != "none" && protoB.peepSpawnBehavior != "decoration" ) {
            return true;
        }

        return false;
    }

    // Update the peep spawn limit and default value (this is cached so it's not quite live with all changes)
    // NOTE: This isn't a true reversal of the piecewise linear equation in ProtoPeepManager.GetNumberPeepsAt(pop)
    //     returning a population from a peep count the returned population could map to a completely different
    //     peep count.
    private void UpdatePeepLimit() {
        int population = InventoryHelper.GetItemCount( "Population" );

        // actively find the interval we are in by binary search
        int lower = 0;
        // peepCountAtPopulation must hold at least one entry, because entries are indexed below
        // without a length check. The search also assumes keys ascend by population.
        int upper = _managerData.peepCountAtPopulation.Length;
        int middle;

        int last = upper;
        while ( lower <= upper && lower < last - 1) {
            middle = ( ( upper - lower ) / 2 ) + lower;
            var kvp = _managerData.peepCountAtPopulation[middle];
            if ( kvp.Key < population ) {
                lower = middle + 1;
                continue;
            } else {
                if ( middle > 0 ) {
                    var kvp2 = _managerData.peepCountAtPopulation[middle - 1];
                    if ( kvp2.Key < population ) {
                        lower = middle;
                        break;
                    } else {
                        upper = middle - 1;
                        continue;
                    }
                } else {
                    lower = middle;
                    break;
                }
            }
        }

        // actually make sure we don't select an out of range value
        lower = Mathf.Max( 0, lower - 1 );
        upper = Mathf.Min( lower + 1, last - 1 );
        var lowKvp = _managerData.peepCountAtPopulation[lower];
        var highKvp = _managerData.peepCountAtPopulation[upper];

        // interpolate between the two bounds
        float perc = (float)( population - lowKvp.Key ) / (float)Mathf.Max( 1, highKvp.Key - lowKvp.Key );
        _currentPeepLimit = (int)Mathf.Lerp( lowKvp.Value, highKvp.Value, perc );
        _currentPeepLimit = Mathf.Min( _currentPeepLimit, MAX_PEEPS );

        // Procudes a number between as high as 2x from baseline with funded businesses (caps at ~40)
        _currentPeepLimit = Mathf.Min( 2 * _currentPeepLimit, _currentPeepLimit + 5 * _numFundedBusinesses );

        UpdatePeepLimitFromDefcon();
    }

    public static void GetPeepsWithinFootprint( Vector3 pos, float halfWidth, float halfHeight, ref List<Peep> peeps, int maxToAdd ) {
        List<Peep> validPeeps = Instance._allPeeps;

        // Peeps already in the list are skipped, so repeated calls with one list add no
        // duplicates. maxToAdd limits only the peeps this call adds. Bounds are inclusive, and
        // only x and z are compared.
        for ( int i = 0; i < validPeeps.Count && maxToAdd > 0; i++ ) {
            Peep p = validPeeps[i];
            if ( p == null || !p.CanInterrupt ) { continue; }
            if ( peeps.Contains( p ) ) { continue; }

            Vector3 peepPos = p.gameObject.transform.position;
            if ( peepPos.x <= pos.x + halfWidth && peepPos.x >= pos.x - halfWidth &&
                 peepPos.z <= pos.z + halfHeight && peepPos.z >= pos.z - halfHeight ) {
                // the peep is in the box defined by the footprint
                peeps.Add( p );
                --maxToAdd;
            }
        }
    }

    public static void GetPeepsWithinRadius( Vector3 pos, float radius, ref List<Peep> affectedPeeps, int maxToAdd, string bodyType = "", string prefabPattern = "" ) {
        List<Peep> validPeeps = Instance._allPeeps;
        // Squared once so it compares with SqrMagnitude without a square root; a radius of 10
        // becomes 100.
        radius *= radius;

        for ( int i = 0; i < validPeeps.Count && maxToAdd > 0; i++ ) {
            Peep p = validPeeps[i];
            if ( p == null || !p.CanInterrupt ) { continue; }
            if ( affectedPeeps.Contains( p ) ) { continue; }

            if ( !string.IsNullOrEmpty( bodyType ) ) {
                if ( p.PeepData.bodyType != bodyType ) {
                    continue;
                }
            }
            if ( !string.IsNullOrEmpty( prefabPattern ) ) {
                if ( !p.PeepData.prefab.Contains( prefabPattern ) ) {
                    continue;
                }
            }

            if ( Vector3.SqrMagnitude( p.gameObject.transform.position - pos ) <= radius ) {
                affectedPeeps.Add( p );
                --maxToAdd;
            }
        }
    }

    // Tests whether peepPos lies inside the rectangle centered on objPos
    public bool PeepCollisionTest( Vector3 peepPos, Vector3 objPos, float widthHalf, float heightHalf ) {
        if ( peepPos.x <= objPos.x + widthHalf && peepPos.x >= objPos.x - widthHalf &&
            peepPos.z <= objPos.z + heightHalf && peepPos.z >= objPos.z - heightHalf ) {
            return true;
        } else {
            return false;
        }
    }

    public void HandleOnDefconChanged( int level ) {
        UpdatePeepLimit();
    }

    // ---------------------------- Event Handlers ---------------------------------------
    private void HandleVisitModeChanging( bool visitMode ) {
        // antiHang holds the count before the despawn. If DespawnImmediate did not take the peep
        // out of _allPeeps, it is removed below, so every pass shrinks the list and the loop ends.
        while ( _allPeeps.Count > 0 ) {
            int antiHang = _allPeeps.Count;
            Peep p = _allPeeps[0];
            if ( p != null ) {
                p.DespawnImmediate();
            }

            // RemoveImmediate should already remove the peep, but there are some edge cases I couldn't nail down, so just brute force it if it didn't happen
            if ( antiHang == _allPeeps.Count ) {
                _allPeeps.RemoveAt( 0 );
            }
        }

        // Rebuilds every list, the spawner maps and the custom peep table, so nothing from the
        // city being left is reused. Flagged custom peeps are spawned again on return through
        // SpawnFlaggedPeeps.
        CreatePeepLists();
    }

    private void HandleVisitModeChanged( bool visitMode ) {
        // Every entity is re-checked because CreatePeepLists emptied the spawner maps during
        // VisitModeChanging.
        SVEntitiesManager.Instance.VisitEntities(
        ( string id, HashSet<GameObject> list ) => {
            foreach ( GameObject go in list ) {
                if ( go != null ) {
                    UpdateSpawnerValidity( go );
                }
            }
        } );

        // The business count, peep limit and flagged peeps are refreshed only when returning to
        // the home city.
        if ( !visitMode ) {
            UpdateNumActiveBusinesses();
            SpawnFlaggedPeeps();
        }

    }
    // ---------------------------- Defcon Stuff ---------------------------------------

    private void UpdatePeepLimitFromDefcon() {
        ProtoDefconValues values = CityDefconManager.Instance.GetCityDefconValues();

        int peepLimit = values.numPeeps;

        // The defcon manager's result replaces the limit. This runs last in UpdatePeepLimit and
        // again on every alert-level change.
        _currentPeepLimit = CityDefconManager.Instance.GetDefconLimitedValue<int>( _currentPeepLimit, peepLimit );
    }


    // ----------------------------------------------------------------------------------
    // Private internal Classes and structs
    // ----------------------------------------------------------------------------------
    public class PeepSpawner {
        // these are the NavigationPoints that may be candidates to spawn

        private const long TIME_BETWEEN_SPAWNS = 5;
        public GameObject entity;
        public IProtoNavigationPoint navPoint;
        private long nextSpawnTime;

        public short region;

        public PeepSpawner( GameObject building, IProtoNavigationPoint data ) {
            entity = building;
            navPoint = data;
            // 0 lets a new spawner spawn at its first check.
            nextSpawnTime = 0;
        }

        public bool CanSpawnPeeps {
            get {
                bool timeIsUp = CanReceivePeeps && nextSpawnTime < SVTime.CurrentTime;
                if ( timeIsUp ) {
                    // make sure the business has been generating income for a certain period of time
                    HarvestableBuilding harv = entity.GetComponent<HarvestableBuilding>();
                    if ( harv && harv.LastFundedTime > 0 ) {
                        // Strictly more than BUSINESS_OPEN_PEEP_SPAWN_DELAY (10) SVTime units must
                        // pass since the last funding. A LastFundedTime of 0 skips this check.
                        timeIsUp &= ( SVTime.CurrentTime - harv.LastFundedTime > BUSINESS_OPEN_PEEP_SPAWN_DELAY );
                    }

                }

                return timeIsUp;
            }
        }

        public bool CanReceivePeeps {
            get {
                if ( entity == null ) {
                    return false;
                }

                bool retval = true;
                HarvestableBuilding harv = entity.GetComponent<HarvestableBuilding>();
                // A building with neither HarvestableBuilding nor StreetDetector always accepts
                // peeps. With both, it must be active and next to a road.
                if ( harv ) {
                    retval &= ( harv.IsActive );
                }

                if ( retval ) {
                    var streetDetector = entity.GetComponent<StreetDetector>();
                    if ( streetDetector != null ) {
                        retval = streetDetector.IsAdjacentToRoads;
                    }
                }
                return retval;
            }
        }

        public void SpawnedPeep() {
            nextSpawnTime = SVTime.CurrentTime + TIME_BETWEEN_SPAWNS;
        }

        public string SpawnerDescription() {
            return string.Format( "spawner at {0}", entity.transform.localPosition );
        }
    }

    private struct PeepSpawnData {
        public PeepSpawner spawner;
        public Vector3 pos;
    }
}
