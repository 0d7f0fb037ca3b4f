/*
 * Shows a full-screen store dialog that lists the purchasable cash packs and carries a purchase
 * from button click, through the payment events, to granting the rewards. TryOpenIAPDialog opens
 * at most one instance, and only once the purchase service and its item table are ready. Otherwise
 * it shows a failure popup that still runs the caller's reset callback. DialogAwake subscribes to
 * the purchase result events, and DialogDestroyed unsubscribes, frees the single-instance slot and
 * runs the reset callback. A card click opens a waiting popup, which the failure, cancel and
 * complete handlers then update or close while logging the outcome.
 */
using System.Collections.Generic;
using System.Text;

using UnityEngine;

using Wellezo.Core.UnityUtil;
using Wellezo.Core.CustomCoroutines;

#pragma warning disable 0436

public class IAPDialog : CityUIDialog
{
    /// <summary>
    /// Its ToString name is logged as the reason in the dialog view stat written by DialogStart.
    /// </summary>
    public enum ViewReason
    {
        HUD,
        OOR,
        DebugMenu
    }

	[SerializeField] 
	protected IAPCard	_cardPrefab;
	[SerializeField] 
	protected CityUIGrid	_uiGrid;
	[SerializeField] 
	protected UILabel _statusBarText;
	[SerializeField]
	protected Transform _statusBarRoot;
	[SerializeField]
	protected Transform _onscreenStatusBarAnchor;
	[SerializeField]
	protected ZTween.Ease _statusBarEase;
	[SerializeField]
	protected float _statusBarEaseTime;
	
	/// <summary>
	/// One card per entry from GetIAPsToShow, in slot order; filled in DialogStart.
	/// </summary>
	private IAPCard[]	_iapCards;
	/// <summary>
	/// Caller-supplied callback, possibly null, invoked when this dialog is destroyed.
	/// </summary>
	private HCRemoveCancelHandler _resetCallback;
	private static string kLogCategory = "IAPDialog";
	/// <summary>
	/// Set in DialogAwake and cleared in DialogDestroyed; Exists and TryOpenIAPDialog treat a
	/// non-null value as an open dialog, which keeps it to one at a time.
	/// </summary>
	private static IAPDialog _currentInstance;
	
	// popup before purchase success/failure
	private SVGenericMultifunctionDialog purchasingDialog;
	/// <summary>
	/// Card whose purchase is in flight; the result handlers read its item code for their stats and
	/// reset it to null after each result.
	/// </summary>
	private IAPCard purchasingIAPCard;
	private ViewReason viewReason;
	
	/// <summary>
	/// Looked up through the locator on each access; DialogAwake and DialogDestroyed both go
	/// through it to add and remove the event handlers.
	/// </summary>
	private Wellezo.Payments.IAP.IInAppPurchase InAppPurchase
	{
		get { return Wellezo.Core.UnityUtil.Locator<Wellezo.Payments.IAP.IInAppPurchaseLocator>.Instance.InAppPurchase; }
	}
	
	public static bool Exists()
	{
		return (_currentInstance != null);
	}	
	
	/// <summary>
	/// The open conditions are checked left to right, so each later null check is reached only when
	/// the earlier ones hold. On success the reset callback and reason are stored on the new
	/// instance; the reason is read later by DialogStart for the view stat.
	/// </summary>
	public static void TryOpenIAPDialog(ViewReason reason, HCRemoveCancelHandler resetCallback = null)
	{
		bool online = Locator<Wellezo.Core.Net.INetLocator>.Instance.NetStatus.IsOnline;
		SVDebugLog.SplunkLogSampled(string.Format("TryOpenIAPDialog, online={0}", online), kLogCategory);
		
		// if iap is initialized, an iap dialog is not currently open, and the user has been loaded,
		// then show the iap dialog with the state found on the server load
		if(InAppPurchaseInitializer.Initialized && _currentInstance == null 
			&& Locator<Wellezo.Payments.IAP.IInAppPurchaseLocator>.Instance != null
			&& Locator<Wellezo.Payments.IAP.IInAppPurchaseLocator>.Instance.InAppPurchase != null 
			&& Locator<Wellezo.Payments.IAP.IInAppPurchaseLocator>.Instance.InAppPurchase.PurchasableItemsById != null)
		{
			IAPDialog dialog = SVUIManager.Instance.OpenDialogByProtoIdAndGetComponent<IAPDialog>(kLogCategory);
			dialog.SetResetToPreviousUICallback(resetCallback);
			dialog.viewReason = reason;
			
			SVDebugLog.SplunkLogSampled(string.Format("Opening IAPDialog, online={0}", online), kLogCategory);
		}
		else // show dialog explaining IAP failed.
		{
			SVDebugLog.SplunkLogSampled(string.Format("Could not open IAPDialog, online={0}", online), kLogCategory);
			
			// Fallback when any condition fails: the popup has no close button and ignores outside
			// taps, so its OK callback is the only way out and the only place the reset callback
			// runs on this path.
			SVGenericMultifunctionDialog mfd = SVGenericMultifunctionDialog.OpenLocalized("IAPDialog_Title", "IAPDialog_PurchaseFailed", "OK");
			mfd.ShowCloseButton = false;
			mfd.DismissOnFocusOutside = false;
			mfd.SetButtonCallbacks(delegate {
				mfd.Close();
				
				if (resetCallback != null)
				{
					resetCallback();
				}
			});
		}
	}
	
