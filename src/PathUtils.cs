using System;
using UnityEngine;

/// <summary>
/// Path and heading helpers.
/// </summary>
public static class PathUtils
{
	/// <summary>
	/// The angle in degrees, 0 up to 360, turning clockwise as seen from above (+y) from the
	/// heading of from to the heading of to. Only the x and z parts count: from +z to +x is 90.
	/// </summary>
	public static float CalcClockwiseAngle(Vector3 from, Vector3 to)
	{
		double fromHeading = Math.Atan2(from.x, from.z);
		double toHeading = Math.Atan2(to.x, to.z);
		double degrees = (toHeading - fromHeading) * (180.0 / Math.PI);
		degrees %= 360.0;
		if (degrees < 0.0)
		{
			degrees += 360.0;
		}
		return (float)degrees;
	}
}
