using System.Collections.Generic;

namespace Wellezo.Payments.IAP
{
    /// <summary>
    /// A pack as the game's catalogue lists it: its own id, the store's product id, what buying it
    /// grants (Adjustments: item key to amount) and free-form metadata ("best_deal",
    /// "original_price", ...).
    /// </summary>
    public class CatalogProduct
    {
        public string Id { get; set; }

        public string ProductId { get; set; }

        public Dictionary<string, long> Adjustments { get; set; }

        public Dictionary<string, object> Metadata { get; set; }
    }
}
