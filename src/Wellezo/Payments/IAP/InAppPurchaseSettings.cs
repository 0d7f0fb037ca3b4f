namespace Wellezo.Payments.IAP
{
    /// <summary>
    /// How the in-app purchase package is set up by the game.
    /// </summary>
    public class InAppPurchaseSettings
    {
        public InAppPurchaseSettings()
        {
            CallbackGameObjectName = "InAppPurchase";
            ApiVersion = "v1";
            TransactionRetryInitialDelay = 15;
            CatalogTimeout = 10;
        }

        /// <summary>
        /// The name of the object the native store plugin sends its replies to.
        /// </summary>
        public string CallbackGameObjectName { get; set; }

        /// <summary>
        /// Shared key that the payments service knows this client by when it checks receipts.
        /// </summary>
        public string ClientSharedKey { get; set; }

        /// <summary>
        /// The game's code on the payments service; must match the one used to sign in.
        /// </summary>
        public string GameCode { get; set; }

        /// <summary>
        /// The Google Play licence key the billing plugin checks receipt signatures with.
        /// </summary>
        public string GooglePublicKey { get; set; }

        /// <summary>
        /// Seconds before a transaction that could not be saved is tried again; each further try
        /// waits twice as long.
        /// </summary>
        public int TransactionRetryInitialDelay { get; set; }

        /// <summary>
        /// Seconds to wait for the catalogue before giving up.
        /// </summary>
        public int CatalogTimeout { get; set; }

        public string ApiVersion { get; set; }

        public string GameVersion { get; set; }
    }
}
