namespace Wellezo.Payments.IAP
{
    /// <summary>
    /// Gives the in-app purchase object to the game through Locator&lt;IInAppPurchaseLocator&gt;.
    /// </summary>
    public interface IInAppPurchaseLocator
    {
        IInAppPurchase InAppPurchase { get; }
    }
}
