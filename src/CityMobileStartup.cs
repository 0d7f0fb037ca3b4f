using UnityEngine;

using Facebook.MiniJSON;
using Wellezo.Core.ZLogger;
using Wellezo.Core.Net;
using Wellezo.Cryptography;
using Wellezo.Dravalin.Services.Common;
using Wellezo.Core.CustomCoroutines;
using Wellezo.Core.UnityUtil;
using Wellezo.Payments.IAP;
using Wellezo.Dravalin;


using Cityville;
using Cityville.Zmc;

/// <summary>
/// Bootstrap component. Awake adds every manager as a component on this same GameObject. On an
/// active object Unity runs each new component's Awake before AddComponent returns, so the order of
/// the calls below is the order those managers initialize.
/// </summary>
public class CityMobileStartup : MonoBehaviour
{
    public const string kSplunkAppenderObjectName = "SplunkAppender";
    /// <summary>
    /// Kept in a static so that a later run of this Awake reuses the existing appender instead of
    /// creating a second one.
    /// </summary>
    private static SplunkAppender _splunkAppender = null;
    /// <summary>
    /// Created at most once per process for the same reason; later runs of Awake keep the existing
    /// controller.
    /// </summary>
    private static DorvadorController _dorvadorController = null;
    private NetSettings _netSettings;
    private ServicesSettings _servicesSettings;
    private ZTrackLocatorWrapper _trackLoc;

