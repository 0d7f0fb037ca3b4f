using System.Collections;
using System.Collections.Generic;

using Wellezo.Core.UnityUtil;

namespace Wellezo.Payments.IAP
{
    /// <summary>
    /// Where the game's catalogue of packs comes from.
    /// </summary>
    public interface ICatalogService
    {
        /// <summary>
        /// Fills productsRef with the catalogue, or leaves it unset (or null) when it could not be
        /// fetched.
        /// </summary>
        IEnumerator GetProducts(Ref<List<CatalogProduct>> productsRef);
    }
}
