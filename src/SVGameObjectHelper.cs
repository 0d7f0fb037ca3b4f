using UnityEngine;

/// <summary>
/// Game object helpers.
/// </summary>
public static class SVGameObjectHelper
{
	/// <summary>
	/// The object's T, added first if it has none.
	/// </summary>
	public static T GetOrAddComponent<T>(GameObject obj) where T : Component
	{
		T component = obj.GetComponent<T>();
		if (component == null)
		{
			component = obj.AddComponent<T>();
		}
		return component;
	}
}
