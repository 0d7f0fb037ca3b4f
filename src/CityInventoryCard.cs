/*
 * Drives one card in an inventory grid: SetItem fills the labels, icon, close button and tooltip
 * context for one item, greys the card when the amount is zero or less, and forwards touch events
 * to the scroll view so dragging a card scrolls the list. A press bounces the icon, and a click
 * calls overrideAction. The close button opens a confirmation dialog whose confirm path removes
 * one unit from the inventory and then either shows the new count or blanks the card. The shown
 * amount lives in _amount, which SetAmountText and AddAmountText share. Both amount methods read
 * item.id, so SetItem must give the card an item first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;
using Wellezo.Dravalin.Exception;
using FacebookUtil;

/// <summary>
/// Represents a single inventory item in an inventory dialog
/// </summary>
public class CityInventoryCard : MonoBehaviour
{
	/// <summary>
	/// Compared with the squared drag delta, so the unit is squared. A delta of (3, 2) gives 13,
	/// which passes, while (2, 2) gives 8, which does not.
	/// </summary>
	private const float DRAG_THRESHOLD = 10f;

	// layout just exposes these as different variables for different look/feel.
	#region nguiDataMembers
	[SerializeField]
	protected UILabel _amountLabel;
    [SerializeField]
    protected UILabel _nameLabel;

    [SerializeField] protected GameObject _closeButton;
	/// <summary>
	/// Found in Awake among the close button's children. It stays null when there is no close
	/// button or no such component, and then SetItem never wires the close path.
	/// </summary>
	private SVButtonCallDelegate _closeDelegate;

	[HideInInspector]
	public System.Action<CityInventoryCard> overrideAction;
	#endregion
	
	#region publicRuntimeData
	[HideInInspector]
	public ProtoItem item { get; private set; }
	#endregion

	#region privateRuntimeData
	/// <summary>
	/// Last amount shown. SetAmountText overwrites it and AddAmountText adds to it.
	/// </summary>
	private int _amount;
	#endregion

	#region layoutData
	[SerializeField]
	protected UISprite _itemIconSprite;
	[SerializeField]
	protected UISprite _background;
	[SerializeField]
	protected BuildingIconTextTooltipSpawner _tooltipSpawner;
	#endregion // layoutData

	/// <summary>
	/// Kept so that a new press can reset a bounce that is still running before it starts another
	/// one.
	/// </summary>
	private ZTween.Sequence _bounceSequence;

	#region monobehaviour
	void Awake()
	{
		if (_closeButton != null)
		{
			_closeDelegate = _closeButton.GetComponentInChildren<SVButtonCallDelegate>();
		}
	}
	#endregion monobehaviour

	#region setup
	// Assigns the stuff to the cell
	public void SetItem(ProtoItem itemInfo, int amount, UIDragScrollView dragScrollView, bool showCloseButton = true)
	{
		this.item = itemInfo;
		// A null item blanks both labels and hides the close button and the icon. The background
		// and the sprite colours are left as they were.
		if (this.item == null)
		{
			if (this._amountLabel != null)
			{
				this._amountLabel.text = string.Empty;
			}
			if(this._nameLabel != null)
			{
				this._nameLabel.text = string.Empty;
			}
			if (this._closeButton != null)
			{
				this._closeButton.SetActive(false);
			}
			if(this._itemIconSprite != null)
			{
				this._itemIconSprite.gameObject.SetActive(false);
			}

		}
		else
		{
			if (this._closeButton != null && _closeDelegate != null)
			{
				// The click handler is added only when the button will be visible. OnConfirmDelete
				// removes it once the item runs out.
				if (showCloseButton)
				{
					_closeDelegate.Clicked += (OnCloseButtonClicked);
				}

				_closeButton.SetActive(showCloseButton);
			}

			UIHelper.SetIcon(this._itemIconSprite, this.item.icon, 0.0f);

			if (_tooltipSpawner != null)
			{
				// The tooltip context comes from the building that drops the item: an attraction
				// gives ATTRACTION_SPECIALIST, a craft gives CRAFT_SPECIALIST, and any other
				// non-basic item gives RESOURCE_ITEM. A basic item from another building gets no
				// context, but the prefab display is still set.
				string itemBuilding = HarvestableBuilding.GetBuildingIdForItemDrop(item.id);
				if (itemBuilding != null)
				{
					ProtoBuilding building = SVProtoDatabase.GetDataByTypeAndId<ProtoBuilding>(itemBuilding);
					if (building is ProtoAttraction)
					{
						_tooltipSpawner.SetItemIdAndContext(item.id, SimpleTextTooltipSpawner.TooltipType.ATTRACTION_SPECIALIST);
					}
					else if (building is ProtoCraft)
					{
						_tooltipSpawner.SetItemIdAndContext(item.id, SimpleTextTooltipSpawner.TooltipType.CRAFT_SPECIALIST);
					}
					else if (!InventoryHelper.IsBasicItem(item.id))
					{
						_tooltipSpawner.SetItemIdAndContext(item.id, SimpleTextTooltipSpawner.TooltipType.RESOURCE_ITEM);
					}
					_tooltipSpawner.SetPrefabDisplay(itemBuilding);
				}
			}

            SetAmountText(amount);

            if (null != this._nameLabel)
            {
                this._nameLabel.text = this.item.GetItemName();
            }

            // An amount of zero or less hides the background and tints every UISprite under the
            // card, inactive ones included, a translucent grey with alpha 0.3.
            if(amount <= 0)
            {
                if (this._background != null)
                {
                    this._background.gameObject.SetActive(false);
                }
                Color itemColor = new Color(0.7f, 0.7f, 0.7f, 0.3f);
                UISprite[] allSpritesWithGrey = this.GetComponentsInChildren<UISprite>(true);
                foreach (UISprite s in allSpritesWithGrey)
                {
                    s.color = itemColor;
                }


            }
		}

		// Press, click, drag and scroll are forwarded to the scroll view so that touches on the
		// card still scroll the list. The tooltip object gets its own forwarder so that touches
		// landing on it also reach the scroll view.
		if (dragScrollView != null)
		{
			UIForwardEvents uifwe = gameObject.AddComponent<UIForwardEvents>();
			uifwe.target = dragScrollView.gameObject;
			uifwe.onPress = true;
			uifwe.onClick = true;
			uifwe.onDrag = true;
			uifwe.onScroll = true;
			if (_tooltipSpawner != null)
			{
				UIForwardEvents uifweTooltip = _tooltipSpawner.gameObject.AddComponent<UIForwardEvents>();
				uifweTooltip.target = dragScrollView.gameObject;
				uifweTooltip.onPress = true;
				uifweTooltip.onClick = true;
				uifweTooltip.onDrag = true;
				uifweTooltip.onScroll = true;
			}
		}
	}
	#endregion setup

	#region eventhandling
	void OnPress(bool isDown)
	{
		// Empty cards ignore presses.
		if (this.item == null)
		{
			return;
		}

		if (isDown)
		{
			Bounce(_itemIconSprite.transform);
		}
	}

	public void OnClick()
	{
		if (this.item != null && overrideAction != null)
		{
			overrideAction(this);
		}
	}

	public void OnDrag(Vector2 delta)
	{
		// Only a drag whose squared delta is above DRAG_THRESHOLD reaches OnPress(false).
		if (this.item != null && delta.sqrMagnitude > DRAG_THRESHOLD)
		{
			OnPress(false);
		}
	}

	private void OnCloseButtonClicked(object sender, EventArgs e)
	{
		string titleText = ZLoc.T2("Dialogs", "CityInventoryDelete_Title", "item", item.GetItemName());
		string bodyText = ZLoc.T2("Dialogs", "CityInventoryDelete_Description");

		string deleteText = ZLoc.T("Dialogs", "CityInventoryDelete_Confirm", null);
		
		SVGenericMultifunctionDialog dialog = SVGenericMultifunctionDialog.Open(titleText, bodyText, new string[]{deleteText});
		// The dialog's single button maps to OnConfirmDelete, and a tap outside the dialog runs
		// OnCancel. The close delegate is disabled while the dialog is open, and both callbacks
		// enable it again.
		dialog.SetButtonCallbacks(new Action[]{OnConfirmDelete});
		dialog.SetOutOfBoundsCallback(OnCancel);
		dialog.DismissOnAnyButton = true;
		_closeDelegate.enabled = false;
	}

	private void OnConfirmDelete()
	{
		// Exactly one unit is removed. The count is then read back from the manager rather than
		// worked out from _amount.
		SVInventoryManager.Instance.Remove(item.targetInventory, item.id, 1, "Inventory delete");
		int newCount = SVInventoryManager.Instance.GetCount(item.targetInventory, item.id);
		_closeDelegate.enabled = true;
		// When none are left, the card is blanked through SetItem(null, ...), the close handler is
		// unsubscribed and the tooltip is hidden.
		if (newCount <= 0)
		{
			SetItem(null, 0, null);

			if (_closeButton != null && _closeDelegate)
			{
				_closeDelegate.Clicked -= (OnCloseButtonClicked);
			}

			if(null != _tooltipSpawner)
			{
				_tooltipSpawner.gameObject.SetActive(false);
			}
		}
		else
		{
			SetAmountText(newCount);
		}
	}

	private void OnCancel()
	{
		_closeDelegate.enabled = true;
	}

	/// Adds amountToAdd to _amount and updates _amountLabel
	///
	/// @param amountToAdd positive int to add to current _amount. 0 is meh, negative is bad.
	/// @returns true of positive amount, false for negative
	public bool AddAmountText(int amountToAdd)
	{
		// Returns whether the result is positive. For example, _amount 3 plus -3 gives 0, and the
		// method returns false.
		_amount += amountToAdd;
		SetAmountText(_amount);

		return _amount > 0;
	}

    public void SetAmountText(int newAmount)
    {
        _amount = newAmount;
        int cap = InventoryHelper.Items.GetItemCap(item.id);
        string amountString = string.Empty;
        // A cap of int.MaxValue is taken to mean no limit and shows the plain quantity. Otherwise
        // the limit form is used: 4 items with a cap of 10 pass current 4 and max 10.
        if (cap != int.MaxValue)
        {
            amountString = ZLoc.T2("Dialogs", "CityInventoryCard_QuantityLimit",
                "current", _amount, "max", cap);
        }
        else
        {
            amountString = ZLoc.T2("Dialogs", "CityInventoryCard_Quantity",
                "amount", _amount);
        }

        _amountLabel.text = amountString;
    }
	#endregion eventhandling

	#region animation
	void Bounce(Transform t)
	{
		// The previous sequence is reset first. The icon then scales to 0.8, 1.2 and back to 1,
		// taking 0.1 s for each step, or 0.3 s in all.
		if (_bounceSequence != null)
		{
			_bounceSequence.Reset();
		}
		_bounceSequence = ZTween.CreateSequence(true);
		_bounceSequence.ScaleTo(t.gameObject, Vector3.one*0.8f, 0.1f, ZTween.Ease.Linear);
		_bounceSequence.ScaleTo(t.gameObject, Vector3.one*1.2f, 0.1f, ZTween.Ease.Linear);
		_bounceSequence.ScaleTo(t.gameObject, Vector3.one, 0.1f, ZTween.Ease.Linear);
	}

	public void TweenIn(float animTime)
	{
		StartCoroutine(TweenInRoutine(animTime));
	}
 
	private IEnumerator TweenInRoutine(float animTime)
	{
		// Scales linearly from zero up to the scale captured at the start. With animTime 0.5 the
		// speed is 2, so at 60 fps each frame adds about 0.033. Progress is clamped to 1, so the
		// last frame lands exactly on the original scale.
		float animSpeed = 1.0f / animTime; 

		float progress = 0.0f;
		
		Vector3 originalScale = gameObject.transform.localScale;
		while (progress < 1.0f)
		{
			progress = Mathf.Min(1.0f, progress + Time.deltaTime * animSpeed);
			transform.localScale = originalScale*progress;
			yield return new WaitForEndOfFrame();
		}
	}
	#endregion animation
}
