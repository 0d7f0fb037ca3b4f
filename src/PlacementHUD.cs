using System;
using UnityEngine;

/// <summary>
/// The HUD shown over an entity being placed: the action bar with its confirm, cancel, rotate,
/// store and sell buttons, the building heading and a call-to-action label. Button taps go to the
/// placement controller that created the HUD (Delegate).
/// </summary>
public class PlacementHUD : MonoBehaviour
{
	[SerializeField] protected SVButtonCallDelegate _confirmButton;
	[SerializeField] protected SVButtonCallDelegate _cancelButton;
	[SerializeField] protected SVButtonCallDelegate _storageButton;
	[SerializeField] protected SVButtonCallDelegate _sellButton;
	[SerializeField] protected SVButtonCallDelegate _rotateButton;
	[SerializeField] protected BuildingHeading _buildingHeading;

	/// <summary>The bar holding the buttons other than confirm.</summary>
	[SerializeField] protected GameObject _actionBar;
	[SerializeField] protected GameObject _ctaLabel;

	[SerializeField] protected UISimpleTweenerGroup _enterPlacementModeTweeners;
	[SerializeField] protected UISimpleTweenerGroup _showConfirmButtonTweeners;

	/// <summary>Alpha of a disabled button's widgets.</summary>
	[SerializeField] protected float _disabledAlpha = 0.5f;

	public PlacementControllerBase Delegate { get; set; }

	public SVButtonCallDelegate ConfirmButton { get { return _confirmButton; } }
	public SVButtonCallDelegate CancelButton { get { return _cancelButton; } }
	public SVButtonCallDelegate StorageButton { get { return _storageButton; } }
	public SVButtonCallDelegate SellButton { get { return _sellButton; } }
	public SVButtonCallDelegate RotateButton { get { return _rotateButton; } }
	public BuildingHeading BuildingHeadingInstance { get { return _buildingHeading; } }

	private void Awake()
	{
		Subscribe(_confirmButton, OnConfirmClicked);
		Subscribe(_cancelButton, OnCancelClicked);
		Subscribe(_storageButton, OnStorageClicked);
		Subscribe(_sellButton, OnSellClicked);
		Subscribe(_rotateButton, OnRotateClicked);
	}

	private void OnDestroy()
	{
		Unsubscribe(_confirmButton, OnConfirmClicked);
		Unsubscribe(_cancelButton, OnCancelClicked);
		Unsubscribe(_storageButton, OnStorageClicked);
		Unsubscribe(_sellButton, OnSellClicked);
		Unsubscribe(_rotateButton, OnRotateClicked);
	}

	private static void Subscribe(SVButtonCallDelegate button, EventHandler handler)
	{
		if (button != null)
		{
			button.Clicked += handler;
		}
	}

	private static void Unsubscribe(SVButtonCallDelegate button, EventHandler handler)
	{
		if (button != null)
		{
			button.Clicked -= handler;
		}
	}

	/// <summary>
	/// A disabled button takes no taps and is dimmed. With animate the button fades to its new
	/// state; without it the state is set at once.
	/// </summary>
	public void EnableButton(SVButtonCallDelegate button, bool enabled, bool animate)
	{
		if (button == null)
		{
			return;
		}
		UIButton uiButton = button.GetComponent<UIButton>();
		if (uiButton != null)
		{
			uiButton.isEnabled = enabled;
			uiButton.SetState(enabled ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled, !animate);
		}
		Collider buttonCollider = button.GetComponent<Collider>();
		if (buttonCollider != null)
		{
			buttonCollider.enabled = enabled;
		}
		if (uiButton == null)
		{
			float alpha = enabled ? 1f : _disabledAlpha;
			foreach (UIWidget widget in button.GetComponentsInChildren<UIWidget>(true))
			{
				widget.alpha = alpha;
			}
		}
	}

	public void ShowButton(SVButtonCallDelegate button, bool show)
	{
		if (button != null)
		{
			button.gameObject.SetActive(show);
		}
	}

	public void HideActionBarInstant()
	{
		if (_actionBar != null)
		{
			_actionBar.SetActive(false);
		}
	}

	/// <summary>
	/// Shows the action bar and plays its entrance.
	/// </summary>
	public void PlayEnterPlacementModeTween()
	{
		if (_actionBar != null)
		{
			_actionBar.SetActive(true);
		}
		if (_enterPlacementModeTweeners != null)
		{
			_enterPlacementModeTweeners.DoTween(null);
		}
	}

	/// <summary>
	/// Shows the action bar in its end state, without the entrance.
	/// </summary>
	public void EnterPlacementModeInstant()
	{
		if (_actionBar != null)
		{
			_actionBar.SetActive(true);
		}
		if (_enterPlacementModeTweeners != null)
		{
			_enterPlacementModeTweeners.SetAllTweensToEndState();
		}
	}

	public void HideCTALabelInstant()
	{
		if (_ctaLabel != null)
		{
			_ctaLabel.SetActive(false);
		}
	}

	public void PlayShowConfirmButtonTween()
	{
		if (_confirmButton != null)
		{
			_confirmButton.gameObject.SetActive(true);
		}
		if (_showConfirmButtonTweeners != null)
		{
			_showConfirmButtonTweeners.DoTween(null);
		}
	}

	private void OnConfirmClicked(object sender, EventArgs e)
	{
		if (Delegate != null)
		{
			Delegate.PlacementDone(true);
		}
	}

	private void OnCancelClicked(object sender, EventArgs e)
	{
		if (Delegate != null)
		{
			Delegate.PlacementDone(false);
		}
	}

	private void OnStorageClicked(object sender, EventArgs e)
	{
		if (Delegate != null && Delegate.CanStore())
		{
			Delegate.Store();
		}
	}

	private void OnSellClicked(object sender, EventArgs e)
	{
		if (Delegate != null)
		{
			Delegate.Delete();
		}
	}

	private void OnRotateClicked(object sender, EventArgs e)
	{
		if (Delegate != null && Delegate.CanRotate())
		{
			Delegate.Rotate();
		}
	}
}
