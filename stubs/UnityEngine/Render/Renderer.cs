// Stand-in for UnityEngine.Renderer (engine stand-in): holds its materials and flags and draws nothing.
// bounds is the world box of what it would draw; isVisible asks whether any enabled camera would see it.
using System.Runtime.CompilerServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField] private bool m_Enabled = true;
		[SerializeField] private Material[] m_Materials = new Material[0];
		[SerializeField] private ShadowCastingMode m_CastShadows = ShadowCastingMode.On;
		[SerializeField] private bool m_ReceiveShadows = true;
		[SerializeField] private ReflectionProbeUsage m_ReflectionProbeUsage = ReflectionProbeUsage.BlendProbes;
		[SerializeField] private bool m_UseLightProbes = true;
		// Which slots already hold this renderer's own copy (made by material/materials). Kept beside the
		// component, so that a clone makes copies of its own.
		private static readonly ConditionalWeakTable<Renderer, bool[]> s_Instanced = new ConditionalWeakTable<Renderer, bool[]>();

		private bool[] InstancedSlots
		{
			get
			{
				bool[] flags;
				return s_Instanced.TryGetValue(this, out flags) ? flags : null;
			}
			set { s_Instanced.AddOrUpdate(this, value); }
		}

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		public ShadowCastingMode shadowCastingMode
		{
			get { return m_CastShadows; }
			set { m_CastShadows = value; }
		}

		public bool receiveShadows
		{
			get { return m_ReceiveShadows; }
			set { m_ReceiveShadows = value; }
		}

		public ReflectionProbeUsage reflectionProbeUsage
		{
			get { return m_ReflectionProbeUsage; }
			set { m_ReflectionProbeUsage = value; }
		}

		public bool useLightProbes
		{
			get { return m_UseLightProbes; }
			set { m_UseLightProbes = value; }
		}

		public Material sharedMaterial
		{
			get { return m_Materials != null && m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				if (m_Materials == null || m_Materials.Length == 0)
					m_Materials = new Material[1];
				m_Materials[0] = value;
				bool[] instanced = InstancedSlots;
				if (instanced != null && instanced.Length > 0)
					instanced[0] = false;
			}
		}

		public Material[] sharedMaterials
		{
			get { return m_Materials != null ? (Material[])m_Materials.Clone() : new Material[0]; }
			set
			{
				m_Materials = value != null ? (Material[])value.Clone() : new Material[0];
				InstancedSlots = null;
			}
		}

		/// <summary>This renderer's own copy of its first material, made on first use.</summary>
		public Material material
		{
			get { return InstanceAt(0); }
			set { sharedMaterial = value; }
		}

		/// <summary>This renderer's own copies of all its materials.</summary>
		public Material[] materials
		{
			get
			{
				int count = m_Materials != null ? m_Materials.Length : 0;
				Material[] result = new Material[count];
				for (int i = 0; i < count; i++)
					result[i] = InstanceAt(i);
				return result;
			}
			set { sharedMaterials = value; }
		}

		private Material InstanceAt(int index)
		{
			if (m_Materials == null || index >= m_Materials.Length)
				return null;
			bool[] instanced = InstancedSlots;
			if (instanced == null || instanced.Length != m_Materials.Length)
			{
				bool[] resized = new bool[m_Materials.Length];
				if (instanced != null)
					System.Array.Copy(instanced, resized, System.Math.Min(instanced.Length, resized.Length));
				instanced = resized;
				InstancedSlots = instanced;
			}
			if (!instanced[index] && m_Materials[index] != null)
			{
				Material copy = new Material(m_Materials[index]);
				copy.name = m_Materials[index].name + " (Instance)";
				m_Materials[index] = copy;
				instanced[index] = true;
			}
			return m_Materials[index];
		}

		/// <summary>The world box of what this renderer would draw.</summary>
		public Bounds bounds
		{
			get { return ComputeWorldBounds(); }
		}

		/// <summary>The mesh this renderer draws, in its Transform's local space, if any.</summary>
		internal virtual Mesh DrawnMesh
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				return filter != null ? filter.sharedMesh : null;
			}
		}

		internal virtual Bounds ComputeWorldBounds()
		{
			Transform t = transform;
			Mesh mesh = DrawnMesh;
			if (mesh == null)
				return new Bounds(t.position, Vector3.zero);
			return TransformBounds(t, mesh.bounds);
		}

		internal static Bounds TransformBounds(Transform t, Bounds local)
		{
			Vector3 lo = local.min;
			Vector3 hi = local.max;
			Bounds result = new Bounds(t.TransformPoint(lo), Vector3.zero);
			for (int i = 1; i < 8; i++)
			{
				Vector3 corner = new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z);
				result.Encapsulate(t.TransformPoint(corner));
			}
			return result;
		}

		/// <summary>True while enabled on an active GameObject and inside the view of an enabled camera
		/// that draws its layer.</summary>
		public bool isVisible
		{
			get
			{
				if (!m_Enabled || !gameObject.activeInHierarchy)
					return false;
				Bounds b = ComputeWorldBounds();
				Vector3 lo = b.min;
				Vector3 hi = b.max;
				foreach (Camera cam in Camera.allCameras)
				{
					if ((cam.cullingMask & (1 << gameObject.layer)) == 0)
						continue;
					// Visible when the viewport-space box around the corners overlaps the view.
					float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
					float minZ = float.MaxValue, maxZ = float.MinValue;
					for (int i = 0; i < 8; i++)
					{
						Vector3 corner = new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z);
						Vector3 v = cam.WorldToViewportPoint(corner);
						if (v.z <= 0f)
						{
							// Behind the eye the projection flips: count the corner as spanning the view.
							minX = System.Math.Min(minX, 0f);
							maxX = System.Math.Max(maxX, 1f);
							minY = System.Math.Min(minY, 0f);
							maxY = System.Math.Max(maxY, 1f);
						}
						else
						{
							minX = System.Math.Min(minX, v.x);
							maxX = System.Math.Max(maxX, v.x);
							minY = System.Math.Min(minY, v.y);
							maxY = System.Math.Max(maxY, v.y);
						}
						minZ = System.Math.Min(minZ, v.z);
						maxZ = System.Math.Max(maxZ, v.z);
					}
					if (maxX >= 0f && minX <= 1f && maxY >= 0f && minY <= 1f && maxZ >= cam.nearClipPlane && minZ <= cam.farClipPlane)
						return true;
				}
				return false;
			}
		}
	}
}
