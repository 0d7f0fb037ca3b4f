// Stand-in for UnityEngine.MeshFilter (engine stand-in): the mesh a MeshRenderer draws.
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class MeshFilter : Component
	{
		// The filters whose mesh is their own copy (made by mesh); kept beside the component, so that a clone
		// makes a copy of its own.
		private static readonly ConditionalWeakTable<MeshFilter, object> s_Instanced = new ConditionalWeakTable<MeshFilter, object>();

		[SerializeField] private Mesh m_Mesh;

		private bool IsInstanced
		{
			get
			{
				object unused;
				return s_Instanced.TryGetValue(this, out unused);
			}
			set
			{
				if (value)
					s_Instanced.AddOrUpdate(this, null);
				else
					s_Instanced.Remove(this);
			}
		}

		public Mesh sharedMesh
		{
			get { return m_Mesh; }
			set
			{
				m_Mesh = value;
				IsInstanced = false;
			}
		}

		/// <summary>This filter's own copy of its mesh, made on first use.</summary>
		public Mesh mesh
		{
			get
			{
				if (!IsInstanced)
				{
					Mesh copy = m_Mesh != null ? m_Mesh.Duplicate() : new Mesh();
					if (m_Mesh != null)
						copy.name = m_Mesh.name + " Instance";
					m_Mesh = copy;
					IsInstanced = true;
				}
				return m_Mesh;
			}
			set { sharedMesh = value; }
		}
	}
}
