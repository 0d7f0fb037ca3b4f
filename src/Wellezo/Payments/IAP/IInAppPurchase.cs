using System;
using System.Collections;
using System.Collections.Generic;

namespace Wellezo.Payments.IAP
{
    /// <summary>
    /// The game's view of in-app purchases: start it, list what can be bought, buy, finish
    /// (consume) what was granted, and hear how each purchase ends.
    /// </summary>
    public interface IInAppPurchase
    {
        event EventHandler<OnReadyEventArgs> OnReady;

        event EventHandler<TransactionEventArgs> OnPurchaseWarning;

        event EventHandler<TransactionEventArgs> OnPurchaseCompleted;

        event EventHandler<TransactionEventArgs> OnPurchaseFailed;

        event EventHandler<TransactionEventArgs> OnPurchaseCancelled;

        event EventHandler<GetTransactionHistoryEventArgs> OnGetTransactionHistory;

        /// <summary>
        /// Catalogue id to item, for the items of the last product load; null before the first.
        /// </summary>
        Dictionary<string, PurchasableItem> PurchasableItemsById { get; }

        /// <summary>
        /// Store product id to item, for the same items.
        /// </summary>
        Dictionary<string, PurchasableItem> PurchasableItemsByProductId { get; }

        bool IsInitialized { get; }

        IEnumerator Initialize();

        void Destroy();

        IEnumerator OnResume();

        IEnumerator Purchase(PurchasableItem purchasableItem);

        IEnumerator GetTransactionHistory(TransactionHistoryRequest transactionHistoryRequest);

        void FinishTransaction(Transaction transaction);
    }
}
