/*
 * Holds the id, item code, platform and date of one purchase in a single shape, built either from
 * a live transaction or from a history entry. The live-transaction factory records the
 * transaction's runtime type name as the platform and parses its date string, while the history
 * factory copies the already typed fields.
 */
using System;
using System.Globalization;

using Wellezo.Core;
using Wellezo.Payments.IAP;

public class IAPTransaction
{
	public string TransactionId { get; set; }
	public string ItemCode { get; set; }
	public string Platform { get; set; }
	public DateTime Date { get; set; }

	/// <summary>
	/// The date must match the exact pattern under the invariant culture. With DateTimeStyles.None
	/// the trailing Z is only a literal, so the parsed value has an unspecified kind. A null or
	/// non-matching string logs an error and uses the current UTC time instead.
	/// </summary>
	public static IAPTransaction Create(Transaction transaction)
	{
		IAPTransaction iapTransaction = new IAPTransaction();
		iapTransaction.TransactionId = transaction.TransactionId;
		iapTransaction.ItemCode = transaction.PurchasableItem.Id;
		// Type.ToString gives the full type name, namespace included.
		iapTransaction.Platform = transaction.GetType().ToString();
		
		// ios transactions look like xcode completeTransaction
		// android transaction processed on the server similar ios
		CultureInfo culture = CultureInfo.InvariantCulture;
		//'Z' is replaced with the single quoted escaped version of 'Z' otherwise it tries to parse tostring in time with timezone
		DateTime date = DateTime.Now;
		
		//Example is: "2012-10-18T22:35:16Z"
		if(DateTime.TryParseExact(transaction.Date, "yyyy-MM-dd'T'HH:mm:ss'Z'", culture, DateTimeStyles.None, out date)) 
		{
			iapTransaction.Date = date;
		} 
		else
		{
			Debug.LogError ("IAPTransaction: Could not parse transaction date");
			iapTransaction.Date = DateTime.UtcNow;
		}
		return iapTransaction;
	}

	/// <summary>
	/// Copies the fields without parsing; the platform comes from the entry's os value.
	/// </summary>
	public static IAPTransaction Create(TransactionHistory transactionHistory)
	{
		IAPTransaction iapTransaction = new IAPTransaction();
		iapTransaction.TransactionId = transactionHistory.TransactionId;
		iapTransaction.ItemCode = transactionHistory.ProductId;
		iapTransaction.Platform = transactionHistory.os;
		iapTransaction.Date = transactionHistory.TransactionDate;
		return iapTransaction;
	}
}
