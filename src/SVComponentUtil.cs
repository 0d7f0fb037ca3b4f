using System;
using UnityEngine;

/// <summary>
/// Switches a game object's scripts and colliders on or off together. Renderers are left alone,
/// so the object stays visible.
/// </summary>
public static class SVComponentUtil
{
	/// <summary>
	/// Disables every script and collider on the object itself except those of the given types
	/// (or types derived from them). Components added afterwards are not affected.
	/// </summary>
	public static void DisableAllComponents(GameObject obj, Type[] exceptTypes = null)
	{
		if (obj == null)
		{
			return;
		}
		Component[] components = obj.GetComponents(typeof(Component));
		for (int i = 0; i < components.Length; i++)
		{
			if (!IsExcepted(components[i], exceptTypes))
			{
				SetEnabled(components[i], false);
			}
		}
	}

	/// <summary>
	/// Enables every script and collider on the object itself.
	/// </summary>
	public static void EnableAllComponents(GameObject obj)
	{
		if (obj == null)
		{
			return;
		}
		Component[] components = obj.GetComponents(typeof(Component));
		for (int i = 0; i < components.Length; i++)
		{
			SetEnabled(components[i], true);
		}
	}

	/// <summary>
	/// Enables or disables each of the given scripts.
	/// </summary>
	public static void SetComponentsEnabled<T>(T[] components, bool enabled) where T : Behaviour
	{
		if (components == null)
		{
			return;
		}
		for (int i = 0; i < components.Length; i++)
		{
			if (components[i] != null)
			{
				components[i].enabled = enabled;
			}
		}
	}

	private static bool IsExcepted(Component component, Type[] exceptTypes)
	{
		if (exceptTypes == null)
		{
			return false;
		}
		Type componentType = component.GetType();
		for (int i = 0; i < exceptTypes.Length; i++)
		{
			if (exceptTypes[i] != null && exceptTypes[i].IsAssignableFrom(componentType))
			{
				return true;
			}
		}
		return false;
	}

	private static void SetEnabled(Component component, bool enabled)
	{
		Behaviour behaviour = component as Behaviour;
		if (behaviour != null)
		{
			behaviour.enabled = enabled;
			return;
		}
		Collider collider = component as Collider;
		if (collider != null)
		{
			collider.enabled = enabled;
		}
	}
}
