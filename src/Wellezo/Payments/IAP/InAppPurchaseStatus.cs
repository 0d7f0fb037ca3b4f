namespace Wellezo.Payments.IAP
{
    /// <summary>
    /// Outcome of an in-app purchase call, carried by the event args and by each transaction.
    /// </summary>
    public enum InAppPurchaseStatus
    {
        Success,
        Failed,
        InitializationError,
        ProductsNotFound,
        GetStoreProductFailure,
        PurchaseError,
        PurchasableItemNotFound
    }
}
