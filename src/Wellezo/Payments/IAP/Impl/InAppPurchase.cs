/*
 * Runs in-app purchases by joining a server catalog, a native store (Amazon or Google Play, picked
 * once at construction) and a purchase service, and reports every outcome through events and
 * tracking counts. Initialize must run first, with a user session set. It initializes the store,
 * builds the purchasable item tables by matching catalog products against store products, then
 * loads saved purchase requests, post-initializes the store and starts the transaction queue.
 * Until IsInitialized is true, GetProducts, Purchase, RestorePurchases, FinishTransaction and
 * OnResume decline to work. The protected internal On...Event methods raise each event, catch and
 * log any subscriber exception, and count the outcome.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Collections.ObjectModel;

using Wellezo.Core.UnityUtil;
using Wellezo.Core.CustomCoroutines;

using Wellezo.Dravalin.Services.Common;
using Wellezo.Dravalin.Services.Support;
using Wellezo.Dravalin.Services.Track;

namespace Wellezo.Payments.IAP.Impl
{
    public class InAppPurchase : IInAppPurchase
    {
        /// <summary>
        /// Used to parse the occurred_at field of transaction history. The quoted 'T' and 'Z' are
        /// matched as literal characters, so no time zone conversion is applied, and with
        /// DateTimeStyles.None the parsed value's Kind is left unspecified.
        /// </summary>
        public const string ISO8601_DATE_FORMAT = "yyyy-MM-dd'T'HH:mm:ss'Z'";

        /// <summary>
        /// One logger shared by every instance of the class.
        /// </summary>
        private static readonly Wellezo.Core.ZLogger.Logger logger = new Wellezo.Core.ZLogger.Logger(typeof(InAppPurchase));

        //
        // Events
        //

        public event EventHandler<OnReadyEventArgs> OnReady;

        /// <summary>
        /// Every event below is raised through its matching On...Event method, which catches and
        /// logs subscriber exceptions so a faulty handler cannot break the purchase flow.
        /// </summary>
        public event EventHandler<TransactionEventArgs> OnPurchaseWarning;

        public event EventHandler<TransactionEventArgs> OnPurchaseCompleted;

        public event EventHandler<TransactionEventArgs> OnPurchaseFailed;

        public event EventHandler<TransactionEventArgs> OnPurchaseCancelled;

        public event EventHandler<PurchaseRestoredEventArgs> OnPurchaseRestored;

        public event EventHandler<TransactionEventArgs> OnPurchasePendingApproval;

        /// <summary>
        /// Raised only by the public GetProducts, including through OnResume. The product fetch
        /// inside Initialize reports through OnReady instead.
        /// </summary>
        public event EventHandler<GetProductsEventArgs> OnGetProducts;

        /// <summary>
        /// GetTransactionHistory does nothing at all while this event has no subscriber.
        /// </summary>
        public event EventHandler<GetTransactionHistoryEventArgs> OnGetTransactionHistory;

        //
        // Properties
        //

        public ReadOnlyCollection<PurchasableItem> PurchasableItems { get; private set; }

        /// <summary>
        /// Keyed by PurchasableItem.Id. Purchase validates items against this table. It stays null
        /// until the first successful product fetch and is replaced as a whole on each later
        /// success.
        /// </summary>
        public Dictionary<string, PurchasableItem> PurchasableItemsById { get; private set; }

        /// <summary>
        /// Keyed by store ProductId and rebuilt together with PurchasableItemsById. Because it is
        /// filled with Add, every catalog ProductId must be unique.
        /// </summary>
        public Dictionary<string, PurchasableItem> PurchasableItemsByProductId { get; private set; }

        /// <summary>
        /// Set to true only after the first product fetch inside Initialize succeeds. Nothing in
        /// this class sets it back to false, including Destroy.
        /// </summary>
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Fixed for the object's lifetime. It is given this instance so that the store can raise
        /// the purchase events.
        /// </summary>
        internal IStore Store { get; private set; }

        /// <summary>
        /// Catalog product ids that the store did not return in the last successful fetch.
        /// </summary>
        public ReadOnlyCollection<string> InvalidProductIds { get; private set; }

        //
        // Variables
        //

        private readonly Coroutines coroutines;
        private readonly ITrackAsyncService trackService;

        private readonly InAppPurchaseService inAppPurchaseService;
        private readonly ICatalogService catalogService;
        private readonly IServiceClient serviceClient;

        private readonly TransactionFactory transactionFactory;
        private readonly PurchaseRequests purchaseRequests;
        private readonly InAppPurchaseSettings settings;

        private readonly TransactionQueue transactionQueue;

        /// <summary>
        /// Guard against overlapping fetches. A second fetch that starts while one is in flight
        /// fails at once instead of waiting for the first.
        /// </summary>
        private bool gettingProducts;

        public InAppPurchase(ICatalogService catalogService,
                             InAppPurchaseService inAppPurchaseService,
                             IServiceClient serviceClient,
                             Coroutines coroutines,
                             ITrackAsyncService trackService,
                             InAppPurchaseSettings settings)
        {
            this.catalogService = catalogService;
            this.serviceClient = serviceClient;

            this.inAppPurchaseService = inAppPurchaseService;
            this.coroutines = coroutines;
            this.trackService = trackService;
            this.settings = settings;
            gettingProducts = false;

            // Build order matters: the queue comes first, then the requests, then the factory,
            // which needs both. The store receives all of them.
            transactionQueue = new TransactionQueue(coroutines, settings);
            purchaseRequests = new PurchaseRequests(this);
            transactionFactory = new TransactionFactory(this, transactionQueue, inAppPurchaseService, purchaseRequests);

            // Any device that is not Amazon gets the Google Play store.
            if (Device.IsAmazon())
            {
                Store = new AmazonStore(this, settings, transactionQueue, coroutines, transactionFactory, purchaseRequests);
            }
            else
            {
                Store = new GooglePlayStore(this, settings, transactionQueue, coroutines, transactionFactory, purchaseRequests);
            }
        }

        public IEnumerator Initialize()
        {
            // Without a session, the method only logs. OnReady is not raised, so listeners keep
            // waiting.
            if (serviceClient.Session == null)
            {
                logger.Error("Could not initialize InAppPurchase client with null user session. Please assign a session using serviceClient.SetSession");
                yield break;
            }

            // A repeat call after success raises OnReady again and counts another success, without
            // touching the store.
            if (IsInitialized)
            {
                OnReadyEvent(OnReadyEventArgs.CreateSuccess());
                trackService.LogCount("inAppPurchase", 1, new Taxonomy("initialize", "succeed", settings.ApiVersion, settings.GameVersion));
                yield break;
            }

            trackService.LogCount("inAppPurchase", 1, new Taxonomy("initialize", "started", settings.ApiVersion, settings.GameVersion));

            // Store.Initialize fills this holder. A value that is left false, or never set, counts
            // as a native initialization failure.
            Ref<bool> init = new Ref<bool>();
            yield return Store.Initialize(init);
            if (init == null || init.Value == false)
            {
                trackService.LogCount("inAppPurchase", 1, new Taxonomy("initialize", "failed", settings.ApiVersion, settings.GameVersion));
                OnReadyEvent(OnReadyEventArgs.CreateFailure(InAppPurchaseStatus.InitializationError, "Native initialization Error"));
                yield break;
            }

            // Uses the private overload because IsInitialized is still false here, so the public
            // GetProducts would refuse. This also keeps OnGetProducts from being raised during
            // initialization.
            Ref<GetProductsEventArgs> getProductsRefs = new Ref<GetProductsEventArgs>();
            yield return GetProducts(getProductsRefs);
            // If another fetch was already running, this holds the guard's Failed result, and
            // initialization fails.
            GetProductsEventArgs getProductArgs = getProductsRefs.Value;

            OnReadyEventArgs readyEventArgs;

            if (getProductArgs.Status == InAppPurchaseStatus.Success)
            {
                readyEventArgs = OnReadyEventArgs.CreateSuccess();
                trackService.LogCount("inAppPurchase", 1, new Taxonomy("initialize", "succeed", settings.ApiVersion, settings.GameVersion));
                // These steps run only once the product tables exist. Saved requests are loaded
                // first, then the store is post-initialized, then the object is marked ready, and
                // last the queue begins processing.
                purchaseRequests.Load();
                Store.PostInitialize();
                IsInitialized = true;
                transactionQueue.Start();
            }
            else
            {
                // IsInitialized stays false on this path, so Initialize can be called again to
                // retry.
                readyEventArgs = OnReadyEventArgs.CreateFailure(getProductArgs.Status, getProductArgs.ErrorMessage,
                                                                "Check Catalog and Store to make sure products are setup properly.");
                trackService.LogCount("inAppPurchase", 1, new Taxonomy("initialize", "failed", settings.ApiVersion, settings.GameVersion, "products_not_found"));
            }
            // Each call that gets past the session check ends in exactly one OnReady event.
            OnReadyEvent(readyEventArgs);
        }

        /// <summary>
        /// Stops the queue before the store is torn down. IsInitialized and the product tables are
        /// left as they are.
        /// </summary>
        public void Destroy()
        {
            transactionQueue.Stop();
            Store.Destroy();
        }

        /// <summary>
        /// Refreshes products through the public GetProducts, so OnGetProducts subscribers are told
        /// of the new list before the store resumes.
        /// </summary>
        public IEnumerator OnResume()
        {
            if (IsInitialized == false)
            {
                logger.Error("OnResume - InAppPurchase not initialized");
                yield break;
            }

            yield return GetProducts();
            Store.OnResume();
        }

        /// <summary>
        /// Every call ends in exactly one OnGetProducts event, whether it succeeds or fails.
        /// </summary>
        public IEnumerator GetProducts()
        {
            if (IsInitialized == false)
            {
                trackService.LogCount("inAppPurchase", 1, new Taxonomy("get_products", "not_initialized"));
                GetProductsEventArgs getProductsEvent = GetProductsEventArgs.CreateFailure(InAppPurchaseStatus.Failed, "InAppPurchase is not initialized");
                OnGetProductsEvent(getProductsEvent);
                yield break;
            }

            Ref<GetProductsEventArgs> getProductArgsRef = new Ref<GetProductsEventArgs>();
            yield return GetProducts(getProductArgsRef);
            OnGetProductsEvent(getProductArgsRef.Value);
        }

        /// <summary>
        /// Returns its result through the holder instead of an event. The public product tables are
        /// replaced only on success, so any failure leaves the previous tables in place.
        /// </summary>
        private IEnumerator GetProducts(Ref<GetProductsEventArgs> getProductsArgsRef)
        {
            if (gettingProducts)
            {
                // The flag is left untouched, so the fetch that is already running still owns it
                // and clears it when it finishes.
                getProductsArgsRef.Value = GetProductsEventArgs.CreateFailure(InAppPurchaseStatus.Failed, "Can only service a single GetProducts request at a time");
            }
            else
            {
                gettingProducts = true;

                trackService.LogCount("inAppPurchase", 1, new Taxonomy("get_products", "started"));

                Ref<List<CatalogProduct>> catalogProductRef = new Ref<List<CatalogProduct>>();
                // An exception from the catalog service is logged and counted here, not rethrown.
                // The holder then stays unset, and the code below treats that as an empty catalog.
                CoroutineEnumerator catalogProductCoroutine
                    = catalogService.GetProducts(catalogProductRef)
                                    .TryCatch(delegate(Exception e, CoroutineStack stack)
                {
                    trackService.LogCount("inAppPurchase", 1,
                                          new Taxonomy("get_products", "failed", "catalog_products_exception", e.Message));

                    logger.Error("Error occured fetching catalog products. Message={0}\n\n{1}", e.Message, stack);
                });
                yield return catalogProductCoroutine;

                List<CatalogProduct> catalogProducts = catalogProductRef.Value;

                // A null or empty catalog fails with ProductsNotFound, without asking the store.
                if (catalogProducts == null || catalogProducts.Count == 0)
                {
                    trackService.LogCount("inAppPurchase", 1,
                                          new Taxonomy("get_products", "failed", "catalog_products_not_found"));

                    getProductsArgsRef.Value = GetProductsEventArgs.CreateFailure(InAppPurchaseStatus.ProductsNotFound, "Catalog Product is empty");
                    gettingProducts = false;
                }
                else
                {
                    // The store is asked only for the products the catalog lists.
                    List<string> productIds = catalogProducts.ConvertAll(ProductToId);

                    Ref<GetProductsResponse> getProductsResponseRef = new Ref<GetProductsResponse>();
                    // As with the catalog, a store exception is logged and counted. It leaves the
                    // response null, which becomes a GetStoreProductFailure below.
                    CoroutineEnumerator getStoreProductsCoroutine
                        = Store.GetProducts(productIds, getProductsResponseRef)
                               .TryCatch(delegate(Exception e, CoroutineStack stack)
                    {
                        trackService.LogCount("inAppPurchase", 1,
                                              new Taxonomy("get_products", "failed", "store_products_exception", e.Message));

                        logger.Error("Error ocurred fetching store products. Message={0}\n\n{1}", e.Message, stack);
                    });
                    yield return getStoreProductsCoroutine;

                    GetProductsResponse getProductsResponse = getProductsResponseRef.Value;

                    // A null response and a non-success status both fail, but only a real response
                    // passes on its own status and error message.
                    if (getProductsResponse == null || getProductsResponse.Status != InAppPurchaseStatus.Success)
                    {
                        trackService.LogCount("inAppPurchase", 1,
                                              new Taxonomy("get_products", "failed", "store_products_exception"));
                        if (getProductsResponse == null)
                        {
                            getProductsArgsRef.Value = GetProductsEventArgs.CreateFailure(InAppPurchaseStatus.GetStoreProductFailure, "getProductsResponse is null");
                        }
                        else
                        {
                            getProductsArgsRef.Value = GetProductsEventArgs.CreateFailure(getProductsResponse.Status, getProductsResponse.ErrorMessage);
                        }
                        gettingProducts = false;
                    }
                    else
                    {
                        List<PurchasableItem> purchasableItems = new List<PurchasableItem>();
                        Dictionary<string, PurchasableItem> purchasableItemsById = new Dictionary<string, PurchasableItem>();
                        Dictionary<string, PurchasableItem> purchasableItemsByProductId = new Dictionary<string, PurchasableItem>();
                        List<string> invalidProductIds = new List<string>();

                        // Indexes store products by ProductId, so that each catalog entry can be
                        // matched with one lookup. A store list that repeats a ProductId makes Add
                        // throw.
                        Dictionary<string, StoreProduct> storeProductsById = new Dictionary<string, StoreProduct>();
                        foreach(StoreProduct item in getProductsResponse.StoreProducts)
                        {
                            storeProductsById.Add(item.ProductId, item);
                        }

                        // Walks the catalog so that PurchasableItems keeps catalog order. For
                        // example, a catalog of a, b and c with a store reply of a and c gives the
                        // items a and c, and the InvalidProductIds list b.
                        foreach (CatalogProduct catalogProduct in catalogProducts)
                        {
                            StoreProduct storeProduct;
                            if (storeProductsById.TryGetValue(catalogProduct.ProductId, out storeProduct))
                            {
                                PurchasableItem purchasable = new PurchasableItem(catalogProduct, storeProduct);
                                purchasableItems.Add(purchasable);
                                purchasableItemsById.Add(purchasable.Id, purchasable);
                                purchasableItemsByProductId.Add(purchasable.ProductId, purchasable);
                            }
                            else
                            {
                                logger.Error("InAppPurchase Product not found for id={0}", catalogProduct.ProductId);
                                invalidProductIds.Add(catalogProduct.ProductId);
                            }
                        }

                        // All four results are published together, and only after they are fully
                        // built, so readers never see a half-filled table.
                        this.PurchasableItems = purchasableItems.AsReadOnly();
                        this.InvalidProductIds = invalidProductIds.AsReadOnly();
                        this.PurchasableItemsById = purchasableItemsById;
                        this.PurchasableItemsByProductId = purchasableItemsByProductId;

                        getProductsArgsRef.Value = GetProductsEventArgs.CreateSuccess(this.PurchasableItems);
                        // The tags carry the count of invalid products first, then the count of
                        // valid ones.
                        trackService.LogCount("inAppPurchase", 1, new Taxonomy("get_products", "succeed", invalidProductIds.Count.ToString(),
                                                                               purchasableItems.Count.ToString()));

                        gettingProducts = false;
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the item in a fresh request and hands it to the overload below.
        /// </summary>
        public IEnumerator Purchase(PurchasableItem purchasableItem)
        {
            PurchaseRequest request = PurchaseRequest.CreateRequest(purchasableItem);
            yield return Purchase(request);
        }

        /// <summary>
        /// StartTime is stamped before any check, including on the failure paths.
        /// </summary>
        public IEnumerator Purchase(PurchaseRequest purchaseRequest)
        {
            purchaseRequest.StartTime = DateTime.UtcNow;
            PurchasableItem purchasableItem = purchaseRequest.PurchasableItem;

            // Before initialization, the purchase fails at once with a synthetic failed
            // transaction, and the store is never called.
            if (IsInitialized == false)
            {
                trackService.LogCount("inAppPurchase", 1, new Taxonomy("purchase", "not_ready"));
                Transaction transaction = transactionFactory.CreateTransaction();
                transaction.RequestId = purchaseRequest.RequestId;
                transaction.State = Transaction.TransactionState.Failed;
                transaction.PurchasableItem = purchasableItem;
                transaction.ErrorMessage = "InAppPurchase is not ready";
                OnPurchaseFailedEvent(transaction);
                yield break;
            }

            PurchasableItem item;
            // Looks up by Id, not ProductId. The item from the table is used for screening and
            // tracking, while failure transactions carry the item the caller passed in.
            if (PurchasableItemsById.TryGetValue(purchasableItem.Id, out item))
            {
                trackService.LogCount("inAppPurchase", 1, new Taxonomy("purchase", "initiated", item.ProductId));

                Ref<Dictionary<string, object>> riskResponse = new Ref<Dictionary<string, object>>();
                // The risk screen runs before any store call or saved request.
                yield return inAppPurchaseService.Screen(item, riskResponse);

                // Only an explicit false "success" in the screen reply rejects the purchase. A
                // null reply, or a reply without that key (true is the fallback), lets the
                // purchase go ahead.
                if (riskResponse != null && riskResponse.Value != null &&
                        !CollectionsUtil.GetBool(riskResponse.Value, "success", true))
                {
                    trackService.LogCount("inAppPurchase", 1, new Taxonomy("purchase", "risk_rejected", item.ProductId));
                    logger.Error("Risk rejected transactions");
                    Transaction transaction = transactionFactory.CreateTransaction();
                    transaction.RequestId = purchaseRequest.RequestId;
                    transaction.State = Transaction.TransactionState.Failed;
                    transaction.PurchasableItem = purchasableItem;
                    transaction.ErrorMessage = "Risk rejected transactions";
                    OnPurchaseFailedEvent(transaction);
                    yield break;
                }

                //Try looking for old request based on PurchasableItem(ProductId)
                var oldRequest = purchaseRequests.Find(request => request.PurchasableItem.ProductId == purchaseRequest.PurchasableItem.ProductId);
                // A saved request for the same ProductId that has not timed out is resumed in
                // place of the new one. The new request is then neither saved nor sent.
                if (oldRequest != null)
                {
                    if (oldRequest.HasTimeout())
                    {
                        // A request that has timed out is discarded, and the new request takes its
                        // place.
                        purchaseRequests.Delete(oldRequest);
                    }
                    else
                    {
                        Store.Purchase(oldRequest);
                        yield break;
                    }
                }

                //Save current request
                purchaseRequests.Add(purchaseRequest);
                // Saved before the store is called, so that purchaseRequests.Load during a later
                // Initialize can find the pending request.
                purchaseRequests.Save();

                Store.Purchase(purchaseRequest);
            }
            else
            {
                // Reached when the item's Id is not in the latest product tables, for example
                // after a refresh has dropped the item.
                trackService.LogCount("inAppPurchase", 1, new Taxonomy("purchase", "item_not_found", purchasableItem.ProductId));
                Transaction txn = transactionFactory.CreateTransaction();
                txn.RequestId = purchaseRequest.RequestId;
                txn.State = Transaction.TransactionState.Failed;
                txn.PurchasableItem = purchasableItem;
                txn.ErrorMessage = "Item not found";
                OnPurchaseFailedEvent(txn);
            }
        }

        /// <summary>
        /// Requests one page of history from the purchase service and reports it through
        /// OnGetTransactionHistory. The method returns at once when that event has no subscriber.
        /// </summary>
        public IEnumerator GetTransactionHistory(TransactionHistoryRequest transactionHistoryRequest)
        {
            if (OnGetTransactionHistory != null)
            {
                Ref<Dictionary<string, object>> resultRef = new Ref<Dictionary<string, object>>();
                yield return inAppPurchaseService.GetTransactionHistory(transactionHistoryRequest.Page,
                                                                        transactionHistoryRequest.PerPage,
                                                                        resultRef);

                // A holder that was never set is treated the same as a null result.
                if (resultRef.IsSet == false || resultRef.Value == null)
                {
                    OnTransactionHistoryEvent(GetTransactionHistoryEventArgs.CreateFailure(InAppPurchaseStatus.Failed,
                                                                                           "Failed to retrieve transaction history"));
                    yield break;
                }

                List<TransactionHistory> transactionHistoryList = new List<TransactionHistory>();

                Dictionary<string, object> resultData = resultRef.Value;

                // A reply without a transaction_history list fails, even when the request itself
                // succeeded.
                List<object> _items = CollectionsUtil.GetListOrDefault(resultData, "transaction_history");
                if (_items == null)
                {
                    OnTransactionHistoryEvent(GetTransactionHistoryEventArgs.CreateFailure(InAppPurchaseStatus.Failed,
                                                                                           "Failed to retrieve transaction history"));
                    yield break;
                }

                foreach (object item in _items)
                {
                    // Entries that are not dictionaries are skipped without being reported.
                    Dictionary<string, object> _transactionHistoryMap = item as Dictionary<string, object>;
                    if (_transactionHistoryMap != null)
                    {
                        TransactionHistory transactionHistory = new TransactionHistory();
                        transactionHistory.TransactionId = CollectionsUtil.GetString(_transactionHistoryMap, "transaction_identifier");
                        transactionHistory.os = CollectionsUtil.GetString(_transactionHistoryMap, "os");
                        transactionHistory.ProductId = CollectionsUtil.GetString(_transactionHistoryMap, "product_id");

                        string transactionDate = CollectionsUtil.GetString(_transactionHistoryMap, "occurred_at");
                        CultureInfo cultureInfo = CultureInfo.InvariantCulture;
                        DateTime parsedTransactionDate;

                        // When occurred_at is missing or does not match the format,
                        // TransactionDate keeps its default value, and the entry is still added.
                        if (DateTime.TryParseExact(transactionDate,
                                                   ISO8601_DATE_FORMAT,
                                                   cultureInfo,
                                                   DateTimeStyles.None,
                                                   out parsedTransactionDate))
                        {
                            transactionHistory.TransactionDate = parsedTransactionDate;
                        }

                        transactionHistoryList.Add(transactionHistory);
                    }
                }

                // Entries keep the order the service returned them in.
                OnTransactionHistoryEvent(GetTransactionHistoryEventArgs.CreateSuccess(transactionHistoryList.AsReadOnly()));
            }
        }

        /// <summary>
        /// Before initialization, the request is dropped after a tracking count. No event is
        /// raised.
        /// </summary>
        public void RestorePurchases()
        {
            if (IsInitialized == false)
            {
                trackService.LogCount("inAppPurchase", 1, new Taxonomy("restorePurchases", "not_ready"));
                return;
            }

            trackService.LogCount("inAppPurchase", 1, new Taxonomy("restorePurchases", "initiated"));
            Store.RestorePurchases();
        }

        /// <summary>
        /// Hands a transaction to the store to be finished. Before initialization, the call is
        /// dropped after a tracking count.
        /// </summary>
        public void FinishTransaction(Transaction transaction)
        {
            if (IsInitialized == false)
            {
                trackService.LogCount("inAppPurchase", 1, new Taxonomy("restorePurchases", "not_ready"));
                return;
            }

            trackService.LogCount("inAppPurchase", 1, new Taxonomy("finishPurchase", "initiated"));
            Store.FinishPurchase(transaction);
        }

        /// <summary>
        /// Raises OnGetTransactionHistory with a subscriber exception logged rather than rethrown.
        /// Unlike the other raisers, it records no tracking count.
        /// </summary>
        protected internal void OnTransactionHistoryEvent(GetTransactionHistoryEventArgs eventArgs)
        {
            if (OnGetTransactionHistory != null)
            {
                try
                {
                    OnGetTransactionHistory(this, eventArgs);
                }
                catch (Exception e)
                {
                    logger.Error("Error occurred at OnTransactionHistory callback. ErrorMessage={0}", e);
                }
            }
        }

        //
        // On... eventArgs
        //

        protected internal void OnReadyEvent(OnReadyEventArgs onReadyEventArgs)
        {
            // The tracking count below runs whether or not anyone is subscribed.
            if (OnReady != null)
            {
                try
                {
                    OnReady(this, onReadyEventArgs);
                }
                catch (Exception e)
                {
                    logger.Error("Error occurred at onReady callback. ErrorMessage={0}", e.Message, e);
                }
            }
            trackService.LogCount("inAppPurchase", 1, new Taxonomy("initialize", "event", onReadyEventArgs.Status.ToString(),
                                                                   onReadyEventArgs.Status.ToString(), onReadyEventArgs.ErrorMessage));
        }

        /// <summary>
        /// Raises OnPurchaseWarning for a transaction and counts the warning, with no product id
        /// attached.
        /// </summary>
        protected internal void OnPurchaseWarningEvent(Transaction transaction)
        {
            if (OnPurchaseWarning != null)
            {
                TransactionEventArgs eventArgs = new TransactionEventArgs(transaction);
                try
                {
                    OnPurchaseWarning(this, eventArgs);
                }
                catch (Exception e)
                {
                    logger.Error("An error occurred at onPurchaseWarning callback. ErrorMessage={0}", e.Message, e);
                }
            }
            trackService.LogCount("inAppPurchase", 1, new Taxonomy("purchase", "warning"));
        }

        /// <summary>
        /// Raises OnPurchaseCompleted and then counts the completion, tagged with the transaction's
        /// product id.
        /// </summary>
        protected internal void OnPurchaseCompletedEvent(Transaction transaction)
        {
            if (OnPurchaseCompleted != null)
            {
                TransactionEventArgs eventArgs = new TransactionEventArgs(transaction);
                try
                {
                    OnPurchaseCompleted(this, eventArgs);
                }
                catch (Exception e)
                {
                    logger.Error("An error occurred at onPurchaseCompleted callback. ErrorMessage={0}", e.Message, e);
                }
            }
            trackService.LogCount("inAppPurchase", 1, new Taxonomy("purchase", "completed", transaction.PurchasableItem.ProductId));
        }

        /// <summary>
        /// Raises OnPurchaseFailed, reports the failure to the purchase service, and counts it.
        /// </summary>
        protected internal void OnPurchaseFailedEvent(Transaction transaction)
        {
            if (OnPurchaseFailed != null)
            {
                TransactionEventArgs eventArgs = new TransactionEventArgs(transaction);
                try
                {
                    OnPurchaseFailed(this, eventArgs);
                }
                catch (Exception e)
                {
                    logger.Error("An error occurred at onPurchaseFailed callback. ErrorMessage={0}", e.Message);
                }

                //log failed SystemTransaction
                coroutines.Begin(inAppPurchaseService.Failed(transaction))
                    .TryCatch(delegate(Exception e, CoroutineStack stack)
                    {
                        logger.Error("An error occurred at when logging failed transaction. ErrorMessage={0}\n\n{1}", e.Message, stack);
                    });
            }
            // The "(null)" placeholder lets the tracking call run when the transaction has no item
            // or product id.
            string productId = "(null)";
            if (transaction != null && transaction.PurchasableItem != null && transaction.PurchasableItem.ProductId != null)
            {
                productId = transaction.PurchasableItem.ProductId;
            }
            trackService.LogCount("inAppPurchase", 1, new Taxonomy("purchase", "failed",
                                                                   productId,
                                                                   transaction.Status.ToString(),
                                                                   transaction.ErrorMessage));
        }

        /// <summary>
        /// Raises OnPurchaseCancelled and counts the cancellation, using the same "(null)" fallback
        /// for a missing product id.
        /// </summary>
        protected internal void OnPurchaseCancelledEvent(Transaction transaction)
        {
            if (OnPurchaseCancelled != null)
            {
                TransactionEventArgs eventArgs = new TransactionEventArgs(transaction);
                try
                {
                    OnPurchaseCancelled(this, eventArgs);
                }
                catch (Exception e)
                {
                    logger.Error("An error occurred at onPurchaseCancelled callback. ErrorMessage={0}", e.Message, e);
                }
            }
            string productId = "(null)";
            if (transaction != null && transaction.PurchasableItem != null && transaction.PurchasableItem.ProductId != null)
            {
                productId = transaction.PurchasableItem.ProductId;
            }
            trackService.LogCount("inAppPurchase", 1, new Taxonomy("purchase", "cancelled", productId));
        }

        /// <summary>
        /// Carries only a success flag for the whole restore, not the individual transactions.
        /// </summary>
        protected internal void OnPurchaseRestoredEvent(bool status)
        {
            if (OnPurchaseRestored != null)
            {
                PurchaseRestoredEventArgs eventArgs = new PurchaseRestoredEventArgs(status);
                try
                {
                    OnPurchaseRestored(this, eventArgs);
                }
                catch (Exception e)
                {
                    logger.Error("An error occurred at onPurchaseRestore callback. ErrorMessage={0}", e.Message, e);
                }
            }
            trackService.LogCount("inAppPurchase", 1, new Taxonomy("purchase", "restored", status.ToString()));
        }

        /// <summary>
        /// Raises OnPurchasePendingApproval and counts it, tagged with the transaction's product
        /// id.
        /// </summary>
        protected internal void OnPurchasePendingApprovalEvent(Transaction transaction)
        {
            if (OnPurchasePendingApproval != null)
            {
                TransactionEventArgs eventArgs = new TransactionEventArgs(transaction);
                try
                {
                    OnPurchasePendingApproval(this, eventArgs);
                }
                catch (Exception e)
                {
                    logger.Error("Error occurred at onPurchasePendingApproval callback. ErrorMessage={0}", e.Message, e);
                }
            }
            trackService.LogCount("inAppPurchase", 1, new Taxonomy("purchase", "pending_approval", transaction.PurchasableItem.ProductId));
        }

        /// <summary>
        /// Unlike the other raisers, this one records no tracking count. GetProducts does its own
        /// counting.
        /// </summary>
        protected internal void OnGetProductsEvent(GetProductsEventArgs args)
        {
            if (OnGetProducts != null)
            {
                try
                {
                    OnGetProducts(this, args);
                }
                catch (Exception e)
                {
                    logger.Error("Error occurred at OnGetProducts callback. ErrorMessage={0}", e.Message, e);
                }
            }
        }

        /// <summary>
        /// Passed to List.ConvertAll to build the list of product ids sent to the store.
        /// </summary>
        private static string ProductToId(CatalogProduct product)
        {
            return product.ProductId;
        }
    }
}
