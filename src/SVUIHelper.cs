using UnityEngine;

/// <summary>
/// UI helpers.
/// </summary>
public static class SVUIHelper
{
	/// <summary>The screen's own resolution.</summary>
	public static Resolution NativeResolution
	{
		get { return Screen.currentResolution; }
	}
}
