using System.Collections.Generic;
using UnityEngine;
using Wellezo.Core.UnityUtil;
using Wellezo.Payments.IAP;

/// <summary>
/// The player's real-money purchases, for game expressions: what was spent in total and when
/// last (kept by CustomerSupportManager with the player's save), and how many purchases were
/// made (counted here from completed purchases, remembered in PlayerPrefs).
/// </summary>
public static class PlayerPurchaseTracker
{
	private const string TRANSACTION_COUNT_KEY = "PlayerPurchaseTracker_transactions";
	private const long SECONDS_PER_DAY = 86400;

	private static IInAppPurchase _listeningTo;

	private static double TotalSpent
	{
		get { return CustomerSupportManager.Instance != null ? CustomerSupportManager.Instance.TotalHCSpend : 0.0; }
	}

	private static long LastTransactionTimestamp
	{
		get { return CustomerSupportManager.Instance != null ? CustomerSupportManager.Instance.LastHCSpendTimestamp : 0L; }
	}

	private static int TransactionCount
	{
		get
		{
			EnsureListening();
			int count = PlayerPrefs.GetInt(TRANSACTION_COUNT_KEY, 0);
			// A player with spend on record has made at least one purchase.
			return (count == 0 && TotalSpent > 0.0) ? 1 : count;
		}
	}

	/// <summary>Counts each completed purchase from the first question on.</summary>
	private static void EnsureListening()
	{
		IInAppPurchaseLocator locator = Locator<IInAppPurchaseLocator>.Instance;
		IInAppPurchase inAppPurchase = locator != null ? locator.InAppPurchase : null;
		if (inAppPurchase == null || inAppPurchase == _listeningTo)
		{
			return;
		}
		if (_listeningTo != null)
		{
			_listeningTo.OnPurchaseCompleted -= HandlePurchaseCompleted;
		}
		_listeningTo = inAppPurchase;
		_listeningTo.OnPurchaseCompleted += HandlePurchaseCompleted;
	}

	private static void HandlePurchaseCompleted(object sender, TransactionEventArgs e)
	{
		PlayerPrefs.SetInt(TRANSACTION_COUNT_KEY, PlayerPrefs.GetInt(TRANSACTION_COUNT_KEY, 0) + 1);
		PlayerPrefs.Save();
	}

	public static ProtoExpression.Variant getTotalSpent(ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args)
	{
		return (float)TotalSpent;
	}

	public static ProtoExpression.Variant getTotalTransactions(ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args)
	{
		return TransactionCount;
	}

	public static ProtoExpression.Variant getLastTransactionTimestamp(ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args)
	{
		return LastTransactionTimestamp;
	}

	/// <summary>Whether the last purchase was at most days days ago.</summary>
	public static ProtoExpression.Variant hasPaidWithinXDays(ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args)
	{
		long days = args != null && args.Count > 0 ? (long)args[0] : 0L;
		long last = LastTransactionTimestamp;
		return last > 0 && SVTime.CurrentUnix() - last <= days * SECONDS_PER_DAY;
	}

	public static ProtoExpression.Variant getAverageSpent(ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args)
	{
		int count = TransactionCount;
		return count > 0 ? (float)(TotalSpent / count) : 0f;
	}
}
