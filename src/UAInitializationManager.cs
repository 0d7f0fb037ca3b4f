/*
 * Wires a game into a user-acquisition Tracker (Adjust event tokens plus Facebook) and a Branch
 * session, then routes game, purchase, flag and sign-in events to tracking calls. Awake only
 * registers StartupInitializer with the startup manager, which runs it later. Static fields hold
 * the state: initialized limits Tracker and Branch setup to the first run, while event
 * subscriptions are added on every run. OnDestroy removes each subscription and destroys the
 * Branch object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Wellezo.Core.UnityUtil;
using Wellezo.Payments.IAP;
using Wellezo.UserAcquisition.Unity;
using Wellezo.Dravalin;

public class UAInitializationManager : MonoBehaviour {

	/// <summary>Adjust app token (from: https://adjust.io)</summary>
	private const string ADJUST_APP_TOKEN = "YOUR_ADJUST_APP_TOKEN";
	
	/// <summary>
	/// The build version key passed to the host app element.
	/// </summary>
	private const string BUILD_VERSION_KEY = "buildVersion";

	/// <summary>
	/// These names are registered as Adjust custom events at startup and fired by the purchase and
	/// franchise handlers, so both uses must match exactly.
	/// </summary>
	private const string PURCHASE_CANCELLED_EVENT = "PurchaseCancelled";
	private const string PURCHASE_FAILED_EVENT = "PurchaseFailed";
	private const string CREATE_FRANCHISE_EVENT = "CreateFranchise";
 
	static Wellezo.UserAcquisition.Unity.InitializationOptions initOptions;
	static Wellezo.Payments.IAP.IInAppPurchase inAppPurchase;
	
	/// <summary>
	/// Static, so it outlives this component; set before setup begins, meaning a failure midway is
	/// not retried on a later run.
	/// </summary>
	static bool initialized = false;
	/// <summary>
	/// Destroyed in OnDestroy without being cleared, but Unity's overloaded == makes a destroyed
	/// object compare equal to null, so the next run recreates it.
	/// </summary>
	private static GameObject branchGameObject;

	public void Awake() {
		// The coroutine is handed over together with two initializer types rather than started
		// here; the startup manager decides when it runs.
		SVStartupManager.AddInitializer( 
			new SVInitializerCoroutine(StartupInitializer), 
			new System.Object[]{
				typeof( SVZDKInitializer ), 
				typeof( SVWellezoAuthInitializer )
			}
		);
	}
	
	IEnumerator StartupInitializer()
	{
		if( branchGameObject == null )
		{
			branchGameObject = new GameObject("Branch");
			branchGameObject.AddComponent<Branch>();
		}

		if (!initialized) {

			initialized = true;		
		
			long zid = DapiClientV2.Singleton.Zid;
			TrackerEnvironment environment = TrackerEnvironment.Production;
			// Converting the player id with the invariant helper keeps its digits free of
			// culture-specific formatting.
			initOptions = new InitializationOptions(WellezoConvert.ToStringInvariant(zid), WellezoConstants.AppId, environment);
			initOptions.LogLevel = TrackerLogLevel.Verbose;
		
			// Setup Adjust options
			initOptions.Adjust = new InitializationOptions.AdjustOptions(ADJUST_APP_TOKEN);
			
			// A token represents an event that you configured in your Adjust advertising account
			// The following list describes the optional tokens that are supported by the Tracker
			// Use a token for each of the following events that you want to track with Adjust
			// Each token will have a unique alphanumeric string, eg { "someToken", "wNjQ4NzM" }
			
			initOptions.Adjust.AppOpenToken = "YOUR_APP_OPEN_TOKEN";						// "open app" event
			initOptions.Adjust.RegistrationToken = "YOUR_REGISTRATION_TOKEN";				// "reg_acct_complete" event
			initOptions.Adjust.FTUECompleteToken = "YOUR_FTUE_COMPLETE_TOKEN";				// "tutorial_complete" event
			initOptions.Adjust.PurchaseToken = "YOUR_PURCHASE_TOKEN";					// "iap" event	
			
			initOptions.Adjust.GameUpdatedToken = "YOUR_GAME_UPDATED_TOKEN";					// "game_upgraded_progression" event
			initOptions.Adjust.LeveledUpToken = "YOUR_LEVELED_UP_TOKEN";					// "level_up_##" event
			
			initOptions.Adjust.AddCustomEvent(PURCHASE_CANCELLED_EVENT, "YOUR_PURCHASE_CANCELLED_TOKEN");

			initOptions.Adjust.AddCustomEvent(PURCHASE_FAILED_EVENT, "YOUR_PURCHASE_FAILED_TOKEN");
			initOptions.Adjust.AddCustomEvent(CREATE_FRANCHISE_EVENT, "YOUR_CREATE_FRANCHISE_TOKEN");
			initOptions.Facebook = new InitializationOptions.FacebookOptions(new FacebookTracker());
			initOptions.GameBundleVersion = SVPlugin.GetBundleVersion();
			
			// -------MUST be called once on the game startup -----------
			
			Tracker.Initialize(initOptions);
			
			Branch.Init(WellezoConstants.BranchSDK_BranchKey);
			Branch.initSession();

			// Player ids that are empty or "0" are not sent to Branch. EntitiesLoaded and
			// HandleAuthenticate repeat this guard and set the identity again when their events
			// fire.
			if (!string.IsNullOrEmpty(SVGameManager.PlayerIDString) && SVGameManager.PlayerIDString != "0") {
				Branch.setIdentity(SVGameManager.PlayerIDString);
			}
		}
		
		// Everything from here runs on every coroutine run, outside the initialized guard, so
		// OnDestroy must remove each handler added below.
		inAppPurchase = Locator<Wellezo.Payments.IAP.IInAppPurchaseLocator>.Instance.InAppPurchase;
		inAppPurchase.OnPurchaseCompleted += HandleOnPurchaseCompleted;
		inAppPurchase.OnPurchaseFailed += HandleOnPurchaseFailed;
		inAppPurchase.OnPurchaseCancelled += HandleOnPurchaseCancelled;

		FlagsHelper.FlagEnabled += HandleFlagEnabled;
		InvestExpressAuthState.Authenticate += HandleOnAuthenticate;
		
		SVLevelManager.ReachLevel += HandleLevelUp;
		FranchiseStats.FranchiseCreated += HandleFranchiseCreated;

		SVEntityChunkManager.LoadAddedEntitiesComplete += EntitiesLoaded;
		InvestExpressAuthState.Authenticate += HandleAuthenticate;

		// The coroutine does all its work synchronously and finishes on its first step.
		yield break;
	}

	private void EntitiesLoaded()
	{
		if (!string.IsNullOrEmpty(SVGameManager.PlayerIDString) && SVGameManager.PlayerIDString != "0") {
			Branch.setIdentity(SVGameManager.PlayerIDString);
		}
	}
	
	private void HandleAuthenticate (object sender, InvestExpressAuthEvent e){
		if (!string.IsNullOrEmpty(SVGameManager.PlayerIDString) && SVGameManager.PlayerIDString != "0") {
			Branch.setIdentity(SVGameManager.PlayerIDString);
		}
	}

	void OnDestroy()
	{
		// inAppPurchase is only assigned once StartupInitializer has run, so the check covers a
		// component destroyed before that.
		if (inAppPurchase != null) {
			inAppPurchase.OnPurchaseCompleted -= HandleOnPurchaseCompleted;
			inAppPurchase.OnPurchaseFailed -= HandleOnPurchaseFailed;
			inAppPurchase.OnPurchaseCancelled -= HandleOnPurchaseCancelled;
			inAppPurchase = null;
		}

		FlagsHelper.FlagEnabled -= HandleFlagEnabled;
		InvestExpressAuthState.Authenticate -= HandleOnAuthenticate;
		
		SVLevelManager.ReachLevel -= HandleLevelUp;
		FranchiseStats.FranchiseCreated -= HandleFranchiseCreated;
		SVEntityChunkManager.LoadAddedEntitiesComplete -= EntitiesLoaded;
		InvestExpressAuthState.Authenticate -= HandleAuthenticate;
		if( branchGameObject != null )
		{
			Destroy(branchGameObject);
		}
	}

	void OnApplicationPause(bool pauseStatus)
	{
		// Unity passes true when the app goes to the background and false when it returns.
		if (pauseStatus) {
			Tracker.OnApplicationPaused();
		} else {
			Tracker.OnApplicationResumed();
		}
	}
	
	void HandleFlagEnabled(string flagName)
	{
		// Only the flag named "FTUEComplete" is tracked; every other flag is ignored.
		if (flagName == "FTUEComplete") {
			Tracker.OnFTUECompleted();		
		}
	}
	
	void HandleOnAuthenticate(object sender, InvestExpressAuthEvent e)
	{	
		// Automatic sign-ins return early, so only explicit sign-ins can count as registrations.
		if (e.IsAuto) {
			// skip tracking auto auth
			return;
		}
		
		string snId = e.Session.SnId.ToString();
		if (string.IsNullOrEmpty(snId)) {
			return;
		}
		
		// A null result means the network id maps to no known registration method, and nothing is
		// tracked.
		RegistrationMethod? regMethod = Tracker.ConvertToRegistrationMethod(snId);
		if (regMethod != null) {
			Tracker.OnRegistration(regMethod.Value);	
		}
	}
	
	void HandleOnPurchaseCompleted(object sender, TransactionEventArgs e)
	{
		string currency = e.Transaction.PurchasableItem.Currency;
		// The item price is cast to double because the Tracker takes a double amount.
		double amount = (double)e.Transaction.PurchasableItem.PriceAmount;
		
		try {
			Tracker.TrackPurchase(
				currency,
				amount,
				new TransactionInfo(
					e.Transaction.TransactionId,
					e.Transaction.ReceiptData,
					"")
			);
		} catch (System.Exception exception) {
			// Only the message is logged; the exception is not rethrown to the code that raised
			// the purchase event.
			Debug.LogError("Exception calling Tracker.TrackPurchase: "+exception.Message);
		}
	}
	
	void HandleOnPurchaseCancelled(object sender, TransactionEventArgs e)
	{
		Tracker.TrackCustomEvent(PURCHASE_CANCELLED_EVENT, null);
	}
	
	void HandleOnPurchaseFailed(object sender, TransactionEventArgs e)
	{
		Tracker.TrackCustomEvent(PURCHASE_FAILED_EVENT, null);
	}
	
	void HandleLevelUp(int level)
	{
		string levelStr = level.ToString();
		// The level is passed as text, so reaching level 12 sends "12".
		Tracker.OnLeveledUp(levelStr);
	}
	
	void HandleFranchiseCreated(object sender, FranchiseStatEventArgs e)
	{
		Tracker.TrackCustomEvent(CREATE_FRANCHISE_EVENT, null);
	}
}
