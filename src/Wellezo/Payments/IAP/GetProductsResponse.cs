/*
 * Wraps a store's answer to a product lookup, and the two factories fix which fields are set for
 * each outcome. A failure always carries two new empty lists rather than null, so code that
 * iterates the lists needs no null check on that path. A success passes on whatever lists the
 * store built.
 */
using System.Collections.Generic;

namespace Wellezo.Payments.IAP
{
    /// <summary>
    /// What a store answered to a product request: the valid and invalid products on Success, or
    /// GetStoreProductFailure with the reason.
    /// </summary>
    public class GetProductsResponse
    {
        private GetProductsResponse(InAppPurchaseStatus status, string errorMessage, List<StoreProduct> storeProducts, List<StoreProduct> invalidStoreProducts)
        {
            Status = status;
            ErrorMessage = errorMessage;
            StoreProducts = storeProducts;
            InvalidStoreProducts = invalidStoreProducts;
        }

        public InAppPurchaseStatus Status { get; private set; }

        public string ErrorMessage { get; private set; }

        public List<StoreProduct> StoreProducts { get; private set; }

        public List<StoreProduct> InvalidStoreProducts { get; private set; }

        public static GetProductsResponse CreateResponse(List<StoreProduct> storeProducts, List<StoreProduct> invalidStoreProducts)
        {
            return new GetProductsResponse(InAppPurchaseStatus.Success, null, storeProducts, invalidStoreProducts);
        }

        public static GetProductsResponse CreateFailureResponse(string errorMessage)
        {
            // Status is always GetStoreProductFailure here, whatever caused the failure;
            // AmazonStore answers every lookup this way.
            return new GetProductsResponse(InAppPurchaseStatus.GetStoreProductFailure, errorMessage, new List<StoreProduct>(), new List<StoreProduct>());
        }
    }
}
