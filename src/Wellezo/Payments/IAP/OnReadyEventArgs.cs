/*
 * Built only through its two factories: a success leaves both messages null, and a failure sets
 * the status and error message, with RecoverMessage null unless one is passed.
 */
using System;

namespace Wellezo.Payments.IAP
{
    /// <summary>
    /// Result of InAppPurchase.Initialize: Success, or the failure status with what went wrong and
    /// what to check (RecoverMessage).
    /// </summary>
    public class OnReadyEventArgs : EventArgs
    {
        private OnReadyEventArgs(InAppPurchaseStatus status, string errorMessage, string recoverMessage)
        {
            Status = status;
            ErrorMessage = errorMessage;
            RecoverMessage = recoverMessage;
        }

        public InAppPurchaseStatus Status { get; private set; }

        public string ErrorMessage { get; private set; }

        public string RecoverMessage { get; private set; }

        public static OnReadyEventArgs CreateSuccess()
        {
            return new OnReadyEventArgs(InAppPurchaseStatus.Success, null, null);
        }

        public static OnReadyEventArgs CreateFailure(InAppPurchaseStatus status, string errorMessage, string recoverMessage = null)
        {
            return new OnReadyEventArgs(status, errorMessage, recoverMessage);
        }
    }
}
