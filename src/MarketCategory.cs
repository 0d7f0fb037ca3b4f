/*
 * Drives one category tab of the market dialog. Init links the tab to its parent dialog, attaches
 * a category controller component of the given type, sets label and icon, hides the badge and
 * forces the unselected look. ShowSelected plays or snaps a tween only when the selection state
 * changes, tracked in _wasSelected, which OnPress also reads. OnClick passes the tab's id back to
 * the parent dialog.
 */
using UnityEngine;
using System;


[RequireComponent(typeof(BoxCollider))]
public class MarketCategory : UIWidget
{
	public const string NO_CATEGORY_ID = "none";

	[SerializeField]
	protected UILabel _categoryNameLabel;

	[SerializeField]
	protected UISprite _categoryIcon;

	[SerializeField]
	protected UIWidget _badgeContainer; 

	[SerializeField]
	protected UILabel _badgeLabel;

	[SerializeField]
	protected UISimpleTweenerGroup _selectedTween;

	[SerializeField]
	protected UISimpleTweenerGroup _unselectedTween;

	[SerializeField]
	protected SVButtonCallDelegate _selectedCallDelegate;

	private MarketDialog _parentMarket;
	
	private bool _wasSelected;

	public string categoryId { get; private set; }

	public MarketControllerForCategoryBase marketControllerForCategory { get; private set; }

	/// <summary>
	/// If categoryControllerType does not derive from MarketControllerForCategoryBase, the as cast
	/// leaves marketControllerForCategory null. OnClick does nothing until Init has set
	/// _parentMarket.
	/// </summary>
	public void Init(MarketDialog parent, string id, string spriteName, Type categoryControllerType) {
		_parentMarket = parent;
		categoryId = id;
		marketControllerForCategory = gameObject.AddComponent(categoryControllerType) as MarketControllerForCategoryBase;
		_categoryNameLabel.text = GetCategoryName(categoryId);
		_categoryIcon.SetSpriteWithoutResizing(spriteName);
		RefreshBuyableCount(0);
		
		// this is initial state, so need to do the opposite of what the selected state is
		_wasSelected = true;
		ShowSelected(false, false);
	}

	public void RefreshBuyableCount(int buyableCount) {

		// set the visibility of the container.
		if (_badgeContainer != null) {
			// Zero hides the badge; any other value, negatives included, shows it, so 3 shows a
			// badge reading "3".
			_badgeContainer.gameObject.SetActive(buyableCount != 0);
		}
		// update the count to be displayed.
		if (_badgeLabel != null) {
			_badgeLabel.text = buyableCount.ToString();
		}
	}
	
	public void ShowSelected(bool selected, bool animate) {
		
		if (selected) {
			// only animate, when we did not previously show as selected
			if (!_wasSelected && _selectedTween != null) {
				if (animate) {
					_selectedTween.DoTween(null);
				}
				else {
					_selectedTween.SetAllTweensToEndState();
				}
			}
		}
		else {
			if (_wasSelected && _unselectedTween != null) {
				if (animate) {
					_unselectedTween.DoTween(null);
				}
				else {
					_unselectedTween.SetAllTweensToEndState();
				}
			}
		}
		// Stored even when no tween ran, so the next call compares against the latest requested
		// state.
		_wasSelected = selected;
	}
	
	
	// plays a sound and makes the market dialog show the corresponding category
	private void OnClick() {
		if (_parentMarket != null) {
			SVEngineNotifications.RaiseSound("sndUIMove");
			_parentMarket.SetCategoryByCategoryId(categoryId, null);
		}
	}
	
	private void OnPress(bool pressed) {
		// Only an unselected tab shrinks its icon to 90% while pressed; a release or a selected
		// tab restores full scale.
		if (pressed && !_wasSelected) {
			_categoryIcon.cachedTransform.localScale = Vector3.one * 0.9f;
		}
		else {
			_categoryIcon.cachedTransform.localScale = Vector3.one;
		}
	}

	public bool ContainsMarketInfo(IProtoMarketInfo marketInfo) {
		return marketInfo.marketCategoryId == categoryId;
	}

	public static string GetCategoryName(string categoryId) {
		// For NO_CATEGORY_ID this looks up "Category_Name_none_short".
		return LocHelper.T2Dialog("Category_Name_" + categoryId + "_short", new object[0]);
	}
}
