/*
 * Reports a transaction history request through two factories over a private constructor. A
 * success passes on the given collection with a null ErrorMessage, and a failure carries the
 * status and message.
 */
using System;
using System.Collections.ObjectModel;

namespace Wellezo.Payments.IAP
{
    /// <summary>
    /// Result of a transaction history request: the past transactions on Success, otherwise the
    /// failure status and message (and no history).
    /// </summary>
    public class GetTransactionHistoryEventArgs : EventArgs
    {
        private GetTransactionHistoryEventArgs(InAppPurchaseStatus status, string errorMessage, ReadOnlyCollection<TransactionHistory> transactionsHistory)
        {
            Status = status;
            ErrorMessage = errorMessage;
            TransactionsHistory = transactionsHistory;
        }

        public InAppPurchaseStatus Status { get; private set; }

        public string ErrorMessage { get; private set; }

        public ReadOnlyCollection<TransactionHistory> TransactionsHistory { get; private set; }

        public static GetTransactionHistoryEventArgs CreateSuccess(ReadOnlyCollection<TransactionHistory> transactionsHistory)
        {
            return new GetTransactionHistoryEventArgs(InAppPurchaseStatus.Success, null, transactionsHistory);
        }

        public static GetTransactionHistoryEventArgs CreateFailure(InAppPurchaseStatus status, string errorMessage)
        {
            // Unlike GetProductsEventArgs, whose failure leaves its items null, a failure here
            // holds an empty read-only collection. TransactionsHistory can then be enumerated
            // without a null check after a failure; a success still passes on whatever collection
            // it was given.
            return new GetTransactionHistoryEventArgs(status, errorMessage, new ReadOnlyCollection<TransactionHistory>(new TransactionHistory[0]));
        }
    }
}
