using UnityEngine;
using ProtoBuf;

/// <summary>
/// The cells around a building it affects, what kind of effect it has and how strong.
/// </summary>
[ProtoContract]
public class ProtoAreaOfEffect
{
	[ProtoMember(1, IsRequired = false)]
	public AreaOfEffectType aoeType { get; set; }

	[ProtoMember(2, IsRequired = false)]
	public AreaOfEffectActivationType aoeActivationType { get; set; }

	[ProtoMember(3, IsRequired = false)]
	public int rangeX { get; set; }

	[ProtoMember(4, IsRequired = false)]
	public int rangeZ { get; set; }

	[ProtoMember(5, IsRequired = false)]
	public float effectiveness { get; set; }

	[ProtoMember(6, IsRequired = false)]
	public float effectivenessMax { get; set; }

	/// <summary>
	/// The reach in cells on each axis (x, z).
	/// </summary>
	public Vector2i Range
	{
		get { return new Vector2i(rangeX, rangeZ); }
	}

	/// <summary>
	/// Reach along the world x axis; a rotated building swaps its axes.
	/// </summary>
	public int GetRangeX(bool isRotated)
	{
		return isRotated ? rangeZ : rangeX;
	}

	public int GetRangeZ(bool isRotated)
	{
		return isRotated ? rangeX : rangeZ;
	}
}
