/*
 * Keeps a per-cell grid of which obstruction and which street tile occupy each world cell, keeps
 * the open sides of neighbouring street tiles in step, and works out which streets can be reached
 * from fixed entry cells. Obstruction add and remove events flow through RegisterObstruction and
 * DeregisterObstruction into AddStreetTile and RemoveStreetTile. These update tile sides, the
 * road-end cache, and the peep and vehicle navigation grids, and once entities are loaded they
 * rerun a flood fill from the entry tiles that also follows tunnel node pairs. Each tile's
 * IsConnected flag chooses which of two merged meshes it joins, and disconnected roads pulse while
 * any remain. Initialize must size the grids (on ObstructionMapGenerated) before any registration,
 * and connectivity is first computed in OnAllEntitiesLoaded. The rest are footprint, adjacency and
 * straight-run queries over the same grids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WorldCellManager : MonoBehaviour
{
  public Transform[] streetPrefabs;
  public Vector2i Dimensions;
  /// <summary>
  /// Indexed [X, Z] in cell coordinates, which are obstruction coordinates shifted by the world
  /// minimum edges; a cell keeps the first obstruction registered on it.
  /// </summary>
  public SVObstruction[,] Obstructions;
  /// <summary>
  /// Parallel to Obstructions: holds the StreetTile component of the cell's obstruction, or null
  /// when the cell has no street.
  /// </summary>
  public StreetTile[,] StreetTiles;
  public Material ConnectedMaterial;
  public Material DisconnectedMaterial;

  /// <summary>
  /// Street meshes are split between these two groups by the tile's IsConnected value at the time
  /// it is added; MergeRoads rebuilds and shows both.
  /// </summary>
  [HideInInspector] public MeshMergeContainer connectedMesh;
  [HideInInspector] public MeshMergeContainer disconnectedMesh;

  public delegate void EndpointRemovedHandler(Vector2 location);
  public delegate void ObstructionRegisterHandler(SVObstruction obstruction);
  public delegate void StreetsManagerInitializedHandler();
  /// <summary>
  /// These events are static, so handlers stay attached across instances and must be removed by
  /// their owners.
  /// </summary>
  public static event EndpointRemovedHandler EndpointRemoved;
  public static event StreetsManagerInitializedHandler StreetsManagerInitialized;
  public static event ObstructionRegisterHandler OnObstructionRegister;
  public static event ObstructionRegisterHandler OnObstructionDeregister;

  /// <summary>
  /// As stepped by GetRoadCellsInStraightLineFromRoadCell, North is +z, East is +x, West is -x and
  /// South is -z; FindRoadCellsInARowAroundObstruction tries them in this declaration order.
  /// </summary>
  private enum TravelDirection
  {
    North,
    East,
    West,
    South
  };

  public static WorldCellManager Instance
  {
    get
    {
      return SVSingleton<WorldCellManager>.Get();
    }
  }

  public static bool Initialized { get; private set; }
  /// <summary>
  /// The null check avoids invoking the event when no handler is attached.
  /// </summary>
  public static void RaiseEndpointRemoved(Vector2 location)
  {
    if(EndpointRemoved != null)
    {
      EndpointRemoved(location);
    }
  }

  /// <summary>
  /// One-way links from the street under a tunnel's first node to the street under its paired node,
  /// rebuilt on every connectivity pass; ConnectNeighbors only follows a link from its key tile.
  /// </summary>
  private Dictionary<StreetTile, StreetTile> connectedStreetPairs = new Dictionary<StreetTile, StreetTile>();
  /// <summary>
  /// Tiles reached by the last flood fill; its count against _numCurrentStreets decides
  /// IsAllConnected and DisconnectedStreetCount.
  /// </summary>
  private HashSet<StreetTile> _connectivitySet = new HashSet<StreetTile>();
  /// <summary>
  /// Cells of placeholder streets, checked by UpdateTileSideBetween so a real tile can open a side
  /// toward a placeholder that is not in the grid.
  /// </summary>
  private HashSet<int>        _placeholderStreetHashes = new HashSet<int>();
  /// <summary>
  /// Flood-fill roots for CheckRoadConnectivity; entries whose tile has been destroyed compare
  /// equal to null under Unity's equality and are skipped there.
  /// </summary>
  private List<StreetTile>    _entryStreetTiles;
  /// <summary>
  /// Zero means not yet counted; CheckRoadConnectivity resets and recounts it on each pass.
  /// </summary>
  private int                _numCurrentStreets = 0;

  /// <summary>
  /// Set once all entities are loaded; until then adding or removing tiles does not trigger
  /// connectivity passes.
  /// </summary>
  private bool _loaded = false;

  /// <summary>
  /// Cells whose tile has exactly one open side, maintained by UpdateRoadEndCache; entries may
  /// outlive their tile, so readers recheck the grid.
  /// </summary>
  public List<WorldCell>  roadEnds = new List<WorldCell>();

  public int NumCurrentStreets
  {
    get
    {
      // Counts lazily: with three streets in the grid the first call counts 3 and later calls
      // return the cached 3; with no streets it rescans on every call.
      if (_numCurrentStreets == 0)
      {
        for (int x = 0; x < Dimensions.x; x++)
        {
          for (int z = 0; z < Dimensions.z; z++)
          {
            if (StreetTiles[x, z] != null)
            {
              _numCurrentStreets++;
            }
          }

        }
      }
      return _numCurrentStreets;
    }
  }

  /// <summary>
  /// Reads the field rather than NumCurrentStreets, so it is only meaningful after a
  /// CheckRoadConnectivity pass has counted streets.
  /// </summary>
  public bool IsAllConnected
  {
    get
    {
      return _connectivitySet.Count == _numCurrentStreets;
    }
  }

  public int DisconnectedStreetCount
  {
    get
    {
      return _numCurrentStreets - _connectivitySet.Count;
    }
  }

  public void Initialize()
  {
    // Edges are inclusive, so a minimum X edge of -40 and a maximum of 39 give 80 columns.
    Dimensions.x = SVObstructionManager.WORLD_MAX_EDGE_X - SVObstructionManager.WORLD_MIN_EDGE_X + 1;
    Dimensions.z = SVObstructionManager.WORLD_MAX_EDGE_Y - SVObstructionManager.WORLD_MIN_EDGE_Y + 1;
    // Fresh arrays drop every earlier registration; obstructions must be registered again to
    // appear in the grid.
    Obstructions = new SVObstruction[Dimensions.x, Dimensions.z];
    StreetTiles = new StreetTile[Dimensions.x, Dimensions.z];
    _entryStreetTiles = new List<StreetTile>(0);
    // -1 matches no cell, so ConnectNeighbors treats no empty cell as a selected road.
    selectedStreetCoordinates.x = -1;
    selectedStreetCoordinates.z = -1;
    // A pulse left running from an earlier grid would keep animating the disconnected material.
    if(pulsing != null)
    {
      this.StopCoroutine(pulsing);
    }
    _isPulsing = false;
    Initialized = true;
  }

  /// <summary>
  /// Wires the grid to obstruction, placement and load events; Initialize runs when the obstruction
  /// map is generated, so the arrays exist before obstructions start registering.
  /// </summary>
  public void Awake()
  {
    SVVisitModeManager.VisitModeChanging += HandleVisitModeChanging;
    SVVisitModeManager.VisitModeChanged += HandleVisitModeChanged;
    SVObstruction.OnSVObstructionAdded += OnSVObstructionAdded;
    SVObstruction.OnSVObstructionRemoved += OnSVObstructionRemoved;
    SVEngineNotifications.EntityMoveIntoNewCell += OnEntityMoveIntoNewCell;
    EntityPlacementController.PlacementStorageStarted += HandlePlacementStored;
    SVEngineNotifications.PlacementRotated += HandlePlacementRotated;
    SVObstructionManager.ObstructionMapGenerated += Initialize;
    SVEntityChunkManager.LoadAddedEntitiesComplete += this.OnAllEntitiesLoaded;

    // Separate parents keep the connected and disconnected merged meshes under this object as
    // distinct groups.
    GameObject connectedParent = new GameObject("streets_connected");
    connectedParent.transform.parent = this.transform;

    GameObject disconnectedParent = new GameObject("streets_disconnected");
    disconnectedParent.transform.parent = this.transform;

    connectedMesh = new MeshMergeContainer(connectedParent);
    disconnectedMesh = new MeshMergeContainer(disconnectedParent);
  }

  /// <summary>
  /// Every subscription from Awake is removed here, since the static events would otherwise keep
  /// calling a destroyed manager.
  /// </summary>
  void OnDestroy()
  {
    SVVisitModeManager.VisitModeChanging -= HandleVisitModeChanging;
    SVVisitModeManager.VisitModeChanged -= HandleVisitModeChanged;
    SVObstruction.OnSVObstructionAdded -= OnSVObstructionAdded;
    SVObstruction.OnSVObstructionRemoved -= OnSVObstructionRemoved;
    SVEngineNotifications.EntityMoveIntoNewCell -= OnEntityMoveIntoNewCell;
    EntityPlacementController.PlacementStorageStarted -= HandlePlacementStored;
    SVEngineNotifications.PlacementRotated -= HandlePlacementRotated;
    SVObstructionManager.ObstructionMapGenerated -= Initialize;
    SVEntityChunkManager.LoadAddedEntitiesComplete -= this.OnAllEntitiesLoaded;
  }

  /// <summary>
  /// Empties both mesh groups and reallocates the grids, so the new mode starts with no registered
  /// cells.
  /// </summary>
  private void HandleVisitModeChanging(bool visitMode)
  {
    connectedMesh.Clear();
    disconnectedMesh.Clear();
    Initialized = false;
    Initialize();
  }

  /// <summary>
  /// Notifies listeners first, then defers sorting the tiles into mesh groups to a coroutine.
  /// </summary>
  private void HandleVisitModeChanged(bool visitMode)
  {
    if(StreetsManagerInitialized != null)
    {
      StreetsManagerInitialized();
    }

    this.StartCoroutine(CheckStreetTiles());
  }

  IEnumerator CheckStreetTiles()
  {
    // Waiting until the end of the frame lets tiles registered later in the same frame be included
    // in the rebuild.
    yield return new WaitForEndOfFrame();

    connectedMesh.Clear();
    disconnectedMesh.Clear();

    for (int x = 0; x < Dimensions.x; x++)
    {
      for (int z = 0; z < Dimensions.z; z++)
      {
        if (StreetTiles[x, z] != null)
        {
          // Sorting relies on IsConnected as last computed; no connectivity pass runs here.
          if (StreetTiles[x, z].IsConnected)
          {
            connectedMesh.AddMesh(StreetTiles[x, z]);
          }
          else
          {
            disconnectedMesh.AddMesh(StreetTiles[x, z]);
          }
        }
        
      }
    }

    // The mesh groups are only rebuilt when MergeRoads' own conditions hold.
    MergeRoads();
  }

  void UpdateTunnelRoadConnectivity(Transform updatedTransform)
  {
    PathSegment pathSeg = updatedTransform.GetComponentInChildren<PathSegment>();
    // Only objects carrying a PathSegment that creates road connectivity can change reachability,
    // so other moves skip the full rescan.
    if (pathSeg != null && pathSeg.CreateRoadConnectivity)
    {
      // The cell argument has no effect on the result: CheckRoadConnectivity always recomputes the
      // whole grid.
      CheckRoadConnectivity(new WorldCell(), null);
      this.MergeRoads();
    }
  }


  void OnSVObstructionAdded(SVObstruction obstruction)
  {
    RegisterObstruction(obstruction);
  }

  void OnSVObstructionRemoved(SVObstruction obstruction)
  {
    DeregisterObstruction(obstruction);
  }

  void OnEntityMoveIntoNewCell(GameObject movedItem, Vector3 oldPosition)
  {
    UpdateTunnelRoadConnectivity(movedItem.transform);
  }

  void HandlePlacementStored(GameObject selectedEntity)
  {
    //Clear any paths on the tunnels and update the  connectivity
    bool needUpdate = false;
    // Clearing each tunnel's path before the connectivity pass keeps a stored tunnel from linking
    // streets through its nodes.
    foreach (var comp in selectedEntity.transform.GetComponentsInChildren<PathSegment>())
    {
      comp.ClearPath();
      needUpdate = true;
    }

    // Objects without PathSegments skip the rescan entirely.
    if (needUpdate)
    {

      UpdateTunnelRoadConnectivity(selectedEntity.transform);
    }
  }

  void HandlePlacementRotated(GameObject selectedEntity)
  {
    UpdateTunnelRoadConnectivity(selectedEntity.transform);
  }

  public StreetTile GetStreetTile(WorldCell cell)
  {
    // Out-of-range cells yield null instead of throwing.
    return IsWithinArrayBounds(cell) ? StreetTiles[cell.X, cell.Z] : null;
  }

  public StreetTile GetStreetTileNoBoundsCheck(WorldCell cell)
  {
    // For callers that have already bounds-checked; an out-of-range cell throws
    // IndexOutOfRangeException.
    return StreetTiles[cell.X, cell.Z];
  }

  public SVObstruction GetObstruction(WorldCell cell)
  {
    return IsWithinArrayBounds(cell)? Obstructions[cell.X, cell.Z] : null;
  }

  public SVObstruction GetObstructionNoBoundsCheck(WorldCell cell)
  {
    return Obstructions[cell.X, cell.Z];
  }

  public bool DoesStreetTileExistAtIsoCoordinates(Vector3 location)
  {
    WorldCell cell = GetWorldCellAtIsoCoordinates(location);
    // The bounds check runs first so positions outside the grid return false instead of throwing.
    return IsWithinArrayBounds(cell) && StreetTiles[cell.X, cell.Z] != null;
  }

  public WorldCell GetWorldCellAtObstructionCoordinates(int x, int z)
  {
    // Shifts by the world minimum edges: with a minimum X edge of -40, obstruction x -38 becomes
    // cell X 2.
    return new WorldCell(x - SVObstructionManager.WORLD_MIN_EDGE_X,
                         z - SVObstructionManager.WORLD_MIN_EDGE_Y);
  }

  public WorldCell GetWorldCellAtIsoCoordinates(Vector3 groundPos)
  {
    // Converts each ground axis to obstruction coordinates first, then shifts into cell
    // coordinates.
    int xWorldCell = SVObstructionManager.IsoToObstruction(groundPos.x);
    int zWorldCell = SVObstructionManager.IsoToObstruction(groundPos.z);
    return GetWorldCellAtObstructionCoordinates(xWorldCell, zWorldCell);
  }

  public Vector2i GetObstructionCoordinates(WorldCell cell)
  {
    // Inverse of GetWorldCellAtObstructionCoordinates: cell X 2 with a minimum X edge of -40 gives
    // -38.
    return new Vector2i(cell.X + SVObstructionManager.WORLD_MIN_EDGE_X,
                        cell.Z + SVObstructionManager.WORLD_MIN_EDGE_Y);
  }

  /// <summary>
  /// Yields the footprint cells lazily, skipping any that fall outside the grid, so footprints over
  /// the world edge are clipped.
  /// </summary>
  public IEnumerable<WorldCell> GetWorldCellsUnderObstruction(SVObstruction obstruction)
  {
    var rect = GetObstructionFootprintRect(obstruction);
    for (int x = rect.X1; x < rect.X2; x++)
    {
      for (int z = rect.Z1; z < rect.Z2; z++)
      {
        WorldCell cell = new WorldCell(x, z);
        if(IsWithinArrayBounds(cell))
        {
          yield return cell; 
        }
      }
    }
  }

  /// <summary>
  /// Looks only at cells touching the footprint's sides, not diagonal corners, and collects
  /// obstructions there that have no street tile; the set removes duplicates from multi-cell
  /// neighbours.
  /// </summary>
  public HashSet<SVObstruction> GetAdjacentNonStreetObstructions(SVObstruction obstruction)
  {
    HashSet<SVObstruction> nonStreets = new HashSet<SVObstruction>();
    WorldCellRect rect = GetObstructionFootprintRect(obstruction);
    foreach(var possiblyAdjacent in GetAdjacentWorldCells(rect))
    {
      if(StreetTiles[possiblyAdjacent.X,possiblyAdjacent.Z] == null)
      {
        SVObstruction adjacent = Obstructions[possiblyAdjacent.X, possiblyAdjacent.Z];
        if(adjacent != null)
        {
          nonStreets.Add(adjacent);
        }
      }
    }
    return nonStreets;
  }

  public WorldCell? GetRandomRoadEndCell()
  {
    // Only connected road ends qualify; with none, the method returns null.
    List<WorldCell> roadEnds = GetRoadEndCellsConnected();

    if (roadEnds.Count > 0)
    {
      int randIndex = UnityEngine.Random.Range(0, roadEnds.Count);
      return roadEnds[randIndex];

    }

    return null;
  }

  protected List<WorldCell> GetRoadEndCellsConnected()
  {
    List<WorldCell> connected = new List<WorldCell>();
    // Rechecks bounds and the grid because roadEnds may still name cells whose tile was removed or
    // replaced.
    foreach (WorldCell worldCell in roadEnds)
    {

      if (IsWithinArrayBounds(worldCell)
          && StreetTiles[worldCell.X, worldCell.Z] != null &&
          StreetTiles[worldCell.X, worldCell.Z].IsConnected)
      {

        connected.Add(worldCell);
      }
    }
    return connected;
  }

  /// <summary>
  /// Every street cell starts a candidate eastward run and a candidate southward run, so
  /// overlapping runs are all returned: a row of four streets with numCellsInARow 3 yields two row
  /// entries.
  /// </summary>
  public List<List<WorldCell>> GetAllPossibleStreetCellsInARow(int numCellsInARow)
  {
    List<List<WorldCell>> fitCells = new List<List<WorldCell>>();
    
    for (int dimz = 0; dimz < Dimensions.z; dimz++)
    {
      for (int dimx = 0; dimx < Dimensions.x; dimx++)
      {
        if (StreetTiles[dimx, dimz] == null)
          continue; // no street at [dimx, dimz]

        // Check for separate chunk in same row
        List<WorldCell> sameRow = GetRoadCellsInStraightLineFromRoadCell(dimx, dimz, TravelDirection.East, numCellsInARow - 1);
        // A run stops short at a gap or the grid edge, so shorter lists are dropped here.
        if (sameRow.Count >= numCellsInARow)
          fitCells.Add(sameRow);

        // Check for separate chunk in same column
        List<WorldCell> sameCol = GetRoadCellsInStraightLineFromRoadCell(dimx, dimz, TravelDirection.South, numCellsInARow - 1);
        if (sameCol.Count >= numCellsInARow)
          fitCells.Add(sameCol);
      }
    }

    return fitCells;
  }

  /// <summary>
  /// Zero-based and exclusive at Dimensions, matching the array sizes set in Initialize.
  /// </summary>
  private bool IsWithinArrayBounds(WorldCell cell)
  {
    return cell.X >= 0 && cell.Z >= 0 && cell.X < Dimensions.x && cell.Z < Dimensions.z;
  }
  
  public void RegisterObstruction(SVObstruction obstruction)
  {
    // Walks the clipped footprint, claiming each cell for this obstruction and its street tile if
    // it has one.
    foreach (var cell in GetWorldCellsUnderObstruction(obstruction))
    {

      // Only register one obstruction per cell
      if (Obstructions[cell.X, cell.Z] != null)
      {
        // Stops the whole registration at the first occupied cell: cells already claimed keep this
        // obstruction, and OnObstructionRegister is not raised.
        return;
      }
      else
      {
        Obstructions[cell.X, cell.Z] = obstruction;

        // Obstructions without a StreetTile component store null, so the street grid marks those
        // cells as non-street.
        StreetTile streetTile = obstruction != null && obstruction.gameObject != null ? obstruction.GetComponent<StreetTile>() : null;

        if(streetTile != null && IsEntryStreetCell(cell) && !(streetTile is EntryStreetTile))
        {

          // Convert regular StreetTile to EntryStreetTile
          GameObject.Destroy(streetTile);
          // Destroy removes the old component after the current frame, but the grid and the entry
          // list refer only to the new EntryStreetTile.
          EntryStreetTile entryStreetTile = obstruction.gameObject.AddComponent<EntryStreetTile>();
          streetTile = entryStreetTile;
        }

        // The tile is stored before AddStreetTile because AddPeepNavigationWeights refuses
        // positions with no street in the grid.
        StreetTiles[cell.X, cell.Z] = streetTile;
        if (streetTile != null)
        {
          AddStreetTile(streetTile);
          // A tile with one open side is a road end; Contains keeps the list free of duplicates.
          if (streetTile.GetNumOpenSides() == 1 && !roadEnds.Contains(cell))
          {
            roadEnds.Add(cell);
          }
        }
      }
    }

    // Raised only when every footprint cell was free.
    if(OnObstructionRegister != null)
    {
      OnObstructionRegister(obstruction);
    }
  }

  /// <summary>
  /// The entry cells are four fixed grid cells; streets registered on them become flood-fill roots.
  /// </summary>
  bool IsEntryStreetCell(WorldCell cell)
  {
    int x = cell.X;
    int z = cell.Z;
    return (x == 55 && z == 79) ||
           (x == 59 && z == 31) ||
           (z == 63 && (x == 85 || x == 9));
  }
  
  private void DeregisterObstruction(SVObstruction obstruction)
  {
    // Releases each footprint cell this obstruction owns, then tears down its street tile.
    foreach (var cell in GetWorldCellsUnderObstruction(obstruction))
    {
      // Only deregister the obstruction if the obstruction belongs to the cell
      if (obstruction != Obstructions[cell.X, cell.Z])
      {
        // Ends the whole deregistration at the first cell owned by another obstruction, so
        // OnObstructionDeregister is not raised.
        return;
      }
      else
      {
        StreetTile streetTile = StreetTiles[cell.X, cell.Z];
        Obstructions[cell.X, cell.Z] = null;
        // The grid is cleared before RemoveStreetTile because RemovePeepNavigationWeights refuses
        // positions that still hold a street.
        StreetTiles[cell.X, cell.Z] = null;

        if (streetTile != null)
        {
          // The side count is read before the neighbours' sides are closed, so a road end is
          // dropped from the cache as it was registered.
          if (streetTile.GetNumOpenSides() == 1)
          {
            roadEnds.Remove(cell);
          }
          // With the grid cell already null, UpdateTileSides inside this call closes only the
          // neighbours' facing sides.
          RemoveStreetTile(cell, streetTile);
        }
      }
    }

    if(OnObstructionDeregister != null)
    {
      OnObstructionDeregister(obstruction);
    }
  }

  /// <summary>
  /// Keeps roadEnds equal to the set of cells with exactly one open side; List.Remove does nothing
  /// when the cell is absent.
  /// </summary>
  public void UpdateRoadEndCache(WorldCell cell, StreetTile streetTile)
  {
    if (streetTile.GetNumOpenSides() == 1)
    {
      if (!roadEnds.Contains(cell))
      {
        roadEnds.Add(cell);
      }
    }
    else
    {
      roadEnds.Remove(cell);
    }
  }

  /// <summary>
  /// Prefers the occupying object's own transform, then falls back to a computed cell centre for
  /// empty or out-of-range cells.
  /// </summary>
  public Vector3 GetWorldPosition(WorldCell cell)
  {
    if (IsWithinArrayBounds(cell))
    {
      var obstruction = Obstructions[cell.X, cell.Z];
      if (obstruction != null)
        return obstruction.transform.position;

      var streetTile = StreetTiles[cell.X, cell.Z];
      if (streetTile != null)
        return streetTile.transform.position;
    }

    return GetWorldPositionIgnoringContents(cell);
  }

  /// <summary>
  /// Returns Vector3.zero when the obstruction manager or heightmap is missing.
  /// </summary>
  public Vector3 GetWorldPositionIgnoringContents(WorldCell cell)
  {
    // fallback
    Vector3 pos = Vector3.zero;
    if(SVObstructionManager.Instance != null && Heightmap.Current != null)
    {
      // Half a tile is added so the point sits at the cell centre rather than its lower corner.
      pos.x = SVObstructionManager.ObstructionToIso(cell.X + SVObstructionManager.WORLD_MIN_EDGE_X) + SVObstructionManager.tileSize * 0.5f;
      pos.z = SVObstructionManager.ObstructionToIso(cell.Z + SVObstructionManager.WORLD_MIN_EDGE_Y) + SVObstructionManager.tileSize * 0.5f;
      // Height is sampled after x and z are set, so it is taken at the cell centre.
      pos.y = Heightmap.Current.SampleHeight(pos);
    }

    return pos;
  }

  public bool HasStreetTile(WorldCell cell, bool checkEnabled = false)
  {
    StreetTile tile = GetStreetTile(cell);
    // With checkEnabled, a disabled tile counts as absent.
    return tile != null && (!checkEnabled || tile.enabled);
  }

  /// <summary>
  /// Tiles added during loading skipped connectivity, so the first full pass, stat tracking and
  /// mesh merge run once everything is in.
  /// </summary>
  private void OnAllEntitiesLoaded()
  {
    _loaded = true;
    this.CheckRoadConnectivity(new WorldCell(), null);
    this.TrackDisconnectedBuildings();
    this.MergeRoads();
  }

  void OnApplicationPause(bool pause)
  {
    // Retracks disconnected buildings on resume, but only after the initial load.
    if (_loaded && !pause)
    {
      this.TrackDisconnectedBuildings();
    }
  }

  private void TrackDisconnectedBuildings()
  {
    if(!SVVisitModeManager.VisitMode)
    {
      // Not tracked in visit mode.
      StatManager.Instance.TrackDisconnectedBuildings();
    }
  }

  /// <summary>
  /// On success the street joins peep weighting and is unblocked for vehicles; otherwise it is only
  /// placed in the mesh group matching its IsConnected state.
  /// </summary>
  private bool AddStreetTile(StreetTile newStreetTile)
  {
    if (AddStreetTileInternal(newStreetTile))
    {
      AddPeepNavigationWeights(newStreetTile.transform.position);
      SetVehicleNavigationObstruction(newStreetTile.transform.position, false);
      return true;
    }
    else
    {
      if (newStreetTile.IsConnected)
      {
        // ContainsMesh keeps a tile from being added to a group twice.
        if (!connectedMesh.ContainsMesh(newStreetTile))
        {
          connectedMesh.AddMesh(newStreetTile);
        }
      }
      else
      {
        if (!disconnectedMesh.ContainsMesh(newStreetTile))
        {
          disconnectedMesh.AddMesh(newStreetTile);
        }
      }
      return false;
    }
  }

  /// <summary>
  /// Returns false for a null tile or when its cell already holds a different street or
  /// obstruction; otherwise opens sides and, once loaded, reruns connectivity.
  /// </summary>
  private bool AddStreetTileInternal(StreetTile newStreetTile)
  {
    if (newStreetTile == null)
    {
      return false;
    }

    // The cell comes from the tile's own position, which may differ from the footprint cell being
    // registered for multi-cell obstructions.
    WorldCell cell = GetWorldCellAtIsoCoordinates(newStreetTile.transform.position);

    StreetTile existingStreetTile = StreetTiles[cell.X, cell.Z];
    
    if (existingStreetTile != null && existingStreetTile != newStreetTile)
    {
      return false;
    }

    SVObstruction obstruction = Obstructions[cell.X, cell.Z];
    // An obstruction that is not this tile's own means the cell belongs to something else.
    if(obstruction != null && obstruction != newStreetTile.GetComponent<SVObstruction>())
    {
      return false;
    }

    // Opens the sides facing existing neighbours before any connectivity pass, since the flood
    // fill follows open sides.
    UpdateTileSides(cell, true);

    // Entry tiles become roots for later flood fills.
    if(newStreetTile is EntryStreetTile)
    {
      _entryStreetTiles.Add(newStreetTile);
    }

    // Before loading, OnAllEntitiesLoaded runs a single pass instead of one per tile.
    if (_loaded)
    {

      this.CheckRoadConnectivity(cell, newStreetTile);
    }
    return true;
  }

  public void HideMergeRoads()
  {
    // Hides both groups only once all entities are loaded.
    if (SVEntityChunkManager.AllEntitiesLoaded)
    {
      connectedMesh.SetMergedMeshShown(false);
      disconnectedMesh.SetMergedMeshShown(false);
    }
  }

  public void MergeRoads()
  {
    // Merging is skipped while stampable placement is the current game state and before all
    // entities are loaded.
    StampablePlacementState state = SVGameStateManager.Instance.CurrentState() as StampablePlacementState;
    if (SVEntityChunkManager.AllEntitiesLoaded && state == null)
    {
      connectedMesh.UpdateMergedMesh();
      disconnectedMesh.UpdateMergedMesh();

      connectedMesh.SetMergedMeshShown(true);
      disconnectedMesh.SetMergedMeshShown(true);
    }
    
  }

  /// <summary>
  /// Recomputes reachability for the whole grid; the cell and tile passed in do not narrow the
  /// work.
  /// </summary>
  private void CheckRoadConnectivity(WorldCell cell, StreetTile tile)
  {
    // No pass before loading or in visit mode, so IsConnected keeps its last values.
    if(!_loaded || SVVisitModeManager.VisitMode)
    {
      return;
    }

    // Tunnel links are rebuilt first because the flood fill follows them.
    this.UpdateTunnelConnectedStreetTiles();
    // Every tile is reset to disconnected and recounted, so only tiles reached below end up
    // connected.
    _connectivitySet.Clear();
    _numCurrentStreets = 0;
    for (int x = 0; x < this.Dimensions.x; x++)
    {
      for (int z = 0; z < this.Dimensions.z; z++)
      {
        if (this.StreetTiles[x, z] != null)
        {

          this.StreetTiles[x, z].IsConnected = false;
          _numCurrentStreets++;
        }
      }
    }

    foreach (StreetTile entrance in _entryStreetTiles)
    {
      if (entrance == null)
      {

        continue;
      }

      WorldCell cellTemp = GetWorldCellAtIsoCoordinates(entrance.transform.position);
      // NUMDIRECTIONS as the arrival direction blocks no direction, so the fill spreads every way
      // from each entry.
      ConnectNeighbors(cellTemp.X, cellTemp.Z, DIRECTIONS.NUMDIRECTIONS);
    }

    // Pulsing starts when any street stays unreached and stops once all are reached; _isPulsing
    // keeps a second coroutine from starting.
    if (!IsAllConnected)
    {
      if (!_isPulsing)
      {
        pulsing = this.StartCoroutine(PulseRoads());
        _isPulsing = true;
      }
    }
    else
    {
      if(_isPulsing)
      {
        if(pulsing != null)
        {
          this.StopCoroutine(pulsing);
        }
        _isPulsing = false;
      }
    }
  }

  private void UpdateTunnelConnectedStreetTiles()
  {
    connectedStreetPairs.Clear();

    foreach (Transform first in PathSegment.ConnectivityNodePairs.Keys)
    {
      // Pairs with a destroyed or missing node are skipped.
      if (first != null && PathSegment.ConnectivityNodePairs[first] != null)
      {
        // Both ends must sit on street cells for the tunnel to join roads.
        if (DoesStreetTileExistAtIsoCoordinates(first.position) &&
            DoesStreetTileExistAtIsoCoordinates(PathSegment.ConnectivityNodePairs[first].position))
        {
          // Dictionary.Add throws if two node pairs start on the same street tile.
          connectedStreetPairs.Add(GetStreetTile(GetWorldCellAtIsoCoordinates(first.position)), GetStreetTile(GetWorldCellAtIsoCoordinates(PathSegment.ConnectivityNodePairs[first].position)));
        }
      }
    }
  }

  /// <summary>
  /// Handle of the running PulseRoads coroutine, kept so it can be stopped.
  /// </summary>
  Coroutine pulsing = null;
  bool _isPulsing = false;

  /// <summary>
  /// Fades the disconnected material's tint alpha back and forth until stopped; since the shared
  /// material is changed, every renderer using it pulses together.
  /// </summary>
  IEnumerator PulseRoads()
  {
    Material mata = DisconnectedMaterial;
    if(mata == null)
    {
      // Without a disconnected material there is nothing to animate.
      yield break;
    }
    // The base colour is read once, so only alpha changes across cycles.
    Color color = mata.GetColor("colorRoadTint");
    float startAlpha = 0.0f;
    float duration = 1.0f;

    while (true)
    {
      float time = 0;
      float startTime = Time.timeSinceLevelLoad;
      // Alternates targets: the first cycle runs 0 to 0.5, then 0.5 to 0.2, then 0.2 to 0.5 and so
      // on, each over one second.
      float targetAlpha = startAlpha < 0.5f ? 0.5f : 0.2f;
      while (time <= duration)
      {
        time = Time.timeSinceLevelLoad - startTime;
        // SmoothStep clamps its fraction, so overshooting the duration on the last frame still
        // lands on the target.
        float fadeAlpha = Mathf.SmoothStep(startAlpha,targetAlpha, time / duration);
        if (mata != null)
        {
          mata.SetColor("colorRoadTint", new Color(color.r, color.b, color.g, fadeAlpha)); // Swizzled
        }
        yield return null;
      }
      startAlpha = targetAlpha;
    }
  }

  /// <summary>
  /// Cell set by OpenTileSides for a road being placed; ConnectNeighbors lets the flood pass
  /// through it while it is still empty.
  /// </summary>
  private Vector2i selectedStreetCoordinates;
  /// <summary>
  /// Recursive flood fill: marks the tile connected, then follows each open side except the one
  /// leading back the way it came, then any tunnel link from this tile.
  /// </summary>
  private void ConnectNeighbors(int x, int z, DIRECTIONS lastDirection)
  {
    // Stepping off the grid ends that branch.
    if (x < 0 || z < 0 || x >= Dimensions.x || z >= Dimensions.z)
      return;

    StreetTile tile = this.StreetTiles[x, z];
    if (tile == null)
    {
      // connect a street tile with an empty tile

      if(x == selectedStreetCoordinates.x && z == selectedStreetCoordinates.z)
      {

        // Allow continued path when connecting with a selected empty tile
        if ((DIRECTIONS)lastDirection != DIRECTIONS.SOUTH)
          ConnectNeighbors(x, z + 1, DIRECTIONS.NORTH);
        if ((DIRECTIONS)lastDirection != DIRECTIONS.WEST)
          ConnectNeighbors(x + 1, z, DIRECTIONS.EAST);
        if ((DIRECTIONS)lastDirection != DIRECTIONS.NORTH)
          ConnectNeighbors(x, z - 1, DIRECTIONS.SOUTH);
        if ((DIRECTIONS)lastDirection != DIRECTIONS.EAST)
          ConnectNeighbors(x - 1, z, DIRECTIONS.WEST);
      }

      return;
    }
    // Tiles already reached stop the recursion, which also prevents endless loops through cycles
    // of streets.
    if (_connectivitySet.Contains(tile))
      return;

    tile.IsConnected = true;
    _connectivitySet.Add(tile);

    // As read here, sides[0] leads to z+1, sides[1] to x+1, sides[2] to z-1 and sides[3] to x-1; a
    // side value of 1 means open.
    if ((DIRECTIONS)lastDirection != DIRECTIONS.SOUTH && tile.sides[0] == 1)
      ConnectNeighbors(x, z + 1, DIRECTIONS.NORTH);
    if ((DIRECTIONS)lastDirection != DIRECTIONS.WEST && tile.sides[1] == 1)
      ConnectNeighbors(x + 1, z, DIRECTIONS.EAST);
    if ((DIRECTIONS)lastDirection != DIRECTIONS.NORTH && tile.sides[2] == 1)
      ConnectNeighbors(x, z - 1, DIRECTIONS.SOUTH);
    if ((DIRECTIONS)lastDirection != DIRECTIONS.EAST && tile.sides[3] == 1)
      ConnectNeighbors(x - 1, z, DIRECTIONS.WEST);

    // A tunnel jump arrives as if from the side the target lies on, so that branch does not
    // immediately step back toward the source.
    if(connectedStreetPairs.ContainsKey(tile))
    {
      StreetTile other = connectedStreetPairs[tile];
      WorldCell otherCell = GetWorldCellAtIsoCoordinates(other.transform.position);
      // The X difference is checked first, so a diagonal partner counts as east or west.
      if (otherCell.X > x)
      {
        ConnectNeighbors(otherCell.X, otherCell.Z, DIRECTIONS.EAST);
      }
      else if (otherCell.X < x)
      {
        ConnectNeighbors(otherCell.X, otherCell.Z, DIRECTIONS.WEST);
      }
      else if (otherCell.Z > z)
      {
        ConnectNeighbors(otherCell.X, otherCell.Z, DIRECTIONS.NORTH);
      }
      else if (otherCell.Z < z)
      {
        ConnectNeighbors(otherCell.X, otherCell.Z, DIRECTIONS.SOUTH);
      }
    }

  }

  /// <summary>
  /// The tile is taken out of both mesh groups because it may sit in either.
  /// </summary>
  private bool RemoveStreetTile(WorldCell cell, StreetTile toRemove)
  {
    connectedMesh.RemoveMesh(toRemove);
    disconnectedMesh.RemoveMesh(toRemove);

    // The navigation and traffic updates only run for a non-null tile.
    if (RemoveStreetTileInternal(cell, toRemove))
    {
      RemovePeepNavigationWeights(toRemove.transform.position);
      SetVehicleNavigationObstruction(toRemove.transform.position, true);
      // Vehicles in the cell are despawned since the cell is now blocked for them.
      TrafficManager.Instance.DespawnVehiclesInCell(GetWorldCellAtIsoCoordinates(toRemove.transform.position));
      return true;
    }
    else
    {
      return false;
    }
  }

  /// <summary>
  /// Only destroys tile GameObjects; grid entries are left for the obstruction removal path to
  /// clear.
  /// </summary>
  public void DestroyAllStreetTiles()
  {
    for (int z = 0; z < Dimensions.z; z++)
    {
      for (int x = 0; x < Dimensions.x; x++)
      {
        StreetTile streetTile = StreetTiles[x, z];

        if (streetTile == null)
        {
          continue;
        }

        GameObject.Destroy(streetTile.gameObject);
      }
    }
  }

  /// <summary>
  /// Closes the sides facing this cell and, once loaded, reruns connectivity so tiles cut off by
  /// the removal lose IsConnected.
  /// </summary>
  private bool RemoveStreetTileInternal(WorldCell cell, StreetTile toRemove)
  {
    if (toRemove == null)
      return false;

    UpdateTileSides(cell, false);

    if (_loaded)
    {
      CheckRoadConnectivity(cell, toRemove);
    }
    return true;
  }

  /// <summary>
  /// Opens sides toward neighbours; when a tile is given, its cell also becomes the selected road
  /// and connectivity is rerun through it.
  /// </summary>
  public void OpenTileSides(Vector3 groundPosition, StreetTile streetTile = null)
  {
    WorldCell cell = GetWorldCellAtIsoCoordinates(groundPosition);
    UpdateTileSides(cell, true);
    if(streetTile != null)
    {
      // Marking the cell first lets the following pass flow through it even if no tile is
      // registered there.
      selectedStreetCoordinates.x = cell.X;
      selectedStreetCoordinates.z = cell.Z;
      streetTile.EnableSides();
      CheckRoadConnectivity(cell, streetTile);
    }
  }

  /// <summary>
  /// Resets to -1 so no cell counts as selected.
  /// </summary>
  public void ClearSelectedRoad()
  {
    selectedStreetCoordinates.x = -1;
    selectedStreetCoordinates.z = -1;
  }

  public void CloseTileSides(Vector3 groundPosition)
  {
    WorldCell cell = GetWorldCellAtIsoCoordinates(groundPosition);
    UpdateTileSides(cell, false);
  }
  
  /// <summary>
  /// Sets the facing sides between a cell and its four neighbours; an empty cell still updates
  /// neighbours' sides, then the cell's own tile, if any, refreshes its visuals and road-end
  /// status.
  /// </summary>
  private void UpdateTileSides(WorldCell tileToUpdate, bool openOrClosed)
  {
    int newStatus = openOrClosed ? 1 : 0;

    // An out-of-range cell is treated as empty, so only in-range neighbours change.
    StreetTile tile = !IsWithinArrayBounds(tileToUpdate) ? null : StreetTiles[tileToUpdate.X, tileToUpdate.Z];

    // For a tile at (5, 5) with a street at (5, 6), opening sets the centre's north side and that
    // neighbour's south side to 1.
    UpdateTileSideBetween(tile, new WorldCell(tileToUpdate.X, tileToUpdate.Z + 1), newStatus, DIRECTIONS.NORTH, DIRECTIONS.SOUTH);
    UpdateTileSideBetween(tile, new WorldCell(tileToUpdate.X, tileToUpdate.Z - 1), newStatus, DIRECTIONS.SOUTH, DIRECTIONS.NORTH);
    UpdateTileSideBetween(tile, new WorldCell(tileToUpdate.X + 1, tileToUpdate.Z), newStatus, DIRECTIONS.EAST, DIRECTIONS.WEST);
    UpdateTileSideBetween(tile, new WorldCell(tileToUpdate.X - 1, tileToUpdate.Z), newStatus, DIRECTIONS.WEST, DIRECTIONS.EAST);
    if(tile != null)
    {
      tile.EnableSides();
      this.UpdateRoadEndCache(tileToUpdate, tile);
    }
  }

  public List<WorldCell> GetNeighborCellsInBounds(WorldCell cell)
  {
    List<WorldCell> retCells = new List<WorldCell>(4);
    WorldCell tempCell = new WorldCell(cell.X, cell.Z + 1);
    if (IsWithinArrayBounds(tempCell))
    {
      retCells.Add(tempCell);
    }
    tempCell = new WorldCell(cell.X, cell.Z - 1);
    if (IsWithinArrayBounds(tempCell))
    {
      retCells.Add(tempCell);
    }
    tempCell = new WorldCell(cell.X + 1, cell.Z);
    if (IsWithinArrayBounds(tempCell))
    {
      retCells.Add(tempCell);
    }
    tempCell = new WorldCell(cell.X - 1, cell.Z);
    if (IsWithinArrayBounds(tempCell))
    {
      retCells.Add(tempCell);
    }

    return retCells;
  }

  /// <summary>
  /// Writes newStatus on the centre's side and the neighbour's opposite side; an empty neighbour
  /// only affects the centre if it is a placeholder cell.
  /// </summary>
  private void UpdateTileSideBetween(StreetTile centerStreetTile, WorldCell otherCell, int newStatus, DIRECTIONS centerSide, DIRECTIONS otherSide)
  {
    if (!IsWithinArrayBounds(otherCell))
    {
      return;
    }

    StreetTile otherTile = StreetTiles[otherCell.X, otherCell.Z];

    // An empty non-placeholder neighbour leaves the centre side unchanged.
    if (otherTile == null)
    {
      if (centerStreetTile != null && _placeholderStreetHashes.Contains(otherCell.HashKey))
      {
        centerStreetTile.sides[(int)centerSide] = newStatus;
      }
      return;
    }

    if (centerStreetTile != null)
    {
      centerStreetTile.sides[(int)centerSide] = newStatus;
    }
    otherTile.sides[(int)otherSide] = newStatus;

    // The neighbour's visuals and road-end status must follow its changed side.
    otherTile.EnableSides();

    this.UpdateRoadEndCache(otherCell, otherTile);
  }

  /// <summary>
  /// Records the cell as a placeholder and opens sides toward it, so real neighbours show
  /// connections before the tile is in the grid.
  /// </summary>
  public void AddPlaceholderStreetTile(StreetTile tile)
  {
    if(tile == null)
    {
      return;
    }

    WorldCell cell = this.GetWorldCellAtIsoCoordinates(tile.gameObject.transform.position);
    // The set is filled with GetHashCode and read through HashKey in UpdateTileSideBetween.
    _placeholderStreetHashes.Add(cell.GetHashCode());
    UpdateTileSides(cell, true);
  }

  /// <summary>
  /// Returns the first neighbouring street in the order +z, -z, +x, -x; with checkEnabled, disabled
  /// tiles are passed over and the search continues.
  /// </summary>
  public StreetTile GetAdjacentStreetTile(Vector3 centerTileGroundPosition, bool checkEnabled = false)
  {
    WorldCell cell = GetWorldCellAtIsoCoordinates(centerTileGroundPosition);

    if(!IsWithinArrayBounds(cell))
    {
      return null;
    }

    if (cell.Z + 1 < Dimensions.z)
    {
      StreetTile NEStreetTile = StreetTiles[cell.X, cell.Z + 1];
      if (NEStreetTile != null)
      {
        if(!checkEnabled || NEStreetTile.enabled) return NEStreetTile;
      }
    }
    if (cell.Z - 1 >= 0)
    {
      StreetTile SWTile = StreetTiles[cell.X, cell.Z - 1];
      if (SWTile != null)
      {
        if(!checkEnabled || SWTile.enabled) return SWTile;
      }
    }
    if (cell.X + 1 < Dimensions.x)
    {
      StreetTile SETile = StreetTiles[cell.X + 1, cell.Z];
      if (SETile != null)
      {
        if(!checkEnabled || SETile.enabled) return SETile;
      }
    }
    if (cell.X - 1 >= 0)
    {
      StreetTile NWTile = StreetTiles[cell.X - 1, cell.Z];
      if (NWTile != null)
      {
        if(!checkEnabled || NWTile.enabled) return NWTile;
      }
    }

    return null;
  }

  /// <summary>
  /// Closes sides around and destroys each street under the footprint, then closes the facing sides
  /// of streets just outside it.
  /// </summary>
  public void RemoveAllStreetsBeneath(SVObstruction obstruction)
  {
    WorldCellRect rect = GetObstructionFootprintRect(obstruction);

    foreach (WorldCell cell in GetWorldCellsWithinRect(rect))
    {
      StreetTile street = StreetTiles[cell.X, cell.Z];
      if (street != null)
      {
        // Sides are closed while the tile is still in the grid, before its GameObject is
        // destroyed.
        UpdateTileSides(cell, false);
        if (street.gameObject != null)
        {
          GameObject.Destroy(street.gameObject);
        }
      }
    }

    UpdateTileSidesForRemovedStreetBeneath(rect);
  }

  /// <summary>
  /// Walks the rows and columns just outside each edge of the rect and closes the side of any
  /// street there that faces the rect.
  /// </summary>
  void UpdateTileSidesForRemovedStreetBeneath(WorldCellRect rect)
  {
    if (rect.Z1 - 1 > 0)
    {
      for (int x = rect.X1; x < rect.X2; x++)
      {
        // The cell below the rect closes side 0, its side toward +z and the rect.
        TryToUpdateCellSides(new WorldCell(x, rect.Z1 - 1), 0);
      }
    }

    if (rect.Z2 < Dimensions.z)
    {
      for (int x = rect.X1; x < rect.X2; x++)
      {
        TryToUpdateCellSides(new WorldCell(x, rect.Z2), 2);
      }
    }

    if (rect.X1 - 1 > 0)
    {
      for (int z = rect.Z1; z < rect.Z2; z++)
      {
        TryToUpdateCellSides(new WorldCell(rect.X1 - 1, z), 1);
      }
    }

    if (rect.X2 < Dimensions.x)
    {
      for (int z = rect.Z1; z < rect.Z2; z++)
      {
        TryToUpdateCellSides(new WorldCell(rect.X2, z), 3);
      }
    }
  }

  /// <summary>
  /// Closing a side also hides the tile's segment, refreshes its sides and updates its road-end
  /// status.
  /// </summary>
  void TryToUpdateCellSides(WorldCell cell, int closeSide)
  {
    StreetTile tile = this.StreetTiles[cell.X, cell.Z];

    if (tile != null)
    {
      tile.sides[closeSide] = 0;
      tile.HideSegment();
      tile.EnableSides();

      this.UpdateRoadEndCache(cell, tile);
    }
  }

  public bool IsObstructionAdjacentToRoad(SVObstruction obstruction, bool connectedRoadsOnly = false)
  {
    // Uses the obstruction's current position and size.
    return IsObstructionAdjacentToRoad(obstruction.transform.position, obstruction.currentSizeX, obstruction.currentSizeZ, connectedRoadsOnly);
  }

  public bool IsObstructionAdjacentToRoad(Vector3 position, int sizeX, int sizeZ, bool connectedRoadsOnly = false)
  {
    // With connectedRoadsOnly, only streets marked connected by the last pass count.
    if (connectedRoadsOnly)
    {
      return CountConnectedRoadsAdjacentToObstruction(position, sizeX, sizeZ, true) > 0;
    }
    return CountRoadsAdjacentToObstruction(position, sizeX, sizeZ, true) > 0;
  }

  /// <summary>
  /// Counts street cells touching the footprint's sides, not diagonal corners; with
  /// stopAfterFirstHit the result is 0 or 1.
  /// </summary>
  public int CountRoadsAdjacentToObstruction(Vector3 position, int sizeX, int sizeZ, bool stopAfterFirstHit)
  {
    WorldCellRect rect = GetObstructionFootprintRect(position, sizeX, sizeZ);

    int roadCount = 0;
    foreach (WorldCell cell in GetAdjacentWorldCells(rect))
    {
      if (StreetTiles[cell.X, cell.Z] != null)
      {
        roadCount++;
        if (stopAfterFirstHit) return roadCount;
      }
    }

    return roadCount;
  }

  /// <summary>
  /// Like CountRoadsAdjacentToObstruction, but only tiles with IsConnected set are counted.
  /// </summary>
  public int CountConnectedRoadsAdjacentToObstruction(Vector3 position, int sizeX, int sizeZ, bool stopAfterFirstHit)
  {
    WorldCellRect rect = GetObstructionFootprintRect(position, sizeX, sizeZ);

    int roadCount = 0;
    foreach (WorldCell cell in GetAdjacentWorldCells(rect))
    {
      if (StreetTiles[cell.X, cell.Z] != null && StreetTiles[cell.X, cell.Z].IsConnected)
      {
        roadCount++;
        if (stopAfterFirstHit) return roadCount;
      }
    }

    return roadCount;
  }

  /// <summary>
  /// Scans the footprint grown by inRange on every side and returns the first street cell found, or
  /// null when none qualifies.
  /// </summary>
  public WorldCell? FindRoadNearObstruction(SVObstruction obstruction, int inRange, bool requireUnblocked = true)
  {
    if (obstruction == null) return null;

    var rect = GetObstructionFootprintRect(obstruction);
    // With inRange 2, a 2 by 2 footprint becomes a 6 by 6 search area.
    rect = ExpandRect(rect, new Vector2i(inRange, inRange));

    // The path manager is only looked up when blocked nodes must be skipped.
    VehiclePathManager pathManager = !requireUnblocked ? null : VehiclePathManager.Instance;
    foreach (WorldCell cell in GetWorldCellsWithinRect(rect))
    {
      StreetTile street = StreetTiles[cell.X, cell.Z];
      if (street != null)
      {
        if (requireUnblocked)
        {
          // A street counts as blocked when its nearest vehicle path node is blocked.
          int navNodeIndex = pathManager.PathTerrain.GetNearestPathNodeIndex(GetWorldPosition(cell));
          if (pathManager.PathTerrain.IsNodeBlocked(navNodeIndex)) continue;
        }
        return cell;
      }
    }

    return null;
  }

  /// <summary>
  /// Collects street cells touching the footprint, then from a random starting candidate tries each
  /// direction for a straight run of the wanted length, returning the first found or null.
  /// </summary>
  public List<WorldCell> FindRoadCellsInARowAroundObstruction(SVObstruction obstruction, int numberOfCellsNeededInARow)
  {
    var obstructionRect = GetObstructionFootprintRect(obstruction);

    List<WorldCell> candidates = new List<WorldCell>();
    foreach (WorldCell cell in GetAdjacentWorldCells(obstructionRect))
    {
      if (HasStreetTile(cell)) candidates.Add(cell);
    }

    if (candidates.Count == 0) return null;

    int count = candidates.Count;
    // The random offset rotates the start of the candidate list, so repeated calls can choose
    // different sides.
    int offset = UnityEngine.Random.Range(0, count);
    for (int i = 0; i < count; i++)
    {
      var cell = candidates[(i + offset) % count];
      foreach (TravelDirection direction in System.Enum.GetValues(typeof(TravelDirection)))
      {
        // A candidate on a side of the footprint does not try the direction that leads straight
        // away from it.
        if (cell.X >= obstructionRect.X2 && direction == TravelDirection.East) continue;
        if (cell.X < obstructionRect.X1 && direction == TravelDirection.West) continue;
        if (cell.Z >= obstructionRect.Z2 && direction == TravelDirection.North) continue;
        if (cell.Z < obstructionRect.Z1 && direction == TravelDirection.South) continue;

        // -1 because we include the starting point in the returned list
        var rowCells = GetRoadCellsInStraightLineFromRoadCell(cell.X, cell.Z, direction, numberOfCellsNeededInARow - 1);
        if (rowCells != null && rowCells.Count >= numberOfCellsNeededInARow)
        {
          return rowCells;
        }
      }
    }

    return null;
  }

  /// <summary>
  /// Returns the start cell plus up to maxCells consecutive street cells in one direction, stopping
  /// at a gap or the grid edge; the start must be in bounds.
  /// </summary>
  private List<WorldCell> GetRoadCellsInStraightLineFromRoadCell(int x, int z, TravelDirection direction, int maxCells)
  {
    List<WorldCell> cellsInStraightLine = new List<WorldCell>();
    // A non-street start gives an empty list.
    if (StreetTiles[x, z] != null)
    {
      cellsInStraightLine.Add(new WorldCell(x,z));
      // With maxCells 2 going east from (3, 3), streets at x 3 and 4 but not 5 give [(3, 3), (4,
      // 3)].
      for (; maxCells > 0; maxCells--)
      {
        switch (direction)
        {
          case TravelDirection.North:
            z++;
            if (z >= Dimensions.z) return cellsInStraightLine;
            break;
          case TravelDirection.East:
            x++;
            if (x >= Dimensions.x) return cellsInStraightLine;
            break;
          case TravelDirection.West:
            x--;
            if (x < 0) return cellsInStraightLine;
            break;
          case TravelDirection.South:
            z--;
            if (z < 0) return cellsInStraightLine;
            break;
        }
        if (StreetTiles[x, z] == null) break;

        cellsInStraightLine.Add(new WorldCell(x,z));
      }
    }

    return cellsInStraightLine;
  }

  /// <summary>
  /// Marks the street's peep grid cell and its top, right and top-right neighbours as weighted; a
  /// street must already be in the grid at this position.
  /// </summary>
  private void AddPeepNavigationWeights(Vector3 cellCenterPos)
  {
    if(!this.DoesStreetTileExistAtIsoCoordinates(cellCenterPos))
    {
      Debug.LogError("Trying to add navigation weights to a position that does not have a road");
      return;
    }
    PeepPathManager peepPathManager = PeepPathManager.Instance;
    SimpleAI.Navigation.PathGrid pathGrid = peepPathManager.PathGridComp.PathTerrain as SimpleAI.Navigation.PathGrid;
    int index = pathGrid.GetCellIndex(cellCenterPos);
    int topi = pathGrid.GetNeighbor(index, SimpleAI.Navigation.PathGrid.eNeighborDirection.kTop);
    int rightj = pathGrid.GetNeighbor(index, SimpleAI.Navigation.PathGrid.eNeighborDirection.kRight);
    int top_righti = pathGrid.GetTopRight(index);

    pathGrid.SetOccupied(SimpleAI.Navigation.PathGrid.eOccupancyMapType.kWeighted, index, true);
    pathGrid.SetOccupied(SimpleAI.Navigation.PathGrid.eOccupancyMapType.kWeighted, topi, true);
    pathGrid.SetOccupied(SimpleAI.Navigation.PathGrid.eOccupancyMapType.kWeighted, rightj, true);
    pathGrid.SetOccupied(SimpleAI.Navigation.PathGrid.eOccupancyMapType.kWeighted, top_righti, true);
  }

  private void RemovePeepNavigationWeights(Vector3 cellCenterPos)
  {
    // The street must already be gone from the grid, which is why DeregisterObstruction clears it
    // first.
    if (this.DoesStreetTileExistAtIsoCoordinates(cellCenterPos))
    {
      Debug.LogError("Trying to remove navigation weights to a position that has a road");
      return;
    }
    PeepPathManager peepPathManager = PeepPathManager.Instance;
    SimpleAI.Navigation.PathGrid pathGrid = peepPathManager.PathGridComp.PathTerrain as SimpleAI.Navigation.PathGrid;
    int index = pathGrid.GetCellIndex(cellCenterPos);
    int topi = pathGrid.GetNeighbor(index, SimpleAI.Navigation.PathGrid.eNeighborDirection.kTop);
    int rightj = pathGrid.GetNeighbor(index, SimpleAI.Navigation.PathGrid.eNeighborDirection.kRight);
    int top_righti = pathGrid.GetTopRight(index);

    pathGrid.SetOccupied(SimpleAI.Navigation.PathGrid.eOccupancyMapType.kWeighted, index, false);
    pathGrid.SetOccupied(SimpleAI.Navigation.PathGrid.eOccupancyMapType.kWeighted, topi, false);
    pathGrid.SetOccupied(SimpleAI.Navigation.PathGrid.eOccupancyMapType.kWeighted, rightj, false);
    pathGrid.SetOccupied(SimpleAI.Navigation.PathGrid.eOccupancyMapType.kWeighted, top_righti, false);
  }

  /// <summary>
  /// Streets pass false to unblock the vehicle grid at their position; removals pass true to block
  /// it.
  /// </summary>
  private void SetVehicleNavigationObstruction(Vector3 cellCenterPos, bool obstructed)
  {
    VehiclePathManager vehiclePathManager = VehiclePathManager.Instance;
    SimpleAI.Navigation.PathGrid pathGrid = vehiclePathManager.PathGridComp.PathTerrain as SimpleAI.Navigation.PathGrid;
    pathGrid.SetOccupied(SimpleAI.Navigation.PathGrid.eOccupancyMapType.kBlocked, cellCenterPos, obstructed);
  }

  /// <summary>
  /// Visits obstructions whose footprint meets the region and whose data is of type T, passing the
  /// obstruction itself.
  /// </summary>
  public void ForEachObstructionInRegion<T>(Action<SVObstruction> DoAction, SVObstruction obstruction, Vector2i range, Vector3 position) where T : ProtoData
  {
    var nearestObstructions = GetObstructionsInRegion(obstruction, range, position);
    foreach (SVObstruction ob in nearestObstructions)
    {
      SVDataScript dataHolder = ob.GetComponent<SVDataScript>();
      if (null != dataHolder && dataHolder.Data is T)
      {
        DoAction(ob);
      }
    }
  }

  /// <summary>
  /// Same filter as the other generic overload, but passes the typed data instead of the
  /// obstruction.
  /// </summary>
  public void ForEachObstructionInRegion<T>(Action<T> DoAction, SVObstruction obstruction, Vector2i range, Vector3 position) where T : ProtoData
  {
    var nearestObstructions = GetObstructionsInRegion(obstruction, range, position);
    foreach (SVObstruction ob in nearestObstructions)
    {
      SVDataScript dataHolder = ob.GetComponent<SVDataScript>();
      if (null != dataHolder && dataHolder.Data is T)
      {
        DoAction(dataHolder.Data as T);
      }
    }
  }

  /// <summary>
  /// Visits every obstruction in the region without filtering.
  /// </summary>
  public void ForEachObstructionInRegion(Action<SVObstruction> DoAction, SVObstruction obstruction, Vector2i range, Vector3 position)
  {
    var nearestObstructions = GetObstructionsInRegion(obstruction, range, position);
    foreach (SVObstruction ob in nearestObstructions)
    {
      DoAction(ob);
    }
  }

  /// <summary>
  /// Scans every obstruction in SVObstruction.AllObstructions, filtered by data type T.
  /// </summary>
  public void ForEachObstructionGlobal<T>(Action<SVObstruction> DoAction, SVObstruction obstruction, Vector3 position) where T : ProtoData
  {
    var obstructions = SVObstruction.AllObstructions;
    foreach (var ob in obstructions)
    {
      SVDataScript dataHolder = ob.GetComponent<SVDataScript>();
      if (null != dataHolder && dataHolder.Data is T)
      {
        DoAction(ob);
      }
    }
  }

  public static WorldCellRect GetObstructionFootprintRect(SVObstruction obstruction)
  {
    return GetObstructionFootprintRect(obstruction.transform.position,
                                       obstruction.currentSizeX,
                                       obstruction.currentSizeZ);
  }

  /// <summary>
  /// Builds a rect that includes X1 and Z1 but stops before X2 and Z2: a start cell of 10 with
  /// sizeX 3 covers X 10, 11 and 12.
  /// </summary>
  public static WorldCellRect GetObstructionFootprintRect(Vector3 position, int sizeX, int sizeZ)
  {
    WorldCellRect rect = new WorldCellRect();
    // The start is in obstruction coordinates and is shifted into cell coordinates below.
    SVObstructionManager.GetStartObstruction(position, sizeX, sizeZ, out rect.X1, out rect.Z1);
    rect.X1 = rect.X1 - SVObstructionManager.WORLD_MIN_EDGE_X;
    rect.Z1 = rect.Z1 - SVObstructionManager.WORLD_MIN_EDGE_Y;
    rect.X2 = rect.X1 + sizeX;
    rect.Z2 = rect.Z1 + sizeZ;
    return rect;
  }

  /// <summary>
  /// Grows each side by the range: X 2 to 4 with range x 1 becomes X 1 to 5.
  /// </summary>
  public static WorldCellRect ExpandRect(WorldCellRect rect, Vector2i range)
  {
    rect.X1 = rect.X1 - range.x;
    rect.X2 = rect.X2 + range.x;
    rect.Z1 = rect.Z1 - range.z;
    rect.Z2 = rect.Z2 + range.z;
    return rect;
  }

  /// <summary>
  /// Yields every cell of the rect without a bounds check; callers indexing the grid must keep the
  /// rect in range.
  /// </summary>
  public IEnumerable<WorldCell> GetWorldCellsWithinRect(WorldCellRect rect, bool includeCorners = true)
  {
    for (int x = rect.X1; x < rect.X2; x++)
    {
      for (int z = rect.Z1; z < rect.Z2; z++)
      {
        // Without corners, the first and last columns skip their first and last rows: for a 3 by 3
        // rect at 0, column 0 yields only (0, 1).
        if (!includeCorners)
        {
          if ((x == rect.X1 || x == rect.X2 - 1))
          {
            if (z == rect.Z1) z++;
            else if (z == rect.Z2 - 1) break;
          }
        }
        yield return new WorldCell(x, z);
      }
    }
  }

  /// <summary>
  /// Yields the in-bounds cells touching each side of the rect, left and right columns first, then
  /// bottom and top rows; diagonal corners are not included.
  /// </summary>
  public IEnumerable<WorldCell> GetAdjacentWorldCells(WorldCellRect rect)
  {
    for (int z = rect.Z1; z < rect.Z2; z++)
    {
      var cell = new WorldCell(rect.X1 - 1, z);
      if (IsWithinArrayBounds(cell)) yield return cell;

      cell = new WorldCell(rect.X2, z);
      if (IsWithinArrayBounds(cell)) yield return cell;
    }

    for (int x = rect.X1; x < rect.X2; x++)
    {
      var cell = new WorldCell(x, rect.Z1 - 1);
      if (IsWithinArrayBounds(cell)) yield return cell;

      cell = new WorldCell(x, rect.Z2);
      if (IsWithinArrayBounds(cell)) yield return cell;
    }
  }

  /// <summary>
  /// Uses the obstruction's size at the given position rather than its current position, grown by
  /// range, then asks SVObstruction for intersecting obstructions.
  /// </summary>
  public IEnumerable<SVObstruction> GetObstructionsInRegion(SVObstruction obstruction, Vector2i range, Vector3 position)
  {
    var rect = GetObstructionFootprintRect(position, obstruction.currentSizeX, obstruction.currentSizeZ);
    rect = ExpandRect(rect, range);
    return SVObstruction.GetIntersectingObstructions(rect);
  }
}
