using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Put on a UI object with a collider: a tap on it opens (or, when open, closes) a tooltip about
/// the item, building or info key it was given, with the text TooltipDataHelper makes for it.
/// While a sequence (the tutorial) runs, tooltips stay closed unless AllowDuringFTUE was set.
/// </summary>
public class SimpleTextTooltipSpawner : MonoBehaviour
{
	public const string DEFAULT_TOOLTIP_PREFAB = "UIPrefabs/SimpleTextTooltip";

	public enum TooltipType
	{
		INFO,
		RESOURCE,
		// The name the cells and cost displays set; TooltipDataHelper reads it as RESOURCE.
		RESOURCE_ITEM = RESOURCE,
		ITEM_NAME_ONLY,
		ITEM_CRAFT_SOURCE,
		ITEM_HOUSE_SOURCE,
		ITEM_GROUP_SOURCE,
		ATTRACTION_SPECIALIST,
		CRAFT_SPECIALIST,
		BUILDING,
		RESULT_PRODUCTION
	}

	public GameObject tooltipPrefab;
	public Vector3 tooltipOffset = new Vector3(0f, 60f, 0f);

	protected string _itemId;
	protected TooltipType _tooltipType;
	protected List<string> _additionalData;
	private bool _allowDuringFTUE;
	private SVTooltip _tooltip;

	public void SetItemIdAndContext(string itemId, TooltipType tooltipType, params string[] additionalData)
	{
		// Given no data, the tooltip has none (TooltipDataHelper then formats its text without values).
		SetItemIdAndContext(itemId, tooltipType, additionalData.Length > 0 ? (IEnumerable<string>)additionalData : null);
	}

	public void SetItemIdAndContext(string itemId, TooltipType tooltipType, IEnumerable<string> additionalData)
	{
		_itemId = itemId;
		_tooltipType = tooltipType;
		_additionalData = additionalData != null ? new List<string>(additionalData) : null;
	}

	public void AllowDuringFTUE(bool allow)
	{
		_allowDuringFTUE = allow;
	}

	public void CloseTooltip()
	{
		if (_tooltip != null)
		{
			_tooltip.Close();
		}
		_tooltip = null;
	}

	private void OnClick()
	{
		if (_tooltip != null && _tooltip.IsOpen)
		{
			CloseTooltip();
			return;
		}
		OpenTooltip();
	}

	private void OnDisable()
	{
		CloseTooltip();
	}

	/// <summary>
	/// Adds to a tooltip just opened; nothing here.
	/// </summary>
	protected virtual void DecorateTooltip(SVTooltip tooltip)
	{
	}

	protected void OpenTooltip()
	{
		if (string.IsNullOrEmpty(_itemId) || SVUIManager.Instance == null)
		{
			return;
		}
		if (!_allowDuringFTUE && SVSequenceManager.Instance != null && SVSequenceManager.Instance.GetActiveSequenceNames().Count > 0)
		{
			return;
		}
		string text;
		string title;
		TooltipDataHelper.GetTooltipDataForId(_itemId, _additionalData, _tooltipType, out text, out title);
		if (string.IsNullOrEmpty(text) && string.IsNullOrEmpty(title))
		{
			return;
		}
		GameObject prefab = tooltipPrefab != null ? tooltipPrefab : SVAssetManager.Load<GameObject>(DEFAULT_TOOLTIP_PREFAB);
		SVTooltip tooltip = SVUIManager.Instance.CreateUIElement<SVTooltip>(prefab);
		if (tooltip == null)
		{
			return;
		}
		SVTooltip.DismissAllTooltips();
		tooltip.transform.position = transform.position;
		tooltip.transform.localPosition += tooltipOffset;
		tooltip.Show(title, text);
		DecorateTooltip(tooltip);
		_tooltip = tooltip;
	}
}
