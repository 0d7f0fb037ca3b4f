// Stand-in for UnityEngine.Mesh (engine stand-in): holds vertex data and triangles (per sub-mesh). Arrays go in
// and out as copies, bounds follow the vertices, and CombineMeshes really concatenates meshes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		private Vector3[] m_Vertices = new Vector3[0];
		private Vector3[] m_Normals = new Vector3[0];
		private Vector4[] m_Tangents = new Vector4[0];
		private Vector2[] m_UV = new Vector2[0];
		private Vector2[] m_UV2 = new Vector2[0];
		private Color[] m_Colors = new Color[0];
		private BoneWeight[] m_BoneWeights = new BoneWeight[0];
		private Matrix4x4[] m_BindPoses = new Matrix4x4[0];
		private List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
		private Bounds m_Bounds;
		private bool m_Dynamic;

		private static T[] Copy<T>(T[] source)
		{
			return source != null ? (T[])source.Clone() : new T[0];
		}

		public Vector3[] vertices
		{
			get { return Copy(m_Vertices); }
			set
			{
				m_Vertices = Copy(value);
				RecalculateBounds();
			}
		}

		public int vertexCount { get { return m_Vertices.Length; } }

		public Vector3[] normals
		{
			get { return Copy(m_Normals); }
			set { m_Normals = Copy(value); }
		}

		public Vector4[] tangents
		{
			get { return Copy(m_Tangents); }
			set { m_Tangents = Copy(value); }
		}

		public Vector2[] uv
		{
			get { return Copy(m_UV); }
			set { m_UV = Copy(value); }
		}

		public Vector2[] uv2
		{
			get { return Copy(m_UV2); }
			set { m_UV2 = Copy(value); }
		}

		public Color[] colors
		{
			get { return Copy(m_Colors); }
			set { m_Colors = Copy(value); }
		}

		/// <summary>The same vertex colors as colors, in bytes.</summary>
		public Color32[] colors32
		{
			get
			{
				Color32[] result = new Color32[m_Colors.Length];
				for (int i = 0; i < result.Length; i++)
					result[i] = m_Colors[i];
				return result;
			}
			set
			{
				Color[] result = new Color[value != null ? value.Length : 0];
				for (int i = 0; i < result.Length; i++)
					result[i] = value[i];
				m_Colors = result;
			}
		}

		public BoneWeight[] boneWeights
		{
			get { return Copy(m_BoneWeights); }
			set { m_BoneWeights = Copy(value); }
		}

		public Matrix4x4[] bindposes
		{
			get { return Copy(m_BindPoses); }
			set { m_BindPoses = Copy(value); }
		}

		/// <summary>The triangles of all sub-meshes; setting them makes one sub-mesh.</summary>
		public int[] triangles
		{
			get
			{
				List<int> all = new List<int>();
				foreach (int[] sub in m_SubMeshes)
					all.AddRange(sub);
				return all.ToArray();
			}
			// Indices are not checked against the vertex count here, and the bounds are left as
			// they were. Unity differs: it reports indices past the last vertex and recalculates
			// the bounds when triangles are set.
			set { m_SubMeshes = new List<int[]> { Copy(value) }; }
		}

		public int subMeshCount { get { return m_SubMeshes.Count; } }

		public int[] GetTriangles(int submesh)
		{
			if (submesh < 0 || submesh >= m_SubMeshes.Count)
				throw new IndexOutOfRangeException("Failed getting triangles. Submesh index is out of bounds.");
			return Copy(m_SubMeshes[submesh]);
		}

		/// <summary>The local box around the vertices; kept up to date when the vertices are set.</summary>
		public Bounds bounds
		{
			get { return m_Bounds; }
			set { m_Bounds = value; }
		}

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0)
			{
				m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
			for (int i = 1; i < m_Vertices.Length; i++)
				b.Encapsulate(m_Vertices[i]);
			m_Bounds = b;
		}

		/// <summary>Marks the mesh as often changed (a hint to the renderer; kept as a flag).</summary>
		public void MarkDynamic()
		{
			m_Dynamic = true;
		}

		public void Clear()
		{
			m_Vertices = new Vector3[0];
			m_Normals = new Vector3[0];
			m_Tangents = new Vector4[0];
			m_UV = new Vector2[0];
			m_UV2 = new Vector2[0];
			m_Colors = new Color[0];
			m_BoneWeights = new BoneWeight[0];
			m_SubMeshes = new List<int[]> { new int[0] };
			m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
		}

		public void CombineMeshes(CombineInstance[] combine)
		{
			CombineMeshes(combine, true, true);
		}

		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes)
		{
			CombineMeshes(combine, mergeSubMeshes, true);
		}

		/// <summary>Replaces this mesh with the given meshes one after another: vertices (moved by each
		/// instance's matrix when useMatrices), their attributes, and triangles re-indexed; one sub-mesh in all
		/// when mergeSubMeshes, else one per instance. An attribute some meshes lack is filled with defaults.</summary>
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
		{
			bool anyNormals = false, anyTangents = false, anyUV = false, anyUV2 = false, anyColors = false;
			foreach (CombineInstance ci in combine)
			{
				Mesh m = ci.mesh;
				if (m == null)
					continue;
				anyNormals |= m.m_Normals.Length > 0;
				anyTangents |= m.m_Tangents.Length > 0;
				anyUV |= m.m_UV.Length > 0;
				anyUV2 |= m.m_UV2.Length > 0;
				anyColors |= m.m_Colors.Length > 0;
			}
			List<Vector3> verts = new List<Vector3>();
			List<Vector3> norms = new List<Vector3>();
			List<Vector4> tans = new List<Vector4>();
			List<Vector2> uvs = new List<Vector2>();
			List<Vector2> uv2s = new List<Vector2>();
			List<Color> cols = new List<Color>();
			List<int[]> subs = new List<int[]>();
			List<int> merged = new List<int>();
			foreach (CombineInstance ci in combine)
			{
				Mesh m = ci.mesh;
				if (m == null)
					continue;
				Matrix4x4 mat = useMatrices ? ci.transform : Matrix4x4.identity;
				int offset = verts.Count;
				int n = m.m_Vertices.Length;
				for (int i = 0; i < n; i++)
				{
					verts.Add(mat.MultiplyPoint3x4(m.m_Vertices[i]));
					if (anyNormals)
						norms.Add(i < m.m_Normals.Length ? mat.MultiplyVector(m.m_Normals[i]).normalized : Vector3.zero);
					if (anyTangents)
					{
						Vector4 t = i < m.m_Tangents.Length ? m.m_Tangents[i] : Vector4.zero;
						Vector3 dir = mat.MultiplyVector(new Vector3(t.x, t.y, t.z)).normalized;
						tans.Add(new Vector4(dir.x, dir.y, dir.z, t.w));
					}
					if (anyUV)
						uvs.Add(i < m.m_UV.Length ? m.m_UV[i] : Vector2.zero);
					if (anyUV2)
						uv2s.Add(i < m.m_UV2.Length ? m.m_UV2[i] : Vector2.zero);
					if (anyColors)
						cols.Add(i < m.m_Colors.Length ? m.m_Colors[i] : Color.white);
				}
				int subIndex = Math.Max(0, Math.Min(ci.subMeshIndex, m.m_SubMeshes.Count - 1));
				// With mergeSubMeshes, a mesh with several sub-meshes gives all of them and
				// subMeshIndex is ignored. Unity differs: it takes only the sub-mesh that each
				// instance's subMeshIndex names.
				int[] src = mergeSubMeshes && m.m_SubMeshes.Count > 1 ? m.triangles : m.m_SubMeshes[subIndex];
				int[] tris = new int[src.Length];
				for (int i = 0; i < src.Length; i++)
					tris[i] = src[i] + offset;
				if (mergeSubMeshes)
					merged.AddRange(tris);
				else
					subs.Add(tris);
			}
			m_Vertices = verts.ToArray();
			m_Normals = norms.ToArray();
			m_Tangents = tans.ToArray();
			m_UV = uvs.ToArray();
			m_UV2 = uv2s.ToArray();
			m_Colors = cols.ToArray();
			m_BoneWeights = new BoneWeight[0];
			if (mergeSubMeshes)
				subs.Add(merged.ToArray());
			if (subs.Count == 0)
				subs.Add(new int[0]);
			m_SubMeshes = subs;
			RecalculateBounds();
		}

		/// <summary>A copy of this mesh's data, for instancing.</summary>
		internal Mesh Duplicate()
		{
			Mesh copy = new Mesh();
			copy.m_Vertices = Copy(m_Vertices);
			copy.m_Normals = Copy(m_Normals);
			copy.m_Tangents = Copy(m_Tangents);
			copy.m_UV = Copy(m_UV);
			copy.m_UV2 = Copy(m_UV2);
			copy.m_Colors = Copy(m_Colors);
			copy.m_BoneWeights = Copy(m_BoneWeights);
			copy.m_BindPoses = Copy(m_BindPoses);
			copy.m_SubMeshes = new List<int[]>();
			foreach (int[] sub in m_SubMeshes)
				copy.m_SubMeshes.Add(Copy(sub));
			copy.m_Bounds = m_Bounds;
			copy.m_Dynamic = m_Dynamic;
			return copy;
		}
	}
}
