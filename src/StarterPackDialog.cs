/*
 * Shows a fixed set of pack cards, one per anchor set in the inspector, and logs a stat when a
 * card is clicked. DialogStart creates and parents every card at once. A coroutine then waits for
 * purchases to initialize before filling each card from the proto and store item matched by its
 * anchor's name.
 */
using UnityEngine;

using Wellezo.Core.UnityUtil;
using Wellezo.Core.CustomCoroutines;

public class StarterPackDialog : CityUIDialog
{
    [SerializeField]
    protected IAPCard   _cardPrefab = null;
    [SerializeField]
    protected Transform[] _iapCardAnchors = null;

    private IAPCard[] _iapCards = null;

    protected override void DialogStart()
    {
        // Cards match anchors by index, and the same index later picks the anchor name that loads
        // the card's pack.
        _iapCards = new IAPCard[_iapCardAnchors.Length];
        
        for(int idx = 0; idx < _iapCardAnchors.Length; idx++ )
        {
            var anchor = _iapCardAnchors[idx];

            GameObject card = (GameObject)Instantiate(_cardPrefab.gameObject);

            // Resetting the local transform after parenting places the card exactly on its anchor.
            card.transform.parent = anchor;
            card.transform.localRotation = Quaternion.identity;
            card.transform.localScale = Vector3.one;
            card.transform.localPosition = Vector3.zero;
            
            _iapCards[idx] = card.GetComponent<IAPCard>();
            _iapCards[idx].Clicked += this.OnCardClicked;
        }
        StartCoroutine(InitializeCards());
    }

    // The cards show the store's packs and prices, which arrive after the city loads (when a news card may already open this).
    private System.Collections.IEnumerator InitializeCards()
    {
        while (!InAppPurchaseInitializer.Initialized)
            yield return null;
        for (int idx = 0; idx < _iapCards.Length; idx++)
        {
            ProtoInAppPurchase iap = SVProtoDatabase.GetDataByTypeAndId<ProtoInAppPurchase>(_iapCardAnchors[idx].name);   // each anchor is named after the pack it shows
            // The pack's item code must be in the store table, since it is read by index; the same
            // item is passed as both item arguments to Initialize.
            Wellezo.Payments.IAP.PurchasableItem item = Locator<Wellezo.Payments.IAP.IInAppPurchaseLocator>.Instance.InAppPurchase.PurchasableItemsById[iap.itemCode];
            _iapCards[idx].Initialize(iap, item, item);
        }
    }

    private void OnCardClicked(IAPCard card)
    {
        // This handler only logs the click.
        StatManager.Instance.TrackCount("dialog", "click", "starter_pack", "purchase", 1);
    }
}
