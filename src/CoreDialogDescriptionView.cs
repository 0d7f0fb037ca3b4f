using UnityEngine;

/// <summary>
/// The core dialog's description: a text and an optional icon.
/// </summary>
public class CoreDialogDescriptionView : CoreDialogView
{
	[SerializeField] protected UILabel _descriptionLabel;
	[SerializeField] protected UISprite _icon;

	/// <summary>
	/// Shows the text, and the icon when one is named (hidden otherwise); shows the view.
	/// </summary>
	public void InitWithDescriptionAndIcon(string description, string iconName = null)
	{
		if (_descriptionLabel != null)
		{
			_descriptionLabel.text = description ?? string.Empty;
		}
		if (_icon != null)
		{
			_icon.gameObject.SetActive(!string.IsNullOrEmpty(iconName) && UIHelper.SetIcon(_icon, iconName));
		}
		SetViewVisible(true);
	}
}
