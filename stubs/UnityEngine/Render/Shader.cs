// Stand-in for UnityEngine.Shader (engine stand-in): a named shader object; property ids, global values and
// global keywords are kept, and nothing is compiled or drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
		private static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();
		private static readonly Dictionary<int, float> s_GlobalFloats = new Dictionary<int, float>();
		private static readonly Dictionary<int, Vector4> s_GlobalVectors = new Dictionary<int, Vector4>();
		private static readonly Dictionary<int, Color> s_GlobalColors = new Dictionary<int, Color>();
		private static readonly Dictionary<int, Texture> s_GlobalTextures = new Dictionary<int, Texture>();
		private static readonly HashSet<string> s_Keywords = new HashSet<string>();

		private Shader(string shaderName)
		{
			name = shaderName;
			// The queue comes from the shader's tags; the shaders are not here, so the name tells: the
			// transparent ones draw in the Transparent queue (3000), the rest in Geometry (2000).
			renderQueue = shaderName.IndexOf("Transparent", System.StringComparison.OrdinalIgnoreCase) >= 0 ? 3000 : 2000;
		}

		public int renderQueue { get; internal set; }

		/// <summary>Every shader runs on the stand-in (which runs none).</summary>
		public bool isSupported
		{
			get { return true; }
		}

		/// <summary>The shader of that name (one object per name).</summary>
		public static Shader Find(string name)
		{
			if (name == null)
				return null;
			Shader shader;
			if (!s_Shaders.TryGetValue(name, out shader) || shader == null)
			{
				shader = new Shader(name);
				s_Shaders[name] = shader;
			}
			return shader;
		}

		/// <summary>A stable id per property name: the same name gives the same id for the whole run.</summary>
		public static int PropertyToID(string name)
		{
			lock (s_PropertyIds)
			{
				int id;
				if (!s_PropertyIds.TryGetValue(name ?? "", out id))
				{
					id = s_PropertyIds.Count + 1;
					s_PropertyIds[name ?? ""] = id;
				}
				return id;
			}
		}

		public static int globalMaximumLOD { get; set; } = int.MaxValue;

		public static void SetGlobalFloat(string propertyName, float value) { SetGlobalFloat(PropertyToID(propertyName), value); }
		public static void SetGlobalFloat(int nameID, float value) { s_GlobalFloats[nameID] = value; }

		public static void SetGlobalVector(string propertyName, Vector4 value) { SetGlobalVector(PropertyToID(propertyName), value); }
		public static void SetGlobalVector(int nameID, Vector4 value) { s_GlobalVectors[nameID] = value; }

		public static void SetGlobalColor(string propertyName, Color value) { SetGlobalColor(PropertyToID(propertyName), value); }
		public static void SetGlobalColor(int nameID, Color value) { s_GlobalColors[nameID] = value; }

		public static void SetGlobalTexture(string propertyName, Texture value) { SetGlobalTexture(PropertyToID(propertyName), value); }
		public static void SetGlobalTexture(int nameID, Texture value) { s_GlobalTextures[nameID] = value; }

		public static void EnableKeyword(string keyword)
		{
			s_Keywords.Add(keyword);
		}

		public static void DisableKeyword(string keyword)
		{
			s_Keywords.Remove(keyword);
		}

		// For tests (EngineLoop.Reset): no global values or keywords. Property ids stay as they are.
		internal static void ResetStatics()
		{
			s_GlobalFloats.Clear();
			s_GlobalVectors.Clear();
			s_GlobalColors.Clear();
			s_GlobalTextures.Clear();
			s_Keywords.Clear();
			globalMaximumLOD = int.MaxValue;
		}
	}
}
