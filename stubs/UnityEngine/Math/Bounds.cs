// Stand-in for UnityEngine.Bounds (engine stand-in): an axis-aligned box given by center and extents.
using System;
using System.Globalization;

namespace UnityEngine
{
	public struct Bounds
	{
		private Vector3 _center;
		private Vector3 _extents;

		public Bounds(Vector3 center, Vector3 size)
		{
			_center = center;
			_extents = size * 0.5f;
		}

		public Vector3 center
		{
			get { return _center; }
			set { _center = value; }
		}

		public Vector3 extents
		{
			get { return _extents; }
			set { _extents = value; }
		}

		public Vector3 size
		{
			get { return _extents * 2f; }
			set { _extents = value * 0.5f; }
		}

		public Vector3 min
		{
			get { return _center - _extents; }
			set { SetMinMax(value, max); }
		}

		public Vector3 max
		{
			get { return _center + _extents; }
			set { SetMinMax(min, value); }
		}

		public void SetMinMax(Vector3 min, Vector3 max)
		{
			_extents = (max - min) * 0.5f;
			_center = min + _extents;
		}

		public void Encapsulate(Vector3 point)
		{
			SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
		}

		public void Encapsulate(Bounds bounds)
		{
			Encapsulate(bounds.min);
			Encapsulate(bounds.max);
		}

		public bool Contains(Vector3 point)
		{
			Vector3 lo = min;
			Vector3 hi = max;
			return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
		}

		public bool Intersects(Bounds bounds)
		{
			Vector3 aMin = min, aMax = max, bMin = bounds.min, bMax = bounds.max;
			return aMin.x <= bMax.x && aMax.x >= bMin.x && aMin.y <= bMax.y && aMax.y >= bMin.y && aMin.z <= bMax.z && aMax.z >= bMin.z;
		}

		/// <summary>Slab test. distance is where the ray enters the box (0 when it starts inside).</summary>
		public bool IntersectRay(Ray ray, out float distance)
		{
			Vector3 lo = min;
			Vector3 hi = max;
			Vector3 o = ray.origin;
			Vector3 d = ray.direction;
			float tMin = float.NegativeInfinity;
			float tMax = float.PositiveInfinity;
			for (int axis = 0; axis < 3; axis++)
			{
				float oa = o[axis], da = d[axis], la = lo[axis], ha = hi[axis];
				if (Math.Abs(da) < 1e-12f)
				{
					if (oa < la || oa > ha)
					{
						distance = 0f;
						return false;
					}
					continue;
				}
				float t1 = (la - oa) / da;
				float t2 = (ha - oa) / da;
				if (t1 > t2)
				{
					float tmp = t1;
					t1 = t2;
					t2 = tmp;
				}
				if (t1 > tMin)
					tMin = t1;
				if (t2 < tMax)
					tMax = t2;
				if (tMin > tMax)
				{
					distance = 0f;
					return false;
				}
			}
			if (tMax < 0f)
			{
				distance = 0f;
				return false;
			}
			distance = Math.Max(tMin, 0f);
			return true;
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "Center: {0}, Extents: {1}", _center, _extents);
		}
	}
}
