// Stand-in for SimpleAI.Navigation.PathGrid (SimpleAI navigation library): a Grid used as path terrain. Each cell is
// one path node, linked to its four side neighbours. A blocked cell cannot be walked through; a weighted cell is a
// preferred way (the game weights its street cells, where walks start and end): stepping onto it costs the cell size,
// onto any other open cell UnweightedCostFactor times that.
using System.Collections.Generic;
using UnityEngine;

namespace SimpleAI.Navigation
{
	public class PathGrid : SimpleAI.Grid, IPathTerrain
	{
		public enum ePathNodeLocation
		{
			kCenter,
			kLowerLeft,
		}

		public enum eOccupancyMapType
		{
			kBlocked,
			kWeighted,
		}

		public enum eNeighborDirection
		{
			kLeft,
			kTop,
			kRight,
			kBottom,
		}

		public const float UnweightedCostFactor = 4f;

		private ePathNodeLocation m_pathNodeLocation;
		private bool[] m_blocked;
		private bool[] m_weighted;

		/// <summary>The ground heights the grid lies on; kept for whoever places things on the grid.</summary>
		public Heightmap Heightmap { get; set; }

		public void Awake(Vector3 origin, int numRows, int numCols, float cellSize, ePathNodeLocation pathNodeLocation)
		{
			base.Awake(origin, numRows, numCols, cellSize);
			m_pathNodeLocation = pathNodeLocation;
			m_blocked = new bool[NumberOfCells];
			m_weighted = new bool[NumberOfCells];
		}

		public int NumberOfNodes
		{
			get { return NumberOfCells; }
		}

		/// <summary>Sets or clears a cell's flag; an index off the grid (as GetNeighbor gives at an edge) is ignored.</summary>
		public void SetOccupied(eOccupancyMapType type, int index, bool occupied)
		{
			if (!IsInBounds(index))
			{
				return;
			}
			if (type == eOccupancyMapType.kBlocked)
			{
				m_blocked[index] = occupied;
			}
			else
			{
				m_weighted[index] = occupied;
			}
		}

		/// <summary>Sets or clears the flag of the cell holding pos; a point off the grid is ignored.</summary>
		public void SetOccupied(eOccupancyMapType type, Vector3 pos, bool occupied)
		{
			if (!Contains(pos))
			{
				return;
			}
			SetOccupied(type, GetCellIndex(pos), occupied);
		}

		public bool Contains(Vector3 pos)
		{
			float x = pos.x - Origin.x;
			float z = pos.z - Origin.z;
			return x >= 0f && z >= 0f && x < NumberOfColumns * CellSize && z < NumberOfRows * CellSize;
		}

		public bool IsNodeBlocked(int index)
		{
			return !IsInBounds(index) || m_blocked[index];
		}

		public bool IsNodeWeighted(int index)
		{
			return IsInBounds(index) && m_weighted[index];
		}

		public int GetNearestPathNodeIndex(Vector3 pos)
		{
			return GetCellIndex(pos);
		}

		public Vector3 GetPathNodePos(int index)
		{
			return m_pathNodeLocation == ePathNodeLocation.kCenter ? GetCellCenter(index) : GetCellPosition(index);
		}

		/// <summary>The neighbouring cell in a direction (top is +Z, right is +X), or -1 past the grid's edge.</summary>
		public int GetNeighbor(int index, eNeighborDirection direction)
		{
			int row = GetRow(index);
			int col = GetColumn(index);
			switch (direction)
			{
			case eNeighborDirection.kLeft:
				col--;
				break;
			case eNeighborDirection.kTop:
				row++;
				break;
			case eNeighborDirection.kRight:
				col++;
				break;
			default:
				row--;
				break;
			}
			return ToIndex(row, col);
		}

		/// <summary>The diagonal neighbour up and to the right, or -1 past the grid's edge.</summary>
		public int GetTopRight(int index)
		{
			return ToIndex(GetRow(index) + 1, GetColumn(index) + 1);
		}

		private int ToIndex(int row, int col)
		{
			if (row < 0 || col < 0 || row >= NumberOfRows || col >= NumberOfColumns)
			{
				return -1;
			}
			return row * NumberOfColumns + col;
		}

		public void GetNeighbors(int index, List<int> neighbors)
		{
			neighbors.Clear();
			for (eNeighborDirection direction = eNeighborDirection.kLeft; direction <= eNeighborDirection.kBottom; ++direction)
			{
				int neighbor = GetNeighbor(index, direction);
				if (neighbor >= 0)
				{
					neighbors.Add(neighbor);
				}
			}
		}

		public float GetGCost(int from, int to)
		{
			return CellSize * (m_weighted[to] ? 1f : UnweightedCostFactor);
		}

		public float GetHCost(int from, int goal)
		{
			int rows = System.Math.Abs(GetRow(from) - GetRow(goal));
			int cols = System.Math.Abs(GetColumn(from) - GetColumn(goal));
			return (rows + cols) * CellSize;
		}
	}
}
