// Stand-in for SimpleAI.Navigation.PathUtils (SimpleAI navigation library): angle helpers for steering.
using System;
using UnityEngine;

namespace SimpleAI.Navigation
{
	public static class PathUtils
	{
		/// <summary>
		/// Angle in degrees, in [0, 360), turned clockwise as seen from above (+Y) to go from one direction to
		/// another on the XZ plane; from +Z to +X is 90.
		/// </summary>
		public static float CalcClockwiseAngle(Vector3 from, Vector3 to)
		{
			double fromAngle = Math.Atan2(from.x, from.z);
			double toAngle = Math.Atan2(to.x, to.z);
			double degrees = (toAngle - fromAngle) * 180.0 / Math.PI;
			degrees %= 360.0;
			if (degrees < 0.0)
			{
				degrees += 360.0;
			}
			return (float)degrees;
		}
	}
}
