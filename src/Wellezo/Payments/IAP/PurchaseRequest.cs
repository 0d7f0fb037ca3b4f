using System;
using System.Collections.Generic;

namespace Wellezo.Payments.IAP
{
    /// <summary>
    /// One request to buy an item, kept (see PurchaseRequests) until the store's answer for it has
    /// been handled, so that an answer arriving later, even after a restart, is matched to it.
    /// </summary>
    public class PurchaseRequest
    {
        /// <summary>
        /// How long a request waits for the store's answer before a new request for the same product
        /// replaces it.
        /// </summary>
        public static readonly TimeSpan Timeout = TimeSpan.FromMinutes(10);

        public string RequestId { get; set; }

        public PurchasableItem PurchasableItem { get; set; }

        /// <summary>
        /// When the purchase was started (UTC).
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Caller's data, handed on to the transaction that answers this request.
        /// </summary>
        public Dictionary<string, object> Metadata { get; set; }

        public static PurchaseRequest CreateRequest(PurchasableItem purchasableItem)
        {
            PurchaseRequest request = new PurchaseRequest();
            request.RequestId = Guid.NewGuid().ToString();
            request.PurchasableItem = purchasableItem;
            request.StartTime = DateTime.UtcNow;
            request.Metadata = new Dictionary<string, object>();
            return request;
        }

        /// <summary>
        /// True once the request has waited longer than Timeout.
        /// </summary>
        public bool HasTimeout()
        {
            return DateTime.UtcNow - StartTime > Timeout;
        }
    }
}
