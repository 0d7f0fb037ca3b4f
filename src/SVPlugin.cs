using System;
using System.Diagnostics;
using UnityEngine;
using Wellezo.Dravalin;

/// <summary>
/// The game's bridge to the device: build version, maker and model (Android's Build), memory use
/// of the process, installed apps (Android's package manager), freeing memory, and keeping a copy
/// of the anonymous session on the device.
/// </summary>
public static class SVPlugin
{
	private const string kAnonSessionPrefsKey = "SVPlugin.AnonSession";

	/// <summary>
	/// The version of the running build (the game assembly's version).
	/// </summary>
	public static string GetBundleVersion()
	{
		Version version = typeof(SVPlugin).Assembly.GetName().Version;
		return version != null ? version.ToString() : "0.0.0.0";
	}

	/// <summary>
	/// The device maker as Android reports it; empty when it reports none.
	/// </summary>
	public static string GetManufacturer()
	{
		return GetBuildField("MANUFACTURER") ?? string.Empty;
	}

	/// <summary>
	/// The device model as Android reports it, or else the engine's device model.
	/// </summary>
	public static string GetModel()
	{
		return GetBuildField("MODEL") ?? SystemInfo.deviceModel;
	}

	public static uint GetMemoryResidentBytes()
	{
		using (Process process = Process.GetCurrentProcess())
		{
			return ClampToUInt(process.WorkingSet64);
		}
	}

	public static uint GetMemoryProportionalBytes()
	{
		using (Process process = Process.GetCurrentProcess())
		{
			return ClampToUInt(process.PrivateMemorySize64);
		}
	}

	public static void AttemptToFreeMemory()
	{
		GC.Collect();
		GC.WaitForPendingFinalizers();
	}

	/// <summary>
	/// True when Android can launch the app of the given package.
	/// </summary>
	public static bool IsSpecifiedAppInstalled(string package)
	{
		if (string.IsNullOrEmpty(package))
		{
			return false;
		}
		AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
		if (activity == null)
		{
			return false;
		}
		AndroidJavaObject packageManager = activity.Call<AndroidJavaObject>("getPackageManager");
		if (packageManager == null)
		{
			return false;
		}
		return packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", package) != null;
	}

	/// <summary>
	/// Keeps a copy of the device's anonymous session in the device's preferences.
	/// </summary>
	public static void StoreAnonSession()
	{
		WellezoUsersession session = WellezoUsersessionManager.Singleton.GetSession(ZDKSNID.Anonymous);
		PlayerPrefs.SetString(kAnonSessionPrefsKey, session != null ? session.ToJson() : string.Empty);
		PlayerPrefs.Save();
	}

	private static string GetBuildField(string name)
	{
		string value = new AndroidJavaClass("android.os.Build").GetStatic<string>(name);
		return string.IsNullOrEmpty(value) ? null : value;
	}

	private static uint ClampToUInt(long bytes)
	{
		return bytes <= 0 ? 0u : (bytes >= uint.MaxValue ? uint.MaxValue : (uint)bytes);
	}
}
