namespace Wellezo.Payments.IAP
{
    /// <summary>
    /// A product as the device's store lists it, with the price in the player's currency.
    /// </summary>
    public class StoreProduct
    {
        public string ProductId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// ISO 4217 code, e.g. "USD".
        /// </summary>
        public string Currency { get; set; }

        /// <summary>
        /// The price as the store formats it, e.g. "$1.99".
        /// </summary>
        public string DisplayPrice { get; set; }

        public decimal PriceAmount { get; set; }

        /// <summary>
        /// A product can be sold when it has an id, a price to show, a currency and a price above
        /// zero.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrEmpty(ProductId)
                && !string.IsNullOrEmpty(DisplayPrice)
                && !string.IsNullOrEmpty(Currency)
                && PriceAmount > 0M;
        }
    }
}
