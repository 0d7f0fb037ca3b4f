using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using Wellezo.Core.Net;
using Wellezo.Core.UnityUtil;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Payments.IAP.Impl
{
    /// <summary>
    /// The maker's payments service, reached through the shared service client: it screens a
    /// purchase before it starts, checks and records the receipt of a completed one (crediting each
    /// store order once), logs failed ones and lists the player's past purchases.
    /// </summary>
    public class InAppPurchaseService
    {
        private readonly IServiceClient serviceClient;
        private readonly InAppPurchaseSettings settings;

        public InAppPurchaseService(IServiceClient serviceClient, InAppPurchaseSettings settings)
        {
            this.serviceClient = serviceClient;
            this.settings = settings;
        }

        private string Uri(string path)
        {
            return "payments/" + settings.ApiVersion + "/" + settings.GameCode + "/" + path;
        }

        /// <summary>
        /// Asks whether the item may be bought; the answer's "success" is false when it may not. The
        /// ref holds null when the service gave no answer.
        /// </summary>
        public IEnumerator Screen(PurchasableItem item, Ref<Dictionary<string, object>> resultRef)
        {
            Dictionary<string, object> requestParams = new Dictionary<string, object>();
            requestParams["item_id"] = item.Id;
            requestParams["product_id"] = item.ProductId;
            requestParams["currency"] = item.Currency;
            requestParams["price"] = item.PriceAmount.ToString(CultureInfo.InvariantCulture);
            yield return serviceClient.Request(Uri("screen"), WebMethod.POST, requestParams, resultRef);
        }

        /// <summary>
        /// Sends a completed purchase's receipt. The answer's "success" says whether the receipt was
        /// accepted, "duplicate" that the order was credited before, "error" why it was refused; the
        /// ref holds null when the service could not be reached.
        /// </summary>
        public IEnumerator Save(Transaction transaction, Ref<Dictionary<string, object>> resultRef)
        {
            Dictionary<string, object> requestParams = TransactionParams(transaction);
            requestParams["receipt"] = transaction.ReceiptData;
            requestParams["client_key"] = settings.ClientSharedKey;
            GooglePlayTransaction googlePlayTransaction = transaction as GooglePlayTransaction;
            if (googlePlayTransaction != null)
            {
                requestParams["signature"] = googlePlayTransaction.Signature;
                requestParams["package_name"] = googlePlayTransaction.PackageName;
            }
            yield return serviceClient.Request(Uri("transactions"), WebMethod.POST, requestParams, resultRef);
        }

        /// <summary>
        /// Logs a purchase that did not go through.
        /// </summary>
        public IEnumerator Failed(Transaction transaction)
        {
            Dictionary<string, object> requestParams = TransactionParams(transaction);
            requestParams["state"] = transaction.State.ToString();
            requestParams["status"] = transaction.Status.ToString();
            requestParams["error"] = transaction.ErrorMessage;
            Ref<Dictionary<string, object>> resultRef = new Ref<Dictionary<string, object>>();
            yield return serviceClient.Request(Uri("transactions/failed"), WebMethod.POST, requestParams, resultRef);
        }

        /// <summary>
        /// One page of the player's past purchases, under "transaction_history".
        /// </summary>
        public IEnumerator GetTransactionHistory(int page, int perPage, Ref<Dictionary<string, object>> resultRef)
        {
            Dictionary<string, object> requestParams = new Dictionary<string, object>();
            requestParams["page"] = page;
            requestParams["per_page"] = perPage;
            yield return serviceClient.Request(Uri("transactions"), WebMethod.GET, requestParams, resultRef);
        }

        private Dictionary<string, object> TransactionParams(Transaction transaction)
        {
            Dictionary<string, object> requestParams = new Dictionary<string, object>();
            requestParams["transaction_id"] = transaction.TransactionId;
            requestParams["request_id"] = transaction.RequestId;
            requestParams["os"] = Device.IsAmazon() ? "amazon" : "android";
            if (transaction.PurchasableItem != null)
            {
                requestParams["item_id"] = transaction.PurchasableItem.Id;
                requestParams["product_id"] = transaction.PurchasableItem.ProductId;
            }
            requestParams["occurred_at"] = transaction.Date;
            return requestParams;
        }
    }
}