    // Initialization
    void Awake()
    {
        // Must come first. HandleOnNewExperimentOverrides writes into _netSettings and
        // _servicesSettings, which are only created here, and the locators set here are read by
        // InitIAPPackage.
        InitCorePackages();

        AndroidPermissionsHelper.Initialize();

        // pull and start remaining settings from proto database
        SVExperimentManagerBase.OnNewExperimentOverrides += this.HandleOnNewExperimentOverrides;
        // Called once directly so the hostname is applied now, not only when the next override
        // event fires.
        HandleOnNewExperimentOverrides();

        // Init blob manager
        this.SafeAddComponent<SVUserBlobManager>();

        // Use proper log levels (will cause exceptions to be logged)
        ZLogger.Config.Current = new ZLogger.Config(new string[] { "/enable/error/.*/console", "/enable/error/.*/splunk" });

        // Create splunk logger
        if (_splunkAppender == null)
        {
            // The appender lives on its own object marked DontDestroyOnLoad, so it survives scene
            // loads while this startup object may not.
            var obj = new GameObject(kSplunkAppenderObjectName);
            DontDestroyOnLoad(obj);
            _splunkAppender = obj.AddComponent<SplunkAppender>();

            // The 1.0f means the appender will only attempt to flush itself once per second, otherwise it will be called every frame
            // It will have no noticeable affect on performance in a release build, and it is useful to be able to see errors in real time during testing
            _splunkAppender.Initialize(1.0f, true);
            SVDebugLog.SetSplunkLogAppender(_splunkAppender);
        }
        // Runs on every Awake, also when the appender was reused, and always after
        // ZLogger.Config.Current has been replaced above.
        ZLogger.Config.RegisterAppender("splunk", _splunkAppender);

        // Register for new errors/messages to display in a dialog UI
        ZLogger.Config.RegisterAppender("dialog", CityErrorHandling.Instance);

        // Crittercism and splunk stuff that depends on services
        this.SafeAddComponent<CrittercismInit>();
        this.SafeAddComponent<CrittercismStartupComponent>();

        CityErrorHandling.Instance.Init(this);

        // Use proper auth driven by a state machine
        SVZDKInitializer svDravalinInitializer = this.SafeAddComponent<SVZDKInitializer>();
        svDravalinInitializer.AuthFlow = new InvestExpressAuthFlow(new CityLoginState());

        // DRAVALIN Config Manager
        this.SafeAddComponent<DRAVALINConfigManager>();

        // Runtime Variables (depends on the blob managers)
        this.SafeAddComponent<SVZRuntime>();

        // Enable and configure Splunk if it is being used
        this.SafeAddComponent<SVLogConfig>();

        // This has to be called here because it depends on everything in auth which has to be after the proto reading
        InitIAPPackage();

        // Initialize wellezo.auth services
        this.SafeAddComponent<SVWellezoAuthInitializer>();

        // UrbanApps
        this.SafeAddComponent<UAInitializationManager>();

        // Social Manager
        this.SafeAddComponent<SocialManager>();

        // Storage Manager
        this.SafeAddComponent<MobileStorageManager>();

        // Analytics
        this.SafeAddComponent<SVEosManager>();

        // Land expansions wait for the game board's id, so they come before the board
        this.SafeAddComponent<LandExpansionManager>();

        // Game Board Manager
        this.SafeAddComponent<GameboardManager>();

        // Cloud Sync
        SVCloudSyncV3 cloudSyncBlobManager = SVCloudSyncV3.CreateAndInitializeDefaultCloudSync(CreateCityCloudSyncInfo);
        // Cloud sync is given a factory rather than an instance; each call of
        // CreateCityCloudSyncInfo builds a new CityCloudSyncBlobInfo.
        SVGameManager.Instance.InitCloudSync(cloudSyncBlobManager);

        // Tween
        this.SafeAddComponent<ZTween>();

        // Proto Database Loader
        this.SafeAddComponent<GameProtoDatabaseLoader>();

        // Experiments: the player's overrides of the game data
        this.SafeAddComponent<SVExperimentManager>();

        // Game -> Engine shim
        this.SafeAddComponent<GameToEngineShim>();

        // Internationalization
        this.SafeAddComponent<ZLocManager>();

        #region Push Notifications

        // Local notifications
        this.SafeAddComponent<LocalNotificationManager>();

        // Push Notifications
        this.SafeAddComponent<PushNotificationManager>();

        #endregion

        this.SafeAddComponent<SVActionManager>();
        this.SafeAddComponent<GameExpression>();

        // Alert Manager
        this.SafeAddComponent<SVAlertManager>();

        // Stat Manager
        this.SafeAddComponent<StatManager>();

        // Asset Manager
        this.SafeAddComponent<SVAssetManager>();

        // Player Manager
        this.SafeAddComponent<PlayerManager>();

        // QualitySettings Manager         
        this.SafeAddComponent<QualitySettingsManager>();

        // Neighbor Visit Manager
        this.SafeAddComponent<NeighborVisitManager>();

        // MeshSkinCache Manager .. should be before EntityChunkManager
        this.SafeAddComponent<MeshMergeCullManager>();

        // building config manager
        this.SafeAddComponent<BuildingReqManager>();

        // Peep Manager
        this.SafeAddComponent<PeepManager>();

        // RuntimeMaterialLibrary Manager
        this.SafeAddComponent<RuntimeMaterialLibrary>();

        // zoom client
        this.SafeAddComponent<SVZoomClient>();


        // Conversation manager
        this.SafeAddComponent<SVConversationManager>();

        // Motd Manager
        this.SafeAddComponent<MotdManager>();

        // Production building manager
        this.SafeAddComponent<ProductionBuildingManager>();

        // Festival Manager
        this.SafeAddComponent<FestivalManager>();

        // Guild Manager
        this.SafeAddComponent<GuildManager>();

        // Guild chat manager
        this.SafeAddComponent<GuildChatManager>();

        // Guild Event Manager
        this.SafeAddComponent<GuildEventManager>();

        // Guild Requests Manager
        this.SafeAddComponent<GuildRequestsManager>();

        // Neighbor Visit Manager
        this.SafeAddComponent<VisitCounterBlobManager>();

        // Drop table Manager 
        this.SafeAddComponent<DropTableManager>();
        // Granted Resource manager
        this.SafeAddComponent<GrantedResourcesManager>();

        // HardwareDetector
        this.SafeAddComponent<GameHardwareManager>();

        // FPS Tracker
        this.SafeAddComponent<FPSTracker>();

        // Matchmaking
        this.SafeAddComponent<MatchmakingManager>();

        // Profile info stats
        this.SafeAddComponent<ProfileStats>();

        // Purchases/sales currency blob
        this.SafeAddComponent<CurrencyTransactionsBlobManager>();

        // Oops!... Non-PGE errors..
        this.SafeAddComponent<SVOopsManager>();

        // Customer Support module.  Must be added somewhere in the game.
        this.SafeAddComponent<CustomerSupportManager>();

        // Managers the game scene held (those set up in the scene come with their settings)
        Instantiate(SVAssetManager.Load<GameObject>("Scene/Managers"));
        this.SafeAddComponent<CityLoggingManager>();
        this.SafeAddComponent<CityDebugHooks>();
        this.SafeAddComponent<InAppPurchaseInitializer>();
        this.SafeAddComponent<IAPTransactionHistory>();
        this.SafeAddComponent<BuilderManager>();
        this.SafeAddComponent<BuildingStorageManager>();
        this.SafeAddComponent<HarvestManager>();
        this.SafeAddComponent<InventoryUpgradeManager>();
        this.SafeAddComponent<FranchiseDataManager>();
        this.SafeAddComponent<FranchiseListingsManager>();
        this.SafeAddComponent<FranchiseBlobLoadingManager>();
        this.SafeAddComponent<CitySimulationSessionManager>();
        this.SafeAddComponent<CitySimulationManager>();
        this.SafeAddComponent<SocialController>();
        this.SafeAddComponent<SVTouchManager>();
        this.SafeAddComponent<SVGuitarPickManager>();
        this.SafeAddComponent<SVUIManager>();
        this.SafeAddComponent<GeneralGameEventsUIManager>();

        // Set the proper hostname/appId/appSecret values for inhouse builds
        WellezoHostnameOverrider.Init();

        // Use ZMC
        if (_dorvadorController == null)
        {
            _dorvadorController = new DorvadorController();
        }
    }

