using UnityEngine;

/// <summary>
/// The one scene object of a manager that keeps its own instance field: the field takes the first
/// object woken (Claim) and lets go of it when that object is destroyed (Release); until then the
/// manager finds the one in the scene, or makes one on a new GameObject (FindOrCreate).
/// </summary>
public static class SceneSingleton
{
	/// <summary>
	/// The manager in the scene, or else a new one on a new GameObject of the given name (a
	/// scene object: a reload of the game makes it again, fresh).
	/// </summary>
	public static T FindOrCreate<T>(string objectName) where T : Component
	{
		T found = SVSingleton<T>.Get();
		return found != null ? found : new GameObject(objectName).AddComponent<T>();
	}

	/// <summary>From Awake: the object woken becomes the instance unless there is one already.</summary>
	public static void Claim<T>(ref T instance, T woken) where T : Object
	{
		if (instance == null)
		{
			instance = woken;
		}
	}

	/// <summary>From OnDestroy: the instance is cleared when it is the object destroyed.</summary>
	public static void Release<T>(ref T instance, T destroyed) where T : Object
	{
		if (instance == destroyed)
		{
			instance = null;
		}
	}
}
