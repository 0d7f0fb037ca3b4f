using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

/// <summary>
/// Keeps a building shut until its feature is unlocked: while the flag named by _unlockFlag is
/// not set, IsLocked is true and a tap on the building only shows its lock text (the building's
/// proto id, or else its object name, plus "_lockText") and goes no further. Without a flag the
/// building is never locked.
/// </summary>
public class FeatureLock : SVTouchBehavior
{
	[SerializeField]
	private string _unlockFlag;

	public bool IsLocked()
	{
		return !string.IsNullOrEmpty(_unlockFlag) && !FlagsHelper.IsFlagSet(_unlockFlag);
	}

	public override bool OnTouch(SVGestureEvent gesture)
	{
		if (!(gesture is SVTapEvent) || !IsLocked())
		{
			return false;
		}
		SVDataScript dataScript = GetComponent<SVDataScript>();
		string name = dataScript != null && !string.IsNullOrEmpty(dataScript.ProtoInstanceName) ? dataScript.ProtoInstanceName : gameObject.name;
		SVFlyOffTextManager.Instance.SpawnTextScreenCenter(ZLoc.T2("Dialogs", name + "_lockText"), 3.5f);
		return true;
	}
}