    /// <summary>
    /// Removes the static experiment-override subscription so the event no longer holds this
    /// component. IAP is destroyed only when both the locator and its purchase object exist.
    /// </summary>
    void OnDestroy()
    {
        SVExperimentManagerBase.OnNewExperimentOverrides -= this.HandleOnNewExperimentOverrides;

        // Dispose of IAP
        if (Locator<IInAppPurchaseLocator>.Instance != null && Locator<IInAppPurchaseLocator>.Instance.InAppPurchase != null)
        {
            Locator<IInAppPurchaseLocator>.Instance.InAppPurchase.Destroy();
        }

        WellezoHostnameOverrider.Teardown();
    }

    void HandleOnNewExperimentOverrides()
    {
        ProtoSetting zynHostnameSetting = SVProtoDatabase.GetSetting("WellezoServiceHostname");

        // note: I am not checking the category here, so there's a chance this could get overriden badly but for right now (Pilotville Experiment),
        // that's not really possible since it's a develop only experiment that's not loaded anywhere else.
        string wellezoHostname = (zynHostnameSetting == null) ? "api.wellezo.com" : zynHostnameSetting.stringValue;

        _netSettings.ActiveCheckUrl = wellezoHostname;
        _servicesSettings.WellezoServiceUrl = string.Format("https://{0}/", wellezoHostname);
    }

    /// <summary>
    /// Checks for an existing component before adding
    /// </summary> 
    private T SafeAddComponent<T>() where T : MonoBehaviour
    {
        // Adds nothing if a T is already on this object; it logs an error and returns the existing
        // component, so duplicate calls share one instance.
        T behavior = gameObject.GetComponent<T>();

        if (behavior == null)
        {
            behavior = (T)gameObject.AddComponent<T>();
        }
        else
        {
            string error = "Trying to add duplicate component " + typeof(T).ToString() + " to " + gameObject.name + " object!";
            Debug.LogError(error);
        }

        return behavior;
    }


    private CityCloudSyncBlobInfo CreateCityCloudSyncInfo()
    {
        return new CityCloudSyncBlobInfo();
    }

    /// <summary>
    /// Builds the core locators in dependency order: coroutines, then net (which needs coroutines),
    /// then services (which needs net). Locator writes happen only while LocatorWriteEnabler is on,
    /// and it is switched off again once these three are set.
    /// </summary>
    private void InitCorePackages()
    {
        _netSettings = new NetSettings();
        _servicesSettings = new ServicesSettings();
        _servicesSettings.WellezoAppId = WellezoConstants.AppId;

        CoroutinesLocator coro = new CoroutinesLocator();

        NetLocator netLoc = new NetLocator(coro, _netSettings);

        ServicesCommonLocator servicesLoc = new ServicesCommonLocator(netLoc, _servicesSettings);

        _trackLoc = new ZTrackLocatorWrapper();

        LocatorWriteEnabler.Enabled = true;
        Locator<ICoroutinesLocator>.Instance = coro;
        Locator<INetLocator>.Instance = netLoc;
        Locator<IServicesCommonLocator>.Instance = servicesLoc;
        LocatorWriteEnabler.Enabled = false;
    }


    /// <summary>
    /// Must run after SVZRuntime is added, because CatalogTimeout is read from it and defaults to
    /// 10 when the key is absent. It also reuses the locators and settings filled by
    /// InitCorePackages.
    /// </summary>
    private void InitIAPPackage()
    {
        InAppPurchaseSettings settings = new InAppPurchaseSettings();
        settings.CallbackGameObjectName = "InAppPurchase";
        settings.ClientSharedKey = WellezoConstants.MecoClientReceiptKey;
        //This needs to match the value used to login to the social network
        settings.GameCode = "ctym";
        settings.TransactionRetryInitialDelay = 15;
        settings.CatalogTimeout = SVZRuntime.GetOrDefault("IAPCatalogTimeout", 10);

        InAppPurchaseLocator iapLocator = new InAppPurchaseLocator(Locator<INetLocator>.Instance, Locator<IServicesCommonLocator>.Instance, _trackLoc, Locator<ICoroutinesLocator>.Instance, _servicesSettings, settings);
        LocatorWriteEnabler.Enabled = true;
        Locator<IInAppPurchaseLocator>.Instance = iapLocator;
        LocatorWriteEnabler.Enabled = false;
    }
}
