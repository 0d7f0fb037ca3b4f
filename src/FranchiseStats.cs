/*
 * Static hub of franchise events for stats tracking. Each Raise method builds a fresh
 * FranchiseStatEventArgs, which records the visited player's id at that moment. It then sends the
 * event through RaiseEventInternal, with the optional context as the sender. Handlers run
 * synchronously on the caller's thread, in subscription order. If nothing is subscribed, a raise
 * only builds the args and then does nothing.
 */
using System;
using System.Runtime.CompilerServices;
using Lib;

public static class FranchiseStats
{
	/// <summary>
	/// These events are static, so each handler stays referenced, along with its target object,
	/// until it is removed with -=.
	/// </summary>
	public static event EventHandler<FranchiseStatEventArgs> FranchiseAccepted;
	public static event EventHandler<FranchiseStatEventArgs> FranchiseOwnerReminded;
	public static event EventHandler<FranchiseStatEventArgs> FranchiseOwnerRemoved;
	public static event EventHandler<FranchiseStatEventArgs> FranchiseForLotRequested;
	public static event EventHandler<FranchiseStatEventArgs> FranchiseCreated;
	public static event EventHandler<FranchiseStatEventArgs> FranchiseMemberCreated;
	public static event EventHandler<FranchiseStatEventArgs> FranchiseAdvertised;
	public static event EventHandler<FranchiseStatEventArgs> FranchiseMemberReminded;
	public static event EventHandler<FranchiseStatEventArgs> FranchiseMemberRemoved;
	public static event EventHandler<FranchiseStatEventArgs> FranchiseMemberFunded;
	public static event EventHandler<FranchiseStatEventArgs> FranchiseMemberFundAccepted;
	/// <summary>
	/// Raised by RaiseCollectFromMember; its val argument becomes the args' Value, not the default
	/// of 1.
	/// </summary>
	public static event EventHandler<FranchiseStatEventArgs> OnCollectFromMember;
	public static event EventHandler<FranchiseStatEventArgs> FranchiseHQDialogOpened;
	public static event EventHandler<FranchiseStatEventArgs> FranchisePurchaseDialogOpened;
	public static event EventHandler<FranchiseStatEventArgs> FranchiseListingsDialogOpened;
	public static event EventHandler<FranchiseStatEventArgs> ActionBarFranchiseOwnerReminded;
	public static event EventHandler<FranchiseStatEventArgs> ActionBarFranchiseOwnerRemoved;
	public static event EventHandler<FranchiseStatEventArgs> PickFranchiseHQDisplayed;
	public static event EventHandler<FranchiseStatEventArgs> PickFranchiseMemberFundedDisplayed;
	public static event EventHandler<FranchiseStatEventArgs> FranchiseAdSurfaced;
	public static event EventHandler<FranchiseStatEventArgs> FranchiseDataLoaded;

