// Stand-in for SimpleAI.Grid (SimpleAI navigation library): a rectangle of square cells on the XZ plane. Columns run
// along X, rows along Z, from the origin at the grid's lower-left corner; cell index = row * columns + column.
using UnityEngine;

namespace SimpleAI
{
	public class Grid
	{
		private Vector3 m_origin;
		private int m_numberOfRows;
		private int m_numberOfColumns;
		private float m_cellSize;

		public virtual void Awake(Vector3 origin, int numRows, int numCols, float cellSize)
		{
			m_origin = origin;
			m_numberOfRows = numRows;
			m_numberOfColumns = numCols;
			m_cellSize = cellSize;
		}

		public Vector3 Origin { get { return m_origin; } }
		public int NumberOfRows { get { return m_numberOfRows; } }
		public int NumberOfColumns { get { return m_numberOfColumns; } }
		public int NumberOfCells { get { return m_numberOfRows * m_numberOfColumns; } }
		public float CellSize { get { return m_cellSize; } }

		public bool IsInBounds(int index)
		{
			return index >= 0 && index < NumberOfCells;
		}

		/// <summary>
		/// Row and column of the cell holding pos; a point outside the grid gets the nearest edge cell.
		/// </summary>
		public void GetCellIndex(Vector3 pos, out int row, out int col)
		{
			col = Mathf.Clamp(Mathf.FloorToInt((pos.x - m_origin.x) / m_cellSize), 0, m_numberOfColumns - 1);
			row = Mathf.Clamp(Mathf.FloorToInt((pos.z - m_origin.z) / m_cellSize), 0, m_numberOfRows - 1);
		}

		public int GetCellIndex(Vector3 pos)
		{
			int row;
			int col;
			GetCellIndex(pos, out row, out col);
			return row * m_numberOfColumns + col;
		}

		public int GetRow(int index)
		{
			return index / m_numberOfColumns;
		}

		public int GetColumn(int index)
		{
			return index % m_numberOfColumns;
		}

		/// <summary>Lower-left corner of a cell, at the grid's height.</summary>
		public Vector3 GetCellPosition(int index)
		{
			return new Vector3(m_origin.x + GetColumn(index) * m_cellSize, m_origin.y, m_origin.z + GetRow(index) * m_cellSize);
		}

		public Vector3 GetCellCenter(int index)
		{
			float half = m_cellSize * 0.5f;
			return GetCellPosition(index) + new Vector3(half, 0f, half);
		}

		public Vector3 GetNearestCellCenter(Vector3 pos)
		{
			return GetCellCenter(GetCellIndex(pos));
		}
	}
}
