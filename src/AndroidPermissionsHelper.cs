using UnityEngine;

/// <summary>
/// Asks Android, once per process at startup, for the runtime permissions the game needs (saving
/// the city pictures the share panel makes). The answer comes back to the activity; the game
/// reads no result.
/// </summary>
public static class AndroidPermissionsHelper
{
	private const int kRequestCode = 1;

	private static readonly string[] kPermissions = new string[]
	{
		"android.permission.WRITE_EXTERNAL_STORAGE"
	};

	private static bool _initialized;

	public static void Initialize()
	{
		if (_initialized)
		{
			return;
		}
		_initialized = true;

		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		if (activity == null)
		{
			return;
		}
		activity.Call("requestPermissions", kPermissions, kRequestCode);
	}
}
