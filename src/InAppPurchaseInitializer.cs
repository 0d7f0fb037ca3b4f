/*
 * Starts in-app purchasing only once the player is authenticated and the game has loaded,
 * whichever of the two events comes second. It then builds a service session from the current
 * session object and the stored user key, and hooks the ready and purchase-completed handlers.
 * After that it starts the purchase system's Initialize coroutine. A failed ready status schedules
 * another Initialize after a configurable delay, repeating until a success sets the static
 * Initialized flag, and each completed purchase grants its currency adjustments, records the
 * transaction and then finishes it.
 */
using System;
using System.Collections;
using UnityEngine;
using Wellezo.Core;
using Wellezo.Core.CustomCoroutines;
using Wellezo.Dravalin.Services.Common;

/// <summary>
/// In app purchase initializer.
/// </summary>
public class InAppPurchaseInitializer : MonoBehaviour
{
	/// <summary>
	/// Static because the static purchase handler logs through it; it is only assigned in Start.
	/// </summary>
	private static Wellezo.Core.ZLogger.Logger logger;

	public static bool Initialized = false;

	private ServiceSession serviceSession = null;

	private bool authenticated;

	private bool gameDidLoad;

	/// <summary>
	/// Null when no purchase locator is registered.
	/// </summary>
	private Wellezo.Payments.IAP.IInAppPurchase InAppPurchase
	{
		get
		{
			if (UnityUtil.Locator<Wellezo.Payments.IAP.IInAppPurchaseLocator>.Instance != null)
			{
				return UnityUtil.Locator<Wellezo.Payments.IAP.IInAppPurchaseLocator>.Instance.InAppPurchase;
			}

			return null;
		}
	}

	private void Start()
	{
		logger = new Wellezo.Core.ZLogger.Logger(typeof(InAppPurchaseInitializer));
	}

	private void Awake()
	{
		InvestExpressAuthState.Authenticate += HandleAuthenticate;
		SVEngineNotifications.GameDidLoad += OnGameDidLoad;
	}

	private void OnDestroy()
	{
		InvestExpressAuthState.Authenticate -= HandleAuthenticate;
		SVEngineNotifications.GameDidLoad -= OnGameDidLoad;
	}

	private void OnApplicationPause( bool pause )
	{
		// On resume, hands OnResume to the shared coroutine runner when both the runner and the
		// purchase system exist.
		if ( !pause && InAppPurchase != null )
		{
			ICoroutinesLocator coroutinesLocator = UnityUtil.Locator<ICoroutinesLocator>.Instance;
			if ( coroutinesLocator != null && coroutinesLocator.Coroutines != null )
			{
				coroutinesLocator.Coroutines.Begin(InAppPurchase.OnResume());
			}
		}
	}

	private void HandleAuthenticate( object sender, InvestExpressAuthEvent e )
	{
		// Each handler sets its own flag and checks the other, so the events may arrive in either
		// order and initialization begins on the later one.
		authenticated = true;
		if ( gameDidLoad )
		{
			BeginInitialization();
		}
	}

	private void OnGameDidLoad()
	{
		gameDidLoad = true;
		if ( authenticated )
		{
			BeginInitialization();
		}
	}

