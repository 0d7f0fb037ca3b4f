/*
 * Android bridge for sharing: it calls static methods on a Java SharePanel class through Unity's
 * AndroidJavaClass. The public methods forward to private versions.
 */
using System.IO;
using UnityEngine;

public static class SharePanel
{
	private const string externalStorageFolderName = "CityMobileExternalStorage";

	/// <summary>
	/// Returns the same path as GetExternalStoragePath: the external storage directory from the
	/// Java side joined with the fixed folder name.
	/// </summary>
	public static string GetShareImagePath()
	{
		return _GetExternalStoragePath();
	}

	public static string GetExternalStoragePath()
	{
		return _GetExternalStoragePath();
	}

	public static void ShareImageAndTextAndLink(string imagePath, string genericText, string twitterText, string callbackKey)
	{
		_ShareImageAndTextAndLink(imagePath, genericText, twitterText, callbackKey);
	}

	private static string _GetExternalStoragePath()
	{
		string result = new AndroidJavaClass("com.wellezo.SharePanel.SharePanel").CallStatic<string>("_GetExternalStorageDirectory", new object[0]);
		result = Path.Combine(result, "CityMobileExternalStorage");
		return result;
	}

	/// <summary>
	/// The current Unity activity is passed to the Java share call together with the image path and
	/// both texts. callbackKey is not forwarded.
	/// </summary>
	private static void _ShareImageAndTextAndLink(string imagePath, string genericText, string twitterText, string callbackKey)
	{
		AndroidJavaObject currentActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
		new AndroidJavaClass("com.wellezo.SharePanel.SharePanel").CallStatic("_Share", currentActivity, imagePath, genericText, twitterText);
	}
}
