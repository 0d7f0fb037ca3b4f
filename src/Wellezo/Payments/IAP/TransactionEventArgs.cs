using System;

namespace Wellezo.Payments.IAP
{
    /// <summary>
    /// Carries the transaction a purchase event is about.
    /// </summary>
    public class TransactionEventArgs : EventArgs
    {
        public TransactionEventArgs(Transaction transaction)
        {
            Transaction = transaction;
        }

        public Transaction Transaction { get; private set; }
    }
}
