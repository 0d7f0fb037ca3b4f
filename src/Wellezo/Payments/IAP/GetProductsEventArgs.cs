/*
 * Carries the outcome of loading purchasable items. The constructor is private, so instances come
 * only from the two factories, which keep Status and payload consistent: a Success always has a
 * null ErrorMessage, and a failure always has null PurchasableItems.
 */
using System;
using System.Collections.ObjectModel;

namespace Wellezo.Payments.IAP
{
    /// <summary>
    /// Result of loading the purchasable items: the items on Success, otherwise the failure status
    /// and message.
    /// </summary>
    public class GetProductsEventArgs : EventArgs
    {
        private GetProductsEventArgs(InAppPurchaseStatus status, string errorMessage, ReadOnlyCollection<PurchasableItem> purchasableItems)
        {
            Status = status;
            ErrorMessage = errorMessage;
            PurchasableItems = purchasableItems;
        }

        public InAppPurchaseStatus Status { get; private set; }

        public string ErrorMessage { get; private set; }

        public ReadOnlyCollection<PurchasableItem> PurchasableItems { get; private set; }

        public static GetProductsEventArgs CreateSuccess(ReadOnlyCollection<PurchasableItem> purchasableItems)
        {
            return new GetProductsEventArgs(InAppPurchaseStatus.Success, null, purchasableItems);
        }

        public static GetProductsEventArgs CreateFailure(InAppPurchaseStatus status, string errorMessage)
        {
            // PurchasableItems is null here rather than an empty collection, so readers must check
            // Status before using it.
            return new GetProductsEventArgs(status, errorMessage, null);
        }
    }
}
