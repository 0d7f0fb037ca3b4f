using System;

namespace Wellezo.Payments.IAP
{
    /// <summary>
    /// Whether restoring past purchases went through.
    /// </summary>
    public class PurchaseRestoredEventArgs : EventArgs
    {
        public PurchaseRestoredEventArgs(bool status)
        {
            Status = status;
        }

        public bool Status { get; private set; }
    }
}
