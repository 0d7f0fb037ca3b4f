using System;
using UnityEngine;

/// <summary>
/// Loads the game's assets by their Resources path. Everything ships with the app here: no content
/// is downloaded, so there is no manifest of downloaded files and DLC is off.
/// </summary>
public class SVAssetManager : MonoBehaviour
{
	public delegate void AssetManagerEventHandler();

	/// <summary>
	/// Raised when a content download finds new files; no download runs in this build.
	/// </summary>
	public static event AssetManagerEventHandler DownloadProcessFoundNewFiles;

	/// <summary>
	/// Raised when downloaded content needs a newer app; no download runs in this build.
	/// </summary>
	public static event AssetManagerEventHandler AppUpdateRequiredForNewContent;

	/// <summary>
	/// The manifest of the downloaded content, or null when none has been loaded.
	/// </summary>
	public static SVAssetManifest LoadedManifest { get; private set; }

	/// <summary>
	/// Whether content is downloaded on top of what ships with the app.
	/// </summary>
	public static bool DlcEnabled
	{
		get { return false; }
	}

	/// <summary>
	/// The asset at that Resources path, or null (logged) when there is none. A component type
	/// loads the prefab at the path and returns its component of that type.
	/// </summary>
	public static T Load<T>(string path) where T : UnityEngine.Object
	{
		return Load(path, typeof(T)) as T;
	}

	public static UnityEngine.Object Load(string path)
	{
		return Load(path, typeof(UnityEngine.Object));
	}

	public static UnityEngine.Object Load(string path, Type type)
	{
		UnityEngine.Object asset;
		if (typeof(Component).IsAssignableFrom(type))
		{
			GameObject prefab = UnityEngine.Resources.Load<GameObject>(path);
			asset = prefab != null ? prefab.GetComponent(type) : null;
		}
		else
		{
			asset = UnityEngine.Resources.Load(path, type);
		}
		if (asset == null)
		{
			Debug.LogWarning("SVAssetManager: nothing to load at " + path + " (" + type.Name + ")");
		}
		return asset;
	}
}
