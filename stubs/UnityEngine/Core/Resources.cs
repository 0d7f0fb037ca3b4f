// Stand-in for UnityEngine.Resources (engine stand-in): loads assets shipped under src/Resources (the folder
// given to EngineLoop.Initialize), each once per path: <path>.prefab as a prefab asset (a GameObject tree that
// stays out of the scene until Instantiate clones it; asked for a component type, the root's component),
// <path>.asset as a ScriptableObject, text and binary files as TextAsset (PrefabLoader.cs documents the formats).
// Art, which is not shipped, loads as a blank placeholder of the kind asked for; anything else missing is null.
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
		// Loaded assets by kind and path ("prefab:", "asset:", "text:", or the placeholder's type name).
		private static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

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
			Type type = systemTypeInstance ?? typeof(Object);
			if (string.IsNullOrEmpty(s_folder) || string.IsNullOrEmpty(path))
			{
				return null;
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				GameObject prefab = LoadPrefab(path);
				return prefab != null ? prefab.GetComponent(type) : null;
			}
			Object asset = null;
			if (type.IsAssignableFrom(typeof(GameObject)))
			{
				asset = LoadPrefab(path);
			}
			if (asset == null && (typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAssignableFrom(typeof(ScriptableObject))))
			{
				asset = LoadScriptableObject(path);
			}
			if (asset == null && type.IsAssignableFrom(typeof(TextAsset)))
			{
				asset = LoadText(path);
			}
			if (asset == null)
			{
				asset = Cached(type.FullName + ":" + path, () => PrefabLoader.Placeholder(path, type));
			}
			return asset != null && type.IsInstanceOfType(asset) ? asset : null;
		}

		private static GameObject LoadPrefab(string path)
		{
			string key = "prefab:" + path;
			return (GameObject)Cached(key, () => Exists(path, ".prefab") ? PrefabLoader.LoadPrefab(path, FilePath(path, ".prefab"), go => s_loaded[key] = go) : null);
		}

		private static ScriptableObject LoadScriptableObject(string path)
		{
			string key = "asset:" + path;
			return (ScriptableObject)Cached(key, () => Exists(path, ".asset") ? PrefabLoader.LoadScriptableObject(path, FilePath(path, ".asset"), so => s_loaded[key] = so) : null);
		}

		private static TextAsset LoadText(string path)
		{
			return (TextAsset)Cached("text:" + path, () =>
			{
				foreach (string ext in TextExtensions)
				{
					if (Exists(path, ext))
					{
						TextAsset text = new TextAsset(File.ReadAllBytes(FilePath(path, ext)));
						text.name = Path.GetFileName(path);
						return text;
					}
				}
				return null;
			});
		}

		// The asset under key, loading it when it is not there (or was destroyed).
		private static Object Cached(string key, Func<Object> load)
		{
			Object asset;
			if (s_loaded.TryGetValue(key, out asset) && asset)
			{
				return asset;
			}
			asset = load();
			if (asset != null)
			{
				s_loaded[key] = asset;
			}
			else
			{
				s_loaded.Remove(key);
			}
			return asset;
		}

		private static string FilePath(string path, string extension)
		{
			return Path.Combine(s_folder, path + extension);
		}

		private static bool Exists(string path, string extension)
		{
			return File.Exists(FilePath(path, extension));
		}

		// Every live object of the type, including inactive ones and assets (the loaded prefabs' objects too).
		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> found = new List<Object>(Object.FindObjects(type, true, false));
			foreach (KeyValuePair<string, Object> pair in s_loaded)
			{
				GameObject prefab = pair.Value as GameObject;
				if (prefab == null)
				{
					continue;
				}
				foreach (Transform t in prefab.GetComponentsInChildren(typeof(Transform), true))
				{
					if (type.IsInstanceOfType(t.gameObject))
					{
						found.Add(t.gameObject);
					}
					foreach (Component c in t.gameObject.m_components)
					{
						if (type.IsInstanceOfType(c))
						{
							found.Add(c);
						}
					}
				}
			}
			Object[] array = (Object[])Array.CreateInstance(type, found.Count);
			found.CopyTo(array);
			return array;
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
