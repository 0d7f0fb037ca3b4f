using UnityEngine;

/// <summary>
/// Small math helpers.
/// </summary>
public static class SVMathHelper
{
	/// <summary>
	/// Component-wise linear interpolation from a to b; t is clamped to 0..1.
	/// </summary>
	public static Vector3 LerpVector3(Vector3 a, Vector3 b, float t)
	{
		t = Mathf.Clamp01(t);
		return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
	}
}
