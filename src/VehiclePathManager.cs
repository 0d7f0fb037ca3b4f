/*
 * Builds the vehicle pathfinding grid and a finer steering grid over the same area, and rebuilds
 * both whenever the obstruction map is regenerated. The path grid starts fully blocked. City
 * project animations then block or unblock the cells under their obstruction footprints as they
 * start and end. The heightmap can attach only after a path grid exists, so the obstruction map
 * event must come before the heightmap event for that step to succeed.
 */
using UnityEngine;
using SimpleAI.Navigation;

public class VehiclePathManager : PathManagerComponent
{
    // Pathing Code
    private PathGridComponent m_pathGridComp = null;

    // Steering
    private SteeringGridComponent _steeringGridComponent;

    #region INSTANCE

    // Singleton
    static public VehiclePathManager Instance { get { return SVSingleton<VehiclePathManager>.Get(); } }

    #endregion
    #region PROPERTIES

    public PathGridComponent PathGridComp { get { return m_pathGridComp; } }

    public SteeringGrid Steering
    {
        get { return _steeringGridComponent.SteeringGrid; }
    }

    #endregion

    #region MESSAGE METHODS

    protected override void Awake()
    {
        base.Awake();

        // Listen for updated so we can maintain our obstruction map
        SVObstructionManager.ObstructionMapGenerated += this.InitializePathTerrain;
        Heightmap.HeightmapGenerated += InitializeHeightmap;

        CityProjectAnimation.CityProjectAnimationCreated += OnCityProjectAnimationCreated;
        CityProjectAnimation.CityProjectAnimationEnded += OnCityProjectAnimationEnded;

        // Created once and reused; only its position and dimensions change when the terrain is
        // rebuilt.
        GameObject steeringGridObject = new GameObject("SteeringGrid");
        steeringGridObject.transform.parent = transform;

        _steeringGridComponent = steeringGridObject.AddComponent<SteeringGridComponent>();
    }

    /// <summary>
    /// Empty override of the base Start; grid setup happens when the obstruction map event arrives.
    /// </summary>
    protected override void Start()
    {
    }

    void OnDestroy()
    {
        // Remove the delegate binding
        SVObstructionManager.ObstructionMapGenerated -= this.InitializePathTerrain;
        Heightmap.HeightmapGenerated -= this.InitializeHeightmap;

        CityProjectAnimation.CityProjectAnimationCreated -= OnCityProjectAnimationCreated;
        CityProjectAnimation.CityProjectAnimationEnded -= OnCityProjectAnimationEnded;
    }

    #endregion

    #region METHODS

