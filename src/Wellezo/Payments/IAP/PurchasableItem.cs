using System.Collections.Generic;

namespace Wellezo.Payments.IAP
{
    /// <summary>
    /// A catalogue pack that the device's store sells: the catalogue's id, grants and metadata
    /// joined with the store's name and price.
    /// </summary>
    public class PurchasableItem
    {
        public PurchasableItem(CatalogProduct catalogProduct, StoreProduct storeProduct)
        {
            Id = catalogProduct.Id;
            ProductId = catalogProduct.ProductId;
            Adjustments = catalogProduct.Adjustments ?? new Dictionary<string, long>();
            Metadata = catalogProduct.Metadata;

            Name = storeProduct.Name;
            Description = storeProduct.Description;
            Currency = storeProduct.Currency;
            DisplayPrice = storeProduct.DisplayPrice;
            PriceAmount = storeProduct.PriceAmount;
        }

        /// <summary>
        /// The catalogue id (the game data's itemCode).
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// The store's product id.
        /// </summary>
        public string ProductId { get; private set; }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public string Currency { get; private set; }

        public string DisplayPrice { get; private set; }

        public decimal PriceAmount { get; private set; }

        /// <summary>
        /// What buying the pack grants: item key to amount.
        /// </summary>
        public Dictionary<string, long> Adjustments { get; private set; }

        public Dictionary<string, object> Metadata { get; private set; }
    }
}
