/*
 * Keeps purchase requests in an in-memory list and mirrors it to a JSON file under Unity's
 * persistent data path. Find, Add and Delete change only the list, and nothing is written until
 * Save is called, so a change survives a restart only if Save follows it. Load rebuilds the list
 * from the file, turning each saved product id back into a PurchasableItem through InAppPurchase,
 * so that lookup must be filled first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using UnityEngine;

using Wellezo.Core.UnityUtil;

namespace Wellezo.Payments.IAP.Impl
{
    /// <summary>
    /// The purchase requests still waiting for the store's answer. Save writes them to a file in the
    /// data folder and Load reads them back (at the next start), so an answer that arrives after a
    /// restart is still matched to its request.
    /// </summary>
    public class PurchaseRequests
    {
        private static readonly Wellezo.Core.ZLogger.Logger logger = new Wellezo.Core.ZLogger.Logger(typeof(PurchaseRequests));

        private const string FileName = "iap_purchase_requests.json";
        /// <summary>
        /// Times are written and read with this one pattern and the invariant culture, so a file
        /// reads back the same under any device locale. Save formats StartTime as it is, without
        /// converting it to UTC.
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd'T'HH:mm:ss'Z'";

        private readonly InAppPurchase inAppPurchase;
        private readonly List<PurchaseRequest> requests = new List<PurchaseRequest>();

        public PurchaseRequests(InAppPurchase inAppPurchase)
        {
            this.inAppPurchase = inAppPurchase;
        }

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, FileName); }
        }

        public PurchaseRequest Find(Predicate<PurchaseRequest> match)
        {
            return requests.Find(match);
        }

        public void Add(PurchaseRequest request)
        {
            requests.Add(request);
        }

        public void Delete(PurchaseRequest request)
        {
            requests.Remove(request);
        }

        public void Save()
        {
            List<object> list = new List<object>();
            foreach (PurchaseRequest request in requests)
            {
                Dictionary<string, object> entry = new Dictionary<string, object>();
                entry["request_id"] = request.RequestId;
                entry["product_id"] = request.PurchasableItem.ProductId;
                entry["start_time"] = request.StartTime.ToString(DateFormat, CultureInfo.InvariantCulture);
                entry["metadata"] = request.Metadata;
                list.Add(entry);
            }
            try
            {
                // Any exception while writing is logged and swallowed, so Save never throws and
                // its caller is not told the file was not written.
                File.WriteAllText(FilePath, Json.Serialize(list));
            }
            catch (Exception e)
            {
                logger.Error("Could not save purchase requests. ErrorMessage={0}", e.Message);
            }
        }

        /// <summary>
        /// Replaces the requests held with those saved. Run after the products are loaded: a
        /// request for a product no longer sold is dropped.
        /// </summary>
        public void Load()
        {
            // Clearing first means a missing or unreadable file leaves no requests at all, not the
            // earlier ones.
            requests.Clear();
            if (!File.Exists(FilePath))
            {
                return;
            }

            // Reading is not inside a try, so an I/O error reaches the caller. Only a parse result
            // that is not a list is logged and dropped.
            List<object> list = Json.Deserialize(File.ReadAllText(FilePath)) as List<object>;
            if (list == null)
            {
                logger.Error("Saved purchase requests are not readable; they are dropped");
                return;
            }

            foreach (object item in list)
            {
                Dictionary<string, object> entry = item as Dictionary<string, object>;
                if (entry == null)
                {
                    continue;
                }

                PurchasableItem purchasableItem;
                string productId = entry.GetString("product_id");
                // A null PurchasableItemsByProductId (products not loaded) drops every entry, as
                // does a missing id or a product no longer sold. Dropped entries are gone for good
                // once Save runs again.
                if (productId == null || inAppPurchase.PurchasableItemsByProductId == null
                    || !inAppPurchase.PurchasableItemsByProductId.TryGetValue(productId, out purchasableItem))
                {
                    continue;
                }

                PurchaseRequest request = new PurchaseRequest();
                request.RequestId = entry.GetString("request_id");
                request.PurchasableItem = purchasableItem;
                DateTime startTime;
                // The parse result is not checked, so a missing or malformed start_time gives
                // DateTime.MinValue. A parsed time comes back with Kind Utc because of
                // AssumeUniversal and AdjustToUniversal.
                DateTime.TryParseExact(entry.GetString("start_time"), DateFormat, CultureInfo.InvariantCulture,
                                       DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out startTime);
                request.StartTime = startTime;
                request.Metadata = entry.ContainsKey("metadata") ? entry["metadata"] as Dictionary<string, object> : null;
                requests.Add(request);
            }
        }
    }
}
