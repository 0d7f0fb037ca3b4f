/*
 * Adds cell reservation to the base path following. After the base Update advances the agent, this
 * class looks at the midpoint of the current path segment and its four surrounding half-cell
 * offsets. If all four lie on street tiles, it marks the peep in the steering-grid cells there,
 * skipping intersection tiles. One reservation is held at a time, tracked by _reservedPoint. It is
 * released when the path ends, when the agent has moved past the segment, when the next segment's
 * start comes within 6 units, or on Reset, StopSteering and OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;

public class PeepSteeringAgent : SteeringAgent
{
    private List<SteeringGrid.Cell> _reservedCells;
    protected int _lastPathStart;
    protected int _lastLookaheadStart;
    /// <summary>
    /// Index of the path point that starts the reserved segment; -1 means nothing is reserved.
    /// </summary>
    protected int _reservedPoint;
    /// <summary>
    /// Corners of a square one steering cell wide centred on the segment midpoint; a cell size of 4
    /// gives (±2, 0, ±2).
    /// </summary>
    private Vector3[] _offsets = new Vector3[4];

    /// <summary>
    /// Filled per offset only when a street tile is found; a reservation needs all four, so all
    /// four are freshly written before any is read.
    /// </summary>
    private bool[] _shouldReserve = new bool[4];
    
    public PeepSteeringAgent(SteeringGrid steeringGrid) : base(steeringGrid)
    {
        // The base constructor calls the virtual Reset before this body runs, so ClearLastCells
        // meets a null list there. That early call has already set _reservedPoint to -1.
        _reservedCells = new List<SteeringGrid.Cell>();

        _offsets[0] = new Vector3(-steeringGrid.CellSize * 0.5f, 0, -steeringGrid.CellSize * 0.5f);
        _offsets[1] = new Vector3(steeringGrid.CellSize * 0.5f, 0, -steeringGrid.CellSize * 0.5f);
        _offsets[2] = new Vector3(-steeringGrid.CellSize * 0.5f, 0, steeringGrid.CellSize * 0.5f);
        _offsets[3] = new Vector3(steeringGrid.CellSize * 0.5f, 0, steeringGrid.CellSize * 0.5f);
    }
    
    public override void SteerAlongPath(NavigationAgent navigationAgent, Transform character, Vector3[] path, SimpleAI.Navigation.IPathTerrain pathTerrain, bool turn = true, System.Action onArrived = null, Vector3? initialVelocity = null)
    {
        base.SteerAlongPath(navigationAgent, character, path, pathTerrain, turn, onArrived, initialVelocity);
        // Cleared so the first Update on a new path tries a reservation even if the segment index
        // matches the old path's.
        _lastLookaheadStart = -1;
    }


    public override void Update(float deltaTime)
    {
        // The base Update moves the agent and refreshes the segment indices used below.
        base.Update(deltaTime);

        bool reserve = true;
        if (m_path == null && _reservedPoint >= 0)
        {
            ClearLastCells();
        }
        else
        if (_reservedPoint >= 0 && 
            (_reservedPoint >= _currentSegmentStartPoint || _reservedPoint == _lookaheadSegmentStartPoint))
        {
            if(_lookaheadSegmentStartPoint == _reservedPoint + 1)
            {
                // Releases early once the next segment's start is within 6 units ahead. For
                // example, with _distTraveled 10 and the next point at path distance 14, 14 < 16,
                // so the cells are freed and no new reservation is made this frame.
                float pathDistance = m_path.MapPointToPathDistance(m_path.Points[_lookaheadSegmentStartPoint]);
                if(pathDistance < _distTraveled + 6.0f)
                {
                    ClearLastCells();
                    reserve = false;
                }
            }
            
            //keep reservation
        }
        else if(_reservedPoint >= 0)
        {
            ClearLastCells();
        }
 
        var segmentStart = _currentSegmentStartPoint;
        // A new reservation is attempted only with none held, on a segment not already tried, and
        // with a live path.
        if (reserve && _reservedPoint < 0 && _lastLookaheadStart != segmentStart && m_path != null)
        {
            // Requires segmentStart + 1 to be a valid point index.
            if (segmentStart >= 0 && segmentStart < m_path.Points.Length - 1)
            {
                Vector3 pointA = m_path.Points[segmentStart + 1];
                Vector3 pointB = m_path.Points[segmentStart];

                Vector3 basePos = 0.5f * pointB + 0.5f * pointA;

                WorldCellManager cm = WorldCellManager.Instance;

                int reservationCellsOnStreetTile = 0;
                for (int i = 0; i < _offsets.Length; ++i)
                {
                    WorldCell cell = cm.GetWorldCellAtIsoCoordinates(basePos + _offsets[i]);
                    StreetTile st = cm.GetStreetTile(cell);
                    if (st != null)
                    {
                        reservationCellsOnStreetTile++;
                        _shouldReserve[i] = !st.IsIntersection();
                    }
                }

                if (reservationCellsOnStreetTile == 4)
                {
                    _reservedPoint = segmentStart;
                    for (int i = 0; i < _offsets.Length; ++i)
                    {
                        if (_shouldReserve[i])
                        {
                            SteeringGrid.Cell cell = _steeringGrid.GetCell(basePos + _offsets[i]);
                            _reservedCells.Add(cell);
                            cell.SetPeepInCell(navigationAgent.Peep, true);
                        }
                    }
                }
            }
            // Recorded even when the reservation failed, so the same segment is not retried every
            // frame.
            _lastLookaheadStart = segmentStart;
        }

        _lastPathStart = _currentSegmentStartPoint;

    }

    private void ClearLastCells()
    {
        _lastPathStart = -1;
        _reservedPoint = -1;

        // m_character is set together with navigationAgent in SteerAlongPath, so this return
        // covers agents that never steered.
        if (_reservedCells == null || m_character == null)
        {
            return;
        }

        int count = _reservedCells.Count;
        for (int i = 0; i < count; i++)
        {
            // Clearing only frees a cell that still holds this peep; a cell since taken by another
            // peep keeps it.
            _reservedCells[i].SetPeepInCell(navigationAgent.Peep, false);
        }

        _reservedCells.Clear();
    }

    public override void Reset()
    {
        base.Reset();
        ClearLastCells();
        _lastLookaheadStart = -1;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        ClearLastCells();
    }

    public override void StopSteering()
    {
        base.StopSteering();
        ClearLastCells();
    }
}
