using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Messages of the system to the player that stop the game until read: that the app must be
/// updated, and the COPPA warning (COPPAFlag is set while a save marked for COPPA is being dealt
/// with). Each Show runs as a coroutine's steps: it opens a dialog the player can only close with
/// its button, and ends once it is closed.
/// </summary>
public static class SVSystemMessageManager
{
	private const string kLocPackage = "Dialogs";

	public enum SystemMessageType
	{
		ForceUpgrade
	}

	public static bool COPPAFlag { get; set; }

	/// <summary>
	/// Tells the player that the app (versionWeActuallyHave) must be updated to versionNeeded.
	/// </summary>
	public static IEnumerable<object> ShowForceUpgrade(SystemMessageType type, long versionNeeded, long versionWeActuallyHave)
	{
		Debug.LogWarning("SVSystemMessageManager: " + type + " needs app version " + versionNeeded + ", this is " + versionWeActuallyHave);
		return ShowMessage("SystemMessage_" + type + "_Title", "SystemMessage_" + type + "_Description");
	}

	public static IEnumerable<object> ShowCOPPAWarning()
	{
		return ShowMessage("SystemMessage_COPPA_Title", "SystemMessage_COPPA_Description");
	}

	private static IEnumerable<object> ShowMessage(string titleKey, string bodyKey)
	{
		SVGenericMultifunctionDialog dialog = SVUIManager.Instance != null ? SVGenericMultifunctionDialog.OpenLocalized(titleKey, bodyKey, "OK") : null;
		if (dialog == null)
		{
			Debug.LogError("SVSystemMessageManager: cannot show " + titleKey);
			yield break;
		}
		bool closed = false;
		dialog.ShowCloseButton = false;
		dialog.DismissOnFocusOutside = false;
		dialog.SetButtonCallbacks(delegate { closed = true; });
		while (!closed && dialog)
		{
			yield return null;
		}
	}
}
