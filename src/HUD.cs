using UnityEngine;

/// <summary>
/// Lookups in the HUD shown now.
/// </summary>
public static class HUD
{
	/// <summary>
	/// The object of that name (or path, "a/b") in the current HUD, or null.
	/// </summary>
	public static GameObject getHUDElementByName(string elementName)
	{
		SVUIManager ui = SVUIManager.Instance;
		if (ui == null || ui.CurrentHud == null)
		{
			return null;
		}
		Transform element = UIHelper.FindInChildren(ui.CurrentHud.transform, elementName);
		return element != null ? element.gameObject : null;
	}
}
