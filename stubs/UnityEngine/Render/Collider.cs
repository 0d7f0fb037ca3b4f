// Stand-in for UnityEngine.Collider (engine stand-in): the base of the colliders. Its world bounds are what
// Physics.Raycast and Collider.Raycast hit.
namespace UnityEngine
{
	public class Collider : Component
	{
		[SerializeField] private bool m_Enabled = true;
		[SerializeField] private bool m_IsTrigger;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		public bool isTrigger
		{
			get { return m_IsTrigger; }
			set { m_IsTrigger = value; }
		}

		/// <summary>The world-space axis-aligned box around the collider.</summary>
		public Bounds bounds
		{
			get { return ComputeWorldBounds(); }
		}

		/// <summary>A collider of no known shape is a point at its Transform's position.</summary>
		internal virtual Bounds ComputeWorldBounds()
		{
			return new Bounds(transform.position, Vector3.zero);
		}

		/// <summary>Hits this collider alone, when it is enabled on an active GameObject.</summary>
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			if (!m_Enabled || gameObject == null || !gameObject.activeInHierarchy)
				return false;
			float distance;
			if (!ComputeWorldBounds().IntersectRay(ray, out distance) || distance > maxDistance)
				return false;
			hitInfo.distance = distance;
			hitInfo.point = ray.GetPoint(distance);
			hitInfo.collider = this;
			return true;
		}
	}
}
