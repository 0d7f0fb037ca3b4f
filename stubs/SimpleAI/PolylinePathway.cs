// Stand-in for SimpleAI.Steering.PolylinePathway (SimpleAI navigation library): an open path through a list of
// points that maps between points in space and distances along the path.
using UnityEngine;

namespace SimpleAI.Steering
{
	public class PolylinePathway
	{
		private readonly Vector3[] m_points;
		private readonly float[] m_lengths;	// m_lengths[i]: length of the segment from point i to point i + 1
		private readonly float m_totalLength;

		public PolylinePathway(int pointCount, Vector3[] points)
		{
			m_points = new Vector3[pointCount];
			System.Array.Copy(points, m_points, pointCount);
			m_lengths = new float[System.Math.Max(pointCount - 1, 0)];
			for (int i = 0; i < m_lengths.Length; ++i)
			{
				m_lengths[i] = Vector3.Distance(m_points[i], m_points[i + 1]);
				m_totalLength += m_lengths[i];
			}
		}

		public Vector3[] Points { get { return m_points; } }
		public int PointCount { get { return m_points.Length; } }

		public float GetTotalPathLength()
		{
			return m_totalLength;
		}

		/// <summary>
		/// The point at a distance along the path, clamped to its ends; segmentStart gets the index of the point
		/// that starts the segment holding it.
		/// </summary>
		public Vector3 MapPathDistanceToPoint(float pathDistance, out int segmentStart)
		{
			segmentStart = 0;
			if (m_lengths.Length == 0)
			{
				return m_points.Length > 0 ? m_points[0] : Vector3.zero;
			}
			float remaining = Mathf.Clamp(pathDistance, 0f, m_totalLength);
			for (int i = 0; i < m_lengths.Length; ++i)
			{
				segmentStart = i;
				if (remaining <= m_lengths[i] || i == m_lengths.Length - 1)
				{
					float t = m_lengths[i] > 0f ? Mathf.Clamp01(remaining / m_lengths[i]) : 0f;
					return Vector3.Lerp(m_points[i], m_points[i + 1], t);
				}
				remaining -= m_lengths[i];
			}
			return m_points[m_points.Length - 1];
		}

		public Vector3 MapPathDistanceToPoint(float pathDistance)
		{
			int segmentStart;
			return MapPathDistanceToPoint(pathDistance, out segmentStart);
		}

		/// <summary>
		/// Distance along the path of the path point nearest to the given point.
		/// </summary>
		public float MapPointToPathDistance(Vector3 point)
		{
			int segment;
			float along;
			Nearest(point, out segment, out along);
			float distance = along;
			for (int i = 0; i < segment; ++i)
			{
				distance += m_lengths[i];
			}
			return distance;
		}

		/// <summary>
		/// The path point nearest to the given point; segment gets the index of the point that starts its segment.
		/// </summary>
		public Vector3 MapPointToPathSegment(Vector3 point, out int segment)
		{
			float along;
			return Nearest(point, out segment, out along);
		}

		private Vector3 Nearest(Vector3 point, out int segment, out float along)
		{
			segment = 0;
			along = 0f;
			if (m_lengths.Length == 0)
			{
				return m_points.Length > 0 ? m_points[0] : Vector3.zero;
			}
			Vector3 best = m_points[0];
			float bestDistance = float.MaxValue;
			for (int i = 0; i < m_lengths.Length; ++i)
			{
				Vector3 start = m_points[i];
				float length = m_lengths[i];
				float t = 0f;
				if (length > 0f)
				{
					Vector3 direction = (m_points[i + 1] - start) / length;
					t = Mathf.Clamp(Vector3.Dot(point - start, direction), 0f, length);
				}
				Vector3 onSegment = length > 0f ? start + (m_points[i + 1] - start) * (t / length) : start;
				float d = (point - onSegment).sqrMagnitude;
				// Strictly nearer only, so at a shared corner the earlier segment keeps it.
				if (d < bestDistance)
				{
					bestDistance = d;
					best = onSegment;
					segment = i;
					along = t;
				}
			}
			return best;
		}
	}
}
