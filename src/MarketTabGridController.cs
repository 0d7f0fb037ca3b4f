/*
 * Lays out a row of market category tabs across this widget's width, giving the selected tab a
 * wider slot and equal narrower slots to the rest. Separators sit between neighbouring tabs, and
 * border objects mark both ends. Tabs are added one at a time, and a separator is created with
 * each tab after the first. The market dialog's tab-opened event maps a category id to an index
 * and re-runs the layout, animated with springs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MarketTabGridController : UIWidget
{
	[SerializeField] protected GameObject _leftBorder;
	[SerializeField] protected GameObject _rightBorder;
	[SerializeField] protected GameObject _seperatorPrefab;
	[SerializeField] protected UISprite _selectedSprite;
	[SerializeField] protected MarketDialog _marketDialog;
	private List<GameObject> _seperatorSprites = new List<GameObject>();
	
	private List<MarketCategory> _categoryWidgets = new List<MarketCategory>();
	
	[SerializeField] protected float _largeSegmentRatio = 2f;
	
	public float Segments { get { return _categoryWidgets.Count; }}
	
	protected override void Awake()
	{
		base.Awake();
		MarketDialog.MarketTabOpened += OnMarketTabSelected;
	}
	
	public void AddTab(MarketCategory tab)
	{
		tab.cachedTransform.parent = cachedTransform;
		tab.cachedTransform.SetAsLastSibling();
		
		_categoryWidgets.Add(tab);
		
		if(_categoryWidgets.Count > 1)
		{
			GameObject seperatorGo = NGUITools.AddChild(cachedGameObject, _seperatorPrefab);
			// Taking the tab's sibling index puts the separator just before the newest tab in
			// child order.
			seperatorGo.transform.SetSiblingIndex(tab.cachedTransform.GetSiblingIndex());
			_seperatorSprites.Add(seperatorGo);
		}
	}
	
	private void OnDestroy()
	{
		MarketDialog.MarketTabOpened -= OnMarketTabSelected;
	}
	
	private void OnMarketTabSelected(string categoryId, int itemCount)
	{
		int idx = GetSelectedCategoryIndex(categoryId);
		SetSelectedIndex(idx, false);
	}
	
	private int GetSelectedCategoryIndex(string selectedCategoryId)
	{
		// An id with no matching tab falls back to index 0, so the first tab is selected.
		int selectedIndex = 0;
		for(int i = 0; i < _categoryWidgets.Count; ++i)
		{
			if(_categoryWidgets[i].categoryId == selectedCategoryId)
			{
				selectedIndex = i;
				break;
			}
		}
		return selectedIndex;
	}
	
	public void SetSelectedIndex(int index, bool immediate)
	{
		// The width is split into Segments-1 normal units plus one unit scaled by the ratio; e.g.
		// width 400, 4 tabs, ratio 2 gives 80 per tab and 160 for the selected one.
		Vector2 unitSize = new Vector2(width/(Segments - 1f + _largeSegmentRatio), height);
		Vector2 largeUnitSize = new Vector2(unitSize.x * _largeSegmentRatio, unitSize.y);
		
		float preferedTweenSpeed = 7f;
		
		Vector3 localPos = Vector3.zero;
		localPos.x = localCorners[0].x;
		localPos.y = Mathf.Lerp(localCorners[0].y, localCorners[1].y, 0.5f);
		SetPosition(_leftBorder, localPos, preferedTweenSpeed, immediate);
		
		for(int i = 0; i < _categoryWidgets.Count; ++i)
		{
			bool isSelected = i == index;
			MarketCategory category = _categoryWidgets[i];
			category.ShowSelected(isSelected, true);
			
			if(isSelected)
			{
				category.width = Mathf.RoundToInt(largeUnitSize.x);
				category.height = Mathf.RoundToInt(largeUnitSize.y);
			}
			else
			{
				category.width = Mathf.RoundToInt(unitSize.x);
				category.height = Mathf.RoundToInt(unitSize.y);
			}
			// Advancing half a width centres the tab, and the second half reaches its right edge.
			// Separator i is placed on that edge, and the last edge gets the right border.
			float halfSize = category.width / 2f;
			localPos.x = localPos.x + halfSize;
			SetPosition(category.gameObject, localPos, preferedTweenSpeed, immediate);
			
			if(isSelected && _selectedSprite != null)
			{
				_selectedSprite.width = Mathf.RoundToInt(largeUnitSize.x);
				SetPosition(_selectedSprite.gameObject, localPos, preferedTweenSpeed, immediate);
			}
			
			localPos.x = localPos.x + halfSize;
			if(i < _seperatorSprites.Count)
			{
				SetPosition(_seperatorSprites[i], localPos, preferedTweenSpeed, immediate);
			}
		}
		
		SetPosition(_rightBorder, localPos, preferedTweenSpeed, immediate);
	}
	
	private void SetPosition(GameObject go, Vector3 pos, float springStrength, bool immediate)
	{
		if(immediate)
		{
			go.transform.localPosition = pos;
		}
		else
		{
			SpringPosition.Begin(go, pos, springStrength);
		}
	}
}
