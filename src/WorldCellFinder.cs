using UnityEngine;

/// <summary>
/// Finds the world position of a board cell given in obstruction coordinates. With
/// nearestStreetTile, the cell taken is the street cell nearest to it (rings of growing size
/// around it), so a street is found even when the given cell has none.
/// </summary>
public class WorldCellFinder : TargetFinder, IPositionFinder
{
	[SerializeField] protected Vector2i _cell;
	[SerializeField] protected bool _nearestStreetTile = true;
	[SerializeField] protected int _searchRadius = 16;

	public Vector3 GetPosition()
	{
		Vector3 position;
		TryGetPosition(out position);
		return position;
	}

	public bool TryGetPosition(out Vector3 pos)
	{
		pos = Vector3.zero;
		WorldCellManager cells = WorldCellManager.Instance;
		if (cells == null)
		{
			return false;
		}
		WorldCell start = cells.GetWorldCellAtObstructionCoordinates(_cell.x, _cell.z);
		if (!_nearestStreetTile)
		{
			pos = cells.GetWorldPosition(start);
			return true;
		}
		for (int ring = 0; ring <= _searchRadius; ring++)
		{
			for (int dx = -ring; dx <= ring; dx++)
			{
				for (int dz = -ring; dz <= ring; dz++)
				{
					if (Mathf.Max(Mathf.Abs(dx), Mathf.Abs(dz)) != ring)
					{
						continue;
					}
					WorldCell candidate = new WorldCell(start.X + dx, start.Z + dz);
					if (cells.GetStreetTile(candidate) != null)
					{
						pos = cells.GetWorldPosition(candidate);
						return true;
					}
				}
			}
		}
		return false;
	}

	public override bool ValidateFinder()
	{
		return _searchRadius >= 0;
	}
}
