using UnityEngine;

/// <summary>
/// Small geometry helpers for the city.
/// </summary>
public static class CityTools
{
	/// <summary>
	/// Squared distance between two points (cheaper than the distance when only comparing).
	/// </summary>
	public static float DSquared(Vector3 a, Vector3 b)
	{
		float dx = a.x - b.x;
		float dy = a.y - b.y;
		float dz = a.z - b.z;
		return dx * dx + dy * dy + dz * dz;
	}
}
