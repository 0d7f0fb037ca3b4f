/*
 * Extends SimpleAI.Grid with one occupancy record per cell, which holds at most one vehicle and
 * one peep. Awake sizes the base grid and allocates the cells. GetCell maps a world position to
 * its cell through the base GetCellIndex.
 */
using UnityEngine;
using UnityEngine.Profiling;
using SimpleAI;
using SimpleAI.Core;
using SimpleAI.Navigation;

public class SteeringGrid : SimpleAI.Grid
{
    private Cell[,] _cellArray;
    public Cell[,] CellArray { get { return _cellArray; } }

    public override void Awake(Vector3 origin, int numRows, int numCols, float cellSize)
    {
        base.Awake(origin, numRows, numCols, cellSize);

        // Indexed [column, row], matching GetCell and the debug texture's x = column.
        _cellArray = new Cell[numCols, numRows];
        for (int i = 0; i < numCols; ++i)
        {
            for (int j = 0; j < numRows; ++j)
            {
                _cellArray[i, j] = new Cell();
            }
        }
    }

    public void SetInCell(Cell cell, Peep p, bool isInCell)
    {
        cell.SetPeepInCell(p, isInCell);
    }

    public void SetInCell(Cell cell, VehicleSteeringAgent v, bool isInCell)
    {
        // Unlike peeps, the vehicle is cleared without checking which vehicle holds the cell.
        cell.vehicle = isInCell ? v : null;
    }

    public Cell GetCell(Vector3 pos)
    {
        int r;
        int c;

        GetCellIndex(pos, out r, out c);
        
        Cell cell = _cellArray[c, r];
        return cell;
    }

    public class Cell
    {
        public VehicleSteeringAgent vehicle;
        public Peep peep;

        /// <summary>
        /// Setting overwrites any peep already there; clearing only removes p itself, so one peep
        /// cannot free another's cell.
        /// </summary>
        public void SetPeepInCell(Peep p, bool inCell)
        {
            if(inCell)
            {
                peep = p;
            }
            else if(peep == p)
            {
                peep = null;
            }
        }

        public bool Occupied()
        {
            return vehicle != null || peep != null;
        }

        public bool HasPeeps()
        {
            return peep != null;
        }

        public bool HasPeep(Peep p)
        {
            return peep == p;
        }
    }
}