	private void BeginInitialization()
	{
		var uds = Wellezo.Dravalin.DapiClientV2.Singleton.CurrentSessionObject;

		// Sessions whose SnId is anything other than Anonymous stop here and never initialize
		// purchases.
		if ( uds.SnId != Wellezo.Dravalin.ZDKSNID.Anonymous )
		{
			return;
		}

		var userKey = MonoBehaviourSingleton<Wellezo.Dravalin.WellezoUserKeyStore>.Singleton.RetrieveStoredUserKey( false );

		// The Zid string is used for both the Zid and the Snuid.
		serviceSession = new ServiceSession( userKey, new Zid( Convert.ToString( uds.Zid ) ), (Snid)uds.SnId, new Snuid( Convert.ToString( uds.Zid ) ) );
		if ( null != uds.PlayerId )
		{
			serviceSession.SetPlayerId( new Pid( uds.PlayerId ) );
		}

		DateTime expires;
		// A failed parse leaves expires at the default DateTime, which is still passed to
		// SetToken.
		DateTime.TryParse( uds.Expires, out expires );
		serviceSession.SetToken( uds.SessionToken, expires );
		UnityUtil.Locator<IServicesCommonLocator>.Instance.ServiceClient.SetSession( serviceSession );

		// Removing before adding keeps each handler subscribed once even if this method runs
		// again.
		InAppPurchase.OnReady -= HandleOnReady;
		InAppPurchase.OnReady += HandleOnReady;

		InAppPurchase.OnPurchaseCompleted -= HandleOnPurchaseCompleted;
		InAppPurchase.OnPurchaseCompleted += HandleOnPurchaseCompleted;

		// We handle initialization here, where we know all the starting calls have been made
		ICoroutinesLocator coroutinesLocator = UnityUtil.Locator<ICoroutinesLocator>.Instance;
		Coroutines coroutines = coroutinesLocator.Coroutines;

		coroutines.Begin(InAppPurchase.Initialize());
		// Unsubscribing here means later authenticate events no longer restart initialization.
		InvestExpressAuthState.Authenticate -= HandleAuthenticate;
	}

	public static void HandleOnPurchaseCompleted(object sender, Wellezo.Payments.IAP.TransactionEventArgs e)
	{
		var svinventorymanager = SVInventoryManager.Instance;
		var cash = svinventorymanager.GetInventory("Currency");
		Wellezo.Payments.IAP.Transaction transaction = e.Transaction;
		var iaptransactionhistory = IAPTransactionHistory.Instance;

		if (iaptransactionhistory == null)
		{
			logger.Error("IAPTransactionhistory is null");
		}

		var pi = transaction.PurchasableItem;

		foreach (var adjustment in pi.Adjustments)
		{
			if (cash == null)
			{
				logger.Error("Cannot grant adjustment to User. Unable to find inventory by key:{0}", adjustment.Key);
			}
			else
			{
				// Each adjustment goes to the Currency inventory with allowMaxOverflow set, and
				// SpawnDoober only runs while no IAPDialog exists.
				cash.Add(adjustment.Key, (int)adjustment.Value, "InAppPurchase Grant", true);
				if (!IAPDialog.Exists())
				{
					InventoryHelper.SpawnDoober(
						new ProtoItemAmount(adjustment.Key, (int)adjustment.Value),
						"s", null
					);
				}
			}
		}
		// The transaction is recorded after all grants and only then finished with the purchase
		// system.
		iaptransactionhistory.Add(IAPTransaction.Create(transaction));
		Wellezo.Payments.IAP.IInAppPurchase iap = UnityUtil.Locator<Wellezo.Payments.IAP.IInAppPurchaseLocator>.Instance.InAppPurchase;
		iap.FinishTransaction(transaction);
	}

	private void HandleOnReady( object sender, Wellezo.Payments.IAP.OnReadyEventArgs e )
	{
		if ( e.Status != Wellezo.Payments.IAP.InAppPurchaseStatus.Success )
		{
			logger.Error<Wellezo.Payments.IAP.InAppPurchaseStatus, string, string>("InAppPurchase failed to start. Error={0} ErrorMessage={1} RecoverMessage={2}", e.Status, e.ErrorMessage, e.RecoverMessage);

			// Let's try again after a delay
			ICoroutinesLocator coroutinesLocator = UnityUtil.Locator<ICoroutinesLocator>.Instance;
			Coroutines coroutines = coroutinesLocator.Coroutines;

			// The delay comes from the runtime value IAPRetryInSeconds, defaulting to 5 seconds.
			int delay = SVZRuntime.GetOrDefault("IAPRetryInSeconds", 5);

			// Initialize fires OnReady again, so failures keep retrying at this delay until one
			// succeeds.
			coroutines.Begin(InitializeWithDelay(delay));
		}
		else
		{
			Initialized = true;
		}
	}

	/// <summary>
	/// Initializes after a delay.
	/// </summary>
	/// <param name="delay">Delay in seconds.</param>
	private IEnumerator InitializeWithDelay( int delay )
	{
		yield return new UnityEngine.WaitForSeconds( delay );
		yield return InAppPurchase.Initialize();
	}
}
