// Stand-in for PathGridComponent (SimpleAI navigation library): builds a PathGrid from its fields on Awake, with the
// grid's lower-left corner at the object's position. The debug fields are kept; nothing is drawn.
using UnityEngine;
using SimpleAI.Navigation;

public class PathGridComponent : PathTerrainComponent
{
	public int m_numberOfRows = 10;
	public int m_numberOfColumns = 10;
	public float m_cellSize = 1f;
	public bool m_debugShow = true;
	public bool m_debugShowObstructions = true;
	public Color m_debugColor = Color.white;
	public PathGrid.ePathNodeLocation m_pathNodeLocation = PathGrid.ePathNodeLocation.kCenter;

	private PathGrid m_grid;

	public PathGrid PathGrid
	{
		get { return m_grid; }
	}

	public override IPathTerrain PathTerrain
	{
		get { return m_grid; }
	}

	private void Awake()
	{
		m_grid = new PathGrid();
		m_grid.Awake(transform.position, m_numberOfRows, m_numberOfColumns, m_cellSize, m_pathNodeLocation);
	}
}
