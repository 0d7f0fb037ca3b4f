/*
 * Offers the next specialist inventory upgrade. Setup fills the header, the current and upgraded
 * cap labels, three cost cells and the tooltip, and registers success and cancel callbacks keyed
 * by a target object. DialogStart wires the purchase, close and cancel buttons and CancelDelegate.
 * Purchase runs every success callback, and every cancel path runs every cancel callback. Opening,
 * each button and destruction all track a stat that includes the current cap.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

public class CityInventoryUpgradeDialog : CityUIDialog
{
	[SerializeField] protected UILabel FromAmountLabel;
	[SerializeField] protected UILabel ToAmountLabel;
	[SerializeField] protected SimpleTextTooltipSpawner TooltipSpawner;

	[SerializeField] protected GenericCostDisplay[] _costCells;
	[SerializeField] protected SVButtonCallDelegate _purchaseButton;
	[SerializeField] protected SVButtonCallDelegate _closeButton;
	[SerializeField] protected SVButtonCallDelegate _cancelButton;
	[SerializeField] protected UILabel _headerTextLabel;
	
	/// <summary>
	/// Keyed by GameObject, so one target registers at most once, because Setup ignores a target it
	/// already holds.
	/// </summary>
	private Dictionary<GameObject, Action> _successCallbacks = new Dictionary<GameObject, Action>();
	private Dictionary<GameObject, Action> _cancelCallbacks = new Dictionary<GameObject, Action>();

	protected override void DialogDestroyed()
	{
		HUDTweenManager.RaiseReset(HUDTweenType.DisperseAll);
        int inventoryCap = InventoryHelper.GetInventoryCap("Specialists");
		StatManager.Instance.TrackCount(
						"dialog",
						"click",
						"upgrade_pro_inventory",
						"close",
						"pro_inventory",
						inventoryCap.ToString());
	}

	protected override void DialogStart()
	{
		HUDTweenManager.RaiseTween(HUDTweenType.DisperseAll);

		if (this._purchaseButton != null)
		{
			this._purchaseButton.Clicked += this.OnPurchaseClicked;
		}

		if (this._closeButton != null)
		{
			this._closeButton.Clicked += this.OnCancelClicked;
		}

		if (this._cancelButton != null)
		{
			this._cancelButton.Clicked += this.OnCancelClicked;
		}

		// Routes dismissal through OnCancelClicked, so it runs the same cancel callbacks and
		// tracking as the buttons.
		CancelDelegate = () =>
		{
			this.OnCancelClicked(this, EventArgs.Empty);
		};

        int inventoryCap = InventoryHelper.GetInventoryCap("Specialists");
		StatManager.Instance.TrackCount(
						"dialog",
						"view",
						"upgrade_pro_inventory",
						null,
						"pro_inventory",
						inventoryCap.ToString());
	}
	
	private void OnPurchaseClicked(object sender, EventArgs e)
	{
		// Runs every registered success callback. This handler does not close the dialog itself.
		foreach (Action callback in this._successCallbacks.Values)
		{
			callback();
		}
		SVToaster.DismissAllToasters();
		int inventoryCap = InventoryHelper.GetInventoryCap("Specialists");
		StatManager.Instance.TrackCount(
						"dialog",
						"click",
						"upgrade_pro_inventory",
						"purchase",
						"pro_inventory",
						inventoryCap.ToString());
	}	

	private void OnCancelClicked(object sender, EventArgs e)
	{	
		foreach (Action callback in this._cancelCallbacks.Values)
		{
			callback();
		}
        int inventoryCap = InventoryHelper.GetInventoryCap("Specialists");
		StatManager.Instance.TrackCount(
						"dialog",
						"click",
						"upgrade_pro_inventory",
						"cancel",
						"pro_inventory",
						inventoryCap.ToString());
	}

	public void Setup(string textBody, string textHeader, ProtoInventoryUpgrade currentUpgrade, ProtoInventoryUpgrade nextUpgrade, GameObject targetObject, System.Action callback, System.Action cancelCallback = null)
	{
		if (nextUpgrade == null)
		{
			return;
		}
		var costs = nextUpgrade.investmentData.costs;
		// A target that is already registered returns before any label is touched.
		if (this._successCallbacks.ContainsKey(targetObject))
		{
			return;
		}
		this._headerTextLabel.text = textHeader;
		this._successCallbacks.Add(targetObject, callback);	
        int inventoryCap = InventoryHelper.GetInventoryCap("Specialists");
		// The new cap is the current cap plus the difference in size increases. A cap of 40 with a
		// current increase of +10 and a next increase of +25 shows 40 and 55.
		int deltaCap = nextUpgrade.inventorySizeIncrease - currentUpgrade.inventorySizeIncrease;
		if (this.FromAmountLabel != null)
		{
			this.FromAmountLabel.text = WellezoConvert.ToStringInvariant(inventoryCap);
		}
		if (this.ToAmountLabel != null)
		{
			this.ToAmountLabel.text = WellezoConvert.ToStringInvariant(inventoryCap + deltaCap);
		}
		if (cancelCallback != null)
		{
			this._cancelCallbacks.Add(targetObject, cancelCallback);
		}
		// The costs must number exactly three. Otherwise an error is logged and the cost cells and
		// tooltip stay untouched, though the header, the labels and the callbacks are already set.
		if (costs.Count() != 3)
		{
			UnityEngine.Debug.LogError("This dialog currently only 3 item costs!");
			return;
		}
		int idx = 0;
		foreach (ProtoItemAmount cost in costs)
		{
			// Stops early when there are fewer cells than costs.
			if (idx >= this._costCells.Length)
			{
				break;
			}
			GenericCostDisplay cell = this._costCells[idx++];
			cell.InitWithCostWithoutSpecialistCheck(cost, false, false, false);
		}
		if (this.TooltipSpawner != null)
		{
			this.TooltipSpawner.SetItemIdAndContext("Keys", SimpleTextTooltipSpawner.TooltipType.ITEM_GROUP_SOURCE);
		}
	}

	public static CityInventoryUpgradeDialog OpenUpgradeDialog()
	{
		// Logs an error and returns null when the dialog cannot be opened.
		CityInventoryUpgradeDialog dialog = SVUIManager.Instance.OpenDialogByProtoIdAndGetComponent<CityInventoryUpgradeDialog>("CityInventoryUpgradeDialog");
		if (dialog == null)
		{
			UnityEngine.Debug.LogError("Unable to open CityInventoryUpgradeDialog.");
		}
		return dialog;
	}
}
