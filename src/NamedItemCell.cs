using UnityEngine;

/// <summary>
/// A grid cell for one item: its icon, its name, an optional unlock text, a "new" badge, and a
/// tooltip about the item.
/// </summary>
public class NamedItemCell : MonoBehaviour
{
	[SerializeField] protected UISprite _icon;
	[SerializeField] protected UILabel _nameLabel;
	[SerializeField] protected UILabel _unlockLabel;
	[SerializeField] protected GameObject _newBadge;
	[SerializeField] protected SimpleTextTooltipSpawner _tooltipSpawner;
	[SerializeField] protected float _fadedAlpha = 0.5f;

	/// <summary>
	/// Fills the cell. With makePixelPerfect the icon takes its sprite's size; fade dims the cell;
	/// isNew shows the badge.
	/// </summary>
	public void SetItemInfo(string itemId, string iconName, string itemName, string unlockText, bool makePixelPerfect, bool fade, bool isNew, SimpleTextTooltipSpawner.TooltipType tooltipType)
	{
		if (_icon != null)
		{
			if (UIHelper.SetIcon(_icon, iconName) && makePixelPerfect)
			{
				_icon.MakePixelPerfect();
			}
		}
		if (_nameLabel != null)
		{
			_nameLabel.text = itemName ?? string.Empty;
		}
		if (_unlockLabel != null)
		{
			_unlockLabel.text = unlockText ?? string.Empty;
			_unlockLabel.gameObject.SetActive(!string.IsNullOrEmpty(unlockText));
		}
		if (_newBadge != null)
		{
			_newBadge.SetActive(isNew);
		}
		if (_tooltipSpawner != null)
		{
			_tooltipSpawner.SetItemIdAndContext(itemId, tooltipType);
		}
		float alpha = fade ? _fadedAlpha : 1f;
		foreach (UIWidget widget in GetComponentsInChildren<UIWidget>(true))
		{
			widget.alpha = alpha;
		}
	}
}
