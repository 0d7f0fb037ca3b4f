using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A toast: a short note that appears on the UI (title, description, optional icon) and goes away
/// by itself after its duration, or when all toasts are dismissed.
/// </summary>
public class SVToaster : MonoBehaviour
{
	private static readonly List<SVToaster> _shown = new List<SVToaster>();

	public UILabel titleLabel;
	public UILabel descriptionLabel;
	public UISprite iconSprite;

	/// <summary>
	/// Seconds it stays up; 0 or less keeps it until it is dismissed.
	/// </summary>
	public float duration = 3f;

	private float _dismissTime = float.MaxValue;

	/// <summary>
	/// Removes every toast on screen.
	/// </summary>
	public static void DismissAllToasters()
	{
		foreach (SVToaster toaster in _shown.ToArray())
		{
			if (toaster != null)
			{
				toaster.Dismiss();
			}
		}
		_shown.Clear();
	}

	protected virtual void OnEnable()
	{
		if (!_shown.Contains(this))
		{
			_shown.Add(this);
		}
		_dismissTime = duration > 0f ? Time.time + duration : float.MaxValue;
	}

	protected virtual void OnDestroy()
	{
		_shown.Remove(this);
	}

	/// <summary>
	/// Fills the toast and restarts its time; an empty icon name hides the icon.
	/// </summary>
	public void SetContent(string title, string description, float seconds, string iconName)
	{
		if (titleLabel != null)
		{
			titleLabel.text = title ?? string.Empty;
		}
		if (descriptionLabel != null)
		{
			descriptionLabel.text = description ?? string.Empty;
			descriptionLabel.gameObject.SetActive(!string.IsNullOrEmpty(description));
		}
		if (iconSprite != null)
		{
			bool hasIcon = !string.IsNullOrEmpty(iconName) && UIHelper.SetIcon(iconSprite, iconName);
			iconSprite.gameObject.SetActive(hasIcon);
		}
		duration = seconds;
		_dismissTime = seconds > 0f ? Time.time + seconds : float.MaxValue;
	}

	protected virtual void Update()
	{
		if (Time.time >= _dismissTime)
		{
			Dismiss();
		}
	}

	public void Dismiss()
	{
		_shown.Remove(this);
		Destroy(gameObject);
	}
}
