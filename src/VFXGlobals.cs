using UnityEngine;

/// <summary>
/// Small helpers shared by the visual effects.
/// </summary>
public static class VFXGlobals
{
	/// <summary>
	/// The component-wise product of two vectors: (a.x * b.x, a.y * b.y, a.z * b.z).
	/// </summary>
	public static Vector3 MultVector3(Vector3 a, Vector3 b)
	{
		return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
	}
}
