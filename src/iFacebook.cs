using UnityEngine;

/// <summary>
/// The game's link to Facebook on the device: incoming Facebook app links and the callback object
/// the native side reports them to. Each platform has its own native bridge (iFacebookIosBridge on
/// iOS); where there is no native side, the bridge registers nothing and reports no incoming link
/// and no app links.
/// </summary>
public static class iFacebook
{
	public static void DebugLog(string message)
	{
		Debug.Log("iFacebook: " + message);
	}

	/// <summary>
	/// The native side of one platform. callback names the GameObject the native side sends its
	/// answers to (getAppLinkData answers with "OnGetAppLinkData" and the link data as JSON).
	/// </summary>
	public abstract class iFacebookNativeBridge
	{
		public virtual void registerFBCallback(string callback)
		{
		}

		public virtual bool hasIncoming()
		{
			return false;
		}

		public virtual bool hasAppLinks()
		{
			return false;
		}

		public virtual void getAppLinkData(string callback)
		{
		}
	}
}
