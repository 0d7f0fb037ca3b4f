using System;

namespace Wellezo.Payments.IAP
{
    /// <summary>
    /// One past purchase as the payments service lists it.
    /// </summary>
    public class TransactionHistory
    {
        public string TransactionId { get; set; }

        /// <summary>
        /// The platform the purchase was made on, as the service reports it ("android", ...).
        /// </summary>
        public string os { get; set; }

        public string ProductId { get; set; }

        public DateTime TransactionDate { get; set; }
    }
}
