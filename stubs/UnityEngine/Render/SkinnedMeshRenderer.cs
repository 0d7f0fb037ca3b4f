// Stand-in for UnityEngine.SkinnedMeshRenderer (engine stand-in): holds its mesh, bones and root bone.
namespace UnityEngine
{
	/// <summary>
	/// Bounds and visibility use sharedMesh in this renderer's own Transform space and ignore bones
	/// and rootBone, unlike Unity, where skinned bounds follow the bones.
	/// </summary>
	public class SkinnedMeshRenderer : Renderer
	{
		[SerializeField] private Mesh m_Mesh;
		[SerializeField] private Transform[] m_Bones = new Transform[0];
		[SerializeField] private Transform m_RootBone;

		public Mesh sharedMesh
		{
			get { return m_Mesh; }
			set { m_Mesh = value; }
		}

		public Transform[] bones
		{
			get { return m_Bones; }
			set { m_Bones = value; }
		}

		public Transform rootBone
		{
			get { return m_RootBone; }
			set { m_RootBone = value; }
		}

		internal override Mesh DrawnMesh
		{
			get { return m_Mesh; }
		}
	}
}
