/*
 * Keeps the pedestrian path grid in step with the city's obstruction map. When the obstruction map
 * is generated, it builds a fresh PathGridComponent spanning the obstruction world bounds and
 * registers it as this manager's path terrain. When the heightmap is generated, the heightmap is
 * attached to that grid. The grid must therefore exist before the heightmap event arrives, or an
 * error is logged instead. Obstructions added or removed later mark their footprint cells blocked
 * or free. All four static events are subscribed in Awake and released in OnDestroy.
 */
using UnityEngine;

public class PeepPathManager : PathManagerComponent
{
    // Singleton access
    public static PeepPathManager Instance
    {
        get { return SVSingleton<PeepPathManager>.Get(); }
    }

    public PathGridComponent PathGridComp
    {
        get { return m_pathGridComp; }
    }

    /// <summary>
    /// Replaced every time the obstruction map is regenerated; null until the first generation.
    /// </summary>
    private PathGridComponent m_pathGridComp = null;

    protected override void Awake()
    {
        base.Awake();

        SVObstructionManager.ObstructionMapGenerated += InitializePathTerrain;
        Heightmap.HeightmapGenerated += InitializeHeightmap;

        SVObstruction.OnSVObstructionAdded += OnSVObstructionAdded;
        SVObstruction.OnSVObstructionRemoved += OnSVObstructionRemoved;
    }

    /// <summary>
    /// Overridden empty so the base Start does not run; setup waits for the obstruction-map event
    /// instead.
    /// </summary>
    protected override void Start()
    {
    }

    private void OnDestroy()
    {
        // Unsubscribing keeps the static events from calling into a destroyed manager.
        SVObstructionManager.ObstructionMapGenerated -= InitializePathTerrain;
        Heightmap.HeightmapGenerated -= InitializeHeightmap;

        SVObstruction.OnSVObstructionAdded -= OnSVObstructionAdded;
        SVObstruction.OnSVObstructionRemoved -= OnSVObstructionRemoved;
    }

    private void OnSVObstructionAdded(SVObstruction obstruction)
    {
        SetPathFootprint(obstruction, true);
    }

    private void OnSVObstructionRemoved(SVObstruction obstruction)
    {
        SetPathFootprint(obstruction, false);
    }

    private void InitializePathTerrain()
    {
        // Rebuild path grid as obstructions confict
        if (m_pathGridComp != null)
            Destroy(m_pathGridComp.gameObject);

        GameObject gridGO = new GameObject("PeepPathGrid");
        gridGO.transform.parent = transform;
        // Adding the component while the object is inactive delays its Awake until
        // SetActive(true), so every field below is set before the grid initialises.
        gridGO.SetActive(false);
        m_pathGridComp = gridGO.AddComponent<PathGridComponent>();
        // Also stored as the inherited path terrain, which SetPathFootprint reads back as
        // PathTerrain.
        m_pathTerrainComponent = m_pathGridComp;

        float x = SVObstructionManager.ObstructionToIso(SVObstructionManager.WORLD_MIN_EDGE_X);
        float z = SVObstructionManager.ObstructionToIso(SVObstructionManager.WORLD_MIN_EDGE_Y);

        gridGO.transform.position = new Vector3(x, gridGO.transform.position.y, z);
        // The grid spans the obstruction map's bounds; for example, a min Y edge of 0 and a max of
        // 100 gives 100 rows.
        m_pathGridComp.m_numberOfRows = SVObstructionManager.WORLD_MAX_EDGE_Y - SVObstructionManager.WORLD_MIN_EDGE_Y;
        m_pathGridComp.m_numberOfColumns = SVObstructionManager.WORLD_MAX_EDGE_X - SVObstructionManager.WORLD_MIN_EDGE_X;
        m_pathGridComp.m_cellSize = SVObstructionManager.tileSize;
        m_pathGridComp.m_debugShow = false;
        m_pathGridComp.m_debugShowObstructions = false;
        m_pathGridComp.m_debugColor = Color.white;
        m_pathGridComp.m_pathNodeLocation = SimpleAI.Navigation.PathGrid.ePathNodeLocation.kLowerLeft;

        gridGO.SetActive(true);

        // The base manager is initialised only after the grid is active and sized.
        Initialize();
    }

    private void InitializeHeightmap()
    {
        if (m_pathGridComp != null)
        {
            m_pathGridComp.PathGrid.Heightmap = Heightmap.Current;
        }
        else
        {
            Debug.LogError("Unable to initialize Heightmap. PathGridComponent is null.");
        }
    }

    /// <summary>
    /// Converts the obstruction's start index to a 1-based inner range. Trace for size 3 starting
    /// at index 4: x becomes 5, step_x is 7, and the loop marks columns 5 and 6, so size-1 cells
    /// per axis. Size 1 marks none.
    /// </summary>
    private void SetPathFootprint(SVObstruction obstruction, bool solid)
    {
        if (obstruction == null) { return; }
        int x = 0, y = 0;
        SVObstructionManager.GetStartObstruction(obstruction.transform.position, obstruction.currentSizeX, obstruction.currentSizeZ, out x, out y);

        x++;
        y++;
        int step_x = Mathf.Max(x, x + obstruction.currentSizeX - 1);
        int step_z = Mathf.Max(y, y + obstruction.currentSizeZ - 1);
        var pathGrid = PathTerrain as SimpleAI.Navigation.PathGrid;
        // Returns with nothing marked when no PathGrid terrain exists yet.
        if (pathGrid == null) { return; }
        for (int i = x; i < step_x; ++i)
        {
            for (int j = y; j < step_z; ++j)
            {
                float x1 = SVObstructionManager.ObstructionToIso(i);
                float z1 = SVObstructionManager.ObstructionToIso(j);
                Vector3 p = new Vector3(x1, 0, z1);
                // Each cell is addressed by its iso position at height 0 and set blocked or free
                // according to solid.
                pathGrid.SetOccupied(SimpleAI.Navigation.PathGrid.eOccupancyMapType.kBlocked, p, solid);
            } // for::j             
        } // for::i
    }
}