	/// <summary>
	/// Claims the single-instance slot and subscribes to the four purchase result events; warnings
	/// and failures share one handler.
	/// </summary>
	protected override void DialogAwake()
	{
		// set current instance so only one IAP dialog can exist at a time
		_currentInstance = this;
		
		// register for events
		InAppPurchase.OnPurchaseFailed += HandleOnPurchaseFailedOrWarning;
		InAppPurchase.OnPurchaseWarning += HandleOnPurchaseFailedOrWarning;
		InAppPurchase.OnPurchaseCancelled += HandleOnPurchaseCancelled;
		InAppPurchase.OnPurchaseCompleted += HandleOnPurchaseCompleted;
	}
	
	/// <summary>
	/// Hides the HUD, then builds the cards from GetIAPsToShow in slot order, adds each to the grid
	/// and wires its click to HandlePurchaseButtonClicked. The display prices are joined with " | "
	/// for the view stat, so three packs priced A, B and C log as "A | B | C". Finally the status
	/// bar is moved to its onscreen anchor but scaled to zero, so it stays hidden.
	/// </summary>
	protected override void DialogStart()
	{
		// hide chrome so this dialog can take up the entire screen
		HUDTweenManager.RaiseTween(HUDTweenType.DisperseAll);

		List<IAP> iaps = GetIAPsToShow();
		StringBuilder iapLog = new StringBuilder();
		
		// create server iap cards
		_iapCards = new IAPCard[iaps.Count];
		
		for(int currentIndex = 0; currentIndex < _iapCards.Length; currentIndex++)
		{
			GameObject card = (GameObject)Instantiate(_cardPrefab.gameObject);
			// Each card object is named after its slot's proto id.
			card.name = iaps[currentIndex].ProtoData.id;
			
			_iapCards[currentIndex] = card.GetComponent<IAPCard>();
			_uiGrid.AddChild(card.transform);
			
			// fixed positions in dialog and set by the ui grid settings
			card.transform.localScale = Vector3.one;
			
			// asynchrounously get the price
			Wellezo.Payments.IAP.PurchasableItem cachePurchashableItem = iaps[0].PurchasbleItem; //get the first
			_iapCards[currentIndex].Initialize(iaps[currentIndex].ProtoData, iaps[currentIndex].PurchasbleItem, cachePurchashableItem);
			_iapCards[currentIndex].Clicked += HandlePurchaseButtonClicked;

			// add item to log
			iapLog.AppendFormat(iapLog.Length > 0 ? " | {0}" : "{0}", iaps[currentIndex].PurchasbleItem.DisplayPrice);
		}

		// splunk log
		SVDebugLog.SplunkLogSampled(string.Format("Opened IAP Dialog, online={0}", Locator<Wellezo.Core.Net.INetLocator>.Instance.NetStatus.IsOnline), kLogCategory);

		// Logs why the dialog was opened together with the joined price list.
		StatManager.Instance.TrackCount("dialog", "view", "in_app_purchase", viewReason.ToString(), string.Empty, iapLog.ToString(), 1);

		_statusBarRoot.transform.position = _onscreenStatusBarAnchor.transform.position;
		// Zero scale hides the bar; ShowStatusBar and HideStatusBar tween it between zero and full
		// size.
		_statusBarRoot.transform.localScale = Vector3.zero;
	}
	
