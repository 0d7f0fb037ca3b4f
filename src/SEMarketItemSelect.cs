/*
 * Opens the market, or reuses one already open, on a given item's category, and can point arrows
 * at its cards. The effect finishes when the market closes. OnMarketOpened stores the dialog and
 * hooks two static market notifications, and OnMarketCardAdded adds arrows to cards that appear
 * later. Cleanup unhooks both notifications on close, on destroy, or when a card arrives after the
 * effect stopped running.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SEMarketItemSelect : SVSequenceEffect
{
    
    [SerializeField, Tooltip("The proto id of the item that should be force-purchased")]
    protected string _itemName;

    [SerializeField, Tooltip("Whether to show an arrow on the market item")]
    protected bool _showArrow;

    [SerializeField, Tooltip("Whether to check for an existing market dialog")]
    protected bool _checkForExistingDialog;

    MarketDialog _marketDialog;

    protected override void OnValidateTask()
    {
        base.OnValidateTask();
        if(string.IsNullOrEmpty(_itemName))
        {
            Fail("Item name must not be null or empty to do a Market Purchase");
        }
    }

    protected override void OnStart()
    {
        base.OnStart();

        MarketDialog marketDialog = null;
        if (_checkForExistingDialog)
        {
            // Takes the first open dialog that has a MarketDialog. If none is found, a new market
            // is opened.
            IEnumerable<SVDialog> dialogs = SVUIManager.Instance.GetOpenDialogs();
            foreach (SVDialog dlg in dialogs)
            {
                MarketDialog md = dlg.GetComponent<MarketDialog>();
                if (md != null)
                {
                    marketDialog = md;
                    break;
                }
            }
        }

        if (marketDialog != null)
        {
            OnMarketOpened(marketDialog.gameObject);
        }
        else
        {
            MarketDialog.OpenMarketDialog(OnMarketOpened);
        }
    }

    private void OnMarketOpened(GameObject marketDialog)
    {
        // This is also the OpenMarketDialog callback, so the object may be null or lack a
        // MarketDialog. Then _marketDialog stays null and the effect fails below.
        if (marketDialog != null)
        {
            MarketDialog market = _marketDialog = marketDialog.GetComponent<MarketDialog>();

            if (market != null)
            {
                SVGameNotifications.MarketCardAdded += OnMarketCardAdded;
                SVGameNotifications.MarketClose += OnDialogClosing;
                
                // The item id is looked up as a ProtoBuilding. Its marketCategoryId picks the
                // category, and the id is passed along with it.
                ProtoBuilding itemData = SVProtoDatabase.GetDataByTypeAndId<ProtoBuilding>(_itemName);
                
                market.SetCategoryByCategoryId(itemData.marketCategoryId, _itemName);

                if (_showArrow)
                {
                    market.TryAttachArrowToAnyCard(_itemName, false);
                }

                _marketDialog = market;
            }
        }

        if (_marketDialog == null)
        {
            Fail("No market dialog found to wait for an item on");
        }
    }

    private void OnMarketCardAdded(MarketCard card)
    {
        // this != null uses Unity's check, which is false once the component is destroyed. A
        // destroyed or stopped effect unhooks instead of adding arrows.
        if (this != null && _marketDialog != null && IsRunning)
        {
            if (_showArrow)
            {
                _marketDialog.TryAttachArrowToCard(card, _itemName, false);
            }
        }
        else
        {
            Cleanup();
        }
    }

    /// <summary>
    /// Closing the market is what finishes the effect; no purchase is checked here.
    /// </summary>
    private void OnDialogClosing()
    {
        Cleanup();
        Finish();
    }

    /// <summary>
    /// The static events hold this component's handlers, so they are removed when it is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        Cleanup();
    }

    private void Cleanup()
    {
        SVGameNotifications.MarketCardAdded -= OnMarketCardAdded;
        SVGameNotifications.MarketClose -= OnDialogClosing;
    }
}
