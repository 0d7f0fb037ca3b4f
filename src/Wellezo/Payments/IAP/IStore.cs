using System.Collections;
using System.Collections.Generic;

using Wellezo.Core.UnityUtil;

namespace Wellezo.Payments.IAP
{
    /// <summary>
    /// A device store (Google Play, Amazon). Requests go out through the store's native plugin; the
    /// plugin's replies come back through the On...Callback methods, as JSON text.
    /// </summary>
    public interface IStore
    {
        IEnumerator Initialize(Ref<bool> refSuccess);

        bool PostInitialize();

        void Destroy();

        IEnumerator GetProducts(List<string> productIds, Ref<GetProductsResponse> responseRef);

        void Purchase(PurchaseRequest purchaseRequest);

        void FinishPurchase(Transaction transaction);

        void RestorePurchases();

        void OnResume();

        void OnInitializationCallback(string response);

        void OnGetProductsCallback(string response);

        void OnPurchaseCallback(string response);

        void OnRestorePurchaseCallback(string response);
    }
}
