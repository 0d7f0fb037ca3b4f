/*
 * Shows a cost, its currency icon and a description, and calls the supplied callback when the
 * action button is clicked.
 */
using System;

public class ClearItemDialog : UnityEngine.MonoBehaviour
{
	public SVButtonCallDelegate ActionButton;
	public UILabel CostLabel;
	public UILabel ActionLabel;
	public UISprite CostIcon;

	private Action _callback;

	public void Setup(string description, int cost, string costType, Action callback)
	{
		ActionButton.Clicked += OnActivateButtonClicked;
		_callback = callback;
		CostLabel.text = cost.ToString();
		ProtoInventoryItem item = SVProtoDatabase.GetDataByTypeAndId<ProtoInventoryItem>(costType);

		// The icon changes only when an inventory item with an icon exists for costType; otherwise
		// CostIcon keeps its previous sprite.
		if (item != null && item.icon != null)
		{
			CostIcon.atlas = SVUIManager.Instance.GetAtlasForSpriteName(item.icon);
			CostIcon.spriteName = item.icon;
		}

		ActionLabel.text = description;
	}

	public void OnActivateButtonClicked(object sender, EventArgs e)
	{
		// A null callback makes the click do nothing.
		if (_callback != null)
		{
			_callback();
		}
	}
}
