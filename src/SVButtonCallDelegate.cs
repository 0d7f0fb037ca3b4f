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
