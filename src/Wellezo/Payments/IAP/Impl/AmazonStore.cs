/*
 * Implements IStore as a store that never works: every step reports failure or does nothing, and
 * all store callbacks are ignored. Initialize and PostInitialize report false, and product lookups
 * answer with a failure response. Purchases become failed transactions that are saved like any
 * other, and a restore is reported as unsuccessful at once. Of the constructor's arguments, only
 * InAppPurchase, Coroutines and TransactionFactory are kept.
 */
using System.Collections;
using System.Collections.Generic;

using Wellezo.Core.UnityUtil;
using Wellezo.Core.CustomCoroutines;

namespace Wellezo.Payments.IAP.Impl
{
    /// <summary>
    /// The store on Amazon devices. This build carries no Amazon billing plugin, so the store
    /// reports itself unavailable: Initialize fails (InAppPurchase then reports
    /// InitializationError) and a purchase ends as failed.
    /// </summary>
    public class AmazonStore : IStore
    {
        private const string Unavailable = "Amazon in-app purchasing is not available in this build";

        private readonly InAppPurchase inAppPurchase;
        private readonly Coroutines coroutines;
        private readonly TransactionFactory transactionFactory;

        public AmazonStore(InAppPurchase inAppPurchase, InAppPurchaseSettings settings, TransactionQueue transactionQueue, Coroutines coroutines, TransactionFactory transactionFactory, PurchaseRequests purchaseRequests)
        {
            this.inAppPurchase = inAppPurchase;
            this.coroutines = coroutines;
            this.transactionFactory = transactionFactory;
        }

        public IEnumerator Initialize(Ref<bool> refSuccess)
        {
            // The result is written through the Ref and the coroutine ends on its first step,
            // without waiting a frame.
            refSuccess.Value = false;
            yield break;
        }

        public bool PostInitialize()
        {
            return false;
        }

        public void Destroy()
        {
        }

        public IEnumerator GetProducts(List<string> productIds, Ref<GetProductsResponse> responseRef)
        {
            responseRef.Value = GetProductsResponse.CreateFailureResponse(Unavailable);
            yield break;
        }

        public void Purchase(PurchaseRequest purchaseRequest)
        {
            // A purchase still produces a transaction, marked Failed with PurchaseError and the
            // unavailable message, so the failure travels the same save path as a real store
            // answer. The request id ties it to the caller's request. Saving runs as a coroutine,
            // so this method returns before the save ends.
            Transaction transaction = transactionFactory.CreateTransaction();
            transaction.RequestId = purchaseRequest.RequestId;
            transaction.PurchasableItem = purchaseRequest.PurchasableItem;
            transaction.State = Transaction.TransactionState.Failed;
            transaction.Status = InAppPurchaseStatus.PurchaseError;
            transaction.ErrorMessage = Unavailable;
            coroutines.Begin(transaction.Save());
        }

        public void FinishPurchase(Transaction transaction)
        {
        }

        public void RestorePurchases()
        {
            // false tells InAppPurchase the restore did not succeed; the event is raised
            // synchronously, before RestorePurchases returns.
            inAppPurchase.OnPurchaseRestoredEvent(false);
        }

        public void OnResume()
        {
        }

        public void OnInitializationCallback(string response)
        {
        }

        public void OnGetProductsCallback(string response)
        {
        }

        public void OnPurchaseCallback(string response)
        {
        }

        public void OnRestorePurchaseCallback(string response)
        {
        }
    }
}
