using UnityEngine;

using Wellezo.Core.CustomCoroutines;
using Wellezo.Core.Net;
using Wellezo.Dravalin.Services.Common;
using Wellezo.Dravalin.Services.Track;
using Wellezo.Payments.IAP.Impl;

namespace Wellezo.Payments.IAP
{
    /// <summary>
    /// Puts the in-app purchase package together over the shared packages: the catalogue and
    /// payments services on the shared service client, the purchase object on the shared coroutine
    /// runner and track service, and the object (settings' CallbackGameObjectName) that receives the
    /// native store plugin's replies.
    /// </summary>
    public class InAppPurchaseLocator : IInAppPurchaseLocator
    {
        private readonly InAppPurchase inAppPurchase;

        public InAppPurchaseLocator(INetLocator netLocator, IServicesCommonLocator servicesCommonLocator, ITrackLocator trackLocator,
                                    ICoroutinesLocator coroutinesLocator, ServicesSettings servicesSettings, InAppPurchaseSettings settings)
        {
            IServiceClient serviceClient = servicesCommonLocator.ServiceClient;
            CatalogService catalogService = new CatalogService(serviceClient, settings);
            InAppPurchaseService inAppPurchaseService = new InAppPurchaseService(serviceClient, settings);

            inAppPurchase = new InAppPurchase(catalogService, inAppPurchaseService, serviceClient,
                                              coroutinesLocator.Coroutines, trackLocator.Track, settings);

            GameObject callbackObject = GameObject.Find(settings.CallbackGameObjectName);
            if (callbackObject == null)
            {
                callbackObject = new GameObject(settings.CallbackGameObjectName);
                Object.DontDestroyOnLoad(callbackObject);
            }
            InAppPurchaseCallbackReceiver receiver = callbackObject.GetComponent<InAppPurchaseCallbackReceiver>();
            if (receiver == null)
            {
                receiver = callbackObject.AddComponent<InAppPurchaseCallbackReceiver>();
            }
            receiver.Store = inAppPurchase.Store;
        }

        public IInAppPurchase InAppPurchase
        {
            get { return inAppPurchase; }
        }
    }
}
