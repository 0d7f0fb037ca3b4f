using UnityEngine;

namespace Wellezo.Payments.IAP.Impl
{
    /// <summary>
    /// Sits on the object the native store plugin sends its replies to (settings'
    /// CallbackGameObjectName, "InAppPurchase") and hands each reply to the store. The plugin calls
    /// these methods by name, with the reply's JSON text.
    /// </summary>
    public class InAppPurchaseCallbackReceiver : MonoBehaviour
    {
        public IStore Store { get; set; }

        private void OnInitializationCallback(string response)
        {
            if (Store != null)
            {
                Store.OnInitializationCallback(response);
            }
        }

        private void OnGetProductsCallback(string response)
        {
            if (Store != null)
            {
                Store.OnGetProductsCallback(response);
            }
        }

        private void OnPurchaseCallback(string response)
        {
            if (Store != null)
            {
                Store.OnPurchaseCallback(response);
            }
        }

        private void OnRestorePurchaseCallback(string response)
        {
            if (Store != null)
            {
                Store.OnRestorePurchaseCallback(response);
            }
        }
    }
}
