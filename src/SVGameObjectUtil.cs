using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hierarchy helpers. They walk the whole hierarchy, inactive objects included.
/// </summary>
public static class SVGameObjectUtil
{
	/// <summary>
	/// The first T on the object itself, else on its descendants (depth first), else null.
	/// </summary>
	public static T GetComponentInChildren<T>(GameObject obj) where T : class
	{
		if (obj == null)
		{
			return null;
		}
		return FindFirst<T>(obj.transform);
	}

	/// <summary>
	/// Appends every T on the descendants of parent (not on parent itself) to results, creating
	/// the list when it is null.
	/// </summary>
	public static void GetComponentsInChildren<T>(Transform parent, ref List<T> results) where T : class
	{
		if (results == null)
		{
			results = new List<T>();
		}
		if (parent == null)
		{
			return;
		}
		for (int i = 0; i < parent.childCount; i++)
		{
			CollectComponents(parent.GetChild(i), results);
		}
	}

	/// <summary>
	/// Every T on the object and its descendants.
	/// </summary>
	public static T[] GetAllComponents<T>(GameObject obj) where T : class
	{
		List<T> results = new List<T>();
		if (obj != null)
		{
			CollectComponents(obj.transform, results);
		}
		return results.ToArray();
	}

	/// <summary>
	/// The first descendant of parent named exactly name (depth first), or null.
	/// </summary>
	public static Transform GetChildTransformByName(Transform parent, string name)
	{
		if (parent == null)
		{
			return null;
		}
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform child = parent.GetChild(i);
			if (child.name == name)
			{
				return child;
			}
			Transform found = GetChildTransformByName(child, name);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// Appends every descendant of parent whose name contains substring to results.
	/// </summary>
	public static void GetTransformsByNameSubstring(Transform parent, string substring, ref List<Transform> results)
	{
		if (results == null)
		{
			results = new List<Transform>();
		}
		if (parent == null)
		{
			return;
		}
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform child = parent.GetChild(i);
			if (child.name.Contains(substring))
			{
				results.Add(child);
			}
			GetTransformsByNameSubstring(child, substring, ref results);
		}
	}

	/// <summary>
	/// Puts the object and all its descendants on the given layer.
	/// </summary>
	public static void SetAllLayers(Transform root, int layer)
	{
		if (root == null)
		{
			return;
		}
		root.gameObject.layer = layer;
		for (int i = 0; i < root.childCount; i++)
		{
			SetAllLayers(root.GetChild(i), layer);
		}
	}

	/// <summary>
	/// Shows or hides the object by enabling or disabling every renderer on it and its descendants.
	/// </summary>
	public static void SetVisible(Transform root, bool visible)
	{
		Renderer[] renderers = GetAllComponents<Renderer>(root == null ? null : root.gameObject);
		for (int i = 0; i < renderers.Length; i++)
		{
			renderers[i].enabled = visible;
		}
	}

	private static T FindFirst<T>(Transform node) where T : class
	{
		T[] own = node.GetComponents<T>();
		if (own.Length > 0)
		{
			return own[0];
		}
		for (int i = 0; i < node.childCount; i++)
		{
			T found = FindFirst<T>(node.GetChild(i));
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	private static void CollectComponents<T>(Transform node, List<T> results) where T : class
	{
		results.AddRange(node.GetComponents<T>());
		for (int i = 0; i < node.childCount; i++)
		{
			CollectComponents(node.GetChild(i), results);
		}
	}
}
