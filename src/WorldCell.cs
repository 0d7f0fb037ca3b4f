/*
 * Integer grid types: WorldCell is a cell coordinate with a precomputed hash, WorldCellRect a
 * half-open rectangle of cells, and Vector2i a serializable integer pair.
 */
using System;

using SimpleAI;

public struct WorldCell
{
	public readonly int X;
	public readonly int Z;
	/// <summary>
	/// Low 16 bits of X plus Z shifted left 16. For example, (3,2) gives 3 + 131072 = 131075, and X
	/// = -1 contributes 65535. Equality compares X and Z, so cells whose hashes collide still
	/// differ.
	/// </summary>
	public readonly int HashKey;

	public WorldCell(int x, int z)
	{
		X = x;
		Z = z;
		x &= 0xffff;
		z &= 0xffff;
		z <<= 16;
		HashKey = x + z;
	}

	public override int GetHashCode()
	{
		return HashKey;
	}

	public override bool Equals(object obj)
	{
		return obj is WorldCell && this == (WorldCell)obj;
	}

	public override string ToString()
	{
		return String.Format("{0}, {1}", X, Z);
	}

	public static bool operator == (WorldCell a, WorldCell b)
	{
		return a.X == b.X && a.Z == b.Z;
	}

	public static bool operator != (WorldCell a, WorldCell b)
	{
		return a.X != b.X || a.Z != b.Z;
	}
}

public struct WorldCellRect
{
	public int X1;
	public int X2;
	public int Z1;
	public int Z2;

	public WorldCellRect(WorldCell wc)
	{
		this.X1 = wc.X;
		this.Z1 = wc.Z;
		this.X2 = this.X1 + 1;
		this.Z2 = this.Z1 + 1;
	}

	/// <summary>
	/// The bounds are half-open, so cells that only share an edge, such as X 0..1 and 1..2, do not
	/// intersect.
	/// </summary>
	public bool Intersects(WorldCellRect other) {
		if (X1 >= other.X2) return false; // current begins after the other ends
		if (Z1 >= other.Z2) return false; // current begins after the other ends
		if (other.X1 >= X2) return false; // other begins after this ends
		if (other.Z1 >= Z2) return false; // other begins after this ends
		return true;
	}

	public override string ToString()
	{
		return string.Format("[{0},{1} to {2},{3})", 
			this.X1, this.Z1, this.X2, this.Z2
		);
	}
}

[Serializable]
public struct Vector2i
{
	public int x;
	public int z;

	public Vector2i(int x, int z) {
		this.x = x;
		this.z = z;
	}

	public static Vector2i Zero = new Vector2i(0, 0);

	/// <summary>
	/// Swaps x and z in place.
	/// </summary>
	public void Invert()
	{
		int swap = this.x;
		this.x = this.z;
		this.z = swap;
	}
}