	/// <summary>
	/// Franchise-only events leave FranchiseMemberPlayerId null and Value at 1.
	/// </summary>
	public static void RaiseFranchiseAccepted(FranchiseDataModel franchise, object context = null) { RaiseEventInternal(FranchiseAccepted, context, new FranchiseStatEventArgs(franchise)); }
	public static void RaiseFranchiseOwnerReminded(FranchiseDataModel franchise, object context = null) { RaiseEventInternal(FranchiseOwnerReminded, context, new FranchiseStatEventArgs(franchise)); }
	public static void RaiseFranchiseOwnerRemoved(FranchiseDataModel franchise, object context = null) { RaiseEventInternal(FranchiseOwnerRemoved, context, new FranchiseStatEventArgs(franchise)); }
	public static void RaiseFranchiseForLotRequested(FranchiseDataModel franchise, object context = null) { RaiseEventInternal(FranchiseForLotRequested, context, new FranchiseStatEventArgs(franchise)); }
	public static void RaiseFranchiseCreated(FranchiseDataModel franchise, object context = null) { RaiseEventInternal(FranchiseCreated, context, new FranchiseStatEventArgs(franchise)); }
	public static void RaiseFranchiseMemberCreated(FranchiseDataModel franchise, object context = null) { RaiseEventInternal(FranchiseMemberCreated, context, new FranchiseStatEventArgs(franchise)); }
	public static void RaiseFranchiseAdvertised(FranchiseDataModel franchise, object context = null) { RaiseEventInternal(FranchiseAdvertised, context, new FranchiseStatEventArgs(franchise)); }
	/// <summary>
	/// Member events add the member's player id, so handlers can tell which member of the franchise
	/// was acted on.
	/// </summary>
	public static void RaiseFranchiseMemberReminded(FranchiseDataModel franchise, string memberPlayerId, object context = null) { RaiseEventInternal(FranchiseMemberReminded, context, new FranchiseStatEventArgs(franchise, memberPlayerId)); }
	public static void RaiseFranchiseMemberRemoved(FranchiseDataModel franchise, string memberPlayerId, object context = null) { RaiseEventInternal(FranchiseMemberRemoved, context, new FranchiseStatEventArgs(franchise, memberPlayerId)); }
	public static void RaiseFranchiseMemberFunded(FranchiseDataModel franchise, string memberPlayerId, object context = null) { RaiseEventInternal(FranchiseMemberFunded, context, new FranchiseStatEventArgs(franchise, memberPlayerId)); }
	public static void RaiseFranchiseMemberFundAccepted(FranchiseDataModel franchise, string memberPlayerId, object context = null) { RaiseEventInternal(FranchiseMemberFundAccepted, context, new FranchiseStatEventArgs(franchise, memberPlayerId)); }
	/// <summary>
	/// RaiseCollectFromMember is the only raiser here that sets Value itself. For example, val 250
	/// reaches handlers as Value 250.
	/// </summary>
	public static void RaiseCollectFromMember(FranchiseDataModel franchise, string memberPlayerId, int val, object context = null) { RaiseEventInternal(OnCollectFromMember, context, new FranchiseStatEventArgs(franchise, memberPlayerId, val)); }
	/// <summary>
	/// Dialog and display events carry no franchise, so FranchiseData and FranchiseMemberPlayerId
	/// are null. Only VisitedUserPlayerId and Value (1) are set.
	/// </summary>
	public static void RaiseFranchiseHQDialogOpened(object context = null) { RaiseEventInternal(FranchiseHQDialogOpened, context, new FranchiseStatEventArgs()); }
	public static void RaiseFranchisePurchaseDialogOpened(object context = null) { RaiseEventInternal(FranchisePurchaseDialogOpened, context, new FranchiseStatEventArgs()); }
	public static void RaiseFranchiseListingsDialogOpened(object context = null) { RaiseEventInternal(FranchiseListingsDialogOpened, context, new FranchiseStatEventArgs()); }
	public static void RaiseActionBarFranchiseOwnerReminded(FranchiseDataModel franchise, object context = null) { RaiseEventInternal(ActionBarFranchiseOwnerReminded, context, new FranchiseStatEventArgs(franchise)); }
	public static void RaiseActionBarFranchiseOwnerRemoved(FranchiseDataModel franchise, object context = null) { RaiseEventInternal(ActionBarFranchiseOwnerRemoved, context, new FranchiseStatEventArgs(franchise)); }
	public static void RaisePickFranchiseHQDisplayed(object context = null) { RaiseEventInternal(PickFranchiseHQDisplayed, context, new FranchiseStatEventArgs()); }
	public static void RaisePickFranchiseMemberFundedDisplayed(FranchiseDataModel franchise, string memberPlayerId, object context = null) { RaiseEventInternal(PickFranchiseMemberFundedDisplayed, context, new FranchiseStatEventArgs(franchise, memberPlayerId)); }
	public static void RaiseFranchiseAdSurfaced(FranchiseDataModel franchise, object context = null) { RaiseEventInternal(FranchiseAdSurfaced, context, new FranchiseStatEventArgs(franchise)); }
	public static void RaiseFranchiseDataLoaded(FranchiseDataModel franchise, object context = null) { RaiseEventInternal(FranchiseDataLoaded, context, new FranchiseStatEventArgs(franchise)); }

	/// <summary>
	/// The event's delegate is passed in as a parameter, so the null check and the call use the
	/// same snapshot. An unsubscribe between them cannot make the call fail. If a handler throws,
	/// the exception reaches the Raise caller and later handlers are skipped.
	/// </summary>
	private static void RaiseEventInternal<T>(EventHandler<T> e, object sender, T args) where T : EventArgs { if (e != null) { e(sender, args); } }
}

public class FranchiseStatEventArgs : EventArgs
{
	/// <summary>
	/// These fields are public and writable, and every handler of one raise gets the same instance.
	/// A change made by one handler is seen by the handlers after it.
	/// </summary>
	public FranchiseDataModel FranchiseData;
	public string FranchiseMemberPlayerId;
	public string VisitedUserPlayerId;
	public int Value;

	/// <summary>
	/// The visit-mode player id is read when the args are built, so it reflects the visit state at
	/// raise time, not when a handler runs.
	/// </summary>
	public FranchiseStatEventArgs(int value = 1)
	{
		VisitedUserPlayerId = SVVisitModeManager.VisitModePlayerId;
		Value = value;
	}

	/// <summary>
	/// Chains to the value constructor first, so VisitedUserPlayerId and Value are set before the
	/// franchise and member id are stored.
	/// </summary>
	public FranchiseStatEventArgs(FranchiseDataModel franchise, string playerId = null, int value = 1) : this(value)
	{
		FranchiseData = franchise;
		FranchiseMemberPlayerId = playerId;
	}
}