	/// <summary>
	/// Mirrors DialogAwake. It restores the HUD hidden in DialogStart, frees the slot so
	/// TryOpenIAPDialog can open again, and removes the same four handlers. It then logs the close
	/// if the stat manager still exists, and runs the caller's reset callback last.
	/// </summary>
	protected override void DialogDestroyed()
	{
		HUDTweenManager.RaiseReset(HUDTweenType.DisperseAll);

		_currentInstance = null;
		InAppPurchase.OnPurchaseFailed -= HandleOnPurchaseFailedOrWarning;
		InAppPurchase.OnPurchaseWarning -= HandleOnPurchaseFailedOrWarning;
		InAppPurchase.OnPurchaseCancelled -= HandleOnPurchaseCancelled;
		InAppPurchase.OnPurchaseCompleted -= HandleOnPurchaseCompleted;

		if (StatManager.Instance != null)
		{
			StatManager.Instance.TrackCount("dialog", "click", "in_app_purchase", "close", 1);
		}
		// cleanup callback
		if (_resetCallback != null)
		{
			_resetCallback();
		}
	}
	
	/////////
	// Common event handlers
	/////////
	
	private void HandlePurchaseButtonClicked(IAPCard card)
	{
		// show "Purchasing" dialog
		purchasingDialog = SVGenericMultifunctionDialog.OpenLocalized ("IAPDialog_Title", "IAPDialog_Purchasing", "OK");
		// With no close button and no outside-tap dismissal, the waiting popup stays up until a
		// result handler changes or closes it.
		purchasingDialog.ShowCloseButton = false;
		purchasingDialog.DismissOnAnyButton = true;				// if something goes wrong, goes back to normal IAP dialog immediately
		purchasingDialog.DismissOnFocusOutside = false;
		purchasingDialog.SwitchToWaiting ();
		
		// keep track of card used for purchase, needed for splunk logging
		purchasingIAPCard = card;
		
		ICoroutinesLocator coroutineLocator = Locator<ICoroutinesLocator>.Instance;
		Coroutines coroutines = coroutineLocator.Coroutines;
		// Starts the purchase on the shared coroutine runner; the outcome comes back later through
		// one of the events subscribed in DialogAwake, not from this call.
		coroutines.Begin(Locator<Wellezo.Payments.IAP.IInAppPurchaseLocator>.Instance.InAppPurchase.Purchase(card.PurchasableItem));
		
		// Logs the selected package by the item code of the card just stored.
		StatManager.Instance.TrackCount("dialog", "click", "in_app_purchase", "select_package", string.Empty, purchasingIAPCard.IapData.itemCode, 1);
	}
	
	/// <summary>
	/// Failure and warning both turn the waiting popup into an error with an OK button, and because
	/// the popup dismisses on any button, OK returns to the store. With no tracked popup the event
	/// is ignored.
	/// </summary>
	private void HandleOnPurchaseFailedOrWarning(object sender, Wellezo.Payments.IAP.TransactionEventArgs e)
	{
		// the purchase failed/cancelled, and the closable dialog is showing, so must be for the current dialog
		if(purchasingDialog == null)
		{
			return;
		}
		
		// show error
		purchasingDialog.SetLocKeys("Error", "IAPDialog_PurchaseFailed", "OK");
		// Leaves the waiting state so the OK button can be pressed.
		purchasingDialog.SwitchToReady();
		
		StatManager.Instance.TrackCount("dialog", "view", "iap_failure", string.Empty, e.Transaction.ErrorMessage, purchasingIAPCard.IapData.itemCode, 1);
		purchasingIAPCard = null;
	}
	
	/// <summary>
	/// Closes the waiting popup if there is one and logs the cancel under the same failure stat,
	/// with "Cancelled" as the message.
	/// </summary>
	private void HandleOnPurchaseCancelled(object sender, Wellezo.Payments.IAP.TransactionEventArgs e)
	{
		// similar to failure, just close the popup
		if(purchasingDialog != null)
		{
			purchasingDialog.Close();
		}
		
		StatManager.Instance.TrackCount("dialog", "view", "iap_failure", string.Empty, "Cancelled", purchasingIAPCard.IapData.itemCode, 1);
		purchasingIAPCard = null;
	}
	
