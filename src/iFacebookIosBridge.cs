using UnityEngine;
using System.Runtime.InteropServices;

class iFacebookIosBridge : iFacebook.iFacebookNativeBridge
{
#if UNITY_IOS && !UNITY_EDITOR

	[DllImport("__Internal")]
	private static extern bool ios_hasAppLinks();

	[DllImport("__Internal")]
	private static extern void ios_getAppLinkData(string callback); // returns JSON passed as UnitySendMessage(callback, "OnGetAppLinkData", JSON)

	[DllImport("__Internal")]
	private static extern void ios_registerFBCallback(string callback);

	[DllImport("__Internal")]
	private static extern bool ios_hasIncoming();

	public override void registerFBCallback(string callback)
	{
		iFacebook.DebugLog("Called ios_registerFBCallback");
		ios_registerFBCallback(callback);
		iFacebook.DebugLog("Returned from ios_registerFBCallback");
	}

	public override bool hasIncoming()
	{
		iFacebook.DebugLog("Called ios_hasIncoming");
		var ans = ios_hasIncoming();
		iFacebook.DebugLog("Returned " + ans + " from ios_hasIncoming");
		return ans;
	}

	public override bool hasAppLinks()
	{
		iFacebook.DebugLog("Called ios_hasAppLinks");
		var ans = ios_hasAppLinks();
		iFacebook.DebugLog("Returned " + ans + " from ios_hasAppLinks");
		return ans;
	}

	public override void getAppLinkData(string callback)
	{
		iFacebook.DebugLog("Called ios_getAppLinkData with callback '" + callback + "'");
		ios_getAppLinkData(callback);
		iFacebook.DebugLog("Returned from ios_getAppLinkData");
	}

#endif
}
