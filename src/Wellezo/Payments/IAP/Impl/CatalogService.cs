/*
 * Fetches the game's pack catalogue from the payments service and turns each entry into a
 * CatalogProduct. GetProducts drives the service request itself so it can stop at a deadline,
 * rethrows any exception the request raised, and then parses the "products" list. productsRef is
 * set only when parsing runs to the end. On a timeout, an empty answer or a missing list it is
 * left as it was, so a caller starting with a null Ref sees null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;

using UnityEngine;

using Wellezo.Core.CustomCoroutines;
using Wellezo.Core.Net;
using Wellezo.Core.UnityUtil;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Payments.IAP.Impl
{
    /// <summary>
    /// The game's catalogue of packs, fetched from the payments service. A catalogue that does not
    /// arrive within CatalogTimeout seconds counts as not fetched.
    /// </summary>
    public class CatalogService : ICatalogService
    {
        private static readonly Wellezo.Core.ZLogger.Logger logger = new Wellezo.Core.ZLogger.Logger(typeof(CatalogService));

        private readonly IServiceClient serviceClient;
        private readonly InAppPurchaseSettings settings;

        public CatalogService(IServiceClient serviceClient, InAppPurchaseSettings settings)
        {
            this.serviceClient = serviceClient;
            this.settings = settings;
        }

        public IEnumerator GetProducts(Ref<List<CatalogProduct>> productsRef)
        {
            Ref<Dictionary<string, object>> resultRef = new Ref<Dictionary<string, object>>();
            // For example, ApiVersion "v1" and GameCode "g" give the path "payments/v1/g/catalog";
            // the request is a GET with an empty parameter map.
            IEnumerator request = serviceClient.Request("payments/" + settings.ApiVersion + "/" + settings.GameCode + "/catalog",
                                                        WebMethod.GET, new Dictionary<string, object>(), resultRef);

            // The request runs step by step here, so it can be given up at the deadline; an
            // exception it throws is passed on to the caller.
            float deadline = Time.time + settings.CatalogTimeout;
            ExceptionDispatchInfo failure = null;
            CoroutineEnumerator running = new CoroutineEnumerator(request).TryCatch(delegate(Exception e, CoroutineStack stack)
            {
                // Capturing rather than throwing lets the loop end normally; Throw below then
                // rethrows with the original stack trace.
                failure = ExceptionDispatchInfo.Capture(e);
            });
            while (running.MoveNext())
            {
                // The check runs only while another step is pending, so a request whose last step
                // finishes after the deadline is still accepted. Time.time follows Time.timeScale,
                // so a zero time scale also halts the deadline.
                if (Time.time > deadline)
                {
                    logger.Error("Catalog did not arrive within {0}s", settings.CatalogTimeout);
                    yield break;
                }
                yield return running.Current;
            }
            if (failure != null)
            {
                failure.Throw();
            }

            // A request that ended without an exception but with no result is treated as not
            // fetched, without logging.
            if (resultRef.Value == null)
            {
                yield break;
            }

            List<object> items = resultRef.Value.GetListOrDefault("products");
            if (items == null)
            {
                logger.Error("Catalog answer has no product list");
                yield break;
            }

            List<CatalogProduct> products = new List<CatalogProduct>();
            foreach (object item in items)
            {
                Dictionary<string, object> entry = item as Dictionary<string, object>;
                if (entry == null)
                {
                    continue;
                }

                CatalogProduct product = new CatalogProduct();
                product.Id = entry.GetString("id");
                product.ProductId = entry.GetString("product_id");
                product.Adjustments = new Dictionary<string, long>();
                // A missing or non-object "adjustments" leaves an empty map, so Adjustments is
                // never null on a returned product; Metadata, below, may be null.
                Dictionary<string, object> adjustments = entry.ContainsKey("adjustments") ? entry["adjustments"] as Dictionary<string, object> : null;
                if (adjustments != null)
                {
                    foreach (KeyValuePair<string, object> adjustment in adjustments)
                    {
                        product.Adjustments[adjustment.Key] = adjustments.GetLong(adjustment.Key);
                    }
                }
                product.Metadata = entry.ContainsKey("metadata") ? entry["metadata"] as Dictionary<string, object> : null;
                // Both ids must be non-empty. A skipped entry does not stop the others, and kept
                // products stay in catalogue order.
                if (string.IsNullOrEmpty(product.Id) || string.IsNullOrEmpty(product.ProductId))
                {
                    logger.Error("Catalog product without id or product_id skipped");
                    continue;
                }
                products.Add(product);
            }
            // An empty list is a valid result (a list with no usable entries), distinct from the
            // null left by the failures above.
            productsRef.Value = products;
        }
    }
}
