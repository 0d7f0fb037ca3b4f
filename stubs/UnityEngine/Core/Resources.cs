// Stand-in for UnityEngine.Resources (engine stand-in): loads assets shipped under src/Resources (the folder
// given to EngineLoop.Initialize). Text and binary files load as TextAsset; other kinds (prefabs, art) are not
// readable yet and load as null.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		// File kinds that load as a TextAsset, in the order they are looked for.
		private static readonly string[] TextExtensions = { ".txt", ".bytes", ".json", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };

		internal static string s_folder;
		private static readonly Dictionary<string, TextAsset> s_loaded = new Dictionary<string, TextAsset>();

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (string.IsNullOrEmpty(s_folder) || string.IsNullOrEmpty(path) || !systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
			{
				return null;
			}
			TextAsset asset;
			if (s_loaded.TryGetValue(path, out asset) && asset)
			{
				return asset;
			}
			foreach (string ext in TextExtensions)
			{
				string file = Path.Combine(s_folder, path + ext);
				if (File.Exists(file))
				{
					asset = new TextAsset(File.ReadAllBytes(file));
					asset.name = Path.GetFileName(path);
					s_loaded[path] = asset;
					return asset;
				}
			}
			return null;
		}

		// Every live object of the type, including inactive ones and assets.
		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			return Object.FindObjects(type, true, false);
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation(true);
		}

		internal static void ResetStatics()
		{
			s_folder = null;
			s_loaded.Clear();
		}
	}
}
