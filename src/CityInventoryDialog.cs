/*
 * Shows the specialist inventory as a grid of CityInventoryCard instances. DialogStart subscribes
 * to transaction removals and calls Init, which runs once: it sets OnClose as the close delegate,
 * builds the grid through LoadItemDisplay and hooks up the upgrade button. OnClose undoes the
 * subscription and the HUD tween. Static events let other code react to the dialog being viewed,
 * to the inventory being upgraded and to items being removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

[RequireComponent(typeof(SVDialog))]
public class CityInventoryDialog : CityUIDialog
{
	/// <summary>
	/// Init sets this flag before it calls LoadItemDisplay, so the Init call inside LoadItemDisplay
	/// returns at once instead of recursing.
	/// </summary>
	private bool _isInitialized = false;
		
	public delegate void OverrideActionDelegate(string selectedItem, CityInventoryCard card);
	public delegate void InventoryDialogViewedHandler();
	public delegate void SpecialistInventoryUpgradedHandler();
	public delegate void SpecialistDeletedHandler(string specialistId, int amount);
	/// <summary>
	/// The events are static, so they are shared by every instance. Each Raise method checks for
	/// subscribers before invoking.
	/// </summary>
	public static event InventoryDialogViewedHandler InventoryDialogViewed;
	public static event SpecialistInventoryUpgradedHandler SpecialistInventoryUpgraded;
	public static event SpecialistDeletedHandler SpecialistDeleted;

	public UIScrollView DraggablePanel;
	public UIGrid ItemGrid;
	public UILabel TitleLabel;
	public UILabel IncreaseInfoLabel;
	public CityInventoryCard DefaultCellPrefab;
	public GameObject HintArrow;
	public QuantityHUDResourceDisplay ResourceDisplay;
	public UILabel ExtrasLabel;
	public SVButtonCallDelegate UpgradeButtonAction;

	public static void RaiseInventoryDialogViewed()
	{
		if (InventoryDialogViewed != null)
		{
			InventoryDialogViewed();
		}
	}
	
	public static void RaiseSpecialistInventoryUpgraded()
	{
		if (SpecialistInventoryUpgraded != null)
		{
			SpecialistInventoryUpgraded();
		}
	}

	public static void RaiseSpecialistDeleted(string specialistId, int amount)
	{
		if (SpecialistDeleted != null)
		{
			SpecialistDeleted(specialistId, amount);
		}		
	}

	/// <summary>
	/// Gates updates to ResourceDisplay, both on load and on removals.
	/// </summary>
	public bool ShowQuantityMeter = true;
	public OverrideActionDelegate OverrideAction;

	protected override void DialogStart()
	{
		HUDTweenManager.RaiseTween(HUDTweenType.DisperseAll);
		// Removed again in OnClose, which Init registers as the SVDialog close delegate.
		SVTransaction.OnSVTransactionRemove += this.TransactionRemoveHandler;
		SVToaster.DismissAllToasters();
		Init();
	}

	public void OnClose()
	{
		HUDTweenManager.RaiseReset(HUDTweenType.DisperseAll);
		SVTransaction.OnSVTransactionRemove -= this.TransactionRemoveHandler;
		StatManager.Instance.TrackCount("dialog", "click", "pro_inventory", "close");
	}

	private void Init()
	{
		if (!this._isInitialized)
		{
			this._isInitialized = true;
			SVDialog svDialog = base.GetComponent<SVDialog>();
			if (svDialog != null)
			{
				svDialog.CloseDelegate = OnClose;
			}
			LoadItemDisplay();

			if (UpgradeButtonAction != null)
			{
				UpgradeButtonAction.Clicked += UpgradeButtonPressed;				
			}
		}
	}

	public void LoadItemDisplay()
	{
		// Lets LoadItemDisplay be called before DialogStart. Once the dialog is initialized, the
		// call does nothing.
		Init();
		CappedInventory itemInventory = InventoryHelper.SpecialistInventory;
		int inventoryCap = itemInventory.GetTotalCap();
		if (this.ShowQuantityMeter && null != this.ResourceDisplay)
		{
			int itemCount = itemInventory.GetTotalItemCount();
			this.ResourceDisplay.UpdateQuantity(itemCount, inventoryCap);
		}

		//clear out inventory grid
		while (ItemGrid.transform.childCount > 0)
		{
			// The child is unparented before it is destroyed, so childCount drops at once even if
			// destruction waits, and the loop ends.
			Transform child = ItemGrid.transform.GetChild(0);
			child.parent = null;
			NGUITools.Destroy(child.gameObject);
		}
		//fill inventory grid
		List<ProtoItem> items = SVProtoDatabase.GetDataByType<ProtoItem>(true).Values.Where(x => x.targetInventory == itemInventory.Id).ToList();
		items.Sort(SortCompare);

		var scrollView = GetComponentInChildren<UIDragScrollView>();
		int index = 0;
		foreach (ProtoItem item in items)
		{
			string itemName = item.id;
			int count = itemInventory.GetCount(itemName);
			CityInventoryCard cellPrefab = DefaultCellPrefab;
			if (cellPrefab != null)
			{
				CityInventoryCard cell = NGUITools.AddChild(ItemGrid.gameObject, cellPrefab.gameObject).GetComponent<CityInventoryCard>();
				// Named by zero-padded index, so index 7 becomes "0007" and the names sort in list
				// order.
				cell.gameObject.name = string.Format("{0:0000}",index);
				// The lambda captures this iteration's itemName and cell. It checks OverrideAction
				// again at click time, since the delegate may have been cleared by then.
				if (count > 0 && OverrideAction != null) //don't allow any items with 0 inventory to be selected
				{
					cell.overrideAction = (CityInventoryCard clickedCard) => {
						if (this.OverrideAction != null)
						{
							this.OverrideAction(itemName, cell);
						}
					};
				}
				// The close button stays hidden on these cards.
				cell.SetItem(item, count, scrollView, false);
				index++;
			}
		}

		TitleLabel.text = itemInventory.Data.GetItemName();

		// The grid is repositioned at once and again after the end of the frame, and then the
		// scroll view is reset.
		StartCoroutine(DelayedGridReposition());

		StatManager.Instance.TrackCount(
						"dialog",
						"view",
						"pro_inventory",
						null,
						null,
						inventoryCap.ToString());
	}

	private IEnumerator DelayedGridReposition()
	{
		ItemGrid.Reposition();
		yield return new WaitForEndOfFrame();
		ItemGrid.Reposition();
		DraggablePanel.ResetPosition();
	}

	/// <summary>
	/// Items with a count sort before items without one; otherwise items are ordered by name
	/// through string.CompareTo. An item with count 0 against one with count 2 returns 1, so it
	/// goes later.
	/// </summary>
	private int SortCompare(ProtoItem i1, ProtoItem i2)
	{
		int c1 = InventoryHelper.SpecialistInventory.GetCount(i1.id);
		int c2 = InventoryHelper.SpecialistInventory.GetCount(i2.id);
		if (c1 == 0 && c2 != 0)
		{
			return 1;
		}
		if (c1 != 0 && c2 == 0)
		{
			return -1;
		}
		return i1.GetItemName().CompareTo(i2.GetItemName());
	}

	public void GotoItem(string itemId)
	{
		// Jumps the SVDrivenPanel to the first card whose item id matches. Nothing happens when no
		// card matches or there is no panel.
		for (int i = 0; i < ItemGrid.transform.childCount; ++i)
		{
			var child = ItemGrid.transform.GetChild(i);
			var card = child.GetComponent<CityInventoryCard>();
			if (card == null) continue;
			if (card.item.id != itemId) continue;
			SVDrivenPanel panel = GetComponentInChildren<SVDrivenPanel>();
			if (panel != null)
			{
				panel.GotoItem(child);
			}
			break;
		}
	}

	public void SetExtraText(string text)
	{
		if (ExtrasLabel != null)
		{
			ExtrasLabel.text = text;
		}
	}

	public void OnDialogClosing()
	{
	}

	private void UpgradeButtonPressed(object sender, EventArgs e)
	{
		OORCancelHandler cancelFunc = delegate()
										{
										};

		// Cancelling does nothing. Success raises SpecialistInventoryUpgraded and closes this
		// dialog.
		OORSuccessHandler successFunc = delegate(int hcSpent, List<ProtoItemAmount> boughtItems)
		{
			RaiseSpecialistInventoryUpgraded();
			this.CloseDialog(false, false);
		};

		string titleId = "PurchaseMoreSpecialistInventory_Title_Upgrade";
		string CannotPurchaseDialogId = "CannotPurchaseMoreSpecialistInventory";
		string bodyTextKey = "PurchaseMoreSpecialistInventory_Body";
		InventoryUpgradeManager.Instance.AttemptBuyMoreStorage("Specialists", CannotPurchaseDialogId, titleId, bodyTextKey,
			null,
			successFunc,
			cancelFunc);
		StatManager.Instance.TrackCount("dialog", "click", "pro_inventory", "upgrade");
	}

	private void TransactionRemoveHandler(string inventory, string item, int amount, string reason)
	{
		CappedInventory itemInventory = InventoryHelper.SpecialistInventory;
		if (inventory.Equals(itemInventory.GetName()))
		{
			if (this.ShowQuantityMeter && null != this.ResourceDisplay)
			{
				// Shows the current total minus the removed amount. SpecialistDeleted is raised
				// for any removal from this inventory.
				int itemCount = itemInventory.GetTotalItemCount() - amount;
				int inventoryCap = itemInventory.GetTotalCap();
				this.ResourceDisplay.UpdateQuantity(itemCount, inventoryCap);
			}
			RaiseSpecialistDeleted(item, amount);
		}
	}
}
