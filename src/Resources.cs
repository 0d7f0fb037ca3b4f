/// Prevent usage of unity Resources.Load function so we can anticipate what resources
/// will need to be marked as DontSave.
using System;
using UnityEngine;

public class Resources
{
	/// <summary>
	/// The true flag turns any call into a compile error, so loads must go through SVAssetManager.
	/// </summary>
	[Obsolete("Please call SVAssetManager.Load instead of Resources.Load", true)]
	public static object Load(string path, Type systemTypeInstance){ return null; }
	[Obsolete("Please call SVAssetManager.Load instead of Resources.Load", true)]
	public static object Load(string path){ return null; }
	/// <summary>
	/// Only the loading calls are blocked; these pass straight to UnityEngine.Resources.
	/// </summary>
	public static UnityEngine.Object[] FindObjectsOfTypeAll(Type t) { return UnityEngine.Resources.FindObjectsOfTypeAll(t); }
	public static AsyncOperation UnloadUnusedAssets()
	{
		return UnityEngine.Resources.UnloadUnusedAssets ();
	}
}
