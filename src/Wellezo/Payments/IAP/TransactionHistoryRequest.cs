namespace Wellezo.Payments.IAP
{
    /// <summary>
    /// Which page of the purchase history to fetch; the first page of 50 unless set.
    /// </summary>
    public class TransactionHistoryRequest
    {
        public TransactionHistoryRequest()
        {
            Page = 1;
            PerPage = 50;
        }

        public int Page { get; set; }

        public int PerPage { get; set; }
    }
}
