namespace Wellezo.Payments.IAP.Impl
{
    /// <summary>
    /// Transaction carrying the Google Play fields that GooglePlayStore fills in when a purchase
    /// completes.
    /// </summary>
    public class GooglePlayTransaction : Transaction
    {
        public GooglePlayTransaction(TransactionQueue transactionQueue, InAppPurchase inAppPurchase, InAppPurchaseService inAppPurchaseService, PurchaseRequests purchaseRequests)
                : base(transactionQueue, inAppPurchase, inAppPurchaseService, purchaseRequests)
        {
        }

        /// <summary>
        /// iap-google plugin specific field
        /// </summary>
        public string Signature
        {
            get;
            // Setters are internal so only code in this assembly, such as the store, fills these
            // fields.
            internal set;
        }

        /// <summary>
        /// iap-google plugin specific field
        /// </summary>
        public string PackageName
        {
            get;
            internal set;
        }

        /// <summary>
        /// iap-google plugin specific field
        /// </summary>
        public long PurchaseTime
        {
            get;
            internal set;
        }

        /// <summary>
        /// iap-google plugin specific field
        /// </summary>
        public int PurchaseState
        {
            get;
            internal set;
        }

        /// <summary>
        /// iap-google plugin specific field
        /// </summary>
        public string DeveloperPayload
        {
            get;
            internal set;
        }

        /// <summary>
        /// iap-google plugin specific field
        /// </summary>
        public string PurchaseToken
        {
            // FinishPurchase sends this token to the store to consume the purchase.
            get;
            internal set;
        }
    }
}
