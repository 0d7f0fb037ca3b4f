/*
 * Shows a building's market investment in a dialog. The top pane holds the localized name and
 * description. The bottom pane holds a grid of cost cells, a purchase label and the investment's
 * duration. OpenLandmarkDialog opens the dialog through the UI manager and calls Init, which fills
 * both panes; a caller may then register an action with SetPurchaseCallback. A click on the
 * purchase button runs that action and closes the dialog. While the dialog is open, the HUD is
 * dispersed and the pick display is set to attraction selection; OnDestroy undoes both, and
 * _shouldShowOrHideHUD decides whether the HUD is touched.
 */
using UnityEngine;

public class CityUnlockPreReqDialog : CityUIDialog
{
    public ProtoBuilding buildingData { get; private set; }

    /// <summary>
    /// Appended to the building id to form the description's localization key in the "Dialogs"
    /// table, so an id of "X" looks up "X_description".
    /// </summary>
    private const string DESCRIPTION_SUFFIX = "_description";
    /// <summary>
    /// Assigned to the UIWidget of every cost display built in UpdateBottomPane.
    /// </summary>
    private const int COST_TOOLTIP_WIDGET_DEPTH = 16;

    [SerializeField]
    protected UILabel _topHeaderLabel;
    [SerializeField]
    protected UILabel _topDescriptionLabel;
    [SerializeField]
    protected UILabel _bottomHeaderLabel;
    [SerializeField]
    protected SVButtonCallDelegate _purchaseButtonDelegate;
    [SerializeField]
    protected UILabel _purchaseButtonCTALabel;
    [SerializeField]
    protected UILabel _purchaseButtonTimerLabel;
    [SerializeField]
    protected CityUIGrid _costsGrid;

    /// <summary>
    /// Stays null until SetPurchaseCallback is called; a purchase click with no callback only
    /// closes the dialog.
    /// </summary>
    private System.Action _purchaseCallback;

    /// <summary>
    /// When this is cleared before DialogStart, that start skips the HUD disperse tween and sets
    /// the flag back to true, so OnDestroy still resets the HUD.
    /// </summary>
    protected bool _shouldShowOrHideHUD = true;

    public static CityUnlockPreReqDialog OpenLandmarkDialog(ProtoBuilding building)
    {
        // Init runs right after opening, so the panes are filled from the given building before
        // the dialog is returned to the caller.
        CityUnlockPreReqDialog dialog = SVUIManager.Instance.OpenDialogByProtoIdAndGetComponent<CityUnlockPreReqDialog>("CityUnlockPreReqDialog");
        dialog.Init(building);
        return dialog;
    }

    protected override void Awake()
    {
        base.Awake();
        if (_purchaseButtonDelegate != null)
        {
            // Subscribed here and removed in OnDestroy, so the handler is bound once for the
            // component's lifetime.
            _purchaseButtonDelegate.Clicked += HandlePurchaseButtonClicked;
        }
    }

    public override void UnhideDialog()
    {
        base.UnhideDialog();
        _costsGrid.Reposition();
    }

    protected override void DialogStart()
    {
        base.DialogStart();
        if (_shouldShowOrHideHUD)
        {
            HUDTweenManager.RaiseTween(HUDTweenType.DisperseAll);
        }
        else
        {
            _shouldShowOrHideHUD = true;
        }
        if (PickDisplayManager.Instance != null)
        {
            // The null check lets the dialog open when no pick display manager exists; OnDestroy
            // calls ResetPickMode under the same check.
            PickDisplayManager.Instance.SetPickMode(PickDisplay.MODE.SELECT_ATTRACTION);
        }
    }

    protected override void OnDestroy()
    {
        if (_purchaseButtonDelegate != null)
        {
            _purchaseButtonDelegate.Clicked -= HandlePurchaseButtonClicked;
        }
        if (_shouldShowOrHideHUD)
        {
            HUDTweenManager.RaiseReset(HUDTweenType.DisperseAll);
        }
        if (PickDisplayManager.Instance != null)
        {
            PickDisplayManager.Instance.ResetPickMode();
        }
    }

