/*
 * Runs the dialog shown while a festival cools down. Open creates the dialog and calls Init, which
 * must run before Update reads _festival. Init lists the items of the upcoming orders, one cell
 * per distinct item. Each frame, Update refreshes the remaining time and rush price, and closes
 * the dialog once the state leaves Cooldown. OnRush charges hard currency to end the cooldown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FestivalCooldownDialog : CityUIDialog
{
    public GameObject orderCellPrefab;
    public UIGrid orderGrid;

    public SVLocLabel titleLabel;
    public SVLocLabel timeLabel;
    public SVLocLabel costLabel;

    private ProtoFestival _data;
    private Festival _festival;

    static HCRemoveCancelHandler cbp = null;

    public ProtoFestival Data {
        get { return _data; }
    }

    public static FestivalCooldownDialog Open(Festival festival)
    {
        FestivalCooldownDialog dialog = SVUIManager.Instance.OpenDialogByProtoIdAndGetComponent<FestivalCooldownDialog>("FestivalCooldown");
        dialog.Init(festival);
        return dialog;
    }

    /// <summary>
    /// Disperses the HUD while the dialog is open. OnDestroy resets it.
    /// </summary>
    protected override void DialogStart()
    {
        HUDTweenManager.RaiseTween(HUDTweenType.DisperseAll);
    }

    protected override void OnDestroy()
    {
        HUDTweenManager.RaiseReset(HUDTweenType.DisperseAll);
    }

    private void Init(Festival festival)
    {
        _festival = festival;
        _data = festival.Data;

        if (titleLabel != null)
        {
            titleLabel.LocalizeWithReplacements(new object[] { "festival", _data.GetItemNameToken() });
        }

        HashSet<string> set = new HashSet<string>();
        // Orders for the same item share one cell, which shows the amount of the first such order.
        foreach (FestivalOrder order in festival.NextOrders())
        {
            if (set.Contains(order.stack.item))
            {
                continue;   // Only show one of each item
            }
            set.Add(order.stack.item);
            GameObject instance = NGUITools.AddChild(orderGrid.gameObject, orderCellPrefab);
            orderGrid.AddChild(instance.transform);

            GenericCostDisplay display = instance.GetComponent<GenericCostDisplay>();
            display.InitWithCost(order.stack, false);
            display.HideCostLabel();
        }
    }

    /// <summary>
    /// A positive fixed price in the data wins. Zero or a negative value falls back to a price from
    /// the remaining cooldown seconds, which is recomputed each frame and so changes as the
    /// cooldown runs down.
    /// </summary>
    private int RushCost()
    {
        if (_data.festivalCooldownPricing > 0)
        {
            return _data.festivalCooldownPricing;
        }
        return HardCurrencyHelper.GetHCCostForTime(_festival.Cooldown);
    }

    void Update() {
        if (timeLabel != null)
        {
            timeLabel.LocalizeWithReplacements(new object[] { "time", SVTime.SecondsAsFormattedString(_festival.Cooldown, 2) });
        }

        if (costLabel != null)
        {
            int cost = RushCost();
            costLabel.LocalizeWithReplacements(new object[] { "amount", cost.ToString() });
        }

        if (_festival.State != FestivalState.Cooldown)
        {
            SVDialog dialog = gameObject.GetComponent<SVDialog>();
            if (dialog != null)
            {
                dialog.CloseDialog();
            }
        }
    }

    #region Actions

    /// <summary>
    /// The price and remaining seconds are captured before payment, so the event reports the values
    /// at the moment of the tap. The cancel handler does nothing. The dialog closes after
    /// TryRemoveHC returns, whether or not the success callback has run.
    /// </summary>
    public void OnRush()
    {
        if (_festival.State == FestivalState.Cooldown)
        {
            int hc = RushCost();
            int secondsRemaining = _festival.Cooldown;
            HCRemoveCancelHandler cancelHandler = new HCRemoveCancelHandler(delegate() { });
            HardCurrencyHelper.TryRemoveHC(hc, "RushFestival", delegate ()
            {
                Festival.RaiseCooldownBuyThrough(hc, secondsRemaining);
                _festival.Rush();
            }, cancelHandler, cancelHandler, HardCurrencyHelper.RushLocalizer, false, true, "festival", "festival_speedup");

            SVDialog dialog = gameObject.GetComponent<SVDialog>();
            if (dialog != null)
            {
                dialog.CloseDialog();
            }
        }
    }

    #endregion
}
