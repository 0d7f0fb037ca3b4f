namespace Wellezo.UserAcquisition.Unity
{
	/// <summary>
	/// The store order behind a tracked purchase, so the attribution backend can tell one from
	/// another.
	/// </summary>
	public class TransactionInfo
	{
		public TransactionInfo(string transactionId, string receipt, string signature)
		{
			TransactionId = transactionId;
			Receipt = receipt;
			Signature = signature;
		}

		public string TransactionId { get; private set; }

		public string Receipt { get; private set; }

		public string Signature { get; private set; }
	}
}
