using System;
using UnityEngine;

/// <summary>
/// A button on the action bar: an icon and a clickable part (ButtonObject, the child with the
/// SVButtonCallDelegate, or this object when it has none). Clicks come out as Clicked, with this
/// button as sender.
/// </summary>
public class ActionBarButton : MonoBehaviour
{
	public UISprite icon;

	public event EventHandler Clicked;

	private string _defaultIconName;
	private UIAtlas _defaultAtlas;
	private SVButtonCallDelegate _callDelegate;

	/// <summary>
	/// The object that takes the button's touches.
	/// </summary>
	public GameObject ButtonObject
	{
		get
		{
			FindCallDelegate();
			return _callDelegate != null ? _callDelegate.gameObject : gameObject;
		}
	}

	protected virtual void Awake()
	{
		if (icon != null)
		{
			_defaultIconName = icon.spriteName;
			_defaultAtlas = icon.atlas;
		}
		FindCallDelegate();
	}

	private void FindCallDelegate()
	{
		if (_callDelegate == null)
		{
			_callDelegate = GetComponentInChildren<SVButtonCallDelegate>(true);
			if (_callDelegate != null)
			{
				_callDelegate.Clicked += OnDelegateClicked;
			}
		}
	}

	private void OnDelegateClicked(object sender, EventArgs e)
	{
		RaiseClicked();
	}

	/// <summary>
	/// NGUI click on this object; only used when no child delegate takes the clicks.
	/// </summary>
	private void OnClick()
	{
		FindCallDelegate();
		if (_callDelegate == null)
		{
			RaiseClicked();
		}
	}

	protected void RaiseClicked()
	{
		if (Clicked != null)
		{
			Clicked(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Shows the named icon instead of the prefab's own.
	/// </summary>
	public void SetIcon(string iconName)
	{
		UIHelper.SetIcon(icon, iconName);
	}

	/// <summary>
	/// Back to the prefab's own icon.
	/// </summary>
	public void ResetIcon()
	{
		if (icon != null)
		{
			icon.atlas = _defaultAtlas;
			icon.spriteName = _defaultIconName;
		}
	}

	/// <summary>
	/// Switches every collider of the button on or off.
	/// </summary>
	public void SetColliderEnabled(bool enabled)
	{
		foreach (Collider collider in GetComponentsInChildren<Collider>(true))
		{
			collider.enabled = enabled;
		}
	}
}
