// Stand-in for UnityEngine.Physics (engine stand-in): rays tested against the world bounds of every enabled
// Collider on an active GameObject whose layer is in the mask, nearest first.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
			hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
			return hits.Length > 0;
		}

		/// <summary>Every collider the ray meets within maxDistance, nearest first.</summary>
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider collider in Object.FindObjectsOfType<Collider>())
			{
				if ((layerMask & (1 << collider.gameObject.layer)) == 0)
					continue;
				RaycastHit hit;
				if (collider.Raycast(ray, out hit, maxDistance))
					hits.Add(hit);
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}
	}
}
