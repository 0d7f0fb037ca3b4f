// Stand-in for UnityEngine.Material (engine stand-in): a shader and the property values set on it, kept in
// dictionaries by property id; nothing is drawn with them.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		private const string ColorProperty = "_Color";
		private const string MainTexProperty = "_MainTex";

		[SerializeField] private Shader m_Shader;
		[SerializeField] private int m_CustomRenderQueue = -1;
		private Dictionary<int, float> m_Floats = new Dictionary<int, float>();
		private Dictionary<int, Vector4> m_Vectors = new Dictionary<int, Vector4>();
		private Dictionary<int, Color> m_Colors = new Dictionary<int, Color>();
		private Dictionary<int, Texture> m_Textures = new Dictionary<int, Texture>();
		private Dictionary<int, Vector2> m_TextureOffsets = new Dictionary<int, Vector2>();

		public Material(Shader shader)
		{
			m_Shader = shader;
		}

		/// <summary>A copy of the source's shader and property values.</summary>
		public Material(Material source)
		{
			m_Shader = source.m_Shader;
			m_CustomRenderQueue = source.m_CustomRenderQueue;
			name = source.name;
			source.EnsureStores();
			m_Floats = new Dictionary<int, float>(source.m_Floats);
			m_Vectors = new Dictionary<int, Vector4>(source.m_Vectors);
			m_Colors = new Dictionary<int, Color>(source.m_Colors);
			m_Textures = new Dictionary<int, Texture>(source.m_Textures);
			m_TextureOffsets = new Dictionary<int, Vector2>(source.m_TextureOffsets);
		}

		// A cloned material may arrive without its stores; give it empty ones.
		private void EnsureStores()
		{
			if (m_Floats == null)
				m_Floats = new Dictionary<int, float>();
			if (m_Vectors == null)
				m_Vectors = new Dictionary<int, Vector4>();
			if (m_Colors == null)
				m_Colors = new Dictionary<int, Color>();
			if (m_Textures == null)
				m_Textures = new Dictionary<int, Texture>();
			if (m_TextureOffsets == null)
				m_TextureOffsets = new Dictionary<int, Vector2>();
		}

		public Shader shader
		{
			get { return m_Shader; }
			set { m_Shader = value; }
		}

		/// <summary>The queue set on the material, else its shader's (Geometry, 2000, without a shader).</summary>
		public int renderQueue
		{
			get { return m_CustomRenderQueue >= 0 ? m_CustomRenderQueue : (m_Shader != null ? m_Shader.renderQueue : 2000); }
			set { m_CustomRenderQueue = value; }
		}

		public Color color
		{
			get { return GetColor(ColorProperty); }
			set { SetColor(ColorProperty, value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture(MainTexProperty); }
			set { SetTexture(MainTexProperty, value); }
		}

		/// <summary>True when a value of that name has been set on this material.</summary>
		public bool HasProperty(string propertyName)
		{
			return HasProperty(Shader.PropertyToID(propertyName));
		}

		public bool HasProperty(int nameID)
		{
			EnsureStores();
			return m_Floats.ContainsKey(nameID) || m_Vectors.ContainsKey(nameID) || m_Colors.ContainsKey(nameID) || m_Textures.ContainsKey(nameID);
		}

		public void SetFloat(string propertyName, float value) { SetFloat(Shader.PropertyToID(propertyName), value); }

		public void SetFloat(int nameID, float value)
		{
			EnsureStores();
			m_Floats[nameID] = value;
		}

		public float GetFloat(string propertyName) { return GetFloat(Shader.PropertyToID(propertyName)); }

		public float GetFloat(int nameID)
		{
			EnsureStores();
			float value;
			return m_Floats.TryGetValue(nameID, out value) ? value : 0f;
		}

		public void SetVector(string propertyName, Vector4 value) { SetVector(Shader.PropertyToID(propertyName), value); }

		public void SetVector(int nameID, Vector4 value)
		{
			EnsureStores();
			m_Vectors[nameID] = value;
		}

		public Vector4 GetVector(string propertyName) { return GetVector(Shader.PropertyToID(propertyName)); }

		/// <summary>The vector set under that id (or the color, as a vector); zero when none.</summary>
		public Vector4 GetVector(int nameID)
		{
			EnsureStores();
			Vector4 value;
			if (m_Vectors.TryGetValue(nameID, out value))
				return value;
			Color color;
			return m_Colors.TryGetValue(nameID, out color) ? (Vector4)color : Vector4.zero;
		}

		public void SetColor(string propertyName, Color value) { SetColor(Shader.PropertyToID(propertyName), value); }

		public void SetColor(int nameID, Color value)
		{
			EnsureStores();
			m_Colors[nameID] = value;
		}

		public Color GetColor(string propertyName) { return GetColor(Shader.PropertyToID(propertyName)); }

		/// <summary>The color set under that id (or the vector, as a color); white when none.</summary>
		public Color GetColor(int nameID)
		{
			EnsureStores();
			Color value;
			if (m_Colors.TryGetValue(nameID, out value))
				return value;
			Vector4 vector;
			return m_Vectors.TryGetValue(nameID, out vector) ? (Color)vector : Color.white;
		}

		public void SetTexture(string propertyName, Texture value) { SetTexture(Shader.PropertyToID(propertyName), value); }

		public void SetTexture(int nameID, Texture value)
		{
			EnsureStores();
			m_Textures[nameID] = value;
		}

		public Texture GetTexture(string propertyName) { return GetTexture(Shader.PropertyToID(propertyName)); }

		public Texture GetTexture(int nameID)
		{
			EnsureStores();
			Texture value;
			return m_Textures.TryGetValue(nameID, out value) ? value : null;
		}

		public void SetTextureOffset(string propertyName, Vector2 offset)
		{
			EnsureStores();
			m_TextureOffsets[Shader.PropertyToID(propertyName)] = offset;
		}
	}
}
