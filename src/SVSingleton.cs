using UnityEngine;

/// <summary>
/// Simplified version of Singleton, all you need to do
/// is call SVSingleton<ClassType>.Get().  
/// <para>Note this is based on the unity monobehavior instance component caching design.</para>
/// </summary>
public class SVSingleton<T> where T : Component {
	/// <summary>
	/// One cache per type T.
	/// </summary>
	private static T _instance;

	/// <summary>
	/// Gets the first instance(cached if available) of the type T
	/// </summary>
	public static T Get(){
		// Unity's null check treats a destroyed object as null, so a destroyed instance triggers a
		// fresh search; a failed search is retried on every call.
		if(_instance == null) { 
			_instance = GameObject.FindObjectOfType(typeof(T)) as T;
		}
		return _instance;
	}
}
