// Stand-in for UnityEngine.RaycastHit (engine stand-in): what a raycast reports for one collider it hit.
namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
	}
}