	/// <summary>
	/// With no tracked popup, the rewards are granted and the store closes at once. Otherwise the
	/// popup shows success and its OK button closes the store, while the rewards are granted from
	/// the popup's close delegate, so they appear as the popup closes rather than when the event
	/// arrives.
	/// </summary>
	private void HandleOnPurchaseCompleted(object sender, Wellezo.Payments.IAP.TransactionEventArgs e)
	{
		// Legacy user already at max dollars and buys something, no dialog to show the purchasing dialog
		if(purchasingDialog == null)
		{
			GrantAdjustments(e.Transaction.PurchasableItem);
			CloseDialog (false, false);
		}
		else
		{
			// everything worked fine, and the closable dialog is showing, so must be for the current dialog
			purchasingDialog.SetLocKeys("IAPDialog_Title", "IAPDialog_PurchaseSuccessful", "OK");
			purchasingDialog.SwitchToReady();
			
			// don't close dialog if fail
			purchasingDialog.SetButtonCallbacks( delegate { CloseDialog(false, false); } );
			
			// grant purchase when it closes
			SVDialog dialog = purchasingDialog.GetComponent<SVDialog>();
			dialog.CloseDelegate = () =>
			{
				// give the user the inventory based on their purchase.
				GrantAdjustments(e.Transaction.PurchasableItem);
			};
		}
		// Logged on both paths, after which the tracked card is cleared.
		StatManager.Instance.TrackCount("dialog", "view", "iap_success", string.Empty, string.Empty, purchasingIAPCard.IapData.itemCode, 1);
		purchasingIAPCard = null;
		
	}
	
	// give player the rewards they should get for buying this IAP
	private void GrantAdjustments(Wellezo.Payments.IAP.PurchasableItem purchasableItem)
	{
		// Each adjustment maps an item id to a long amount, which is cast to int; every pair
		// spawns one doober for that item and amount.
		foreach(KeyValuePair<string, long> pair in purchasableItem.Adjustments)
		{
			string itemID = pair.Key.ToString();
			int amount = (int)pair.Value;
			// show doobers flying away
			InventoryHelper.SpawnDoober(new ProtoItemAmount(itemID, amount), "s", null);
		}
	}

	// status bar messages
	private void ShowStatusBar()
	{
		// Scales the bar from its hidden zero size up to full size with the configured ease and
		// time.
		ZTween.ScaleTo(_statusBarRoot.gameObject, Vector3.one, _statusBarEaseTime, _statusBarEase);
	}
	
	private void HideStatusBar()
	{
		// Reverse of ShowStatusBar, scaling the bar back to zero.
		ZTween.ScaleTo(_statusBarRoot.gameObject, Vector3.zero, _statusBarEaseTime, _statusBarEase);
	}
	
	/// <summary>
	/// The stored callback is invoked from DialogDestroyed.
	/// </summary>
	private void SetResetToPreviousUICallback(HCRemoveCancelHandler resetCallback)
	{
		_resetCallback = resetCallback;
	}
	
	/// <summary>
	/// Checks the slot protos cash_slot_0 through cash_slot_4 in order. A slot is kept only when
	/// its proto exists and its item code is in the store table, so the list holds zero to five
	/// entries with no gaps. Returns an empty list when the table is not loaded.
	/// </summary>
	private List<IAP> GetIAPsToShow()
	{
		List<IAP> purchasable = new List<IAP>();
		
		Dictionary<string, Wellezo.Payments.IAP.PurchasableItem> purchasableItems = InAppPurchase.PurchasableItemsById;
		if(purchasableItems == null)
		{
			return purchasable;  // not loaded yet
		}
		
		// for each IAP slot, look up and get the advertised price for each item
		// to be shown to the user
		for(int iapSlotIndex = 0; iapSlotIndex < 5; iapSlotIndex++)
		{
			string slot = string.Format ("cash_slot_{0}", iapSlotIndex);

			ProtoInAppPurchase item = SVProtoDatabase.GetDataByTypeAndId<ProtoInAppPurchase>(slot);
			if (item == null) 
			{
				continue;
			}
			Wellezo.Payments.IAP.PurchasableItem purchasableItem = null;
			if (!purchasableItems.TryGetValue (item.itemCode, out purchasableItem))
			{
				continue;
			}
				
			IAP iap = new IAP(item, purchasableItem);
			purchasable.Add(iap);
		}
		
		return purchasable; 
	}
	
	/// <summary>
	/// Pairs a slot's proto data with the store item matched by its item code; both are set once in
	/// the constructor.
	/// </summary>
	public class IAP
	{
		public IAP(ProtoInAppPurchase protoData, Wellezo.Payments.IAP.PurchasableItem purchasbleItem)
		{
			ProtoData = protoData;
			PurchasbleItem = purchasbleItem;
		}
		
		public ProtoInAppPurchase ProtoData { get; private set; }
		public Wellezo.Payments.IAP.PurchasableItem PurchasbleItem { get; private set; }
	}
}
