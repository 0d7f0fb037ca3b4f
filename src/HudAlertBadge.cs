using UnityEngine;

/// <summary>
/// A badge on a HUD resource display that shows while the displayed inventory is full (its amount
/// has reached its cap). The display is the one on this object or above it.
/// </summary>
public class HudAlertBadge : MonoBehaviour
{
	[SerializeField] protected SVHudResourceDisplay _resourceDisplay;
	[SerializeField] protected GameObject _badge;
	[SerializeField] protected UITweener _showTween;

	private int _amount;
	private int _cap;

	/// <summary>
	/// Finds the display and reads the amount and cap.
	/// </summary>
	protected void Init()
	{
		if (_resourceDisplay == null)
		{
			_resourceDisplay = GetComponentInParent<SVHudResourceDisplay>();
		}
		UpdateCap(true);
		UpdateAmount(true);
	}

	/// <summary>
	/// Reads the cap again and updates the badge; without instant, a newly shown badge plays its
	/// show tween.
	/// </summary>
	protected void UpdateCap(bool instant)
	{
		if (_resourceDisplay == null)
		{
			return;
		}
		_cap = _resourceDisplay.Cap;
		Refresh(instant);
	}

	/// <summary>
	/// Reads the amount again and updates the badge.
	/// </summary>
	protected void UpdateAmount(bool instant)
	{
		if (_resourceDisplay == null)
		{
			return;
		}
		_amount = _resourceDisplay.Amount;
		Refresh(instant);
	}

	private void Refresh(bool instant)
	{
		GameObject badge = _badge;
		if (badge == null)
		{
			return;
		}
		bool show = _cap > 0 && _amount >= _cap;
		if (show && !badge.activeSelf)
		{
			badge.SetActive(true);
			if (!instant && _showTween != null)
			{
				_showTween.ResetToBeginning();
				_showTween.PlayForward();
			}
		}
		else if (!show && badge.activeSelf)
		{
			badge.SetActive(false);
		}
	}
}
