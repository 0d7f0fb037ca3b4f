/*
 * Connects the store abstraction to a native Android billing object over JNI. Requests go out as
 * method calls with JSON string arguments, and results come back as JSON strings passed to the
 * public On...Callback methods. Initialize and GetProducts are coroutines that pause on a
 * WaitForNotify until the matching callback stores its result in a field and calls Notify, so each
 * callback must come after its request has started. Purchase records the item being bought;
 * OnPurchaseCallback turns the reply into a Transaction, links it to a pending PurchaseRequest by
 * product id, clears that record and saves the transaction. FinishPurchase consumes a purchase by
 * its token.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Wellezo.Core.ZLogger;
using Wellezo.Core.UnityUtil;
using Wellezo.Core.CustomCoroutines;

using UnityEngine;

namespace Wellezo.Payments.IAP.Impl
{
    public class GooglePlayStore : IStore
    {
        /// <summary>
        /// One logger is shared by every instance of this store.
        /// </summary>
        static readonly Logger logger = new Logger(typeof(GooglePlayStore));
        
        /// <summary>
        /// Activity result codes read from the RESULT_CODE field. These match Android's
        /// Activity.RESULT_OK (-1) and RESULT_CANCELED (0).
        /// </summary>
        private const int ResultOk = -1;
        private const int ResultCancelled = 0;

        /// <summary>
        /// Billing response codes read from the RESPONSE_CODE field of the native purchase reply.
        /// </summary>
        private const int BillingResponseResultOk = 0;
        private const int BillingResponseResultUserCanceled = 1;
        private const int BillingResponseResultServiceUnavailable = 2;
        private const int BillingResponseResultBillingUnavailable = 3;
        private const int BillingResponseResultItemUnavailable = 4;
        private const int BillingResponseResultDeveloperError = 5;
        private const int BillingResponseResultError = 6;
        private const int BillingResponseResultItemAlreadyOwned = 7;
        private const int BillingResponseResultItemNotOwned = 8;

        /// <summary>
        /// Values of purchaseState in the purchase data. Any value other than
        /// PurchaseStatePurchased makes the transaction fail.
        /// </summary>
        private const int PurchaseStatePurchased = 0;
        private const int PurchaseStateCanceled = 1;
        private const int PurchaseStateRefunded = 2;

        /// <summary>
        /// Error codes read from errorCode when the native reply has a false status.
        /// OnPurchaseCallback maps them to fallback error messages.
        /// </summary>
        private const int UnexpectedException = 10000;
        private const int RemoteException = 10001;
        private const int JsonException = 10002;
        private const int BillingNotSupported = 10003;
        private const int InvalidSignature = 10004;

        #region instance-level members
        private InAppPurchase inAppPurchase;
        private TransactionQueue transactionQueue;

        /// <summary>
        /// Raw JSON written by OnGetProductsCallback and parsed by GetProducts once its wait has
        /// been notified.
        /// </summary>
        private string productsResponse;
        /// <summary>
        /// A new instance is created by each GetProducts call, so a notify from an earlier request
        /// cannot release a newer one.
        /// </summary>
        private WaitForNotify productsWaitForNotify;
        private readonly Coroutines coroutines;
        private readonly TransactionFactory transactionFactory;
        private readonly PurchaseRequests purchaseRequests;
        #endregion//instance-level members

        private AndroidJavaObject billingService;

        /// <summary>
        /// Converts price_amount_micros to a currency amount. For example, "4990000" / 1000000
        /// gives 4.99.
        /// </summary>
        private const decimal MicroUnits = 1000000M;

        /// <summary>
        /// Created once per store. OnInitializationCallback sets isInitSuccess and then notifies,
        /// so Initialize reads the flag only after it has been set.
        /// </summary>
        private WaitForNotify initWaitForNotify = new WaitForNotify();
        private bool isInitSuccess;

        public GooglePlayStore(InAppPurchase inAppPurchase, InAppPurchaseSettings settings, TransactionQueue transactionQueue, Coroutines coroutines, TransactionFactory transactionFactory, PurchaseRequests purchaseRequests)
        {
            this.inAppPurchase = inAppPurchase;
            this.transactionQueue = transactionQueue;
            this.coroutines = coroutines;
            this.transactionFactory = transactionFactory;
            this.purchaseRequests = purchaseRequests;
            // Creates the native service and passes it the callback object name and the Google
            // public key.
            this.billingService = new AndroidJavaObject("com.wellezo.payments.GooglePlayBillingService", settings.CallbackGameObjectName, settings.GooglePublicKey);
        }

        /// <summary>
        /// Returns false at once if bindService fails, with no waiting. Otherwise it waits until
        /// OnInitializationCallback reports the status.
        /// </summary>
        public IEnumerator Initialize(Ref<bool> refSuccess)
        {
            // The calling thread must be attached to the JVM before it makes JNI calls on
            // billingService.
            AndroidJNI.AttachCurrentThread();
            bool isBindSucceeded = billingService.Call<bool>("bindService");
            if (isBindSucceeded)
            {
                yield return initWaitForNotify;
                refSuccess.Value = isInitSuccess;
            }
            else
            {
                refSuccess.Value = false;
            }
        }

        /// <summary>
        /// If the response is not a JSON object, Notify is never called and Initialize keeps
        /// waiting.
        /// </summary>
        public void OnInitializationCallback(string response)
        {
            Dictionary<string, object> jsonResponse = Json.Deserialize(response) as Dictionary<string, object>;
            if (jsonResponse != null)
            {
                isInitSuccess = jsonResponse.GetBool("status");
                initWaitForNotify.Notify();
            }
        }

        /// <summary>
        /// Asks the native side for purchases that already exist, and always returns true.
        /// </summary>
        public bool PostInitialize()
        {
            AndroidJNI.AttachCurrentThread();
            // get past purchases if there is any
            billingService.Call("getPurchases", null);

            return true;
        }

        public void Destroy()
        {
            AndroidJNI.AttachCurrentThread();
            billingService.Call("unbindService");
        }

        /// <summary>
        /// Sends the ids as a JSON array and waits for OnGetProductsCallback. It then parses each
        /// product and splits them into valid and invalid lists. Every exit sets responseRef:
        /// either a failure message or the two lists.
        /// </summary>
        public IEnumerator GetProducts(List<string> productIds, Ref<GetProductsResponse> responseRef)
        {
            // A null or empty list fails at once, without any native call.
            if (productIds == null || productIds.Count == 0)
            {
                responseRef.Value = GetProductsResponse.CreateFailureResponse("GetProducts product ids cannot be null or empty");
                yield break;
            }

            // Clears the previous reply so a stale response from an earlier call cannot be parsed
            // as this one.
            productsResponse = null;
            productsWaitForNotify = new WaitForNotify();

            AndroidJNI.AttachCurrentThread();
            billingService.Call("getItemSkus", Json.Serialize(productIds));
            yield return productsWaitForNotify;

            if (productsResponse == null)
            {
                responseRef.Value = GetProductsResponse.CreateFailureResponse("Store Products response is empty from google play");
                yield break;
            }

            Dictionary<string, object> response = Json.Deserialize(productsResponse) as Dictionary<string, object>;
            // A missing or false status means the whole request failed, and the raw JSON is kept
            // in the message.
            if (response == null || response.GetBool("status") == false)
            {
                responseRef.Value = GetProductsResponse.CreateFailureResponse("invalid response from google play. ProductsResponse=" + productsResponse);
                yield break;
            }

            List<object> products = response.GetListOrDefault("products");
            if (products == null)
            {
                responseRef.Value = GetProductsResponse.CreateFailureResponse("invalid product response from google play (bad product list). ProductsResponse=" + productsResponse);
                yield break;
            }

            List<StoreProduct> validProducts = new List<StoreProduct>();
            List<StoreProduct> invalidProducts = new List<StoreProduct>();

            foreach (object product in products)
            {
                Dictionary<string, object> productDict = product as Dictionary<string, object>;

                // An entry that is not a JSON object is logged and skipped, so it appears in
                // neither list.
                if (productDict == null)
                {
                    logger.Error("object cannot be cast to Dictionary<string,object>. Object={0}", product);
                    continue;
                }

                StoreProduct productInfo = new StoreProduct();
                productInfo.ProductId = productDict.GetString("productId");
                productInfo.Name = productDict.GetString("title");
                productInfo.Description = productDict.GetString("description");

                productInfo.Currency = productDict.GetString("price_currency_code");
                productInfo.DisplayPrice = productDict.GetString("price");

                // A missing micros value defaults to "0", which gives a price of 0.
                string priceAmountMicros = productDict.GetString("price_amount_micros", "0");
                decimal productPrice = Convert.ToDecimal(priceAmountMicros) / MicroUnits;
                productInfo.PriceAmount = productPrice;

                if (productInfo.IsValid())
                {
                    validProducts.Add(productInfo);
                }
                else
                {
                    logger.Error("StoreProducts is not valid. ProductId={0}", productInfo.ProductId);
                    invalidProducts.Add(productInfo);
                }
            }

            // Invalid products are returned next to the valid ones rather than dropped.
            responseRef.Value = GetProductsResponse.CreateResponse(validProducts, invalidProducts);
        }

        /// <summary>
        /// A null response is logged but still stored, so GetProducts ends with its "response is
        /// empty" failure. A second notify for the same request is also logged but still passed on.
        /// </summary>
        public void OnGetProductsCallback(string response)
        {
            if (response == null)
            {
                logger.Error("OnGetProductsCallback response is null");
            }

            productsResponse = response;

            if (productsWaitForNotify.IsDone())
            {
                logger.Error("productsWaitForNotify is already done");
            }

            productsWaitForNotify.Notify();
        }

        /// <summary>
        /// Set by Purchase and cleared by OnPurchaseCallback. Only one outstanding purchase is
        /// tracked, so a second Purchase before the callback overwrites it.
        /// </summary>
        private PurchasableItem lastPurchasableItem = null;

        public void Purchase(PurchaseRequest purchaseRequest)
        {
            AndroidJNI.AttachCurrentThread();
            // The developer payload is always sent as an empty string.
            string developerPayload = string.Empty;
            this.lastPurchasableItem = purchaseRequest.PurchasableItem;

            Dictionary<string, object> productJSONDict = new Dictionary<string, object>();
            productJSONDict.Add("product_id", purchaseRequest.PurchasableItem.ProductId);
            productJSONDict.Add("developer_payload", developerPayload);
            billingService.Call("purchase", Json.Serialize(productJSONDict));
        }

        /// <summary>
        /// Builds one Transaction from the native reply. A true status is dispatched on
        /// RESULT_CODE; anything else is treated as a native error. In every case it then attaches
        /// the pending request, clears lastPurchasableItem and saves.
        /// </summary>
        public void OnPurchaseCallback(string response)
        {
            Dictionary<string, object> responseDict = Json.Deserialize(response) as Dictionary<string, object>;

            Transaction transaction = transactionFactory.CreateTransaction();

            if (responseDict != null && responseDict.GetBool("status"))
            {
                // A missing RESULT_CODE is treated as a cancellation.
                int activityResultCode = responseDict.GetInt("RESULT_CODE", ResultCancelled);

                switch (activityResultCode)
                {
                    case ResultOk:
                        OnPurchaseResultOK(responseDict, transaction);
                        break;
                    case ResultCancelled:
                        // A missing RESPONSE_CODE counts as a user cancel. For Error or
                        // ItemAlreadyOwned, owned purchases are fetched again. The transaction is
                        // still recorded as Cancelled, with a Success status.
                        int responseCode = responseDict.GetInt("RESPONSE_CODE", BillingResponseResultUserCanceled);
                        if (responseCode == BillingResponseResultError || responseCode == BillingResponseResultItemAlreadyOwned)
                        {
                            // fetch all purchased items on the device and restore
                            AndroidJNI.AttachCurrentThread();
                            billingService.Call("getPurchases", null);
                        }
                        transaction.State = Transaction.TransactionState.Cancelled;
                        transaction.PurchasableItem = lastPurchasableItem;
                        transaction.Status = InAppPurchaseStatus.Success;
                        break;
                    // Any other activity result becomes a failed transaction that carries the
                    // code.
                    default:
                        transaction.State = Transaction.TransactionState.Failed;
                        transaction.PurchasableItem = lastPurchasableItem;
                        transaction.Status = InAppPurchaseStatus.PurchaseError;
                        transaction.ErrorMessage = "Purchase failed due to invalid result code. ResultCode=" + activityResultCode;
                        break;
                }
            }
            else
            {
                // A missing errorCode defaults to 0, which matches no case and keeps the "unknown
                // error" text.
                int errorCode = responseDict.GetInt("errorCode", 0);

                transaction.State = Transaction.TransactionState.Failed;
                transaction.PurchasableItem = lastPurchasableItem;
                transaction.Status = InAppPurchaseStatus.PurchaseError;

                string nativeErrorMessage = "unknown error";
                switch (errorCode)
                {
                    case UnexpectedException:
                        nativeErrorMessage = "Unexpected Exception occurred in the native plugin. Please check stacktrace";
                        break;
                    case RemoteException:
                        nativeErrorMessage = "Remote Exception occurred in the native plugin due to connection error";
                        break;
                    case JsonException:
                        nativeErrorMessage = "Json parse exception occurred in the native plugin";
                        break;
                    case BillingNotSupported:
                        nativeErrorMessage = "Billing is not supported for this device";
                        break;
                    case InvalidSignature:
                        nativeErrorMessage = "Receipt signature validation failed. Please make sure the GooglePlayKey is valid";
                        break;
                }

                // The native errorMessage is used when present; otherwise the mapped text is used.
                // For example, code 10003 with no errorMessage gives "Billing is not supported for
                // this device ResponseCode=10003".
                transaction.ErrorMessage = responseDict.GetString("errorMessage", nativeErrorMessage) + " ResponseCode=" + errorCode;
                transaction.RecoveryMessage = "Check billing response code description in google IAP documentation";
            }

            PurchaseRequest purchaseRequest = null;
            // lastPurchasableItem takes priority over the catalog item set by OnPurchaseResultOK
            // when choosing the product id used to find the pending request.
            if (lastPurchasableItem != null || transaction.PurchasableItem != null)
            {
                string productId = lastPurchasableItem == null ? transaction.PurchasableItem.ProductId : lastPurchasableItem.ProductId;
                purchaseRequest = purchaseRequests.Find(purchaseReq => purchaseReq.PurchasableItem.ProductId == productId);
            }
            
            // When no pending request matches, the transaction is saved without a RequestId or
            // Metadata.
            if (purchaseRequest != null)
            {
                transaction.RequestId = purchaseRequest.RequestId;
                transaction.Metadata = purchaseRequest.Metadata;
            }

            // Cleared whatever the outcome, so the next callback cannot reuse this item.
            lastPurchasableItem = null;

            // If saving throws, a warning event is raised and the transaction is queued instead.
            coroutines.Begin(transaction.Save())
                .TryCatch<Exception>(e =>
                {
                    inAppPurchase.OnPurchaseWarningEvent(transaction);
                    transactionQueue.Enqueue(transaction);
                });
        }

        /// <summary>
        /// Handles RESULT_CODE OK. It parses INAPP_PURCHASE_DATA, requires purchaseState 0, maps
        /// productId to a catalog item, and then decides the final state from RESPONSE_CODE.
        /// </summary>
        private void OnPurchaseResultOK(Dictionary<string, object> responseDict, Transaction transaction)
        {
            // Status starts as Success. The user-cancel branch below keeps it, so that case ends
            // as Cancelled with Success.
            transaction.Status = InAppPurchaseStatus.Success;

            // A missing RESPONSE_CODE is treated as OK.
            int responseCode = responseDict.GetInt("RESPONSE_CODE", BillingResponseResultOk);
            string inAppPurchaseData = responseDict.GetString("INAPP_PURCHASE_DATA", null);
            string signature = responseDict.GetString("INAPP_DATA_SIGNATURE", null);

            Dictionary<string, object> dataDictionary = Json.Deserialize(inAppPurchaseData) as Dictionary<string, object>;

            if (dataDictionary == null)
            {
                transaction.State = Transaction.TransactionState.Failed;
                transaction.Status = InAppPurchaseStatus.PurchaseError;
                transaction.ErrorMessage = "InAppPurchaseData is null";
                return;
            }

            string orderId = dataDictionary.GetString("orderId", null);
            string packageName = dataDictionary.GetString("packageName", null);
            string productId = dataDictionary.GetString("productId", null);
            long purchaseTime = dataDictionary.GetLong("purchaseTime");
            // A missing purchaseState defaults to Canceled, so the purchase fails below.
            int purchaseState = dataDictionary.GetInt("purchaseState", PurchaseStateCanceled);

            string purchaseToken = dataDictionary.GetString("purchaseToken", null);
            string developerPayload = dataDictionary.GetString("developerPayload", null);

            if (purchaseState != PurchaseStatePurchased)
            {
                transaction.State = Transaction.TransactionState.Failed;
                transaction.Status = InAppPurchaseStatus.PurchaseError;
                transaction.ErrorMessage = "PurchaseState must be zero. Possible values are 0 (purchased), 1 (canceled), or 2 (refunded). PurchaseState=" + purchaseState;
                return;
            }

            PurchasableItem purchasableItem;
            if (inAppPurchase.PurchasableItemsByProductId.TryGetValue(productId, out purchasableItem))
            {
                // this is how we map the result from store with the actual product we care in our system.
                transaction.PurchasableItem = purchasableItem;

                if (responseCode == BillingResponseResultOk)
                {
                    transaction.Status = InAppPurchaseStatus.Success;
                    transaction.State = Transaction.TransactionState.Completed;
                    transaction.TransactionId = orderId;

                    // An empty orderId gets a generated id with a "Google_Promo_" prefix, so every
                    // completed transaction has an id.
                    if (string.IsNullOrEmpty(transaction.TransactionId))
                    {
                        transaction.TransactionId = "Google_Promo_" + Guid.NewGuid();
                    }

                    // The raw purchase JSON is kept unchanged as the receipt.
                    transaction.ReceiptData = inAppPurchaseData; // this is basically the original IAP reciept data - which we need to validate this purchase on our backend

                    // IAP Google plugin specific fields
                    GooglePlayTransaction googleplayTransaction = (GooglePlayTransaction)transaction;
                    // These fields exist only on GooglePlayTransaction. The cast just above throws
                    // InvalidCastException if the factory created another Transaction type.
                    googleplayTransaction.Signature = signature;
                    googleplayTransaction.PackageName = packageName;
                    googleplayTransaction.PurchaseState = purchaseState;
                    googleplayTransaction.DeveloperPayload = developerPayload;
                    googleplayTransaction.PurchaseToken = purchaseToken; // IAP docs call this the "ProductConsumptionToken"

                    // purchaseTime is in milliseconds since the Unix epoch. For example, 0 gives
                    // midnight on 1970-01-01 UTC, which is shifted to device local time before
                    // formatting.
                    DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    time = time.AddMilliseconds(purchaseTime).ToLocalTime();

                    transaction.Date = time.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
                }
                else if (responseCode == BillingResponseResultUserCanceled)
                {
                    transaction.State = Transaction.TransactionState.Cancelled;
                }
                else
                {
                    // Any RESPONSE_CODE other than OK or user-canceled fails the transaction, and
                    // the code is kept in the message.
                    transaction.State = Transaction.TransactionState.Failed;
                    transaction.Status = InAppPurchaseStatus.PurchaseError;
                    transaction.ErrorMessage = "Invalid Billing response code. ResponseCode=" + responseCode;
                }
            }
            else
            {
                // A product id not in the catalog fails with a PurchasableItemNotFound status
                // rather than PurchaseError.
                logger.Error("unable to find PurchasableItem by productId={0}", productId);

                transaction.State = Transaction.TransactionState.Failed;
                transaction.Status = InAppPurchaseStatus.PurchasableItemNotFound;
                transaction.ErrorMessage = "PurhasableItem not found for productId=" + productId;
                transaction.RecoveryMessage = "Verify this productId exists in catalog and goole play store. It is possible the item was removed after the purchase is made";
            }
        }

        /// <summary>
        /// Consumes the purchase identified by its token, so a valid token must have been stored by
        /// OnPurchaseResultOK. The cast requires a GooglePlayTransaction.
        /// </summary>
        public void FinishPurchase(Transaction transaction)
        {
            GooglePlayTransaction googlePlayTransaction = (GooglePlayTransaction)transaction;
            Dictionary<string, object> productJSONDict = new Dictionary<string, object>();
            productJSONDict.Add("token", googlePlayTransaction.PurchaseToken);
            billingService.Call("consume", Json.Serialize(productJSONDict));
        }

        /// <summary>
        /// Asks the native side for owned purchases again.
        /// </summary>
        public void RestorePurchases()
        {
            billingService.Call("getPurchases", null);
        }

        public void OnRestorePurchaseCallback(string response)
        {
        }

        public void OnResume()
        {
        }
    }
}
