namespace Wellezo.Payments.IAP.Impl
{
    /// <summary>
    /// Makes the transactions of this device's store: Google Play transactions carry the
    /// Google-specific fields the Google Play store fills in and reads back.
    /// </summary>
    public class TransactionFactory
    {
        private readonly InAppPurchase inAppPurchase;
        private readonly TransactionQueue transactionQueue;
        private readonly InAppPurchaseService inAppPurchaseService;
        private readonly PurchaseRequests purchaseRequests;

        public TransactionFactory(InAppPurchase inAppPurchase, TransactionQueue transactionQueue, InAppPurchaseService inAppPurchaseService, PurchaseRequests purchaseRequests)
        {
            this.inAppPurchase = inAppPurchase;
            this.transactionQueue = transactionQueue;
            this.inAppPurchaseService = inAppPurchaseService;
            this.purchaseRequests = purchaseRequests;
        }

        public Transaction CreateTransaction()
        {
            if (Device.IsAmazon())
            {
                return new Transaction(transactionQueue, inAppPurchase, inAppPurchaseService, purchaseRequests);
            }
            return new GooglePlayTransaction(transactionQueue, inAppPurchase, inAppPurchaseService, purchaseRequests);
        }
    }
}
