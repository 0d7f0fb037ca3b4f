using UnityEngine;

/// <summary>
/// Put on a UI object to say in which views of its dialog's UIViewController it shows (a mask
/// of the view bits).
/// </summary>
public class UIViewSelector : MonoBehaviour
{
	public int viewMask;

	/// <summary>
	/// Adds every UIViewSelector object under root (inactive ones included) to the controller's
	/// objects, with its mask.
	/// </summary>
	public static void SetViewControllersInChildren(GameObject root, UIViewController controller)
	{
		if (root == null || controller == null)
		{
			return;
		}
		foreach (UIViewSelector selector in root.GetComponentsInChildren<UIViewSelector>(true))
		{
			bool known = false;
			foreach (UIViewController.ViewObject entry in controller.viewObjects)
			{
				if (entry != null && entry.target == selector.gameObject)
				{
					entry.viewMask = selector.viewMask;
					known = true;
				}
			}
			if (!known)
			{
				UIViewController.ViewObject entry = new UIViewController.ViewObject();
				entry.target = selector.gameObject;
				entry.viewMask = selector.viewMask;
				controller.viewObjects.Add(entry);
			}
		}
	}
}