    public void Init(ProtoBuilding building)
    {
        // This must be set before the two pane updates, because both read buildingData.
        buildingData = building;
        UpdateTopPane();
        UpdateBottomPane();
    }

    public void SetPurchaseCallback(System.Action callback)
    {
        _purchaseCallback = callback;
    }

    private void UpdateTopPane()
    {
        _topHeaderLabel.text = buildingData.GetItemName();
        _topDescriptionLabel.text = Wellezo.Dravalin.ZLocalization.ZLoc.T("Dialogs", buildingData.id + DESCRIPTION_SUFFIX);
    }

    private void UpdateBottomPane()
    {
        _costsGrid.gameObject.SetActive(true);
        _bottomHeaderLabel.text = Wellezo.Dravalin.ZLocalization.ZLoc.T("Dialogs", "CityUnlockPreReqDialog_Bottom_Header");
        // Clears cells left over from an earlier Init so that they do not pile up. Each child is
        // detached before it is destroyed, because Unity's Destroy takes effect later in the
        // frame; without the detach, childCount would not drop and this loop would not end.
        while (_costsGrid.transform.childCount > 0)
        {
            Transform child = _costsGrid.transform.GetChild(0);
            child.parent = null;
            NGUITools.Destroy(child.gameObject);
        }
        // Starts true and turns false at the first cost whose owned count is below the required
        // amount. With costs of 5 and 3 and 4 and 10 owned, it turns false at the first cost, and
        // the && skips the inventory lookup for the rest.
        bool canAfford = true;
        for (int i = 0; i < buildingData.marketInvestment.costs.Length; i++)
        {
            ProtoItemAmount amount = buildingData.marketInvestment.costs[i];
            UIGridCellWidget cellWidget = NGUITools.AddChild<UIGridCellWidget>(_costsGrid.gameObject);
            cellWidget.SetBufferSizes(20, 20);

            GameObject billboard = NGUITools.AddChild(cellWidget.gameObject, UIPrefabHelper.CostDisplayPrefab);
            GenericCostDisplay costDisplay = billboard.GetComponent<GenericCostDisplay>();
            // The cost display is bound to its grid cell before InitWithCost fills it.
            costDisplay.SetContainerWidget(cellWidget);
            costDisplay.InitWithCost(amount, false, false);
            UIWidget widget = costDisplay.GetComponent<UIWidget>();
            if (widget != null)
            {
                widget.depth = COST_TOOLTIP_WIDGET_DEPTH;
            }
            if (canAfford && InventoryHelper.GetItemCount(amount.item) < amount.amount)
            {
                canAfford = false;
            }
        }

        // Only the scale tween on the purchase button is turned off here; nothing in this class
        // blocks the click or the callback when a cost cannot be paid.
        if (!canAfford)
        {
            TweenScale tweenScale = _purchaseButtonDelegate.GetComponentInChildren<TweenScale>();
            if (tweenScale != null)
            {
                tweenScale.enabled = false;
            }
        }

        _purchaseButtonCTALabel.text = Wellezo.Dravalin.ZLocalization.ZLoc.T("Dialogs", "CityUnlockPreReqDialog_Button_Purchase");
        _purchaseButtonTimerLabel.gameObject.SetActive(true);
        // The duration comes from investmentData, while the costs above come from
        // marketInvestment.
        _purchaseButtonTimerLabel.text = SVTime.SecondsAsFormattedString(buildingData.investmentData.timeInSeconds);
    }

    private void HandlePurchaseButtonClicked(object obj, System.EventArgs e)
    {
        if (_purchaseCallback != null)
        {
            _purchaseCallback();
        }
        // The callback, if any, runs before CloseDialog, so it can still read buildingData.
        CloseDialog(false, false);
    }
}