    private void InitializePathTerrain()
    {
        // Clear out the previous instance
        if (m_pathGridComp != null)
        {
            // The old grid object is destroyed before the new one is made, so a rebuild does not
            // leave a second grid.
            GameObject.Destroy(m_pathGridComp.gameObject);
        }

        GameObject obj = new GameObject("VehiclePathGrid");
        obj.transform.parent = this.transform;
        // The component is added while the object is inactive, so its Awake is deferred to
        // SetActive(true), by which point rows, columns and cell size below are set.
        obj.SetActive(false);

        m_pathGridComp = obj.AddComponent<PathGridComponent>();
        m_pathTerrainComponent = m_pathGridComp;

        float xPos = SVObstructionManager.ObstructionToIso(SVObstructionManager.WORLD_MIN_EDGE_X);
        float yPos = SVObstructionManager.ObstructionToIso(SVObstructionManager.WORLD_MIN_EDGE_Y);
        obj.transform.position = new Vector3(xPos, obj.transform.position.y, yPos);

        // One path cell per obstruction tile across the world bounds; for example, Y edges of 0
        // and 100 give 100 rows.
        m_pathGridComp.m_numberOfRows = SVObstructionManager.WORLD_MAX_EDGE_Y - SVObstructionManager.WORLD_MIN_EDGE_Y; 
		m_pathGridComp.m_numberOfColumns = SVObstructionManager.WORLD_MAX_EDGE_X - SVObstructionManager.WORLD_MIN_EDGE_X;
        m_pathGridComp.m_cellSize = SVObstructionManager.tileSize;

		m_pathGridComp.m_debugShow = false;
		m_pathGridComp.m_debugShowObstructions = false;
		m_pathGridComp.m_debugColor = Color.white;
		m_pathGridComp.m_pathNodeLocation = PathGrid.ePathNodeLocation.kCenter;

        obj.SetActive(true);

        // set the steering grid position
        _steeringGridComponent.transform.position = new Vector3(xPos, obj.transform.position.y, yPos);

        // initialize the steering grid, for vehicles this should be the same dimensions, but half the path grid's cell size
        _steeringGridComponent.Initialize(_steeringGridComponent.transform.position, m_pathGridComp.m_numberOfRows*2, m_pathGridComp.m_numberOfColumns*2, m_pathGridComp.m_cellSize / 2.0f, false);

        // Runs after m_pathTerrainComponent points at the new grid and before every cell is marked
        // blocked.
        Initialize();

        // Set the entire map to be occupied so that only cars can move along pathable cells
        int numCells = m_pathGridComp.PathGrid.NumberOfCells;
        // Within this class, cells are later opened only by SetPathFootprint with solid false.
        for (int cell = 0; cell < numCells; ++cell)
        {
            m_pathGridComp.PathGrid.SetOccupied(PathGrid.eOccupancyMapType.kBlocked, cell, true);
        }
    }

    // Callback for Heightmap HeightmapGenerated delegate binding.
    private void InitializeHeightmap()
    {
        // Needs the grid built by InitializePathTerrain; if the heightmap event fires first, the
        // error is logged and no heightmap is attached.
        if (m_pathGridComp != null)
        {
            m_pathGridComp.PathGrid.Heightmap = Heightmap.Current;
        }
        else
        {
            Debug.LogError("Unable to initialize Heightmap. PathGridComponent is null.");
        }
    }

    #endregion

    #region EVENT HANDLER

    // Check to see if our effects or city project timeline has changed the underlying obstruction map, and if so, then rebuild changed tiles.
    private void OnCityProjectAnimationCreated(CityProjectAnimation cityProjectAnimation)
    {
        if (cityProjectAnimation != null && cityProjectAnimation.Obstruction != null)
        {
            // An animation's start blocks its footprint, and the matching end handler clears the
            // same cells.
            SetPathFootprint(cityProjectAnimation.Obstruction, true);
        }
    }

    private void OnCityProjectAnimationEnded(CityProjectAnimation cityProjectAnimation)
    {
        if (cityProjectAnimation != null && cityProjectAnimation.Obstruction != null)
        {
            SetPathFootprint(cityProjectAnimation.Obstruction, false);
        }
    }

    private void SetPathFootprint(SVObstruction obstruction, bool solid)
    {
        int worldX = 0;
        int worldY = 0;
        SVObstructionManager.GetStartObstruction(obstruction.transform.position, obstruction.currentSizeX, obstruction.currentSizeZ, out worldX, out worldY);

        // Max stops the range from running backwards, so a negative size gives an empty range.
        // Example: start 10 with size 3 covers tiles 10, 11 and 12.
        int maxX = Mathf.Max(worldX, worldX + obstruction.currentSizeX);
        int maxY = Mathf.Max(worldY, worldY + obstruction.currentSizeZ);

        PathGrid grid = this.PathTerrain as PathGrid;
        for (int x = worldX; x < maxX; x++)
        {
            for (int y = worldY; y < maxY; y++)
            {
                // Each obstruction tile is converted to iso space and marked by world position, so
                // the grid resolves it to the matching cell.
                float isoX = SVObstructionManager.ObstructionToIso(x);
                float isoY = SVObstructionManager.ObstructionToIso(y);
                Vector3 pos = new Vector3(isoX, 0, isoY);
                grid.SetOccupied(PathGrid.eOccupancyMapType.kBlocked, pos, solid);
            }
        }
    }

    #endregion
}
