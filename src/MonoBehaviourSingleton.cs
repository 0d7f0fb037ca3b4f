using UnityEngine;

/// <summary>
/// A component of which the game keeps one: Singleton finds the one in the scene, or else creates
/// it on a new GameObject named after the type that survives scene loads.
/// </summary>
public abstract class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviourSingleton<T>
{
	private static T s_singleton;

	public static T Singleton
	{
		get
		{
			if (s_singleton == null)
			{
				s_singleton = Object.FindObjectOfType<T>();
				if (s_singleton == null)
				{
					GameObject host = new GameObject(typeof(T).Name);
					Object.DontDestroyOnLoad(host);
					s_singleton = host.AddComponent<T>();
				}
			}
			return s_singleton;
		}
	}
}
