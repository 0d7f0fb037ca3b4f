using System;
using System.Collections;
using System.Collections.Generic;

using Wellezo.Core.UnityUtil;
using Wellezo.Payments.IAP.Impl;

namespace Wellezo.Payments.IAP
{
    /// <summary>
    /// A store's answer to one purchase. The store fills it in; Save then settles it: a completed
    /// purchase is checked and recorded by the payments service before the game hears of it, a
    /// cancelled or failed one is reported as such. Either way the request it answers is dropped.
    /// </summary>
    public class Transaction
    {
        public enum TransactionState
        {
            Pending,
            Completed,
            Failed,
            Cancelled
        }

        private readonly InAppPurchase inAppPurchase;
        private readonly InAppPurchaseService inAppPurchaseService;
        private readonly PurchaseRequests purchaseRequests;

        public Transaction(TransactionQueue transactionQueue, InAppPurchase inAppPurchase, InAppPurchaseService inAppPurchaseService, PurchaseRequests purchaseRequests)
        {
            this.inAppPurchase = inAppPurchase;
            this.inAppPurchaseService = inAppPurchaseService;
            this.purchaseRequests = purchaseRequests;
            State = TransactionState.Pending;
            Status = InAppPurchaseStatus.Success;
        }

        /// <summary>
        /// The id of the purchase request this answers, when one was found.
        /// </summary>
        public string RequestId { get; set; }

        /// <summary>
        /// The store's order id.
        /// </summary>
        public string TransactionId { get; set; }

        public TransactionState State { get; set; }

        public InAppPurchaseStatus Status { get; set; }

        public PurchasableItem PurchasableItem { get; set; }

        public string ErrorMessage { get; set; }

        public string RecoveryMessage { get; set; }

        /// <summary>
        /// The store's receipt, which the payments service checks.
        /// </summary>
        public string ReceiptData { get; set; }

        /// <summary>
        /// When the purchase was made, as "yyyy-MM-dd'T'HH:mm:ss'Z'".
        /// </summary>
        public string Date { get; set; }

        /// <summary>
        /// The metadata of the request this answers.
        /// </summary>
        public Dictionary<string, object> Metadata { get; set; }

        /// <summary>
        /// Settles the transaction. A completed purchase is sent to the payments service first; when
        /// the service cannot be reached this throws, and the caller queues the transaction to be
        /// saved again later (TransactionQueue). A receipt the service rejects ends as a failed
        /// purchase, and one it has already credited is finished without being granted again.
        /// </summary>
        public IEnumerator Save()
        {
            switch (State)
            {
                case TransactionState.Completed:
                    Ref<Dictionary<string, object>> resultRef = new Ref<Dictionary<string, object>>();
                    yield return inAppPurchaseService.Save(this, resultRef);
                    Dictionary<string, object> result = resultRef.Value;
                    if (result == null)
                    {
                        throw new InvalidOperationException("The payments service did not answer for transaction " + TransactionId);
                    }

                    DropRequest();
                    if (result.GetBool("success"))
                    {
                        if (result.GetBool("duplicate"))
                        {
                            // Already credited by an earlier save: only the store is told it is done.
                            inAppPurchase.FinishTransaction(this);
                        }
                        else
                        {
                            inAppPurchase.OnPurchaseCompletedEvent(this);
                        }
                    }
                    else
                    {
                        State = TransactionState.Failed;
                        Status = InAppPurchaseStatus.PurchaseError;
                        ErrorMessage = "Receipt rejected by the payments service: " + result.GetString("error", "unknown reason");
                        inAppPurchase.OnPurchaseFailedEvent(this);
                    }
                    break;
                case TransactionState.Cancelled:
                    DropRequest();
                    inAppPurchase.OnPurchaseCancelledEvent(this);
                    break;
                default:
                    DropRequest();
                    inAppPurchase.OnPurchaseFailedEvent(this);
                    break;
            }
        }

        private void DropRequest()
        {
            PurchaseRequest request = null;
            if (RequestId != null)
            {
                request = purchaseRequests.Find(r => r.RequestId == RequestId);
            }
            if (request != null)
            {
                purchaseRequests.Delete(request);
                purchaseRequests.Save();
            }
        }
    }
}
