/*
 * Displays one upgrade bonus row: type text, an icon, bonus text coloured either as an upgrade
 * bonus or as plain info, and an optional tooltip. Every reference is null-checked, so a prefab
 * may leave any of them unassigned.
 */
using UnityEngine;

public class UpgradeIncreaseItemCell : MonoBehaviour {

	[SerializeField] protected UIWidget _displayWidget = null;
	[SerializeField] protected UILabel _typeLabel = null;
	[SerializeField] protected UILabel _bonusLabel = null;
	[SerializeField] protected Color _colorBonus;
	[SerializeField] protected Color _colorInfo;
	[SerializeField] protected UISprite _itemIcon = null;
	[SerializeField] protected SimpleTextTooltipSpawner _tooltipSpawner = null;
	[SerializeField] protected GameObject _tooltipButton = null;

	public void SetContainerWidget(UIWidget widget, bool parent = true)
	{
		UIHelper.SetAnchors(_displayWidget, widget);
	}

	public virtual void SetItemInfo(string typeName, string iconName, string bonusText, string itemNameForTooltip, bool makePixelPerfect = false, bool upgradeColorMode = true)
	{
		if (null != _itemIcon)
		{
			if (!string.IsNullOrEmpty(iconName) )
			{
				UIHelper.SetIcon(_itemIcon, iconName);
				if ( makePixelPerfect )
				{
					_itemIcon.MakePixelPerfect();
				}
			}
			else
			{
				// An empty icon name clears the sprite name instead of leaving the previous icon
				// in place.
				_itemIcon.spriteName = string.Empty;
			}
		}
		if (null != _typeLabel)
		{
			_typeLabel.text = typeName;
		}
		if (null != _bonusLabel)
		{
			_bonusLabel.text = bonusText;
			_bonusLabel.color = upgradeColorMode ? _colorBonus : _colorInfo;
		}

		// Basic items get no tooltip; the name "EffectOnHouses", matched ignoring case, also
		// reveals the info button.
		if (null != _tooltipSpawner && !InventoryHelper.IsBasicItem(itemNameForTooltip))
		{
			_tooltipSpawner.SetItemIdAndContext(itemNameForTooltip, SimpleTextTooltipSpawner.TooltipType.INFO);
			if (0 == string.Compare(itemNameForTooltip, "EffectOnHouses", System.StringComparison.CurrentCultureIgnoreCase))
			{
				// special case of "Increases Effect on other houses"
				ShowInfoButtonForEffectOnHousesTooltip();
			}
		}
	}

	public void ShowInfoButtonForEffectOnHousesTooltip()
	{
		if (null != _tooltipButton)
		{
			_tooltipButton.SetActive(true);
		}
	}
}
