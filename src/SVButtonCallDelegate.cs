using System;
using UnityEngine;

/// <summary>
/// Turns NGUI's OnClick on this button's object into the Clicked event (sender is this component).
/// A disabled delegate, or a button whose UIButton is disabled, raises nothing.
/// </summary>
public class SVButtonCallDelegate : MonoBehaviour
{
	public event EventHandler Clicked;

	/// <summary>
	/// The UIButton on this object, or null.
	/// </summary>
	public UIButton Button
	{
		get { return GetComponent<UIButton>(); }
	}

	/// <summary>
	/// The collider that takes this button's touches, or null.
	/// </summary>
	public Collider ButtonCollider
	{
		get { return GetComponent<Collider>(); }
	}

	/// <summary>
	/// Adds the handler to the button's Clicked (or, with hook false, removes it); a button the
	/// prefab does not have (null) is passed over.
	/// </summary>
	public static void Hook(SVButtonCallDelegate button, EventHandler handler, bool hook)
	{
		if (button == null)
		{
			return;
		}
		if (hook)
		{
			button.Clicked += handler;
		}
		else
		{
			button.Clicked -= handler;
		}
	}

	private void OnClick()
	{
		UIButton button = Button;
		if (!enabled || (button != null && !button.isEnabled))
		{
			return;
		}
		if (Clicked != null)
		{
			Clicked(this, EventArgs.Empty);
		}
	}
}
