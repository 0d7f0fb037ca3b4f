// Stand-in for UnityEngine.Plane (engine stand-in): a plane given by unit normal and distance, with Raycast.
using System;

namespace UnityEngine
{
	public struct Plane
	{
		private Vector3 _normal;
		private float _distance;

		public Plane(Vector3 inNormal, float d)
		{
			_normal = inNormal.normalized;
			_distance = d;
		}

		/// <summary>The plane with that normal through the point.</summary>
		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			_normal = inNormal.normalized;
			_distance = -Vector3.Dot(_normal, inPoint);
		}

		/// <summary>True when the ray meets the plane in front of its origin; enter is the distance along it
		/// (0 when parallel; negative when the plane is behind).</summary>
		public bool Raycast(Ray ray, out float enter)
		{
			float vdot = Vector3.Dot(ray.direction, _normal);
			float ndot = -Vector3.Dot(ray.origin, _normal) - _distance;
			if (Math.Abs(vdot) < Mathf.Epsilon)
			{
				enter = 0f;
				return false;
			}
			enter = ndot / vdot;
			return enter > 0f;
		}
	}
}
