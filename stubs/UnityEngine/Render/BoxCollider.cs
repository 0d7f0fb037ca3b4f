// Stand-in for UnityEngine.BoxCollider (engine stand-in): a box of center and size in its Transform's local
// space; its world bounds are the axis-aligned box around the transformed corners.
namespace UnityEngine
{
	public class BoxCollider : Collider
	{
		[SerializeField] private Vector3 m_Center = Vector3.zero;
		[SerializeField] private Vector3 m_Size = Vector3.one;

		public Vector3 center
		{
			get { return m_Center; }
			set { m_Center = value; }
		}

		public Vector3 size
		{
			get { return m_Size; }
			set { m_Size = value; }
		}

		internal override Bounds ComputeWorldBounds()
		{
			Transform t = transform;
			Vector3 half = m_Size * 0.5f;
			Bounds result = new Bounds(t.TransformPoint(m_Center - half), Vector3.zero);
			for (int i = 1; i < 8; i++)
			{
				Vector3 corner = new Vector3((i & 1) != 0 ? half.x : -half.x, (i & 2) != 0 ? half.y : -half.y, (i & 4) != 0 ? half.z : -half.z);
				result.Encapsulate(t.TransformPoint(m_Center + corner));
			}
			return result;
		}
	}
}
