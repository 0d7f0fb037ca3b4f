/*
 * Runs the city's job-board projects of four kinds (normal, pushback, timed and drainer) from
 * spawning through completion, and saves and restores them in the user blob. Awake copies tuning
 * settings from the proto database into static fields and subscribes to engine events. When the
 * game load completes, or the player returns from visit mode, ActivateProjectsAndBeginChecking
 * turns on Update. Update then rebuilds the cached pro availability, ambition and obtainable sets
 * every 10 time units and runs SpawnEventsCoroutine every 1 unit. That coroutine lets the
 * Create/Find coroutines collect qualifying protos, hands them to a Pick callback that chooses one
 * by weighted random and creates it, then moves every live project through its states. The pickers
 * call CalculateQInventory before CreateNewCityProject because CalculateCosts and
 * CalculateCostsHelper read the shared _currentQInventory, _currentlyAskedForPros and
 * _baseProsDemand it leaves behind.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Wellezo.Core.Util;
using FacebookSimpleJSON;

/// <summary>
/// Reached through the SVSingleton-backed Instance property, which the static helpers below also
/// use to read the project lists. Awake registers it as a user-blob component, so GetBlobDataToSave
/// and RestoreFromBlobData are the persistence entry points. The static tuning fields are shared by
/// every instance and are overwritten on each Awake.
/// </summary>
public class CityProjectsManager : MonoBehaviour, IUserBlobCallbacksBase, IUserBlobCallbacks2
{
	#region Events
	/// <summary>
	/// CityProjectCreated is raised at the end of CreateNewCityProject, after the project is
	/// activated. CityProjectDeleted comes from HandleDeleteCityProject and CityProjectCompleted
	/// from HandleCompleteCityProject. DeleteCityProject and DeleteAllProjects raise none of them.
	/// </summary>
	public static event CityProject.CityProjectAction CityProjectCreated;
	public static event CityProject.CityProjectAction CityProjectDeleted;
	public static event CityProject.CityProjectAction CityProjectCompleted;

	#endregion

	#region Event Raisers

	/// <summary>
	/// Called only from OnApplicationPause. It passes the live notification dictionary (proto id to
	/// scheduled time), and the caller clears that dictionary right after this returns, so a
	/// handler must copy any entries it wants to keep.
	/// </summary>
	private static void RaisePushbacksScheduled(Dictionary<string, long> pushbacks)
	{
		if (OnPushbackScheduled != null)
		{
			OnPushbackScheduled(pushbacks);
		}
	}

	/// <summary>
	/// Called from SpawnEventsCoroutine with the time of the next timed event, and only when
	/// EVENT_NOTIF_COOLDOWN has passed since the last notification of either kind.
	/// </summary>
	private static void RaiseTimedEventScheduled(long scheduledTime)
	{
		if (OnTimedEventScheduled != null)
		{
			OnTimedEventScheduled(scheduledTime);
		}
	}

	#endregion

	#region Delegates
	/// <summary>
	/// Update raises true on every frame once _nextNormalEventCompletionTime has passed, not only
	/// once. HandleStartCityProject raises false when a normal project starts and pushes that time
	/// forward.
	/// </summary>
	public static event System.Action<bool> CanCompleteNormalCityProjectChanged;
	public static event System.Action<System.Collections.Generic.Dictionary<string, long>> OnPushbackScheduled;
	public static event System.Action<long> OnTimedEventScheduled;

	/// <summary>
	/// Signature of the Pick*CityProject methods. The Create/Find coroutines call it once per pass
	/// with the protos that passed their checks; the list can be empty.
	/// </summary>
	private delegate void FoundQualifiedCityProjectCallback(List<ProtoCityProject> qualifiedProjects, bool bypassRequirements);

	#endregion

	#region Singleton
	/// <summary>
	/// Resolved through SVSingleton on every access instead of being cached in a field.
	/// </summary>
	public static CityProjectsManager Instance
	{
		get
		{
			return SVSingleton<CityProjectsManager>.Get();
		}
	}
	#endregion

	#region Data
	/// <summary>
	/// Used both as the proto id looked up in HandleResourceChanged and as the Data.id that marks a
	/// project as the band-aid drainer in CalculateCosts, RestoreFromBlobData and
	/// GetNumberOfBandaidDrainerEvent.
	/// </summary>
	public const string BANDAID_DRAINER_EVENT = "DrainerBandaid";
	/// <summary>
	/// Fraction of the specialist inventory cap that triggers a band-aid drainer. For example, a
	/// cap of 200 gives (int)(200 * .95) = 190, so the event is considered once the count reaches
	/// 190.
	/// </summary>
	private const float BANDAID_DRAINER_INVENTORY_CAP_THRESHOLD = .95f;
	private const string CITY_PROJECT_DATA_TABLES_PROTOID = "CityProjectDataTables";
	/// <summary>
	/// The proto scans in CreateNormalCityProjects and FindPushbackCityProjects wait for the end of
	/// the frame after this many protos, which spreads a large catalog over several frames.
	/// </summary>
	private const int NUM_PROJECTS_CHECKED_PER_FRAME = 5;

	#region JobBoard Formulas
	/// <summary>
	/// All of these are filled in Awake from proto settings. Q_INVENTORY_INTENSITY,
	/// AMBITION_INTENSITY and DIFFICULTY are multiplied by the experiment difficulty factor, and
	/// HandleOnNewExperimentOverrides recomputes those three along with a few timing values.
	/// </summary>
	public static float Q_INVENTORY_INTENSITY;
	public static float AGE_INTENSITY;
	public static float AMBITION_INTENSITY;
	public static float EXHAUSTION_INTENSITY;
	public static float PRO_AGE_INTENSITY;
	public static float PRO_AMBITION_INTENSITY;
	public static float DEMAND_ALLOWANCE;
	public static float AVAILABILITY_PENALTY;
	public static float STACK_BEND;
	public static float XP_HEART_RATIO;
	public static float COIN_HEART_RATIO;
	public static int GIMME_THRESHOLD;
	public static int GIMME_THRESHOLD_TIMED;
	public static float DIFFICULTY;
	public static float DIFFICULTY_TIMED;
	public static float ASK_CHANCE;

	/// <summary>
	/// Durations in the same units as SVTime.CurrentTime, since they are added directly to it.
	/// </summary>
	public static int NORMAL_EVENT_COOLDOWN;
	public static int NORMAL_EVENT_DISMISSAL_TIME;
	public static int NORMAL_EVENT_COMPLETION_TIME;
	/// <summary>
	/// Added to the current time in HandleStartCityProject when a normal project starts. The result
	/// is the earliest time CanCompleteNormalEvent allows the next normal project to complete.
	/// </summary>
	public static int JOBBOARD_COMPLETION_COOLDOWN;

	/// <summary>
	/// Sets the size of the pushback deck in GenerateFullCycle: ceil(1 / chance) cards. A chance of
	/// 0.25 gives 4 cards.
	/// </summary>
	public static float PUSHBACK_TRIGGER_CHANCE;
	public static float PUSHBACK_HEART_REWARD_MULTIPLIER;
	public static float PUSHBACK_XP_REWARD_MULTIPLIER;
	/// <summary>
	/// Bounds for the delay in ScheduleNewPushbackCityProject. They are passed to the int overload
	/// of Random.Range, which returns values from MIN up to MAX - 1.
	/// </summary>
	public static int PUSHBACK_DELAY_MIN;
	public static int PUSHBACK_DELAY_MAX;

	/// <summary>
	/// SpawnEventsCoroutine adds TIMED_EVENT_DURATION and TIMED_EVENT_COOLDOWN to the current time
	/// after a timed spawn attempt. Awake scales the duration by the experiment's timed-time factor
	/// and floors it.
	/// </summary>
	public static int TIMED_EVENT_DURATION;
	public static int TIMED_EVENT_COOLDOWN;
	public static float TIMED_HEART_REWARD_MULTIPLIER;
	public static float TIMED_XP_REWARD_MULTIPLIER;
	/// <summary>
	/// Range for the hard-currency bonus in CalculateTimedRewardBonus. The int overload of
	/// Random.Range excludes TIMED_HC_REWARD_MAX.
	/// </summary>
	public static int TIMED_HC_REWARD_MIN;
	public static int TIMED_HC_REWARD_MAX;
	#endregion

	#region Drainer Constants for Formulas

	/// <summary>
	/// Bounds for the random gap between drainer spawn checks in SpawnEventsCoroutine. The int
	/// Random.Range excludes the max.
	/// </summary>
	public static int DRAINER_EVENT_COOLDOWN_MIN;
	public static int DRAINER_EVENT_COOLDOWN_MAX;
	public static int DRAINER_EVENT_COMPLETION_TIME = 6;
	public static float DRAINER_CHALLENGE_CHANCE;
	public static int DRAINER_NON_CHALLENGE_THRESHOLD;
	/// <summary>
	/// Scales how much a pro's share of the specialist inventory adds to its weight in
	/// PickDrainerEventCost.
	/// </summary>
	public static float DRAINER_INTENSITY;
	/// <summary>
	/// Lower bound for a regular drainer's stack in CalculateCosts. The computed amount is raised
	/// to at least this value.
	/// </summary>
	public static int DRAINER_MINIMUM_STACK;

	# endregion
	#region Notif Values

	/// <summary>
	/// Awake sets this to 86400 times the experiment's days-between-notifications value; 0.5 days
	/// gives 43200. Pushback and timed notifications share _lastScheduledNotifTime, so either kind
	/// resets the wait for both.
	/// </summary>
	public static long EVENT_NOTIF_COOLDOWN;
	#endregion

	#region Prefabs
	public CityProjectPick _normalProjectsPickPrefab;
	public CityProjectPick _pushbackProjectsPickPrefab;
	public CityProjectPick _timedProjectsPickPrefab;
	public CityProjectPick _drainerProjectsPickPrefab;
	public CityProjectPick _workingProjectsPickPrefab;
	public CityProjectPick _collectableProjectsPickPrefab;
	public CityProjectPick _cooldownProjectsPickPrefab;
	#endregion

	#region Proto Data
	/// <summary>
	/// Replaced by HandleOnNewExperimentOverrides when experiment overrides arrive. Rows, magnetism
	/// tables and tier modifiers are always read from the current instance.
	/// </summary>
	public ProtoCityProjectDataTables CityProjectDataTables { get; private set; }
	#endregion

	#region Local Save Keys

	/// <summary>
	/// Short key names used in the saved blob. RestoreFromBlobData reads by the same constants, so
	/// changing one means data saved under the old key is no longer read back.
	/// </summary>
	private const string NORMAL_PROJECTS_KEY = "p";
	private const string PUSHBACK_PROJECTS_KEY = "pp";
	private const string TIMED_PROJECTS_KEY = "tp";
	private const string DRAINER_PROJECTS_KEY = "dp";
	private const string EVENT_AGES_KEY = "ea";
	private const string PRO_AGES_KEY = "pa";
	private const string PUSHBACK_DECK_OF_CARDS_SEED = "pbseed";
	private const string PUSHBACK_DECK_OF_CARDS_INDEX = "pbidx";
	private const string PUSHBACK_SCHEDULED_EVENTS = "pbse";
	private const string NEXT_TIMED_EVENT = "nte";
	private const string LAST_SCHEDULED_NOTIF = "lsn";
	private const string NEXT_NORMAL_EVENT_COMPLETION_TIME = "nne";
	#endregion

	#region City Project Lists
	/// <summary>
	/// Fixed set of 9 slots in which null marks a free slot. AddNormalCityEvent fills the first
	/// null slot, and the per-level cap in NormalCityProjectCountLessThanMax counts only non-null
	/// entries.
	/// </summary>
	private CityProject[] _normalCityProjects;
	/// <summary>
	/// Live lists that GetActive*Projects return directly, so changes made by callers affect the
	/// manager.
	/// </summary>
	private List<CityProject> _pushbackCityProjects;
	private List<CityProject> _timedCityProjects;
	private List<CityProject> _drainerCityProjects;
	#endregion

	#region Age Helpers
	/// <summary>
	/// Per proto id, a project enters at age 1 (GetCityProjectAge), gains 1 each time it qualifies
	/// but another project is picked, and returns to 1 when picked. GetAgeMagnetism turns this into
	/// pick weight.
	/// </summary>
	private Dictionary<string, int> _cityProjectAges;                               //Int is number of times project as been rejected
	/// <summary>
	/// Read as weights by PickTimedEventCosts, where a missing id counts as 1. It is saved,
	/// restored and cleared like the event ages.
	/// </summary>
	private Dictionary<string, int> _proAges;                                       //Int is number of times project as been rejected
	#endregion

	/// <summary>
	/// Set after the first full CalculateAvailabilityAndAmbition pass. SpawnEventsCoroutine creates
	/// nothing until then.
	/// </summary>
	private bool _cachedDataInitialized = false;
	/// <summary>
	/// Item id to availability score, rebuilt and swapped in whole by
	/// CalculateAvailabilityAndAmbition. It stays null until the first pass, and HasCachedValues
	/// reports whether it has entries.
	/// </summary>
	private Dictionary<string, float> _prosAvailability;
	private Dictionary<string, float> _baseProsDemand;         //total demand count for each pro id - this is used during peep generation
	/// <summary>
	/// Pros reachable by buying a level-1 building whose chain the player owns none of, plus
	/// level-gated craft and attraction outputs. Non-normal projects never ask for these, and only
	/// one normal ask at a time may use them (_usedAmbitiousPro).
	/// </summary>
	private HashSet<string> _prosAmbition = new HashSet<string>();
	private HashSet<string> _prosObtainable = new HashSet<string>();       //pros created from houses and craft or attractions that are lvl 1 and you own the building in the chain of upgrades
	/// <summary>
	/// UpdateAskedForPeeps adds to these totals. HandleDeleteCityProject removes an item's whole
	/// entry rather than subtracting one project's amount.
	/// </summary>
	private Dictionary<string, int> _currentlyAskedForPros = new Dictionary<string, int>();  //current total ask for each pro - this is used to determing magnetism
	/// <summary>
	/// Scratch result of CalculateQInventory: pros still free after subtracting what is already
	/// asked for. Each call overwrites it, and the costing code reads whatever the last call left.
	/// </summary>
	private Dictionary<string, int> _currentQInventory = new Dictionary<string, int>();

	#region Pushback Data
	/// <summary>
	/// Pushback deck state. A seed of 0 means no deck has been generated yet. The seed and index
	/// are saved so the deck can be rebuilt at the same position after a load.
	/// </summary>
	private int _fullCycleSeed;
	private int _fullCycleIndex;
	/// <summary>
	/// Not saved, so it is null after a load and PullFromFullCycle rebuilds it on the next draw.
	/// </summary>
	private FullCycle _pushbackFullCycle;

	/// <summary>
	/// Shared by the pushback notification in OnApplicationPause and the timed notification in
	/// SpawnEventsCoroutine to enforce EVENT_NOTIF_COOLDOWN.
	/// </summary>
	private long _lastScheduledNotifTime;
	/// <summary>
	/// 0 means no normal project has started yet, which Update treats as nothing to announce and
	/// CanCompleteNormalEvent treats as already passed.
	/// </summary>
	private long _nextNormalEventCompletionTime;
	#endregion

	#region Timed Event Data
	/// <summary>
	/// 0 means unset, and SpawnEventsCoroutine replaces it with the current time so the first timed
	/// check runs at once.
	/// </summary>
	private long _nextTimedEvent;
	/// <summary>
	/// Limits timed spawns to one per session. PickTimedCityProject sets it and OnApplicationPause
	/// clears it when the app is paused.
	/// </summary>
	private bool _spawnedTimedEventThisSession;
	#endregion

	#region Proto Caching
	private Dictionary<string, ProtoNormalCityProject> _cachedNormalProtoCityProjects;
	private Dictionary<string, ProtoPushbackCityProject> _cachedPushbackProtoCityProjects;

	#endregion

	#region Scheduled Pushback Events
	/// <summary>
	/// Keyed by pushback proto id, so at most one pending schedule per proto. The count of entries
	/// counts toward the pushback cap. The second dictionary collects entries for the pause
	/// notification and is cleared each pause.
	/// </summary>
	private Dictionary<string, long> _scheduledPushbackEvents;
	private Dictionary<string, long> _sheduledPushbackEventsForLocalNotifs;

	/// <summary>
	/// Id and due time pair used only to hold the pushback schedule in time order.
	/// </summary>
	private class ScheduledPushbackEvent
	{
		public string eventId;
		public long scheduledTime;

		public ScheduledPushbackEvent(string eventId, long scheduledTime)
		{
			this.eventId = eventId;
			this.scheduledTime = scheduledTime;
		}
	}

	/// <summary>
	/// Copy of _scheduledPushbackEvents sorted by due time; CreateScheduledPushbackEvents works
	/// from this list. It is rebuilt only on activation and on resume, so entries scheduled in
	/// between are not due for creation until one of those happens.
	/// </summary>
	private List<ScheduledPushbackEvent> _sortedScheduledPushbackEvents = new List<ScheduledPushbackEvent>();

	/// <summary>
	/// Set when a pushback is scheduled. OnApplicationPause rebuilds the sorted list on resume when
	/// it is set.
	/// </summary>
	private bool _shouldSortPushbackEvents = false;
	#endregion

	/// <summary>
	/// Row of per-level caps for the current player level. It is null until
	/// ActivateProjectsAndBeginChecking or HandleReachLevel runs, and the cap getters and Find*
	/// coroutines dereference it.
	/// </summary>
	private ProtoCityProjectDataTableRow _currentCityProjectDataTableRow;

	#region Starting Peep Position
	/// <summary>
	/// Cells already claimed for project peeps. IsValidCandidateCell checks candidates against this
	/// list, and UnreserveWorldCellToSpawnProjectPeep releases them.
	/// </summary>
	private List<WorldCell> _usedPeepCells = new List<WorldCell>();
	#endregion

	/// <summary>
	/// One-shot building override. FindValidPositionForCityProject tries it before any random
	/// building and clears it on use.
	/// </summary>
	private GameObject _targetBuildingOverride;
	/// <summary>
	/// One-shot peep id. CreateNewCityProject applies it to the next project it activates and then
	/// clears it.
	/// </summary>
	private string _targetPeepOverride;
	/// <summary>
	/// True while an ambitious pro is in use by a project. CalculateCosts sets it,
	/// DeleteCityProject clears it for ambitious projects, and RestoreFromBlobData sets it for
	/// restored ambitious projects.
	/// </summary>
	private bool _usedAmbitiousPro;
	/// <summary>
	/// Set by ActivateProjectsAndBeginChecking. Until then Update does nothing.
	/// </summary>
	private bool _startUpdating;

	/// <summary>
	/// Lead time before _nextNormalEventCompletionTime at which UpdateNormalEvents starts the
	/// job-board collection flow for an in-progress normal project.
	/// </summary>
	private long TRUCK_ANIMATION_TIME = 3;

	private long _nextAvailabilityAndAmbitionCalculation;
	private long _nextSpawnEventCheck;
	private bool _createNormalEvents;
	private bool _createPushbackEvents;
	/// <summary>
	/// 0 means unset. SpawnEventsCoroutine replaces it with the current time, so the first drainer
	/// check runs immediately.
	/// </summary>
	public long _nextDrainerSpawnTime;
	/// <summary>
	/// Snapshot taken by HandleVisitModeChanging when leaving home, and restored by
	/// HandleVisitModeChanged on return.
	/// </summary>
	private BlobSaveDictionary _persistedState;
	#endregion

	#region Lifecycle
	/// <summary>
	/// Loads the data table before the settings because several settings are multiplied by its
	/// experiment fields. It creates every list here so they exist before RestoreFromBlobData or
	/// any callback touches them, then subscribes to engine events that OnDestroy unsubscribes in
	/// the same set.
	/// </summary>
	public void Awake()
	{
		SVGameManager.Instance.RegisterComponentForUserBlob(this);

		CityProjectDataTables = SVProtoDatabase.GetDataByTypeAndId<ProtoCityProjectDataTables>(CITY_PROJECT_DATA_TABLES_PROTOID);
		Q_INVENTORY_INTENSITY = (float)SVProtoDatabase.GetSetting("CityProjects_QInventoryIntensity") * CityProjectDataTables.experimentEventsDifficulty;
		AGE_INTENSITY = (float)SVProtoDatabase.GetSetting("CityProjects_AgeIntensity");
		AMBITION_INTENSITY = (float)SVProtoDatabase.GetSetting("CityProjects_AmbitionIntensity") * CityProjectDataTables.experimentEventsDifficulty;
		EXHAUSTION_INTENSITY = (float)SVProtoDatabase.GetSetting("CityProjects_ExhaustionIntensity");
		PRO_AGE_INTENSITY = (float)SVProtoDatabase.GetSetting("CityProjects_ProAgeIntensity");
		PRO_AMBITION_INTENSITY = (float)SVProtoDatabase.GetSetting("CityProjects_ProAmbitionIntensity");
		DEMAND_ALLOWANCE = (float)SVProtoDatabase.GetSetting("CityProjects_DemandAllowance");
		AVAILABILITY_PENALTY = (float)SVProtoDatabase.GetSetting("CityProjects_AvailabilityPenalty");
		STACK_BEND = (float)SVProtoDatabase.GetSetting("CityProjects_StackBend");
		XP_HEART_RATIO = (float)SVProtoDatabase.GetSetting("CityProjects_XP_Hearts_Ratio");
		COIN_HEART_RATIO = (float)SVProtoDatabase.GetSetting("CityProjects_Coin_Hearts_Ratio");
		GIMME_THRESHOLD = (int)SVProtoDatabase.GetSetting("CityProjects_GimmeThreshold");
		GIMME_THRESHOLD_TIMED = (int)SVProtoDatabase.GetSetting("CityProjects_GimmeThresholdTimed");
		DIFFICULTY = (float)SVProtoDatabase.GetSetting("CityProjects_Difficulty") * CityProjectDataTables.experimentEventsDifficulty;
		DIFFICULTY_TIMED = (float)SVProtoDatabase.GetSetting("CityProjects_DifficultyTimed");
		ASK_CHANCE = (float)SVProtoDatabase.GetSetting("CityProjects_AskChance");

		NORMAL_EVENT_COOLDOWN = (int)SVProtoDatabase.GetSetting("CityProjects_NormalEvent_Cooldown");
		NORMAL_EVENT_DISMISSAL_TIME = (int)SVProtoDatabase.GetSetting("CityProjects_NormalEvent_DismissalTime");
		NORMAL_EVENT_COMPLETION_TIME = (int)SVProtoDatabase.GetSetting("CityProjects_NormalEvent_FinishTime");
		JOBBOARD_COMPLETION_COOLDOWN = (int)SVProtoDatabase.GetSetting("CityProjects_JobBoardCompletionCooldown");

		PUSHBACK_TRIGGER_CHANCE = (float)SVProtoDatabase.GetSetting("CityProjects_PushbackEvent_TriggerChance") * CityProjectDataTables.experimentEventsPushbackFrequency;
		PUSHBACK_HEART_REWARD_MULTIPLIER = (float)SVProtoDatabase.GetSetting("CityProjects_PushbackEvent_HeartRewardMultipler");
		PUSHBACK_XP_REWARD_MULTIPLIER = (float)SVProtoDatabase.GetSetting("CityProjects_PushbackEvent_XPRewardMultipler");
		PUSHBACK_DELAY_MIN = (int)SVProtoDatabase.GetSetting("CityProjects_PushbackEvent_Delay_Min");
		PUSHBACK_DELAY_MAX = (int)SVProtoDatabase.GetSetting("CityProjects_PushbackEvent_Delay_Max");

		TIMED_EVENT_COOLDOWN = (int)SVProtoDatabase.GetSetting("CityProjects_TimedEvent_Cooldown");
		TIMED_EVENT_DURATION = Mathf.FloorToInt((float)SVProtoDatabase.GetSetting("CityProjects_TimedEvent_Duration") * CityProjectDataTables.experimentEventsTimedTime);
		TIMED_HEART_REWARD_MULTIPLIER = (float)SVProtoDatabase.GetSetting("CityProjects_TimedEvent_HeartRewardMultipler");
		TIMED_XP_REWARD_MULTIPLIER = (float)SVProtoDatabase.GetSetting("CityProjects_TimedEvent_XPRewardMultipler");
		TIMED_HC_REWARD_MIN = (int)SVProtoDatabase.GetSetting("CityProjects_TimedEvent_HCRewardMin");
		TIMED_HC_REWARD_MAX = (int)SVProtoDatabase.GetSetting("CityProjects_TimedEvent_HCRewardMax");

		DRAINER_EVENT_COOLDOWN_MIN = (int)SVProtoDatabase.GetSetting("CityProjects_DrainerEvent_Cooldown_Min");
		DRAINER_EVENT_COOLDOWN_MAX = (int)SVProtoDatabase.GetSetting("CityProjects_DrainerEvent_Cooldown_Max");
		DRAINER_CHALLENGE_CHANCE = (float)SVProtoDatabase.GetSetting("CityProjects_DrainerEvent_ChallengeChance");
		DRAINER_NON_CHALLENGE_THRESHOLD = (int)SVProtoDatabase.GetSetting("CityProjects_DrainerEvent_NonChallenge_Threshold");
		DRAINER_INTENSITY = (float)SVProtoDatabase.GetSetting("CityProjects_DrainerEvent_Intensity");
		DRAINER_MINIMUM_STACK = (int)SVProtoDatabase.GetSetting("CityProjects_DrainerEvent_MinimumStackSize");
		// Days are converted to seconds. A value of 2 gives 172800.
		EVENT_NOTIF_COOLDOWN = (long)(86400f * CityProjectDataTables.experimentEventsDaysBetweenNotif);
		// Nine normal slots. HandleVisitModeChanging recreates the set with the same size.
		_normalCityProjects = new CityProject[9];
		_pushbackCityProjects = new List<CityProject>();
		_timedCityProjects = new List<CityProject>();
		_drainerCityProjects = new List<CityProject>();
		_cityProjectAges = new Dictionary<string, int>();
		_proAges = new Dictionary<string, int>();
		_baseProsDemand = new Dictionary<string, float>();
		_scheduledPushbackEvents = new Dictionary<string, long>();
		_sheduledPushbackEventsForLocalNotifs = new Dictionary<string, long>();

		#region Proto Caching
		// Normal and pushback protos are cached once, so later data loaded into the database is
		// not scanned by the spawn coroutines.
		_cachedNormalProtoCityProjects = SVProtoDatabase.GetDataByType<ProtoNormalCityProject>();
		_cachedPushbackProtoCityProjects = SVProtoDatabase.GetDataByType<ProtoPushbackCityProject>();
		#endregion

		#region Register for callbacks
		SVEntityChunkManager.LoadAddedEntitiesComplete += HandleGameDidLoad;
		SVVisitModeManager.VisitModeChanging += HandleVisitModeChanging;
		SVVisitModeManager.VisitModeChanged += HandleVisitModeChanged;

		SVEngineNotifications.EntityMoveIntoNewCell += HandleEntityMoveIntoNewCell;
		SVEngineNotifications.DeletingStreetTile += HandleDeletingStreetTile;
		//Placement callback is used for both picking a building up, and for picking it up and having it simply not be placable - if picked up and placed on geo spawn, doesn't register as a move
		EntityPlacementController.PlacementStorageStarted += HandlePlacementStorageEvent;

		UpgradeableBuilding.UpgradedBuildingStarted += HandleBuildingUpgrade;
		SVLevelManager.ReachLevel += HandleReachLevel;
		SVEngineNotifications.ResourceChanged += HandleResourceChanged;

		SVExperimentManagerBase.OnNewExperimentOverrides += HandleOnNewExperimentOverrides;
		#endregion
	}

	/// <summary>
	/// Removes the same static handlers Awake added so the static events stop calling into a
	/// destroyed instance, then ends any running spawn or calculation coroutines.
	/// </summary>
	private void OnDestroy()
	{
		#region De-Register for callbacks
		SVEntityChunkManager.LoadAddedEntitiesComplete -= HandleGameDidLoad;
		SVVisitModeManager.VisitModeChanging -= HandleVisitModeChanging;
		SVVisitModeManager.VisitModeChanged -= HandleVisitModeChanged;

		SVEngineNotifications.EntityMoveIntoNewCell -= HandleEntityMoveIntoNewCell;
		SVEngineNotifications.DeletingStreetTile -= HandleDeletingStreetTile;
		EntityPlacementController.PlacementStorageStarted -= HandlePlacementStorageEvent;

		UpgradeableBuilding.UpgradedBuildingStarted -= HandleBuildingUpgrade;
		SVLevelManager.ReachLevel -= HandleReachLevel;
		SVEngineNotifications.ResourceChanged -= HandleResourceChanged;

		SVExperimentManagerBase.OnNewExperimentOverrides -= HandleOnNewExperimentOverrides;
		#endregion

		StopAllCoroutines();
	}
	#endregion

	#region Public Methods

	/// <summary>
	/// Only sets a flag. The next SpawnEventsCoroutine pass clears it and runs
	/// CreateNormalCityProjects, so repeated calls before that pass collapse into one run.
	/// </summary>
	public void StartNormalEventSpawning()
	{
		_createNormalEvents = true;
	}
	#endregion

	#region Private Methods
	/// <summary>
	/// Each timer only starts a coroutine, so a run that lasts longer than its interval can overlap
	/// the next one. Nothing runs in visit mode or before activation.
	/// </summary>
	private void Update()
	{
		if (!SVVisitModeManager.VisitMode && _startUpdating)
		{
			long curTime = SVTime.CurrentTime;

			if (curTime >= _nextAvailabilityAndAmbitionCalculation)
			{
				// Availability, ambition and obtainable sets are rebuilt at most once per 10 time
				// units.
				_nextAvailabilityAndAmbitionCalculation = curTime + 10;
				StartCoroutine(CalculateAvailabilityAndAmbition());
			}

			if (curTime >= _nextSpawnEventCheck)
			{
				// Spawning and state updates run at most once per time unit.
				_nextSpawnEventCheck = curTime + 1;
				StartCoroutine(SpawnEventsCoroutine());
			}

			// A 0 completion time means no normal project has started. Once the time passes, the
			// event fires every frame until a new start moves the time forward.
			if (_nextNormalEventCompletionTime > 0 && curTime >= _nextNormalEventCompletionTime)
			{
				if (CanCompleteNormalCityProjectChanged != null)
				{
					CanCompleteNormalCityProjectChanged(true);
				}
			}
		}
	}

	/// <summary>
	/// On pause it sends one notification for pushbacks scheduled since the last pause (subject to
	/// the shared cooldown) and reopens the per-session timed spawn. On resume it rebuilds the
	/// sorted schedule when new pushbacks were added.
	/// </summary>
	private void OnApplicationPause(bool isPaused)
	{
		if (isPaused)
		{
			//Raise Notif of Scheduled Pushback Events with total count of scheduledevents
			if (_sheduledPushbackEventsForLocalNotifs.Count > 0)
			{
				long curTime = SVTime.CurrentTime;
				if (_lastScheduledNotifTime + EVENT_NOTIF_COOLDOWN <= curTime)
				{
					RaisePushbacksScheduled(_sheduledPushbackEventsForLocalNotifs);
					_lastScheduledNotifTime = SVTime.CurrentTime;
				}

				// Cleared even when the cooldown suppressed the notification, so those schedules
				// are not reported at a later pause.
				_sheduledPushbackEventsForLocalNotifs.Clear();
			}
			// reset this bool to enable checks for a timed event per session.
			_spawnedTimedEventThisSession = false;
		}
		else
		{
			if (_shouldSortPushbackEvents)
			{
				SortScheduledPushbackEvents();
				_shouldSortPushbackEvents = false;
			}
		}
	}

	/// <summary>
	/// Fills _currentQInventory with owned count minus asked-for count, keeping only positive
	/// results. For a project, only its definite and variable cost items are counted; for null,
	/// every specialist in inventory is counted. An item listed in both cost arrays would be added
	/// twice, and Dictionary.Add throws on the second.
	/// </summary>
	private void CalculateQInventory(ProtoCityProject protoCityProject)
	{
		_currentQInventory.Clear();

		if (protoCityProject != null)
		{
			if (protoCityProject.projectDefiniteCosts != null)
			{
				for (int i = 0, icount = protoCityProject.projectDefiniteCosts.Length; i < icount; i++)
				{
					ProtoItemAmount cost = protoCityProject.projectDefiniteCosts[i];
					int amount = InventoryHelper.GetItemCount(cost.item);
					int currentlyAskedForAmount = 0;
					_currentlyAskedForPros.TryGetValue(cost.item, out currentlyAskedForAmount);
					// Mathf.Clamp(x, 0, x) turns a negative x into 0 and leaves others unchanged.
					// Owning 10 with 4 asked for stores 6; owning 3 with 5 asked for stores
					// nothing.
					int count = Mathf.Clamp(amount - currentlyAskedForAmount, 0, amount - currentlyAskedForAmount);
					if (count > 0)
					{
						_currentQInventory.Add(cost.item, count);
					}
				}
			}

			if (protoCityProject.projectVariableCosts != null)
			{
				for (int i = 0, icount = protoCityProject.projectVariableCosts.Length; i < icount; i++)
				{
					ProtoItemAmount cost = protoCityProject.projectVariableCosts[i];
					int amount = InventoryHelper.GetItemCount(cost.item);
					int currentlyAskedForAmount = 0;
					_currentlyAskedForPros.TryGetValue(cost.item, out currentlyAskedForAmount);
					int count = Mathf.Clamp(amount - currentlyAskedForAmount, 0, amount - currentlyAskedForAmount);
					if (count > 0)
					{
						_currentQInventory.Add(cost.item, count);
					}
				}
			}
		}
		else
		{
			foreach (KeyValuePair<string, int> resourceAmount in InventoryHelper.SpecialistInventory.Items)
			{
				int currentlyAskedForAmount = 0;
				_currentlyAskedForPros.TryGetValue(resourceAmount.Key, out currentlyAskedForAmount);
				int count = Mathf.Clamp(resourceAmount.Value - currentlyAskedForAmount, 0, resourceAmount.Value - currentlyAskedForAmount);
				if (count > 0)
				{
					_currentQInventory.Add(resourceAmount.Key, count);
				}
			}
		}
	}

	/// <summary>
	/// Walks the upgrade chain through nextLevelId from the given building and returns true as soon
	/// as any level has an entity in the world. For a chain L1 to L2 to L3 where only L3 is placed,
	/// asking about L1 returns true. Only later levels are visited, never earlier ones.
	/// </summary>
	private bool OwnsBuildingInChain(string baseBuildingId)
	{
		bool ownsBuilding = false;

		string curBuildingId = baseBuildingId;
		while (!ownsBuilding && !string.IsNullOrEmpty(curBuildingId))
		{
			if (SVEntitiesManager.GetNumEntitiesOnWorldById(curBuildingId) > 0)
			{
				ownsBuilding = true;

				break;
			}
			else
			{
				ProtoUpgradeableBuilding protoUpgradeableBuilding = SVProtoDatabase.GetDataByTypeAndId<ProtoUpgradeableBuilding>(curBuildingId);
				curBuildingId = protoUpgradeableBuilding.nextLevelId;
			}
		}

		return ownsBuilding;
	}

	/// <summary>
	/// True once the availability map has entries. CreateNormalCityProjects and
	/// FindPushbackCityProjects poll this every second before scanning.
	/// </summary>
	public bool HasCachedValues()
	{
		if (_prosAvailability != null && _prosAvailability.Count > 0)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// With the experiment cooldown off this is always true. Otherwise it compares against
	/// _nextNormalEventCompletionTime, which is 0 and so always passed until a normal project
	/// starts.
	/// </summary>
	public bool CanCompleteNormalEvent()
	{
		bool retVal = false;
		if (!CityProjectDataTables.experimentEventsUseCooldown)
		{
			retVal = true;
		}
		else if (SVTime.CurrentTime >= _nextNormalEventCompletionTime)
		{
			retVal = true;
		}
		return retVal;
	}

	/// <summary>
	/// Builds new availability, ambition and obtainable collections and swaps them in only at the
	/// end, so readers never see a half-built set. Houses go first and yield every 10 unlocked
	/// houses. Crafts come next because their availability is derived from the specialist inputs
	/// already in the map, and attractions come last.
	/// </summary>
	private IEnumerator CalculateAvailabilityAndAmbition()
	{
		HashSet<string> newProsAmbition = new HashSet<string>();
		HashSet<string> newProsObtainable = new HashSet<string>();
		Dictionary<string, float> newProsAvailability = new Dictionary<string, float>();

		int numEntitiesVisited = 0;

		ProtoHouse protoHouse = null;
		Dictionary<string, ProtoHouse> allProtoHouses = SVProtoDatabase.GetDataByType<ProtoHouse>();
		foreach (KeyValuePair<string, ProtoHouse> housePair in allProtoHouses)
		{
			protoHouse = housePair.Value;
			if (protoHouse.IsMarketInfoUnlocked())
			{
				int numOwned = SVEntitiesManager.GetNumEntitiesOnWorldById(housePair.Key);

				// A house contributes its owned count, or 1 when it is an unowned level-1 house
				// whose chain has nothing placed. An unowned upgrade level contributes 0. With 3
				// copies placed, each drop reward gains 3.
				int availabiltyProvided = 0;
				if (numOwned > 0)
				{
					availabiltyProvided = numOwned;
				}
				else
				{
					if (protoHouse.level == 1)
					{
						//check if you own the building in the chain - not just the specific upgrade
						bool ownsBuildingInChain = OwnsBuildingInChain(protoHouse.id);
						if (!ownsBuildingInChain)
						{
							availabiltyProvided = 1;
						}
					}
				}

				ProtoDropTable dropTable = protoHouse.harvestDropTable;
				CalculateAvailabilityHelper(availabiltyProvided, dropTable, newProsAvailability);

				// Level-1 house drops go to ambition when nothing in the chain is placed and to
				// obtainable when something is. Houses above level 1 add to neither set.
				if (protoHouse.level == 1 && !OwnsBuildingInChain(housePair.Key))
				{
					CalculateAmbitionHelper(dropTable, newProsAmbition);
				}
				else if (protoHouse.level == 1 && OwnsBuildingInChain(housePair.Key))
				{
					// we need to calculate our peeps that are obtainable as well here
					CalculateAmbitionHelper(dropTable, newProsObtainable);
				}

				if (++numEntitiesVisited >= 10)
				{
					numEntitiesVisited = 0;
					yield return new WaitForEndOfFrame();
				}
			}
		}

		allProtoHouses = null;

		ProtoCraft protoCraft = null;
		Dictionary<string, ProtoCraft> allProtoCraft = SVProtoDatabase.GetDataByType<ProtoCraft>();
		foreach (KeyValuePair<string, ProtoCraft> craftPair in allProtoCraft)
		{
			protoCraft = craftPair.Value;
			IProtoMarketInfo marketInfo = (IProtoMarketInfo)protoCraft;
			if (marketInfo.IsMarketInfoUnlocked())
			{
				CalculateAvailabilityHelper(protoCraft, newProsAvailability);
				CalculateAmbitionHelper(protoCraft, newProsAmbition);

				if (protoCraft.level == 1 && OwnsBuildingInChain(protoCraft.id))
				{
					CalculateObtainableHelper(protoCraft, newProsObtainable);
				}
			}
		}

		allProtoCraft = null;

		ProtoAttraction protoAttraction = null;
		Dictionary<string, ProtoAttraction> allProtoAttraction = SVProtoDatabase.GetDataByType<ProtoAttraction>();
		foreach (KeyValuePair<string, ProtoAttraction> attractionPair in allProtoAttraction)
		{
			protoAttraction = attractionPair.Value;
			IProtoMarketInfo marketInfo = (IProtoMarketInfo)protoAttraction;
			if (marketInfo.IsMarketInfoUnlocked())
			{
				CalculateAvailabilityHelper(protoAttraction, newProsAvailability);
				CalculateAmbitionHelper(protoAttraction, newProsAmbition);

				if (protoAttraction.level == 1 && OwnsBuildingInChain(protoAttraction.id))
				{
					CalculateObtainableHelper(protoAttraction, newProsObtainable);
				}
			}
		}

		allProtoAttraction = null;

		// References are swapped in together, after all three building kinds are processed.
		_prosAvailability = newProsAvailability;
		_prosAmbition = newProsAmbition;
		_prosObtainable = newProsObtainable;

		newProsAvailability = null;
		newProsAmbition = null;
		newProsObtainable = null;

		_cachedDataInitialized = true;
	}

	/// <summary>
	/// Adds every reward item of each drop entry with a positive drop rate. Entries with a rate of
	/// 0 are ignored.
	/// </summary>
	private void CalculateAmbitionHelper(ProtoDropTable dropTable, HashSet<string> proAmbition)
	{
		if (dropTable != null && dropTable.dropItems != null)
		{
			foreach (ProtoDropItem dropItem in dropTable.dropItems)
			{
				if (dropItem.dropRate > 0)
				{
					foreach (ProtoItemAmount itemAmount in dropItem.rewards)
					{
						if (!proAmbition.Contains(itemAmount.item))
						{
							proAmbition.Add(itemAmount.item);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Adds the Specialists-inventory rewards of each order option. This happens either when the
	/// craft is level 1 with no placed building in its chain, or when the option is level-gated at
	/// exactly the player's current level. With a prerequisite of level 12, its rewards count only
	/// while the player is level 12.
	/// </summary>
	private void CalculateAmbitionHelper(ProtoCraft protoCraft, HashSet<string> proAmbition)
	{
		int level = SVLevelManager.Instance.Level;

		if (protoCraft.productionOrderOptionIds != null)
		{
			foreach (string productionOrderId in protoCraft.productionOrderOptionIds)
			{
				ProtoProductionOrderOption protoProductionOrderOption = SVProtoDatabase.GetDataByTypeAndId<ProtoProductionOrderOption>(productionOrderId);
				if (protoProductionOrderOption != null)
				{
					//customers demand special products, which are usually locked behind level requirements
					//jealous that people have received special products when they don't have the level yet
					//so we're only going to include special products when player's level meets the requirement.
					//an exception is added for base upgrade because it is the only time we give out level 2 product 
					//upon harvesting level 1 peers or service providers
					bool isBaseUpgrade = protoCraft.level == 1 && !OwnsBuildingInChain(protoCraft.id);
					bool isProductionUpgrade = protoProductionOrderOption.unlockPrereq != null &&
						protoProductionOrderOption.unlockPrereq.Kind == ProtoOrderUnlockPrereq.KindType.Level &&
							level == protoProductionOrderOption.unlockPrereq.count;

					if (isBaseUpgrade || isProductionUpgrade)
					{
						foreach (ProtoItemAmount itemAmount in protoProductionOrderOption.investment.rewards)
						{
							ProtoItem protoItem = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(itemAmount.item);
							if (protoItem.targetInventory == "Specialists" && !proAmbition.Contains(itemAmount.item))
							{
								proAmbition.Add(itemAmount.item);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Same rules as the craft overload, but the pro added is the attraction's single output from
	/// GetAttractionOutput, not the option's rewards.
	/// </summary>
	private void CalculateAmbitionHelper(ProtoAttraction protoAttraction, HashSet<string> proAmbition)
	{
		int level = SVLevelManager.Instance.Level;

		if (protoAttraction.productionOrderOptionIds != null)
		{
			foreach (string productionOrderId in protoAttraction.productionOrderOptionIds)
			{
				ProtoProductionOrderOption protoProductionOrderOption = SVProtoDatabase.GetDataByTypeAndId<ProtoProductionOrderOption>(productionOrderId);
				if (protoProductionOrderOption != null)
				{
					bool isBaseUpgrade = protoAttraction.level == 1 && !OwnsBuildingInChain(protoAttraction.id);
					bool isProductionUpgrade = protoProductionOrderOption.unlockPrereq != null &&
						protoProductionOrderOption.unlockPrereq.Kind == ProtoOrderUnlockPrereq.KindType.Level &&
							level == protoProductionOrderOption.unlockPrereq.count;

					if (isBaseUpgrade || isProductionUpgrade)
					{
						ProtoItemAmount itemAmount = GetAttractionOutput(protoAttraction);
						if (itemAmount != null && !proAmbition.Contains(itemAmount.item))
						{
							proAmbition.Add(itemAmount.item);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Follows the first mastery bucket to its drop table and returns the first reward of the first
	/// drop item. It logs an error and returns null when the mastery or the drop table is missing
	/// or empty, and returns null without logging when that first drop item has no rewards.
	/// </summary>
	private ProtoItemAmount GetAttractionOutput(ProtoAttraction protoAttraction)
	{
		ProtoItemAmount itemAmount = null;
		string masteryId = protoAttraction.protoMasteryTableID;
		ProtoMastery protoMastery = SVProtoDatabase.GetDataByTypeAndId<ProtoMastery>(masteryId);
		if (protoMastery != null && protoMastery.buckets.Length > 0)
		{
			string dropTableId = protoMastery.buckets[0].stringValue;

			ProtoDropTable protoDropTable = SVProtoDatabase.GetDataByTypeAndId<ProtoDropTable>(dropTableId);
			if (protoDropTable != null && protoDropTable.dropItems.Length > 0)
			{
				if (protoDropTable.dropItems[0].rewards.Length > 0)
				{
					itemAmount = protoDropTable.dropItems[0].rewards[0];
				}
			}
			else
			{
				Debug.LogError("DropTable: " + dropTableId + " is undefined or has 0 dropItems defined");
			}
		}
		else
		{
			Debug.LogError("Mastery: " + masteryId + " is undefined or has 0 buckets defined");
		}

		return itemAmount;
	}

	/// <summary>
	/// Adds every Specialists-inventory reward of each order option, with no level or prerequisite
	/// condition.
	/// </summary>
	private void CalculateObtainableHelper(ProtoCraft protoCraft, HashSet<string> proObtainable)
	{
		if (protoCraft.productionOrderOptionIds != null)
		{
			foreach (string productionOrderId in protoCraft.productionOrderOptionIds)
			{
				ProtoProductionOrderOption protoProductionOrderOption = SVProtoDatabase.GetDataByTypeAndId<ProtoProductionOrderOption>(productionOrderId);
				if (protoProductionOrderOption != null)
				{
					foreach (ProtoItemAmount itemAmount in protoProductionOrderOption.investment.rewards)
					{
						ProtoItem protoItem = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(itemAmount.item);

						if (protoItem.targetInventory == "Specialists")
						{
							proObtainable.Add(itemAmount.item);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// The attraction's single output from GetAttractionOutput is the only pro it marks obtainable.
	/// </summary>
	private void CalculateObtainableHelper(ProtoAttraction protoAttraction, HashSet<string> proObtainable)
	{
		ProtoItemAmount itemAmount = GetAttractionOutput(protoAttraction);
		if (itemAmount != null)
		{
			proObtainable.Add(itemAmount.item);
		}
	}

	/// <summary>
	/// Adds the given availability to every reward of each positive-rate drop entry, once per
	/// entry. An item in two entries of the same table gains the amount twice.
	/// </summary>
	private void CalculateAvailabilityHelper(int availability, ProtoDropTable dropTable, Dictionary<string, float> proAvailability)
	{
		if (dropTable != null && dropTable.dropItems != null)
		{
			foreach (ProtoDropItem dropItem in dropTable.dropItems)
			{
				if (dropItem.dropRate > 0)
				{
					foreach (ProtoItemAmount itemAmount in dropItem.rewards)
					{
						float totalAvailability;
						if (!proAvailability.TryGetValue(itemAmount.item, out totalAvailability))
						{
							totalAvailability = 0.0f;
						}

						totalAvailability += availability;

						proAvailability[itemAmount.item] = totalAvailability;
					}
				}
			}
		}
	}

	/// <summary>
	/// For each unlocked order option, it takes the smallest of available / needed across the
	/// option's specialist inputs and assigns that to each specialist output, overwriting any
	/// earlier value. Inputs with no availability entry are skipped. With inputs A (6 available,
	/// needs 2, ratio 3) and B (4 available, needs 1, ratio 4), the outputs get 3.
	/// </summary>
	private void CalculateAvailabilityHelper(ProtoCraft protoCraft, Dictionary<string, float> proAvailability)
	{
		if (protoCraft.productionOrderOptionIds != null)
		{
			foreach (string productionOrderId in protoCraft.productionOrderOptionIds)
			{
				ProtoProductionOrderOption protoProductionOrderOption = SVProtoDatabase.GetDataByTypeAndId<ProtoProductionOrderOption>(productionOrderId);
				if (protoProductionOrderOption != null && protoProductionOrderOption.unlockPrereq != null && protoProductionOrderOption.unlockPrereq.Met())
				{
					float minAvailableSpecialistCrafts = 0.0f;

					foreach (ProtoItemAmount costAmount in protoProductionOrderOption.investment.costs)
					{
						ProtoItem protoItem = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(costAmount.item);

						if (protoItem.targetInventory == "Specialists")
						{
							float availableSpecialists;
							if (!proAvailability.TryGetValue(costAmount.item, out availableSpecialists))
							{
								continue;
							}

							if (minAvailableSpecialistCrafts == 0)
							{
								minAvailableSpecialistCrafts = availableSpecialists / costAmount.amount;
							}
							else
							{
								minAvailableSpecialistCrafts = Mathf.Min(minAvailableSpecialistCrafts, availableSpecialists / costAmount.amount);
							}
						}
					}

					foreach (ProtoItemAmount itemAmount in protoProductionOrderOption.investment.rewards)
					{
						ProtoItem protoItem = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(itemAmount.item);
						if (protoItem.targetInventory == "Specialists")
						{
							proAvailability[itemAmount.item] = minAvailableSpecialistCrafts;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Unlike the craft overload, one running minimum covers the inputs of all unlocked options
	/// together, and the result is assigned once to the attraction's single output after the loop.
	/// </summary>
	private void CalculateAvailabilityHelper(ProtoAttraction protoAttraction, Dictionary<string, float> proAvailability)
	{
		if (protoAttraction.productionOrderOptionIds != null)
		{
			float minAvailableSpecialistCrafts = 0.0f;
			foreach (string productionOrderId in protoAttraction.productionOrderOptionIds)
			{
				ProtoProductionOrderOption protoProductionOrderOption = SVProtoDatabase.GetDataByTypeAndId<ProtoProductionOrderOption>(productionOrderId);
				if (protoProductionOrderOption != null && protoProductionOrderOption.unlockPrereq != null && protoProductionOrderOption.unlockPrereq.Met())
				{
					foreach (ProtoItemAmount costAmount in protoProductionOrderOption.investment.costs)
					{
						ProtoItem protoItem = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(costAmount.item);

						if (protoItem.targetInventory == "Specialists")
						{
							float availableSpecialists;
							if (!proAvailability.TryGetValue(costAmount.item, out availableSpecialists))
							{
								continue;
							}

							if (minAvailableSpecialistCrafts == 0)
							{
								minAvailableSpecialistCrafts = availableSpecialists / costAmount.amount;
							}
							else
							{
								minAvailableSpecialistCrafts = Mathf.Min(minAvailableSpecialistCrafts, availableSpecialists / costAmount.amount);
							}
						}
					}
				}
			}

			ProtoItemAmount itemAmount = GetAttractionOutput(protoAttraction);
			if (itemAmount != null)
			{
				proAvailability[itemAmount.item] = minAvailableSpecialistCrafts;
			}
		}
	}

	/// <summary>
	/// Picks a house with a PushbackEventTarget that is not locked out, weighted by exhaustion
	/// weight. With weights 1 and 3 and a draw of 2, the running sum is 1 then 4, so the second
	/// house is chosen. It returns null when no house qualifies.
	/// </summary>
	private PushbackEventTarget PickHouseForPushback(ProtoCityProject project)
	{
		float totalWeight = 0;
		List<PushbackEventTarget> validTargets = new List<PushbackEventTarget>();

		HashSet<GameObject> targetBuildingsOnBoard = SVEntitiesManager.GetWorldEntitiesByGroupName("house");
		foreach (GameObject targetBuilding in targetBuildingsOnBoard)
		{
			PushbackEventTarget pushbackTarget = targetBuilding.GetComponent<PushbackEventTarget>();

			if (pushbackTarget != null)
			{
				if (pushbackTarget.IsLockedOut)
				{
					continue;
				}
				validTargets.Add(pushbackTarget);
				totalWeight += pushbackTarget.GetExhaustionWeight();
			}
		}

		float rand = Random.Range(0, totalWeight);
		float curWeight = 0;
		PushbackEventTarget target = null;

		foreach (PushbackEventTarget pushbackTarget in validTargets)
		{
			curWeight += pushbackTarget.GetExhaustionWeight();
			if (curWeight >= rand)
			{
				target = pushbackTarget;
				break;
			}
		}

		return target;
	}

	/// <summary>
	/// Each funding draws one card from the pushback deck, but only while live plus scheduled
	/// pushbacks are under the level cap and no pushback search is running. A hit sets the flag
	/// that SpawnEventsCoroutine consumes. It returns before activation because the level row is
	/// still null.
	/// </summary>
	public void BusinessWasFunded()
	{
		if (_currentCityProjectDataTableRow == null)
		{
			return;
		}

		int allowedPushbackEvents = _currentCityProjectDataTableRow.allowedPushbackEvents;

		if ((_pushbackCityProjects.Count + _scheduledPushbackEvents.Count < allowedPushbackEvents) && !_searchingForPushback)
		{
			bool spawnPushback = PullFromFullCycle();
			if (spawnPushback)
			{
				_createPushbackEvents = true;
			}
		}
	}

	/// <summary>
	/// Loads the level row first because the cap checks in the coroutines dereference it. It then
	/// orders any restored schedule, requests normal spawning and enables Update.
	/// </summary>
	private void ActivateProjectsAndBeginChecking()
	{
		_currentCityProjectDataTableRow = CityProjectDataTables.GetRowForLevelEqualAndAbove(SVLevelManager.Instance.Level);

		SortScheduledPushbackEvents();
		StartNormalEventSpawning();

		_startUpdating = true;
	}

	/// <summary>
	/// Rebuilds the sorted list from the dictionary in ascending due time, so entries that are no
	/// longer scheduled disappear.
	/// </summary>
	private void SortScheduledPushbackEvents()
	{
		if (_sortedScheduledPushbackEvents == null || _sortedScheduledPushbackEvents == null)
		{
			return;
		}
		_sortedScheduledPushbackEvents.Clear();

		foreach (KeyValuePair<string, long> scheduledEvent in _scheduledPushbackEvents)
		{
			_sortedScheduledPushbackEvents.Add(new ScheduledPushbackEvent(scheduledEvent.Key, scheduledEvent.Value));
		}

		_sortedScheduledPushbackEvents.Sort((a, b) => { return a.scheduledTime.CompareTo(b.scheduledTime); });
	}

	/// <summary>
	/// Timers still at 0 are set to now so those spawns are checked at once. When the caches are
	/// ready, it runs normal, pushback, timed and drainer spawning in that order, waiting for each,
	/// and then creates due scheduled pushbacks. The Update*Events calls run on every pass, even
	/// before the caches are ready.
	/// </summary>
	private IEnumerator SpawnEventsCoroutine()
	{
		if (_nextDrainerSpawnTime == 0)
			_nextDrainerSpawnTime = SVTime.CurrentTime;

		if (_nextTimedEvent == 0)
		{
			_nextTimedEvent = SVTime.CurrentTime;
		}

		if (_cachedDataInitialized)
		{
			#region Normal Events

			if (_createNormalEvents)
			{
				// Cleared before the run starts, so a request made while the run is in progress is
				// kept for the next pass.
				_createNormalEvents = false;
				yield return StartCoroutine(CreateNormalCityProjects(PickNormalCityProject, false));
			}

			#endregion
			#region Pushback Events

			if (_createPushbackEvents)
			{
				_createPushbackEvents = false;
				yield return StartCoroutine(FindPushbackCityProjects(PickPushbackCityProject, false));
			}

			#endregion
			#region Timed Events

			// At most one timed attempt per session. The next time is pushed forward whether or
			// not a project was created.
			if (!_spawnedTimedEventThisSession && SVTime.CurrentTime >= _nextTimedEvent)
			{
				yield return StartCoroutine(FindTimedCityProjects(PickTimedCityProject, false));

				// With a cooldown of 3600 and a duration of 600, the next check is 4200 after this
				// one.
				_nextTimedEvent = SVTime.CurrentTime + TIMED_EVENT_COOLDOWN + TIMED_EVENT_DURATION;

				long curTime = SVTime.CurrentTime;
				if (_lastScheduledNotifTime + EVENT_NOTIF_COOLDOWN <= curTime)
				{
					RaiseTimedEventScheduled(_nextTimedEvent);
					_lastScheduledNotifTime = curTime;
				}
			}

			#endregion
			#region Drainer Events

			if (SVTime.CurrentTime >= _nextDrainerSpawnTime)
			{
				yield return StartCoroutine(FindDrainerCityProjects(PickDrainerCityProject, false));

				// The int overload excludes DRAINER_EVENT_COOLDOWN_MAX. The next check is
				// scheduled even when nothing was spawned.
				long cooldown = Random.Range(DRAINER_EVENT_COOLDOWN_MIN, DRAINER_EVENT_COOLDOWN_MAX);

				_nextDrainerSpawnTime = SVTime.CurrentTime + cooldown;
			}

			#endregion
			CreateScheduledPushbackEvents();
		}
		UpdateNormalEvents();
		UpdatePushbackEvents();
		UpdateTimedEvents();
		UpdateDrainerEvents();
	}

	/// <summary>
	/// Counts occupied slots and returns false as soon as the count reaches the level's allowance.
	/// With an allowance of 3 and two occupied slots it returns true.
	/// </summary>
	private bool NormalCityProjectCountLessThanMax()
	{
		int allowedNormalProjects = _currentCityProjectDataTableRow.allowedNormalEvents;

		int count = 0;
		for (int i = 0; i < _normalCityProjects.Length; i++)
		{
			CityProject project = _normalCityProjects[i];
			if (project != null)
			{
				count++;

				if (count >= allowedNormalProjects)
				{
					return false;
				}
			}
		}

		return true;
	}

	private bool _creatingNormalEvents;
	/// <summary>
	/// Repeats passes until the normal cap is reached. Each pass waits for cached availability,
	/// collects protos that can be created and qualify, and lets the callback create at most one.
	/// With bypassUnlockRequirements true, no proto is added to the list.
	/// </summary>
	private IEnumerator CreateNormalCityProjects(FoundQualifiedCityProjectCallback findCompleteCallback, bool bypassUnlockRequirements)
	{
		if (_creatingNormalEvents)
		{
			yield return null;
		}

		_creatingNormalEvents = true;

		// Max for current level is not exceeded, create new project
		List<ProtoCityProject> qualifiedNormalProjects = new List<ProtoCityProject>();

		while (NormalCityProjectCountLessThanMax())
		{
			qualifiedNormalProjects.Clear();

			int numProjectsCheckedCounter = 0;

			// Availability must exist before IsCityProjectQualified reads _prosAvailability.
			while (!HasCachedValues())
			{
				yield return new WaitForSeconds(1.0f);
			}

			foreach (ProtoNormalCityProject project in _cachedNormalProtoCityProjects.Values)
			{
				if (CanCreateCityProject(project, bypassUnlockRequirements))
				{
					if (!bypassUnlockRequirements)
					{
						bool isQualified = IsCityProjectQualified(project);
						if (isQualified)
						{
							qualifiedNormalProjects.Add(project);
						}
					}
				}

				if (++numProjectsCheckedCounter >= NUM_PROJECTS_CHECKED_PER_FRAME)
				{
					numProjectsCheckedCounter = 0;
					yield return new WaitForEndOfFrame();
				}
			}

			if (findCompleteCallback != null)
			{
				findCompleteCallback(qualifiedNormalProjects, bypassUnlockRequirements);
			}

			// A pass that created nothing is tried again next frame, not in this one (with fewer projects
			// than NUM_PROJECTS_CHECKED_PER_FRAME the checks above never yield).
			yield return null;
		}
		_creatingNormalEvents = false;
	}

	private bool _searchingForPushback;
	/// <summary>
	/// Makes one pass over the cached pushback protos. Scheduled pushbacks count toward the cap.
	/// While it runs, _searchingForPushback stops BusinessWasFunded from drawing cards; the flag is
	/// not set when the cap check exits early.
	/// </summary>
	private IEnumerator FindPushbackCityProjects(FoundQualifiedCityProjectCallback findCompleteCallback, bool bypassUnlockRequirements)
	{
		List<ProtoCityProject> qualifiedPushbackProjects = new List<ProtoCityProject>();
		int numAllowedPushbackEvents = _currentCityProjectDataTableRow.allowedPushbackEvents;

		if ((_pushbackCityProjects.Count + _scheduledPushbackEvents.Count) >= numAllowedPushbackEvents)
		{
			yield break;
		}
		_searchingForPushback = true;

		int numProjectsCheckedCounter = 0;

		while (!HasCachedValues())
		{
			yield return new WaitForSeconds(1.0f);
		}

		foreach (ProtoPushbackCityProject project in _cachedPushbackProtoCityProjects.Values)
		{
			if (CanCreateCityProject(project, bypassUnlockRequirements))
			{
				if (!bypassUnlockRequirements)
				{
					bool isQualified = IsCityProjectQualified(project);
					if (isQualified)
					{
						qualifiedPushbackProjects.Add(project);
					}
				}
			}

			if (++numProjectsCheckedCounter >= NUM_PROJECTS_CHECKED_PER_FRAME)
			{
				numProjectsCheckedCounter = 0;
				yield return new WaitForEndOfFrame();
			}
		}

		if (findCompleteCallback != null)
		{
			findCompleteCallback(qualifiedPushbackProjects, bypassUnlockRequirements);
		}
		_searchingForPushback = false;
	}

	/// <summary>
	/// Considers only the BlockParty01 proto and skips the qualification check. An empty list still
	/// reaches the callback, which then does nothing.
	/// </summary>
	private IEnumerator FindTimedCityProjects(FoundQualifiedCityProjectCallback findCompleteCallback, bool bypassUnlockRequirements)
	{
		List<ProtoCityProject> qualifiedTimedProjects = new List<ProtoCityProject>();
		int numAllowedTimedEvents = _currentCityProjectDataTableRow.allowedTimedEvents;

		if (_timedCityProjects.Count >= numAllowedTimedEvents)
		{
			yield break;
		}

		ProtoTimedCityProject timedCityProject = SVProtoDatabase.GetDataByTypeAndId<ProtoTimedCityProject>("BlockParty01");

		if (timedCityProject != null && CanCreateCityProject(timedCityProject, false))
		{
			qualifiedTimedProjects.Add(timedCityProject);
		}

		if (findCompleteCallback != null)
		{
			findCompleteCallback(qualifiedTimedProjects, false);
		}
	}

	/// <summary>
	/// Considers only the Drainer01 proto. It qualifies only when some specialist is not already
	/// fully asked for. CalculateQInventory(null) also leaves that whole-inventory result in place
	/// for the drainer's costing.
	/// </summary>
	private IEnumerator FindDrainerCityProjects(FoundQualifiedCityProjectCallback findCompleteCallback, bool bypassUnlockRequirements)
	{
		List<ProtoCityProject> qualifiedDrainerProjects = new List<ProtoCityProject>();
		int numAllowedDrainerEvents = _currentCityProjectDataTableRow.allowedDrainerEvents;

		if (_drainerCityProjects.Count >= numAllowedDrainerEvents)
		{
			yield break;
		}

		ProtoDrainerCityProject drainerCityProject = SVProtoDatabase.GetDataByTypeAndId<ProtoDrainerCityProject>("Drainer01");
		if (drainerCityProject != null && CanCreateCityProject(drainerCityProject, false))
		{
			CalculateQInventory(null);

			if (_currentQInventory.Count > 0)
			{
				qualifiedDrainerProjects.Add(drainerCityProject);
			}
		}

		if (findCompleteCallback != null)
		{
			findCompleteCallback(qualifiedDrainerProjects, false);
		}
	}

	/// <summary>
	/// Chooses one proto by magnetism and checks again that it can still be created, since the scan
	/// may have spanned frames. It then loads Q inventory for the pick's items, resets the pick's
	/// age and ages every other candidate before creating the project.
	/// </summary>
	private void PickNormalCityProject(List<ProtoCityProject> normalCityProjects, bool bypassUnlockRequirements)
	{
		ProtoCityProject pick = PickQualifiedCityProject(normalCityProjects);

		if (pick != null && CanCreateCityProject(pick, bypassUnlockRequirements))
		{
			CalculateQInventory(pick);

			int count = normalCityProjects.Count;
			for (int i = 0; i < count; i++)
			{
				if (pick == normalCityProjects[i])
				{
					ResetCityProjectAge(normalCityProjects[i]);
				}
				else
				{
					IncrementCityProjectAge(normalCityProjects[i]);
				}
			}

			CreateNewCityProject(pick);
		}
	}

	/// <summary>
	/// Same selection and ageing as the normal picker, but the pick is scheduled with a random
	/// delay instead of being created now.
	/// </summary>
	private void PickPushbackCityProject(List<ProtoCityProject> pushbackCityProjects, bool bypassUnlockRequirements)
	{
		ProtoCityProject pick = PickQualifiedCityProject(pushbackCityProjects);

		if (pick != null && CanCreateCityProject(pick, bypassUnlockRequirements))
		{
			CalculateQInventory(pick);

			int count = pushbackCityProjects.Count;
			for (int i = 0; i < count; i++)
			{
				if (pick == pushbackCityProjects[i])
				{
					ResetCityProjectAge(pushbackCityProjects[i]);
				}
				else
				{
					IncrementCityProjectAge(pushbackCityProjects[i]);
				}
			}

			ScheduleNewPushbackCityProject(pick, false);
		}
	}

	/// <summary>
	/// Same as PickPushbackCityProject except that the pick is created at once. Only the debug path
	/// uses it.
	/// </summary>
	private void PickPushbackCityProjectImmediate(List<ProtoCityProject> pushbackCityProjects, bool bypassUnlockRequirements)
	{
		ProtoCityProject pick = PickQualifiedCityProject(pushbackCityProjects);

		if (pick != null && CanCreateCityProject(pick, bypassUnlockRequirements))
		{
			CalculateQInventory(pick);

			int count = pushbackCityProjects.Count;
			for (int i = 0; i < count; i++)
			{
				if (pick == pushbackCityProjects[i])
				{
					ResetCityProjectAge(pushbackCityProjects[i]);
				}
				else
				{
					IncrementCityProjectAge(pushbackCityProjects[i]);
				}
			}

			CreateNewCityProject(pick);
		}
	}

	/// <summary>
	/// Creates the first candidate. FindDrainerCityProjects supplies at most one.
	/// </summary>
	private void PickDrainerCityProject(List<ProtoCityProject> drainerCityProjects, bool bypassUnlockRequirements)
	{
		if (drainerCityProjects.Count > 0)
		{
			CreateNewCityProject(drainerCityProjects[0]);
		}
	}

	/// <summary>
	/// The session flag is set whenever a candidate arrives, even if CreateNewCityProject then
	/// finds no position and creates nothing.
	/// </summary>
	private void PickTimedCityProject(List<ProtoCityProject> timedCityProjects, bool bypassUnlockRequirements)
	{
		if (timedCityProjects.Count > 0)
		{
			CreateNewCityProject(timedCityProjects[0]);
			_spawnedTimedEventThisSession = true;
		}
	}

	/// <summary>
	/// Every definite cost must have an availability entry. Non-normal projects are rejected if any
	/// definite cost is ambitious, and normal projects are rejected only when an ambitious pro is
	/// already in use. Variable costs are not checked here.
	/// </summary>
	private bool IsCityProjectQualified(ProtoCityProject project)
	{
		bool isQualified = true;
		bool isNormalProject = project is ProtoNormalCityProject;

		foreach (ProtoItemAmount cost in project.projectDefiniteCosts)
		{
			if (!_prosAvailability.ContainsKey(cost.item))
			{
				isQualified = false;
			}
			else if (!isNormalProject && _prosAmbition.Contains(cost.item))
			{
				isQualified = false;
			}
			else if (isNormalProject && _prosAmbition.Contains(cost.item) && _usedAmbitiousPro)
			{
				isQualified = false;
			}

			if (!isQualified)
			{
				break;
			}
		}

		return isQualified;
	}

	/// <summary>
	/// Weighted random pick where each weight is Q-inventory term plus age term plus ambition term
	/// plus 1. The oldest age is found first so the age term can be scaled to it. With weights 2
	/// and 3 (total 5) and a draw of 2.5, the running sum is 2 then 5, so the second proto wins. An
	/// empty list returns null.
	/// </summary>
	private ProtoCityProject PickQualifiedCityProject(List<ProtoCityProject> qualifiedProjects)
	{
		Dictionary<ProtoCityProject, float> magnetismMap = new Dictionary<ProtoCityProject, float>();

		ProtoCityProject cityProject;
		float totalMagnetism = 0.0f;

		float qMagnetism = 0;
		float ageMagnetism = 0;
		float ambitionMagnetism = 0;
		float magnetism = 0;

		int oldestAge = -1;

		int age = 0;
		int numQualifiedProjects = qualifiedProjects.Count;
		for (int i = 0; i < numQualifiedProjects; i++)
		{
			cityProject = qualifiedProjects[i];
			age = GetCityProjectAge(cityProject);

			if (age > oldestAge)
			{
				oldestAge = age;
			}
		}

		for (int i = 0; i < numQualifiedProjects; i++)
		{
			cityProject = qualifiedProjects[i];

			qMagnetism = CalculateQInventoryMagnetism(cityProject);
			ageMagnetism = GetAgeMagnetism(cityProject, oldestAge);
			ambitionMagnetism = GetAmbitionMagnetism(cityProject);

			// The constant 1 keeps every candidate pickable even when all other terms are 0.
			magnetism = qMagnetism + ageMagnetism + ambitionMagnetism + 1;

			magnetismMap.Add(cityProject, magnetism);

			totalMagnetism += magnetism;
		}

		float rand = Random.Range(0, totalMagnetism);
		float curMagnetism = 0;
		ProtoCityProject pick = null;

		foreach (KeyValuePair<ProtoCityProject, float> cityProjectMagnetism in magnetismMap)
		{
			curMagnetism += cityProjectMagnetism.Value;
			if (curMagnetism >= rand)
			{
				pick = cityProjectMagnetism.Key;
				break;
			}
		}

		return pick;
	}

	/// <summary>
	/// Walks the slots and acts on each state. A dismissed project is finished once its dismiss
	/// time passes. A complete project is deleted, its slot freed and spawning restarted when there
	/// is room after the tutorial. An in-progress project starts the collection flow
	/// TRUCK_ANIMATION_TIME early and moves to confirmation once completion is allowed. With a
	/// completion time of 1000, the flow starts at 997.
	/// </summary>
	private void UpdateNormalEvents()
	{
		CityProject project;
		bool canCompleteNormalEvent = CanCompleteNormalEvent();

		for (int i = _normalCityProjects.Length - 1; i >= 0; --i)
		{
			project = _normalCityProjects[i];
			if (project == null)
			{
				continue;
			}

			if (project.State == CityProject.CityProjectState.Dismissed)
			{
				if (project.DismissTime != 0 && project.DismissTime <= SVTime.CurrentTime)
				{
					FinishDismissingProject(project);
				}
			}
			else if (project.State == CityProject.CityProjectState.Complete)
			{
				project.SetProjectDeleted();

				RemoveNormalCityEvent(project);
				if (project.Type == CityProjectType.Normal)
				{
					if (GoalsManager.Instance.FTUEComplete() && NormalCityProjectCountLessThanMax())
					{
						StartNormalEventSpawning();
					}
				}
			}
			else if (project.State == CityProject.CityProjectState.InProgress)
			{
				if (!CityProjectDataTables.experimentEventsUseCooldown ||
				    SVTime.CurrentTime >= (_nextNormalEventCompletionTime - TRUCK_ANIMATION_TIME))
				{
					if (!project.CollectionFlowStarted)
					{
						JobBoardController.Instance.StartCollectionFlow(project);
						project.CollectionFlowStarted = true;
					}
				}

				if (canCompleteNormalEvent)
				{
					project.SetProjectCompleteConfirmation();
				}
			}
		}
	}

	/// <summary>
	/// Iterates backwards so removing a completed project does not skip the next one. In-progress
	/// projects move to confirmation once their own completion time passes.
	/// </summary>
	private void UpdatePushbackEvents()
	{
		CityProject project;

		for (int i = _pushbackCityProjects.Count - 1; i >= 0; --i)
		{
			project = _pushbackCityProjects[i];
			if (project == null)
			{
				continue;
			}

			if (project.State == CityProject.CityProjectState.Complete)
			{
				project.SetProjectDeleted();
				_pushbackCityProjects.Remove(project);
			}

			if (project.State == CityProject.CityProjectState.InProgress &&
			    project.CompletionTime != 0 && project.CompletionTime <= SVTime.CurrentTime)
			{
				project.SetProjectCompleteConfirmation();
			}
		}
	}

	/// <summary>
	/// Available timed projects are removed once their self-destruct countdown reaches 0. Completed
	/// ones are removed, and in-progress ones move to confirmation when their completion time
	/// passes.
	/// </summary>
	private void UpdateTimedEvents()
	{
		CityProject project;

		for (int i = _timedCityProjects.Count - 1; i >= 0; --i)
		{
			project = _timedCityProjects[i];
			if (project == null)
			{
				continue;
			}

			if (project.State == CityProject.CityProjectState.Available)
			{
				if (project.SecondsTilSelfDestruct() <= 0)
				{
					project.SetProjectDeleted();
					_timedCityProjects.Remove(project);
				}
			}

			if (project.State == CityProject.CityProjectState.Complete)
			{
				project.SetProjectDeleted();
				_timedCityProjects.Remove(project);
			}

			if (project.State == CityProject.CityProjectState.InProgress &&
			    project.CompletionTime != 0 && project.CompletionTime <= SVTime.CurrentTime)
			{
				project.SetProjectCompleteConfirmation();
			}
		}
	}

	/// <summary>
	/// Dismissed drainers are finished on the next pass with no wait. In-progress drainers past
	/// their completion time grant rewards directly through HandleCompleteCityProject without a
	/// confirmation step; the completed project is removed on a later pass.
	/// </summary>
	private void UpdateDrainerEvents()
	{
		CityProject project;

		for (int i = _drainerCityProjects.Count - 1; i >= 0; --i)
		{
			project = _drainerCityProjects[i];
			if (project == null)
			{
				continue;
			}

			if (project.State == CityProject.CityProjectState.Dismissed)
			{
				FinishDismissingProject(project);
			}

			if (project.State == CityProject.CityProjectState.Complete)
			{
				project.SetProjectDeleted();
				_drainerCityProjects.Remove(project);
			}
			else if (project.State == CityProject.CityProjectState.InProgress &&
			         project.CompletionTime != 0 && project.CompletionTime <= SVTime.CurrentTime)
			{
				HandleCompleteCityProject(project);
				project.SetProjectComplete();
			}
		}
	}

	//Iterate through the scheduled pushback events and start creating city projects when their time comes.
	//If we are slow to the punch, due to background time or something else, create the city project so we don't "lose" it altogether
	private void CreateScheduledPushbackEvents()
	{
		// Walks the sorted list from the end and handles every due entry, including ones overdue
		// after time in the background. A due entry is removed from the dictionary even when
		// CreateNewCityProject finds no house or road cells, so it is not retried.
		ScheduledPushbackEvent scheduledEvent;
		for (int i = _sortedScheduledPushbackEvents.Count - 1; i >= 0; --i)
		{
			scheduledEvent = _sortedScheduledPushbackEvents[i];

			if (SVTime.CurrentTime >= scheduledEvent.scheduledTime)
			{
				ProtoPushbackCityProject pushbackProject = SVProtoDatabase.GetDataByTypeAndId<ProtoPushbackCityProject>(scheduledEvent.eventId);
				if (pushbackProject != null)
				{
					CreateNewCityProject(pushbackProject);
					_sortedScheduledPushbackEvents.Remove(scheduledEvent);
				}
				_scheduledPushbackEvents.Remove(scheduledEvent.eventId);
			}
		}
	}
	#endregion

	#region Pushback Full Cycle
	/// <summary>
	/// A seed of 0 makes GenerateFullCycle draw a new seed.
	/// </summary>
	private void ResetFullCycle()
	{
		_fullCycleSeed = 0;
		_fullCycleIndex = 0;
		_pushbackFullCycle = null;
	}

	/// <summary>
	/// The deck holds ceil(1 / PUSHBACK_TRIGGER_CHANCE) cards, and PullFromFullCycle counts a draw
	/// of 0 as a hit. Once the index has passed the deck size, a new seed starts a fresh deck.
	/// Otherwise the saved seed and index are passed to FullCycle.
	/// </summary>
	private void GenerateFullCycle()
	{
		int cardsToGenerate = Mathf.CeilToInt(1.0f / PUSHBACK_TRIGGER_CHANCE);

		if (_fullCycleIndex >= cardsToGenerate)
		{
			ResetFullCycle();
		}

		if (_fullCycleSeed == 0)
		{
			while (_fullCycleSeed == 0)
			{
				// Loops because 0 is reserved to mean no seed.
				_fullCycleSeed = System.Guid.NewGuid().GetHashCode();
			}
		}

		_pushbackFullCycle = new FullCycle(_fullCycleSeed, cardsToGenerate, _fullCycleIndex);
	}

	/// <summary>
	/// Builds the deck lazily, which also covers the first draw after a load. It advances the saved
	/// index on every draw, hit or not.
	/// </summary>
	private bool PullFromFullCycle()
	{
		bool shouldSpawn = false;

		if (_pushbackFullCycle == null)
		{
			GenerateFullCycle();
		}

		int value = _pushbackFullCycle.NextInt();

		if (value == 0)
		{
			shouldSpawn = true;
		}

		_fullCycleIndex++;

		return shouldSpawn;
	}
	#endregion

	#region Magnetism
	/// <summary>
	/// Multiplies the magnetism-table value for the owned count of each definite and variable cost
	/// item, then scales by 0.1 * Q_INVENTORY_INTENSITY. Table values 2 and 1.5 with an intensity
	/// of 4 give 2 * 1.5 * 0.4 = 1.2. It uses raw owned counts, not _currentQInventory.
	/// </summary>
	private float CalculateQInventoryMagnetism(ProtoCityProject cityProject)
	{
		ProtoItemAmount cost = null;
		float qMagnetism = 1.0f;
		int qInventory = 0;

		if (cityProject.projectDefiniteCosts != null)
		{
			for (int i = 0, count = cityProject.projectDefiniteCosts.Length; i < count; i++)
			{
				cost = cityProject.projectDefiniteCosts[i];

				qInventory = InventoryHelper.GetItemCount(cost.item);
				qMagnetism *= CityProjectDataTables.inventoryMagnetismTable.GetValueForLevelEqualAndAbove(qInventory);
			}
		}

		if (cityProject.projectVariableCosts != null && cityProject.projectVariableCosts != null)
		{
			for (int i = 0, count = cityProject.projectVariableCosts.Length; i < count; i++)
			{
				cost = cityProject.projectVariableCosts[i];

				qInventory = InventoryHelper.GetItemCount(cost.item);
				qMagnetism *= CityProjectDataTables.inventoryMagnetismTable.GetValueForLevelEqualAndAbove(qInventory);
			}
		}

		qMagnetism *= 0.1f * Q_INVENTORY_INTENSITY;

		return qMagnetism;
	}

	/// <summary>
	/// Age divided by the oldest age, times AGE_INTENSITY. Age 2 against an oldest of 4 with an
	/// intensity of 3 gives 1.5. Ages start at 1, so the divisor is never 0 for a non-empty
	/// candidate list.
	/// </summary>
	private float GetAgeMagnetism(ProtoCityProject cityProject, float oldestAge)
	{
		float age = GetCityProjectAge(cityProject);
		float ageMagnetism = age * (AGE_INTENSITY / oldestAge);
		return ageMagnetism;
	}

	/// <summary>
	/// Gives the full AMBITION_INTENSITY if any definite cost is ambitious, half of it if only a
	/// variable cost is, and 0 otherwise. The first match decides.
	/// </summary>
	private float GetAmbitionMagnetism(ProtoCityProject cityProject)
	{
		int numDefiniteCosts = cityProject.projectDefiniteCosts.Length;

		for (int i = 0; i < numDefiniteCosts; i++)
		{
			ProtoItemAmount cost = cityProject.projectDefiniteCosts[i];
			if (_prosAmbition.Contains(cost.item))
			{
				return AMBITION_INTENSITY;
			}
		}

		if (cityProject.projectVariableCosts != null)
		{
			int numVariableCosts = cityProject.projectVariableCosts.Length;

			for (int i = 0; i < numVariableCosts; i++)
			{
				ProtoItemAmount cost = cityProject.projectVariableCosts[i];
				if (_prosAmbition.Contains(cost.item))
				{
					return AMBITION_INTENSITY * .5f;
				}
			}
		}

		return 0;
	}
	#endregion

	#region Event Ages
	/// <summary>
	/// Has a side effect: an unseen proto is stored at age 1. That is why the pickers can increment
	/// every candidate afterwards.
	/// </summary>
	private int GetCityProjectAge(ProtoCityProject cityProject)
	{
		int age;
		if (!_cityProjectAges.TryGetValue(cityProject.id, out age))
		{
			age = 1;
			_cityProjectAges.Add(cityProject.id, age);
		}

		return age;
	}

	/// <summary>
	/// Ids never seen by GetCityProjectAge are left out rather than added.
	/// </summary>
	private void IncrementCityProjectAge(ProtoCityProject cityProject)
	{
		int age;
		if (!_cityProjectAges.TryGetValue(cityProject.id, out age))
		{
			return;
		}

		_cityProjectAges[cityProject.id] = age + 1;
	}

	private void ResetCityProjectAge(ProtoCityProject cityProject)
	{
		_cityProjectAges[cityProject.id] = 1;
	}
	#endregion

	#region Drainer Cost
	/// <summary>
	/// Halves the largest specialist stack with integer division, so 7 becomes 3. Equal stacks may
	/// come out in any order. It returns null when the specialist inventory is empty.
	/// </summary>
	public ProtoItemAmount PickBandaidDrainerEventCost()
	{
		List<ProtoItemAmount> itemAmounts = new List<ProtoItemAmount>();
		foreach (KeyValuePair<string, int> resourceAmount in InventoryHelper.SpecialistInventory.Items)
		{
			itemAmounts.Add(new ProtoItemAmount(resourceAmount.Key, resourceAmount.Value));
		}

		// sort in descending order
		itemAmounts.Sort((a, b) =>
			{
				int retVal = a.amount.CompareTo(b.amount) * -1;
				return retVal;
			}        
		);

		// halve the amount and set the costs.
		ProtoItemAmount cost = null;

		if (itemAmounts.Count > 0)
		{
			// select highest in use pro.
			itemAmounts[0].amount = itemAmounts[0].amount / 2;
			cost = itemAmounts[0];
		}

		return cost;
	}

	/// <summary>
	/// Keeps only the pros tied for the largest stack. When several tie, it picks among them with
	/// weight 1 + share of total * DRAINER_INTENSITY; since tied pros have the same amount, their
	/// weights are equal. For stacks 8, 8 and 3, one of the two 8s is chosen.
	/// </summary>
	public ProtoItemAmount PickDrainerEventCost()
	{
		List<ProtoItemAmount> itemAmounts = new List<ProtoItemAmount>();
		List<float> weights = new List<float>();
		int totalCount = 0;
		foreach (KeyValuePair<string, int> resourceAmount in InventoryHelper.SpecialistInventory.Items)
		{
			itemAmounts.Add(new ProtoItemAmount(resourceAmount.Key, resourceAmount.Value));
			totalCount += resourceAmount.Value;
		}

		itemAmounts.Sort((a, b) =>
			{
				int retVal = a.amount.CompareTo(b.amount) * -1;
				return retVal;
			}        
		);

		int maxCountCount = 1;
		for (int i = 1, icount = itemAmounts.Count; i < icount; i++)
		{
			if (itemAmounts[i].amount == itemAmounts[i - 1].amount)
			{
				maxCountCount++;
			}
			else
			{
				break;
			}
		}

		itemAmounts = itemAmounts.GetRange(0, maxCountCount);

		ProtoItemAmount cost = null;
		if (itemAmounts.Count > 1)
		{
			float weight;
			float totalWeight = 0;
			for (int i = 0, icount = itemAmounts.Count; i < icount; i++)
			{
				weight = 1f + ((float)itemAmounts[i].amount / (float)totalCount) * DRAINER_INTENSITY;
				weights.Add(weight);

				totalWeight += weight;
			}

			float rand = Random.Range(0, totalWeight);
			float curWeight = 0;
			for (int i = 0, icount = weights.Count; i < icount; i++)
			{
				curWeight += weights[i];
				if (curWeight >= rand)
				{
					cost = itemAmounts[i];
					break;
				}
			}
		}
		else
		{
			cost = itemAmounts[0];
		}

		return cost;
	}
	#endregion

	#region Cost/Reward Calculation

	/// <summary>
	/// A tier with no bucket falls back one tier at a time down to T1, and a missing T1 gives null.
	/// Otherwise it picks a random pro from the bucket and sizes the stack as ceil(availability *
	/// difficulty * sqrt(falloff)), at least 1, with the bounds defaulting to 0.3 and 1.
	/// Availability 10, difficulty 2 and falloff 0.64 give ceil(10 * 2 * 0.8) = 16.
	/// </summary>
	private ProtoItemAmount PickProFromTier(Dictionary<ProtoItemTier, List<ProtoItem>> buckets, ProtoItemTier tier, float difficulty, Dictionary<ProtoItemTier, float> lowerBounds, Dictionary<ProtoItemTier, float> upperBounds)
	{
		List<ProtoItem> proTierBucket;
		ProtoItemAmount pick = null;

		if (!buckets.TryGetValue(tier, out proTierBucket))
		{
			switch (tier)
			{
			case ProtoItemTier.T1:
				break;
			case ProtoItemTier.T2:
				return PickProFromTier(buckets, ProtoItemTier.T1, difficulty, lowerBounds, upperBounds);
			case ProtoItemTier.T3:
				return PickProFromTier(buckets, ProtoItemTier.T2, difficulty, lowerBounds, upperBounds);
			case ProtoItemTier.T4:
				return PickProFromTier(buckets, ProtoItemTier.T3, difficulty, lowerBounds, upperBounds);
			}
			return null;
		}

		ProtoItem protoItem = proTierBucket[Random.Range(0, proTierBucket.Count)];
		float availabilityRank = _prosAvailability.GetOrDefault(protoItem.id, 0.0f);

		float lowerBound;
		if (!lowerBounds.TryGetValue(tier, out lowerBound))
		{
			lowerBound = 0.3f;
		}

		float upperBound;
		if (!upperBounds.TryGetValue(tier, out upperBound))
		{
			upperBound = 1.0f;
		}

		float randomFalloff = Random.Range(lowerBound, upperBound);
		//This is to provide a bias towards larger amounts, so you could be asked for 100 woodworkers instead of 2
		int stackSize = Mathf.CeilToInt(availabilityRank * difficulty * Mathf.Pow(randomFalloff, .5f));

		stackSize = Mathf.Max(1, stackSize);

		pick = new ProtoItemAmount(protoItem.id, stackSize);

		return pick;
	}

	/// <summary>
	/// Buckets the obtainable pros that have availability by tier, then makes one pick per
	/// ProtoItemTier value. The result has one entry per enum value and may contain nulls.
	/// </summary>
	public List<ProtoItemAmount> TieredCosts(float difficulty, Dictionary<ProtoItemTier, float> lowerBounds, Dictionary<ProtoItemTier, float> upperBounds)
	{
		Dictionary<ProtoItemTier, List<ProtoItem>> buckets = new Dictionary<ProtoItemTier, List<ProtoItem>>();

		foreach (KeyValuePair<string, float> availability in _prosAvailability)
		{
			// only obtainable peeps should be chosen from
			if (!_prosObtainable.Contains(availability.Key))
			{
				continue;
			}

			ProtoItem protoItem = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(availability.Key);
			if (protoItem == null)
			{
				continue;
			}

			List<ProtoItem> bucket;
			if (!buckets.TryGetValue(protoItem.tier, out bucket))
			{
				buckets[protoItem.tier] = bucket = new List<ProtoItem>(0);
			}

			bucket.Add(protoItem);
		}

		List<ProtoItemAmount> proAmounts = new List<ProtoItemAmount>();
		foreach (ProtoItemTier tier in System.Enum.GetValues(typeof(ProtoItemTier)))
		{
			proAmounts.Add(PickProFromTier(buckets, tier, difficulty, lowerBounds, upperBounds));
		}

		return proAmounts;
	}

	/// <summary>
	/// Candidates are pros with positive availability that are not ambitious. Each weight is 1 +
	/// PRO_AGE_INTENSITY * age / sum of all candidate ages. Up to three distinct pros are drawn
	/// without replacement, each with amount 0, so fewer than three candidates give fewer costs.
	/// Ages 1, 1 and 2 give age terms of 0.25, 0.25 and 0.5 times the intensity.
	/// </summary>
	public List<ProtoItemAmount> PickTimedEventCosts()
	{
		Dictionary<string, float> magnetismMap = new Dictionary<string, float>();

		float magnetism;
		int age;
		int oldestAge = 0;

		float ageMagnetism = 0;
		float ambitionMagnetism = 0;
		float totalMagnetism = 0;

		foreach (KeyValuePair<string, float> availability in _prosAvailability)
		{
			if (_prosAmbition.Contains(availability.Key))
			{
				continue;
			}

			if (availability.Value > 0)
			{
				oldestAge += _proAges.GetOrDefault(availability.Key, 1);
			}
		}

		foreach (KeyValuePair<string, float> availability in _prosAvailability)
		{
			if (_prosAmbition.Contains(availability.Key))
			{
				continue;
			}

			if (availability.Value > 0)
			{
				string proId = availability.Key;
				age = _proAges.GetOrDefault(proId, 1);

				ageMagnetism = PRO_AGE_INTENSITY * ((float)age / (float)oldestAge);
				ambitionMagnetism = _prosAmbition.Contains(proId) ? PRO_AMBITION_INTENSITY : 0;

				magnetism = ageMagnetism + ambitionMagnetism + 1;
				magnetismMap.Add(proId, magnetism);

				totalMagnetism += magnetism;
			}
		}

		List<ProtoItemAmount> costs = new List<ProtoItemAmount>();
		for (int i = 0; i < 3; i++)
		{
			float rand = Random.Range(0, totalMagnetism);
			float curMagnetism = 0;

			ProtoItemAmount pick = null;

			if (magnetismMap.Count > 0)
			{
				foreach (KeyValuePair<string, float> proMagnetism in magnetismMap)
				{
					curMagnetism += proMagnetism.Value;
					if (curMagnetism >= rand)
					{
						pick = new ProtoItemAmount(proMagnetism.Key, 0);
						totalMagnetism -= proMagnetism.Value;
						// Removing during the foreach is followed straight away by break, so the
						// enumeration does not continue over the changed dictionary.
						magnetismMap.Remove(proMagnetism.Key);

						break;
					}
				}

				if (pick != null)
				{
					costs.Add(pick);
				}
			}
		}
		return costs;
	}

	/// <summary>
	/// Seconds until the next drainer check, never negative. A past or unset time gives 0.
	/// </summary>
	public int GetTimeUntilNextDrainerCityProject()
	{
		int secondsUntilNextEncounteredProject = (int)(_nextDrainerSpawnTime - SVTime.CurrentTime);
		if (secondsUntilNextEncounteredProject > 0)
		{
			return secondsUntilNextEncounteredProject;
		}

		return 0;
	}

	/// <summary>
	/// Seconds until the next timed check, never negative.
	/// </summary>
	public int GetTimeUntilNextTimedCityProject()
	{
		int secondsUntilNextEncounteredProject = (int)(_nextTimedEvent - SVTime.CurrentTime);
		if (secondsUntilNextEncounteredProject > 0)
		{
			return secondsUntilNextEncounteredProject;
		}

		return 0;
	}

	public bool HasSpawnedTimedEventThisSession()
	{
		return _spawnedTimedEventThisSession;
	}

	/// <summary>
	/// The cap getters read the current level row and need activation or a level-up to have loaded
	/// it.
	/// </summary>
	public int GetNormalCityProjectsCap()
	{
		// Locate the data table for the current level
		return _currentCityProjectDataTableRow.allowedNormalEvents;
	}

	public int GetPushbackCityProjectsCap()
	{
		// Locate the data table for the current level
		return _currentCityProjectDataTableRow.allowedPushbackEvents;
	}

	public int GetTimedCityProjectsCap()
	{
		// Locate the data table for the current level
		return _currentCityProjectDataTableRow.allowedTimedEvents;
	}

	public int GetDrainerCityProjectsCap()
	{
		// Locate the data table for the current level
		return _currentCityProjectDataTableRow.allowedDrainerEvents;
	}
	#endregion

	#region City Projects Getters
	/// <summary>
	/// Builds a new list with normal projects in slot order, then pushback, timed and drainer
	/// projects. Adding to or removing from the returned list does not change the manager's lists.
	/// </summary>
	public List<CityProject> GetActiveCityProjects()
	{
		List<CityProject> retVal = new List<CityProject>();

		for (int i = 0, count = _normalCityProjects.Length; i < count; i++)
		{
			if (_normalCityProjects[i] != null)
			{
				retVal.Add(_normalCityProjects[i]);
			}
		}

		retVal.AddRange(_pushbackCityProjects);
		retVal.AddRange(_timedCityProjects);
		retVal.AddRange(_drainerCityProjects);

		return retVal;
	}

	public List<CityProject> GetActiveNormalProjects()
	{
		List<CityProject> retVal = new List<CityProject>();

		for (int i = 0, count = _normalCityProjects.Length; i < count; i++)
		{
			if (_normalCityProjects[i] != null)
			{
				retVal.Add(_normalCityProjects[i]);
			}
		}

		return retVal;
	}

	public List<CityProject> GetActivePushbackProjects()
	{
		return _pushbackCityProjects;
	}

	public List<CityProject> GetActiveTimedProjects()
	{
		return _timedCityProjects;
	}

	public List<CityProject> GetActiveDrainerProjects()
	{
		return _drainerCityProjects;
	}

	/// <summary>
	/// Drainer projects still in the Available state, meaning not yet started.
	/// </summary>
	public List<CityProject> GetUnstartedDrainerProjects()
	{
		List<CityProject> activeDrainerProjects = GetActiveDrainerProjects();
		List<CityProject> unstartedProjects = new List<CityProject>();
		foreach (CityProject project in activeDrainerProjects)
		{
			if (project.State == CityProject.CityProjectState.Available)
			{
				unstartedProjects.Add(project);
			}
		}

		return unstartedProjects;
	}

	/// <summary>
	/// Cycles forward through Available pushback and timed projects ordered by map position,
	/// wrapping from last to first. It returns null when one or none are available, and logs and
	/// returns null when the current project is not among them. Every entry was filtered as
	/// Available, so the while loop stops on its first check.
	/// </summary>
	public CityProject GetNextProject(CityProject currentProject)
	{
		List<CityProject> projects = new List<CityProject>();


		foreach (CityProject project in _pushbackCityProjects)
		{
			if (project.State == CityProject.CityProjectState.Available)
			{
				projects.Add(project);
			}
		}

		foreach (CityProject project in _timedCityProjects)
		{
			if (project.State == CityProject.CityProjectState.Available)
			{
				projects.Add(project);
			}
		}

		if (projects.Count <= 1)
		{
			return null;
		}

		projects.Sort(this.CompareProjectsByPosition);

		CityProject nextProject = null;
		int projectIx = projects.IndexOf(currentProject);

		if (projectIx < 0)
		{
			Debug.LogError(" currentProject not found in list of active projects");
		}
		else
		{
			int nextProjectIx = (projectIx != projects.Count - 1) ? projectIx + 1 : 0;
			nextProject = projects[nextProjectIx];
			while (nextProject.State != CityProject.CityProjectState.Available)
			{
				nextProjectIx = (nextProjectIx != projects.Count - 1) ? nextProjectIx + 1 : 0;
				nextProject = projects[nextProjectIx];
			}
		}

		return nextProject;
	}

	/// <summary>
	/// Mirror of GetNextProject that steps backwards and wraps from the first entry to the last.
	/// </summary>
	public CityProject GetPreviousProject(CityProject currentProject)
	{
		List<CityProject> projects = new List<CityProject>();


		foreach (CityProject project in _pushbackCityProjects)
		{
			if (project.State == CityProject.CityProjectState.Available)
			{
				projects.Add(project);
			}
		}

		foreach (CityProject project in _timedCityProjects)
		{
			if (project.State == CityProject.CityProjectState.Available)
			{
				projects.Add(project);
			}
		}

		if (projects.Count <= 1)
		{
			return null;
		}

		projects.Sort(this.CompareProjectsByPosition);

		CityProject prevProject = null;
		int projectIx = projects.IndexOf(currentProject);

		if (projectIx < 0)
		{
			Debug.LogError(" currentProject not found in list of active projects");
		}
		else
		{
			int prevIx = (projectIx != 0) ? projectIx - 1 : projects.Count - 1;
			prevProject = projects[prevIx];
			while (prevProject.State != CityProject.CityProjectState.Available)
			{
				prevIx = (prevIx != 0) ? prevIx - 1 : projects.Count - 1;
				prevProject = projects[prevIx];
			}
		}

		return prevProject;
	}

	/// <summary>
	/// Sorts null projects, and projects with neither a peep nor a target building, to the end. The
	/// rest are ordered by descending x + z of the peep, or of the building when there is no peep.
	/// Position (5,0,3) with sum 8 comes before (2,0,4) with sum 6.
	/// </summary>
	private int CompareProjectsByPosition(CityProject projectA, CityProject projectB)
	{
		if (projectA == null && projectB == null)
		{
			return 0;
		}
		if (projectA != null && projectB == null)
		{
			return -1;
		}
		if (projectA == null && projectB != null)
		{
			return 1;
		}

		GameObject existingSpotA = (projectA.MyPeep != null) ? projectA.MyPeep : projectA.TargetBuilding;
		GameObject existingSpotB = (projectB.MyPeep != null) ? projectB.MyPeep : projectB.TargetBuilding;

		if (existingSpotA != null && existingSpotB == null)
		{
			return -1;
		}
		if (existingSpotA == null && existingSpotB != null)
		{
			return 1;
		}
		if (existingSpotA == null && existingSpotB == null)
		{
			return 0;
		}

		Vector3 positionA = existingSpotA.transform.position;
		Vector3 positionB = existingSpotB.transform.position;

		if (positionA.x + positionA.z > positionB.x + positionB.z)
		{
			return -1;
		}
		if (positionA.x + positionA.z < positionB.x + positionB.z)
		{
			return 1;
		}
		return 0;
	}
	#endregion

	/// <summary>
	/// Demand summed by UpdateAskedForPeeps for a base pro id, or 0 when there is none.
	/// </summary>
	public float GetBaseProDemand(string baseProId)
	{
		return _baseProsDemand.GetOrDefault(baseProId, 0.0f);
	}

	#region TargetBuilding Helpers
	/// <summary>
	/// Fails when unlock prerequisites are unmet (unless bypassed), when the proto names target
	/// buildings but none is free, or when it shares an exclusive tag with an active project of the
	/// same kind. Tags are not compared across kinds.
	/// </summary>
	private bool CanCreateCityProject(ProtoCityProject projectData, bool bypassUnlockRequirements)
	{
		if (projectData == null)
		{
			return false;
		}

		if (!bypassUnlockRequirements && projectData.unlockPreReqs != null && !projectData.unlockPreReqs.EvaluateOrDefault(true))
		{
			return false;
		}

		if (projectData.targetBuildingGroups != null || projectData.targetBuildingIds != null)
		{
			HashSet<GameObject> targetBuildingsOnBoard = GetCityProjectTargetBuildingsOnGameBoard(projectData);
			if (targetBuildingsOnBoard.Count == 0)
			{
				return false;
			}
		}

		List<CityProject> activeProjects = null;
		if (projectData is ProtoNormalCityProject)
		{
			// The copy includes empty slots, which the null check in the tag loop skips.
			activeProjects = new List<CityProject>(_normalCityProjects);
		}
		else if (projectData is ProtoPushbackCityProject)
		{
			activeProjects = _pushbackCityProjects;
		}
		else if (projectData is ProtoTimedCityProject)
		{
			activeProjects = _timedCityProjects;
		}
		else if (projectData is ProtoDrainerCityProject)
		{
			activeProjects = _drainerCityProjects;
		}

		// check for tag conflicts
		if (projectData.exclusiveTags != null)
		{
			foreach (string newTag in projectData.exclusiveTags)
			{
				foreach (CityProject activeProject in activeProjects)
				{
					if (activeProject != null && activeProject.Data != null && activeProject.Data.exclusiveTags != null)
					{
						foreach (string existingTag in activeProject.Data.exclusiveTags)
						{
							if (existingTag.Equals(newTag))
							{
								return false;
							}
						}
					}
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Combines buildings listed by proto id with buildings from the listed groups. Group members
	/// whose data is a ProtoBuilding lacking the required tags are dropped; other data types pass
	/// the tag filter. Only buildings that CanCreateCityProjectAtTargetBuilding accepts are kept.
	/// </summary>
	private HashSet<GameObject> GetCityProjectTargetBuildingsOnGameBoard(ProtoCityProject projectData)
	{
		HashSet<GameObject> retVal = new HashSet<GameObject>();

		//Collect all the target buildings we can spawn off of
		if (projectData.targetBuildingIds != null)
		{
			foreach (string buildingId in projectData.targetBuildingIds)
			{
				HashSet<GameObject> targetBuildingsOnBoard = SVEntitiesManager.GetWorldEntitiesByProtoId(buildingId);

				foreach (GameObject targetBuilding in targetBuildingsOnBoard)
				{
					if (CanCreateCityProjectAtTargetBuilding(projectData, targetBuilding))
					{
						retVal.Add(targetBuilding);
					}
				}
			}
		}

		if (projectData.targetBuildingGroups != null)
		{
			foreach (string buildingGroup in projectData.targetBuildingGroups)
			{
				HashSet<GameObject> targetBuildingsOnBoard = SVEntitiesManager.GetWorldEntitiesByGroupName(buildingGroup);

				foreach (GameObject targetBuilding in targetBuildingsOnBoard)
				{
					if (projectData.targetBuildingTags != null)
					{
						var dataScript = targetBuilding.GetComponent<SVDataScript>();
						var proto = dataScript.Data as ProtoBuilding;
						if (proto != null && !proto.HasTags(projectData.targetBuildingTags))
						{
							continue;
						}
					}

					if (CanCreateCityProjectAtTargetBuilding(projectData, targetBuilding))
					{
						retVal.Add(targetBuilding);
					}
				}
			}
		}

		return retVal;
	}

	/// <summary>
	/// A pushback needs a building with no other pushback. A drainer accepts any building. Normal
	/// and timed projects need a building with no normal, drainer or timed project, and pushbacks
	/// are not checked for them.
	/// </summary>
	private static bool CanCreateCityProjectAtTargetBuilding(ProtoCityProject projectData, GameObject targetBuilding)
	{
		bool retVal = true;
		if (projectData is ProtoPushbackCityProject)
		{
			foreach (CityProject pushbackProject in Instance._pushbackCityProjects)
			{
				if (pushbackProject.TargetBuilding == targetBuilding)
				{
					return false;
				}
			}
		}
		else if (projectData is ProtoDrainerCityProject)
		{
			return true;
		}
		else
		{
			retVal = GetCityProjectsAtTargetBuilding(targetBuilding) == null;
		}

		return retVal;
	}

	/// <summary>
	/// Returns the first normal, then drainer, then timed project attached to the building.
	/// Pushbacks are not searched, so placement and upgrade events never relocate them.
	/// </summary>
	private static CityProject GetCityProjectsAtTargetBuilding(GameObject targetBuilding)
	{
		foreach (CityProject normalProject in Instance._normalCityProjects)
		{
			if (normalProject != null)
			{
				if (normalProject.TargetBuilding == targetBuilding)
				{
					return normalProject;
				}
			}
		}

		foreach (CityProject drainerProject in Instance._drainerCityProjects)
		{
			if (drainerProject.TargetBuilding == targetBuilding)
			{
				return drainerProject;
			}
		}

		foreach (CityProject timedProject in Instance._timedCityProjects)
		{
			if (timedProject.TargetBuilding == targetBuilding)
			{
				return timedProject;
			}
		}

		return null;
	}
	#endregion

	#region Starting Peep Position
	/// <summary>
	/// Reserves the given cell only when it has a value and no reserved cell rules it out.
	/// </summary>
	public bool TryReserveWorldCellForProjectPeep(CityProject project, WorldCell? reservedCell)
	{
		if (reservedCell.HasValue && IsValidCandidateCell(reservedCell.Value))
		{
			_usedPeepCells.Add(reservedCell.Value);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Reserves the first of the project's target cells that IsValidCandidateCell accepts. It
	/// returns false, with reservedCell null, when the project has no cells or none is accepted.
	/// </summary>
	public bool TryGetAndReserveWorldCellForProjectPeep(CityProject project, out WorldCell? reservedCell)
	{
		List<WorldCell> worldCells = project.TargetWorldCells;
		reservedCell = null;

		if (worldCells == null)
		{
			return false;
		}

		for (int i = 0, icount = worldCells.Count; i < icount; i++)
		{
			if (IsValidCandidateCell(worldCells[i]))
			{
				reservedCell = worldCells[i];
				break;
			}
		}

		if (reservedCell.HasValue)
		{
			_usedPeepCells.Add(reservedCell.Value);
		}

		return reservedCell.HasValue;
	}

	/// <summary>
	/// A candidate must pass the distance check against every reserved cell. With nothing reserved,
	/// every cell is valid.
	/// </summary>
	private bool IsValidCandidateCell(WorldCell candidate)
	{
		bool isValid = true;
		foreach (WorldCell usedCell in _usedPeepCells)
		{
			if (!IsAtLeastXCellsAway(1, usedCell, candidate))
			{
				isValid = false;
				break;
			}
		}
		return isValid;
	}

	private bool IsAtLeastXCellsAway(int x, WorldCell cellA, WorldCell cellB)
	{
		// Identical cells are never far enough apart.
		if (cellA == cellB)
		{
			return false;
		}

		if (cellA.X + x >= cellB.X || cellA.X - x <= cellB.X || cellA.Z + x >= cellB.Z || cellA.Z - x <= cellB.Z)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Removes one matching reservation, if present.
	/// </summary>
	public void UnreserveWorldCellToSpawnProjectPeep(WorldCell cell)
	{
		_usedPeepCells.Remove(cell);
	}
	#endregion

	#region Normal Events
	/// <summary>
	/// Index of the first free slot, or -1 when all 9 are taken.
	/// </summary>
	private int GetNextAvailableNormalEventIndex()
	{
		int index = 0;

		for (int numItems = _normalCityProjects.Length; index < numItems; index++)
		{
			if (_normalCityProjects[index] == null)
			{
				break;
			}
		}

		if (index >= _normalCityProjects.Length)
		{
			index = -1;
		}

		return index;
	}

	/// <summary>
	/// Stores the project in the first free slot. When none is free, the project is silently not
	/// tracked.
	/// </summary>
	private void AddNormalCityEvent(CityProject project)
	{
		int index = GetNextAvailableNormalEventIndex();

		if (index < 0)
		{
			return;
		}

		_normalCityProjects[index] = project;
	}

	/// <summary>
	/// Frees the first slot whose project Equals the given one.
	/// </summary>
	private void RemoveNormalCityEvent(CityProject project)
	{
		int numProjects = _normalCityProjects.Length;
		for (int i = 0; i < numProjects; i++)
		{
			if (project.Equals(_normalCityProjects[i]))
			{
				_normalCityProjects[i] = null;
				break;
			}
		}
	}
	#endregion

	#region City Project Setup
	/// <summary>
	/// Finds a position by kind and returns without tracking anything when none exists. Only normal
	/// and pushback projects add to asked-for totals and demand. Normal projects are also dropped
	/// when IsNormalProjectDuplicate matches, unless debug is set. Tracked projects then get the
	/// pending peep override, are surfaced, activated and announced, and a save is requested.
	/// </summary>
	private void CreateNewCityProject(ProtoCityProject protoProject, bool debug = false)
	{
		GameObject targetBuildingToAttachTo;
		List<WorldCell> targetPosition;
		CityProject project = null;

		if (protoProject is ProtoNormalCityProject)
		{
			FindValidPositionForCityProject(protoProject, out targetBuildingToAttachTo, out targetPosition);
			if (targetPosition == null)
			{
				return;
			}

			project = CityProject.CreateNormalCityProject(protoProject, targetBuildingToAttachTo, targetPosition, HandleStartCityProject, HandleDeleteCityProject, HandleCompleteCityProject);

			if (!debug)
			{
				bool isDuplicate = IsNormalProjectDuplicate(project);
				if (isDuplicate)
				{
					return;
				}
			}

			AddNormalCityEvent(project);

			UpdateAskedForPeeps(project);
		}
		else if (protoProject is ProtoPushbackCityProject)
		{
			// Pushbacks ignore the proto's target buildings. They use an exhaustion-weighted house
			// from PickHouseForPushback and the road cells in a row next to it.
			PushbackEventTarget target = PickHouseForPushback(protoProject);
			if (target == null)
			{
				return;
			}

			targetBuildingToAttachTo = target.gameObject;
			SVObstruction obstruction = targetBuildingToAttachTo.GetComponent<SVObstruction>();
			targetPosition = WorldCellManager.Instance.FindRoadCellsInARowAroundObstruction(obstruction, protoProject.numberOfStreetTilesNeeded);

			if (targetPosition == null)
			{
				return;
			}

			project = CityProject.CreatePushbackCityProject(protoProject, targetBuildingToAttachTo, targetPosition, HandleStartCityProject, HandleDeleteCityProject, HandleCompleteCityProject);
			_pushbackCityProjects.Add(project);

			UpdateAskedForPeeps(project);
		}
		else if (protoProject is ProtoTimedCityProject)
		{
			FindValidPositionForCityProject(protoProject, out targetBuildingToAttachTo, out targetPosition);
			if (targetPosition == null)
			{
				return;
			}

			project = CityProject.CreateTimedCityProject(protoProject, targetBuildingToAttachTo, targetPosition, HandleStartCityProject, HandleDeleteCityProject, HandleCompleteCityProject);

			_timedCityProjects.Add(project);
		}
		else if (protoProject is ProtoDrainerCityProject)
		{
			FindValidPositionForCityProject(protoProject, out targetBuildingToAttachTo, out targetPosition);
			if (targetPosition == null)
			{
				return;
			}

			project = CityProject.CreateDrainerCityProject(protoProject, targetBuildingToAttachTo, targetPosition, HandleStartCityProject, HandleDeleteCityProject, HandleCompleteCityProject);

			_drainerCityProjects.Add(project);
		}

		if (!string.IsNullOrEmpty(_targetPeepOverride))
		{
			project.SetPeepIdOverride(_targetPeepOverride);
			_targetPeepOverride = null;
		}

		CityProject.RaiseCityProjectSurfaced(project);
		project.Activate();

		if (CityProjectCreated != null)
		{
			CityProjectCreated(project);
		}

		SVGameManager.RequestSaveUserBlob();
	}

	/// <summary>
	/// Compares the new project's costs against each active normal project with the same number of
	/// costs. It runs after construction, so both cost lists are already filled.
	/// </summary>
	private bool IsNormalProjectDuplicate(CityProject newProject)
	{
		bool isDuplicate = false;

		List<CityProject> normalProjects = Instance.GetActiveNormalProjects();
		foreach (CityProject activeProject in normalProjects)
		{
			if (activeProject.Costs.Count != newProject.Costs.Count)
			{
				continue;
			}

			bool isContained = true;

			foreach (ProtoItemAmount activeCost in activeProject.Costs)
			{
				foreach (ProtoItemAmount newCost in newProject.Costs)
				{
					if (activeCost.item != newCost.item)
					{
						isContained = false;
						break;
					}
				}

				if (!isContained)
				{
					break;
				}
			}

			if (isContained)
			{
				isDuplicate = true;
				break;
			}
		}

		return isDuplicate;
	}

	/// <summary>
	/// Schedules the proto at a random delay in the int range PUSHBACK_DELAY_MIN to
	/// PUSHBACK_DELAY_MAX - 1. A proto that is already scheduled is ignored. New entries are added
	/// to the notification copy and flag the sorted list for a rebuild on resume.
	/// </summary>
	private void ScheduleNewPushbackCityProject(ProtoCityProject projectData, bool isDebug)
	{
		long randomCooldown = Random.Range(PUSHBACK_DELAY_MIN, PUSHBACK_DELAY_MAX);
		long scheduledTime = SVTime.CurrentTime + randomCooldown;

		if (!_scheduledPushbackEvents.ContainsKey(projectData.id))
		{
			_scheduledPushbackEvents.Add(projectData.id, scheduledTime);
			_sheduledPushbackEventsForLocalNotifs.Add(projectData.id, scheduledTime);
			_shouldSortPushbackEvents = true;
		}
	}

	/// <summary>
	/// Adds each cost to the asked-for totals. It also adds or subtracts amount * tier base load in
	/// the demand for the cost's base pro. Amount 4 with load 0.5 adds 2; a removal subtracts it,
	/// floored at 0. A tier with no base load logs an error and contributes 0.
	/// </summary>
	public void UpdateAskedForPeeps(CityProject project, bool removed = false)
	{
		for (int i = 0, icount = project.Costs.Count; i < icount; i++)
		{
			ProtoItemAmount cost = project.Costs[i];
			int count = 0;
			if (!_currentlyAskedForPros.TryGetValue(cost.item, out count))
			{
				_currentlyAskedForPros.Add(cost.item, cost.amount);
			}
			else
			{
				_currentlyAskedForPros[cost.item] = count + cost.amount;
			}

			string baseProId = cost.item;
			ProtoItem proteItem = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(cost.item);
			if (!string.IsNullOrEmpty(proteItem.baseItemId))
			{
				baseProId = proteItem.baseItemId;
			}
			float tierLoad;
			if (!CityProjectDataTables.proTiersBaseLoad.TryGetValue(proteItem.tier, out tierLoad))
			{
				Debug.LogError("No base load found for tier : " + proteItem.tier);
			}

			float baseCount;
			if (!removed)
			{
				if (_baseProsDemand.TryGetValue(baseProId, out baseCount))
				{
					_baseProsDemand[baseProId] = (baseCount + (cost.amount * tierLoad));
				}
				else
				{
					_baseProsDemand[baseProId] = (cost.amount * tierLoad);
				}
			}
			else
			{
				if (_baseProsDemand.TryGetValue(baseProId, out baseCount))
				{
					float newValue = baseCount - (cost.amount * tierLoad);
					newValue = Mathf.Clamp(newValue, 0, newValue);
					_baseProsDemand[baseProId] = newValue;
				}
			}
		}
	}

	/// <summary>
	/// Rewards fly from the peep when there is one and otherwise from the target building. Drainers
	/// use the bus stop.
	/// </summary>
	private GameObject FindGrantRewardsTarget(CityProject cityProject)
	{
		GameObject targetTransform = (cityProject.MyPeep != null) ? cityProject.MyPeep : cityProject.TargetBuilding;
		//Drainer reward has to go elsewhere because the attached target is the bus stop
		if (cityProject.Type == CityProjectType.Drainer)
		{
			targetTransform = BusStopController.Instance.gameObject;
		}
		return targetTransform;
	}

	/// <summary>
	/// With the job-board dialog open, normal rewards animate from the board's reward position to
	/// the HUD. Otherwise they are added from the peep or building, the bus stop for drainers, or
	/// the job board for normal projects. Hearts are raised by the global hearts bonus percentage:
	/// a 20 bonus turns 10 into 12. Rewards that CanAddItem rejects are skipped.
	/// </summary>
	public void GrantRewardsForCityProject(CityProject cityProject)
	{
		if (cityProject == null || cityProject.Rewards == null)
		{
			return;
		}

		if (cityProject.Type == CityProjectType.Normal && JobBoardDialog.Opened)
		{
			for (int i = 0, icount = cityProject.Rewards.Count; i < icount; i++)
			{
				ProtoItemAmount reward = cityProject.Rewards[i];

				if (InventoryHelper.CanAddItem(reward))
				{
					if (reward.item == "Hearts")
					{
						float totalMultipler = 1 + (.01f * AreaOfEffectManager.GetTotalGlobalBonus(AreaOfEffectType.HEARTS));
						// The rounded amount is written back into the reward object itself.
						reward.amount = Mathf.RoundToInt(reward.amount * totalMultipler);
					}

					Vector3 rewardPosition = UICamera.mainCamera.WorldToViewportPoint(JobBoardController.Instance.RewardSpawnWorldPosition);

					//because of JobBoard spawn location, we always animate with a viewport to hud path
					InventoryHelper.AddItemWithDoober(reward, new SVDooberPath(DooberPathType.VIEWPORT_TO_HUD, rewardPosition));
				}
			}
		}
		else
		{
			GameObject targetTransform = (cityProject.MyPeep != null) ? cityProject.MyPeep : cityProject.TargetBuilding;
			//Drainer reward has to go elsewhere because the attached target is the bus stop
			if (cityProject.Type == CityProjectType.Drainer)
			{
				targetTransform = BusStopController.Instance.gameObject;
			}
			else if (cityProject.Type == CityProjectType.Normal)
			{
				targetTransform = JobBoardController.Instance.gameObject;
			}

			for (int i = 0, icount = cityProject.Rewards.Count; i < icount; i++)
			{
				ProtoItemAmount reward = cityProject.Rewards[i];

				if (InventoryHelper.CanAddItem(reward))
				{
					if (reward.item == "Hearts")
					{
						float totalMultipler = 1 + (.01f * AreaOfEffectManager.GetTotalGlobalBonus(AreaOfEffectType.HEARTS));
						reward.amount = Mathf.RoundToInt(reward.amount * totalMultipler);
					}

					InventoryHelper.AddItem(reward, "CityProjectReward", HudResourceUpdateActionType.Doober, string.Empty, targetTransform);
				}
			}
		}
	}
		
	/// <summary>
	/// Cost item ids of all normal projects, with an id repeated once per project that asks for it.
	/// </summary>
	public List<string> GetSpecialistsNeeded()
	{
		List<string> specialistsNeeded = new List<string>();

		if (_normalCityProjects != null)
		{
			foreach (CityProject project in _normalCityProjects)
			{
				if (project != null)
				{
					foreach (ProtoItemAmount cost in project.Costs)
					{
						specialistsNeeded.Add(cost.item);
					}
				}
			}
		}

		return specialistsNeeded;
	}

	/// <summary>
	/// Returns an empty list when the specialist inventory is missing.
	/// </summary>
	public List<string> GetSpecialistsAvailable()
	{
		CappedInventory inventory = InventoryHelper.SpecialistInventory;

		if (null != inventory)
		{
			return inventory.GetAllItems();
		}

		return new List<string>();
	}
	#endregion

	#region Event Validation

	/// <summary>
	/// Moves the project to a newly found building and road cells, or deletes it when no position
	/// is found. An in-progress project is passed to HandleDeleteCityProject first.
	/// </summary>
	private void TryToRelocateCityProject(CityProject project)
	{
		if (project.State == CityProject.CityProjectState.InProgress)
		{
			HandleDeleteCityProject(project);
		}

		GameObject newTargetBuilding;
		List<WorldCell> newTargetWorldCell;

		FindValidPositionForCityProject(project.Data, out newTargetBuilding, out newTargetWorldCell);

		if (newTargetWorldCell != null)
		{
			project.SetTargetBuilding(newTargetBuilding);
			project.SetTargetWorldCells(newTargetWorldCell);
		}
		else
		{
			HandleDeleteCityProject(project);
		}
	}

	/// <summary>
	/// Drainers always sit on the bus stop's cell. Other projects try the override building first,
	/// then random target buildings, and need exactly numberOfStreetTilesNeeded road cells in a row
	/// that no normal project occupies. Each failed building is removed from the candidates. Protos
	/// without target buildings instead search all rows of street cells of that length.
	/// </summary>
	private void FindValidPositionForCityProject(ProtoCityProject projectData, out GameObject targetBuilding, out List<WorldCell> targetPosition)
	{
		if (projectData is ProtoDrainerCityProject)
		{
			targetBuilding = BusStopController.Instance.gameObject;
			WorldCell busStopCell = WorldCellManager.Instance.GetWorldCellAtIsoCoordinates(BusStopController.Instance.transform.position);
			targetPosition = new List<WorldCell>();
			targetPosition.Add(busStopCell);
		}

		else
		{
			HashSet<GameObject> targetBuildingsOnBoard = GetCityProjectTargetBuildingsOnGameBoard(projectData);
			targetBuilding = null;
			targetPosition = null;

			if (targetBuildingsOnBoard.Count > 0 || _targetBuildingOverride != null)
			{
				while (targetBuildingsOnBoard.Count > 0 || _targetBuildingOverride != null)
				{
					if (_targetBuildingOverride != null)
					{
						targetBuilding = _targetBuildingOverride;
						_targetBuildingOverride = null;
					}
					else
					{
						// The set is copied to a list on each try so a random index can be drawn.
						targetBuilding = targetBuildingsOnBoard.ToList()[Random.Range(0, targetBuildingsOnBoard.Count)];
					}
						
					SVObstruction obstruction = targetBuilding.GetComponent<SVObstruction>();
					targetPosition = WorldCellManager.Instance.FindRoadCellsInARowAroundObstruction(obstruction, projectData.numberOfStreetTilesNeeded);

					if (targetPosition != null && targetPosition.Count == projectData.numberOfStreetTilesNeeded)
					{
						if (GetProjectThatOverlapsWithCells(targetPosition) == null)
						{
							return;
						}
					}

					targetBuildingsOnBoard.Remove(targetBuilding);
				}
			}
			else
			{
				targetBuilding = null;

				List<List<WorldCell>> allPossibleStreetCellsInARow = WorldCellManager.Instance.GetAllPossibleStreetCellsInARow(projectData.numberOfStreetTilesNeeded);

				while (allPossibleStreetCellsInARow.Count > 0)
				{
					targetPosition = allPossibleStreetCellsInARow[Random.Range(0, allPossibleStreetCellsInARow.Count - 1)];
					if (GetProjectThatOverlapsWithCells(targetPosition) == null)
					{
						return;
					}
					allPossibleStreetCellsInARow.Remove(targetPosition);
				}
			}
		}
	}

	/// <summary>
	/// Only normal projects are checked. It returns the first one that shares any cell.
	/// </summary>
	private CityProject GetProjectThatOverlapsWithCells(List<WorldCell> newCells)
	{
		foreach (CityProject project in _normalCityProjects)
		{
			if (project == null)
			{
				continue;
			}

			foreach (WorldCell existingCell in project.TargetWorldCells)
			{
				foreach (WorldCell newCell in newCells)
				{
					if (existingCell == newCell)
					{
						return project;
					}
				}
			}
		}
		return null;
	}
	#endregion

	#region Project Completion
	/// <summary>
	/// Deletes the project and requests a new round of normal spawning to refill the slot.
	/// </summary>
	public void FinishDismissingProject(CityProject project)
	{
		HandleDeleteCityProject(project);
		StartNormalEventSpawning();
	}
	#endregion

	#region Economy
	/// <summary>
	/// A band-aid drainer costs half the largest specialist stack. A regular drainer costs the pro
	/// from PickDrainerEventCost with amount ceil((owned - 2 + Q inventory) / 2), at least
	/// DRAINER_MINIMUM_STACK; owned 10 with Q 10 gives 9. Other kinds size each cost through
	/// CalculateCostsHelper, then add available variable costs.
	/// </summary>
	public void CalculateCosts(CityProject project)
	{
		if (project.Type == CityProjectType.Drainer)
		{
			// special check for the bandaid drainer event.
			if (project.Data.id == BANDAID_DRAINER_EVENT)
			{
				ProtoItemAmount cost = Instance.PickBandaidDrainerEventCost();
				project.Costs = new List<ProtoItemAmount>();

				if (cost != null)
				{
					project.Costs.Add(cost);
				}
			}
			else
			{
				ProtoItemAmount cost = Instance.PickDrainerEventCost();
				project.Costs = new List<ProtoItemAmount>();
				project.Costs.Add(cost);

				int qInventoryCount = _currentQInventory.GetOrDefault(cost.item, 0);
				int costCount = InventoryHelper.SpecialistInventory.GetCount(cost.item);
				float availableCost = (float)(costCount - 2 + qInventoryCount);
				int newAmount = Mathf.CeilToInt(availableCost / 2f);
				// Raises amounts below DRAINER_MINIMUM_STACK to it and leaves larger amounts
				// unchanged.
				newAmount = Mathf.Clamp(newAmount, DRAINER_MINIMUM_STACK, newAmount);
				cost.amount = newAmount;
			}
		}
		else
		{
			if (project.Type == CityProjectType.Timed)
			{
				// Timed projects take their cost list from PickTimedEventCosts, and the loop below
				// then sizes those zero-amount picks.
				List<ProtoItemAmount> costs = Instance.PickTimedEventCosts();
				project.Costs = costs;
			}

			for (int i = 0, icount = project.Costs.Count; i < icount; i++)
			{
				project.TotalM += CalculateCostsHelper(project, project.Costs[i]);
			}

			bool isAmbitious = false;
			for (int i = 0, icount = project.VariableCosts.Count; i < icount; i++)
			{
				if (_prosAvailability.ContainsKey(project.VariableCosts[i].item))
				{
					bool isVariableProAmbitious = _prosAmbition.Contains(project.VariableCosts[i].item);
					// Non-normal projects never take an ambitious variable cost, and no project
					// takes one while an ambitious pro is in use.
					if (project.Type != CityProjectType.Normal && isVariableProAmbitious != false)
					{
						continue;
					}
					if (_usedAmbitiousPro && isVariableProAmbitious != false)
					{
						continue;
					}

					float rand = Random.Range(0.0f, 1.0f);
					// A variable cost is included when the draw is at least ASK_CHANCE. With
					// ASK_CHANCE 0.7, each eligible cost is added 30% of the time.
					if (rand >= ASK_CHANCE)
					{
						if (isVariableProAmbitious)
						{
							isAmbitious = isVariableProAmbitious;
						}
						project.TotalM += CalculateCostsHelper(project, project.VariableCosts[i]);
						project.Costs.Add(project.VariableCosts[i]);
					}
				}
			}

			if (isAmbitious)
			{
				_usedAmbitiousPro = isAmbitious;
			}
			// Copies the manager-wide flag, so this is true for any project costed while an
			// ambitious pro is in use, not only the one that set it.
			project.IsAmbitious = _usedAmbitiousPro;
		}
	}

	/// <summary>
	/// Values the costs as heart value times amount, summed. Drainers turn that into coins. Other
	/// kinds get hearts and XP, and timed projects also get a hard-currency bonus.
	/// </summary>
	public void CalculateRewards(CityProject project)
	{
		float totalHeartsValue = 0;

		foreach (ProtoItemAmount cost in project.Costs)
		{
			ProtoItem proto = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(cost.item);
			totalHeartsValue += (proto.heartValue * cost.amount);
		}

		if (project.Type == CityProjectType.Drainer)
		{
			CalculateDrainerRewards(project, totalHeartsValue);
		}
		else
		{
			CalculateBaseRewards(project, totalHeartsValue);
			if (project.Type == CityProjectType.Timed)
			{
				CalculateTimedRewardBonus(project);
			}
		}
	}

	/// <summary>
	/// Sizes one cost in place and returns its contribution to TotalM. Without a base item, or when
	/// base demand has reached base availability * DEMAND_ALLOWANCE, the amount is 1 and the return
	/// is 0. Otherwise a gimme (Q inventory at the threshold, or a tier-chance roll) sets m =
	/// sqrt(Q / (availability * difficulty)), and anything else sets m = 1.
	/// </summary>
	private float CalculateCostsHelper(CityProject project, ProtoItemAmount cost)
	{
		float m = 0f;

		ProtoItem protoItem = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(cost.item);
		ProtoItem baseProtoItem = null;
		if (protoItem != null && protoItem.baseItemId != null)
		{
			baseProtoItem = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(protoItem.baseItemId);
		}
		int qInventory = _currentQInventory.GetOrDefault(cost.item, 0);
		float proAvailability = _prosAvailability.GetOrDefault(cost.item, 0);
		float baseProAvailability = (baseProtoItem == null) ? proAvailability : _prosAvailability.GetOrDefault(baseProtoItem.id, 0);

		if (baseProtoItem == null || CityProjectsManager.Instance.GetBaseProDemand(baseProtoItem.id) >= baseProAvailability * DEMAND_ALLOWANCE)
		{
			cost.amount = 1;
			return m;
		}

		bool isGimmie = false;
		float gimmeChance = 0;
		float m_gimmme = 0;
		float difficulty = (project.Type != CityProjectType.Timed) ? DIFFICULTY : DIFFICULTY_TIMED;
		float threshold = (project.Type != CityProjectType.Timed) ? GIMME_THRESHOLD : GIMME_THRESHOLD_TIMED;

		if (qInventory >= threshold)
		{
			isGimmie = true;
		}
		else
		{
			if (project.Type == CityProjectType.Timed)
			{
				Instance.CityProjectDataTables.gimmeChanceTableTimed.TryGetValue(protoItem.tier, out gimmeChance);
			}
			else
			{
				Instance.CityProjectDataTables.gimmeChanceTable.TryGetValue(protoItem.tier, out gimmeChance);
			}

			isGimmie = (Random.Range(0, 1f) <= gimmeChance);
		}

		if (isGimmie)
		{
			m_gimmme = Mathf.Sqrt((qInventory / (proAvailability * difficulty)));
		}
		else
		{
			m_gimmme = 1;
		}

		m += m_gimmme;

		// The stack is ceil(availability * difficulty * r^STACK_BEND) with r drawn from 0 to m.
		// Availability 8, difficulty 0.5, r 0.5 and bend 1 give ceil(2) = 2.
		float rand =  Random.Range(0, m_gimmme);
		int stackSize = Mathf.CeilToInt(proAvailability * difficulty * Mathf.Pow(rand, STACK_BEND));

		if (isGimmie)
		{
			// A gimme never asks for more than the free Q inventory.
			stackSize = Mathf.Clamp(stackSize, 1, qInventory);
		}

		float tierModifier;
		if (CityProjectDataTables.proTiersStackModifiers.TryGetValue(protoItem.tier, out tierModifier))
		{
			stackSize = Mathf.CeilToInt(stackSize * tierModifier);
		}

		// After the tier modifier, the stack is bounded by 1 and the level row's proStackCap.
		stackSize = Mathf.Clamp(stackSize, 1, _currentCityProjectDataTableRow.proStackCap);
		cost.amount = stackSize;

		return m;
	}

	/// <summary>
	/// A drainer's only reward is coins: ceil(heart value * COIN_HEART_RATIO).
	/// </summary>
	private void CalculateDrainerRewards(CityProject project, float totalHeartsValue)
	{
		project.Rewards = new List<ProtoItemAmount>();

		ProtoItemAmount reward = new ProtoItemAmount();
		reward.item = InventoryHelper.COINS_ITEM_NAME;
		reward.amount = Mathf.CeilToInt(totalHeartsValue * COIN_HEART_RATIO);
		project.Rewards.Add(reward);
	}

	/// <summary>
	/// Hearts are ceil(value * heart multiplier) and XP is ceil(value * XP_HEART_RATIO * XP
	/// multiplier), with no tilting-chart roll. Value 25 with a heart multiplier of 1.5 gives 38.
	/// </summary>
	public List<ProtoItemAmount> CalculateCostRewards(List<ProtoItemAmount> costs, float additionalHeartMultiplier = 1.0f, float additionalXPMultiplier = 1.0f)
	{
		List<ProtoItemAmount> retVal = new List<ProtoItemAmount>();

		float totalHeartsValue = 0;

		foreach (ProtoItemAmount cost in costs)
		{
			ProtoItem proto = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(cost.item);
			totalHeartsValue += proto.heartValue * cost.amount;
		}

		ProtoItemAmount heartReward = new ProtoItemAmount();
		heartReward.item = "Hearts";
		heartReward.amount = Mathf.CeilToInt(totalHeartsValue * additionalHeartMultiplier);
		retVal.Add(heartReward);

		ProtoItemAmount XPReward = new ProtoItemAmount();
		XPReward.item = "Xp";
		XPReward.amount = Mathf.CeilToInt(totalHeartsValue * XP_HEART_RATIO * additionalXPMultiplier);
		retVal.Add(XPReward);

		return retVal;
	}

	/// <summary>
	/// A random tilting-chart row splits value into hearts (Key) and XP (Value), and then the timed
	/// or pushback multipliers apply. Value 40, row (0.8, 1.2) and XP_HEART_RATIO 0.5 give 32
	/// hearts and 24 XP before the multipliers.
	/// </summary>
	private void CalculateBaseRewards(CityProject project, float totalHeartsValue)
	{
		float heartMultiplier = 1.0f;
		float xpMultiplier = 1.0f;

		if (project.Type == CityProjectType.Timed)
		{
			heartMultiplier = TIMED_HEART_REWARD_MULTIPLIER;
			xpMultiplier = TIMED_XP_REWARD_MULTIPLIER;
		}
		else if (project.Type == CityProjectType.Pushback)
		{
			heartMultiplier = PUSHBACK_HEART_REWARD_MULTIPLIER;
			xpMultiplier = PUSHBACK_XP_REWARD_MULTIPLIER;
		}

		int randomRatio = Random.Range(0, Instance.CityProjectDataTables.rewardTiltingChart.Length - 1);
		KeyValuePair<float, float> ratios = Instance.CityProjectDataTables.rewardTiltingChart[randomRatio];
		int numHearts = Mathf.CeilToInt(totalHeartsValue * ratios.Key);
		int numXP = Mathf.CeilToInt(totalHeartsValue * XP_HEART_RATIO * ratios.Value);

		project.Rewards = new List<ProtoItemAmount>();

		ProtoItemAmount heartReward = new ProtoItemAmount("Hearts", Mathf.CeilToInt(numHearts * heartMultiplier));
		project.Rewards.Add(heartReward);

		ProtoItemAmount XPReward = new ProtoItemAmount("Xp", Mathf.CeilToInt(numXP * xpMultiplier));
		project.Rewards.Add(XPReward);
	}

	/// <summary>
	/// Adds hard currency in the int range TIMED_HC_REWARD_MIN to TIMED_HC_REWARD_MAX - 1.
	/// </summary>
	private void CalculateTimedRewardBonus(CityProject project)
	{
		ProtoItemAmount reward = new ProtoItemAmount();
		reward.item = InventoryHelper.HC_ITEM_NAME;
		reward.amount = Random.Range(TIMED_HC_REWARD_MIN, TIMED_HC_REWARD_MAX);
		project.Rewards.Add(reward);
	}

	#endregion

	#region Event Handlers
	/// <summary>
	/// Reloads the data tables and recomputes only the experiment-scaled values. An existing
	/// pushback deck keeps its size until GenerateFullCycle runs again.
	/// </summary>
	private void HandleOnNewExperimentOverrides()
	{
		//reload our data
		CityProjectDataTables = SVProtoDatabase.GetDataByTypeAndId<ProtoCityProjectDataTables>(CITY_PROJECT_DATA_TABLES_PROTOID);

		//update our settings
		PUSHBACK_TRIGGER_CHANCE = (float)SVProtoDatabase.GetSetting("CityProjects_PushbackEvent_TriggerChance") * CityProjectDataTables.experimentEventsPushbackFrequency;
		TIMED_EVENT_DURATION = Mathf.FloorToInt((float)SVProtoDatabase.GetSetting("CityProjects_TimedEvent_Duration") * CityProjectDataTables.experimentEventsTimedTime);
		Q_INVENTORY_INTENSITY = (float)SVProtoDatabase.GetSetting("CityProjects_QInventoryIntensity") * CityProjectDataTables.experimentEventsDifficulty;
		AMBITION_INTENSITY = (float)SVProtoDatabase.GetSetting("CityProjects_AmbitionIntensity") * CityProjectDataTables.experimentEventsDifficulty;
		DIFFICULTY = (float)SVProtoDatabase.GetSetting("CityProjects_Difficulty") * CityProjectDataTables.experimentEventsDifficulty;
		EVENT_NOTIF_COOLDOWN = (long)(86400f * CityProjectDataTables.experimentEventsDaysBetweenNotif);
	}

	/// <summary>
	/// Starts checking after the world finishes loading, but not while visiting another city.
	/// </summary>
	private void HandleGameDidLoad()
	{
		if (SVVisitModeManager.VisitMode)
		{
			return;
		}
			
		ActivateProjectsAndBeginChecking();
	}

	/// <summary>
	/// Moving an entity goes through the same relocation check as picking it up.
	/// </summary>
	private void HandleEntityMoveIntoNewCell(GameObject movedItem, Vector3 oldPosition)
	{
		HandlePlacementStorageEvent(movedItem);
	}

	/// <summary>
	/// An upgraded building may change shape, so its projects are relocated the same way.
	/// </summary>
	private void HandleBuildingUpgrade(UpgradeableBuilding building, int level, bool isSkip)
	{
		HandlePlacementStorageEvent(building.gameObject);
	}

	/// <summary>
	/// Only normal, drainer and timed projects are found on a building, so only those are
	/// relocated.
	/// </summary>
	private void HandlePlacementStorageEvent(GameObject selectedEntity)
	{
		CityProject projectForEntity = GetCityProjectsAtTargetBuilding(selectedEntity);
		if (projectForEntity != null)
		{
			TryToRelocateCityProject(projectForEntity);
		}
	}

	/// <summary>
	/// Only normal projects are checked against the deleted street cell.
	/// </summary>
	private void HandleDeletingStreetTile(GameObject streetEntity)
	{
		WorldCell cell = WorldCellManager.Instance.GetWorldCellAtIsoCoordinates(streetEntity.transform.position);
		List<WorldCell> cells = new List<WorldCell>();
		cells.Add(cell);

		CityProject projectForEntity = GetProjectThatOverlapsWithCells(cells);
		if (projectForEntity != null)
		{
			TryToRelocateCityProject(projectForEntity);
		}
	}

	/// <summary>
	/// Refreshes the level caps, then restarts normal spawning after the tutorial when the new
	/// level allows normal events.
	/// </summary>
	private void HandleReachLevel(int level)
	{
		_currentCityProjectDataTableRow = CityProjectDataTables.GetRowForLevelEqualAndAbove(level);

		if (_currentCityProjectDataTableRow.allowedNormalEvents > 0 && GoalsManager.Instance.FTUEComplete())
		{
			StartNormalEventSpawning();
		}
	}

	/// <summary>
	/// When leaving home it snapshots the state and stops coroutines, checking the manager's
	/// current flag rather than the argument. Projects in progress or awaiting confirmation lose
	/// their animations, peeps and picks, and drainers among them are completed with rewards.
	/// Pushback peeps are cleaned up, and the lists are replaced so the live state survives only in
	/// the snapshot.
	/// </summary>
	private void HandleVisitModeChanging(bool visitMode)
	{
		if (!SVVisitModeManager.VisitMode)
		{
			//Only persist state if we are leaving our home.
			//Otherwise it is already persisted and cleared until we come back
			_persistedState = GetBlobDataToSave();
			StopAllCoroutines();
		}

		//Get rid of all normal projects the player doesn't own. clean up hotspots, billboards, and peeps.
		foreach (CityProject project in GetActiveCityProjects())
		{
			if (project.State == CityProject.CityProjectState.InProgress ||
			    project.State == CityProject.CityProjectState.CompleteConfirmation)
			{
				project.CleanUpInProgressAnimationOnVisit();
				project.CleanupPeepAndPick();
				if (project.Type == CityProjectType.Drainer)
				{
					project.CompleteAndGrantRewardsOnVisiting();
				}
			}
		}

		int numPushbackProjects = _pushbackCityProjects.Count;
		for (int i = 0; i < numPushbackProjects; i++)
		{
			_pushbackCityProjects[i].CleanupPeepAndPick();
		}

		//Empty our local data
		_normalCityProjects = new CityProject[9];
		_pushbackCityProjects = new List<CityProject>();
		_timedCityProjects = new List<CityProject>();
		_drainerCityProjects = new List<CityProject>();
	}

	/// <summary>
	/// On returning home it rebuilds the lists from the snapshot, activates each restored project
	/// and restarts checking. RestoreFromBlobData appends, which is why HandleVisitModeChanging
	/// leaves the lists empty first.
	/// </summary>
	private void HandleVisitModeChanged(bool visitMode)
	{
		if (!SVVisitModeManager.VisitMode)
		{
			//Load our local data
			if (_persistedState != null)
			{
				RestoreFromBlobData(BlobSaveCollectionsUtil.ConvertBlobSaveDictionaryToDictionary(_persistedState));

				List<CityProject> activeProjects = GetActiveCityProjects();

				int numActiveProjects = activeProjects.Count;
				for (int i = 0; i < numActiveProjects; i++)
				{
					activeProjects[i].Activate();
				}
			}

			//Update our status to know when we can create new jobs
			ActivateProjectsAndBeginChecking();
		}
	}

	/// <summary>
	/// Starts only a tracked project that is still Available, and logs otherwise. It removes the
	/// costs from inventory and releases the demand that normal, pushback and drainer asks had
	/// added. A normal start also sets the next completion time and raises the can-complete event
	/// with false.
	/// </summary>
	private void HandleStartCityProject(CityProject project)
	{
		if (project != null && project.Data != null)
		{
			if (_normalCityProjects.Contains(project) ||
			    _pushbackCityProjects.Contains(project) ||
			    _timedCityProjects.Contains(project) ||
			    _drainerCityProjects.Contains(project))
			{
				if (project.State == CityProject.CityProjectState.Available)
				{
					if (project != null)
					{
						project.StartProject();
						InventoryHelper.RemoveItems(project.Costs, "CityProjectStart", HudResourceUpdateActionType.Instant, string.Empty, null);

						if (project.Type == CityProjectType.Normal || project.Type == CityProjectType.Pushback || project.Type == CityProjectType.Drainer)
						{
							UpdateAskedForPeeps(project, true);
						}

						if (project.Type == CityProjectType.Normal)
						{
							_nextNormalEventCompletionTime = SVTime.CurrentTime + JOBBOARD_COMPLETION_COOLDOWN;
							if (CanCompleteNormalCityProjectChanged != null)
							{
								CanCompleteNormalCityProjectChanged(false);
							}
						}
					}
					return;
				}
			}

			Debug.LogError("Trying to start a city project that's not in the list of unstarted projects");
		}
	}

	/// <summary>
	/// Rewards are granted before CityProjectCompleted is raised and before the state changes, so
	/// handlers see the project still in its prior state.
	/// </summary>
	private void HandleCompleteCityProject(CityProject project)
	{
		GrantRewardsForCityProject(project);

		if (CityProjectCompleted != null)
		{
			CityProjectCompleted(project);
		}

		project.SetProjectComplete();
	}

    /// <summary>
    /// Counts live band-aid drainers. HandleResourceChanged spawns one only when this is 0.
    /// </summary>
    protected int GetNumberOfBandaidDrainerEvent()
    {
        int count = 0;

        foreach (CityProject project in _drainerCityProjects)
        {
            if (project.Data.id.Equals(BANDAID_DRAINER_EVENT))
            {
                count++;
            }
        }
        return count;
    }

	/// <summary>
	/// Removes the project from its kind's list. It then drops each cost item's whole entry from
	/// the asked-for totals, clearing that item's total across all projects, and marks the project
	/// deleted. A dismissed normal project restarts spawning.
	/// </summary>
	private void HandleDeleteCityProject(CityProject project)
	{
		switch (project.Type)
		{
		case CityProjectType.Normal:
			{
				if (_normalCityProjects.Contains(project))
				{
					RemoveNormalCityEvent(project);
				}
				break;
			}
		case CityProjectType.Pushback:
			{
				if (_pushbackCityProjects.Contains(project))
				{
					_pushbackCityProjects.Remove(project);
				}
				break;
			}
		case CityProjectType.Drainer:
			{
				if (_drainerCityProjects.Contains(project))
				{
					_drainerCityProjects.Remove(project);
				}
				break;
			}
		case CityProjectType.Timed:
			{
				if (_timedCityProjects.Contains(project))
				{
					_timedCityProjects.Remove(project);
				}
				break;
			}
		}

		for (int i = 0, icount = project.Costs.Count; i < icount; i++)
		{
			ProtoItemAmount cost = project.Costs[i];
			_currentlyAskedForPros.Remove(cost.item);
		}

		if (project.State == CityProject.CityProjectState.Dismissed && project.Type == CityProjectType.Normal)
		{
			StartNormalEventSpawning();
		}

		project.SetProjectDeleted();

		if (CityProjectDeleted != null)
		{
			CityProjectDeleted(project);
		}
	}

	/// <summary>
	/// Spawns a band-aid drainer when the specialist count reaches the threshold share of the cap,
	/// none is live, and some specialist is not already fully asked for. With a cap of 120 it fires
	/// once the count is at least 114.
	/// </summary>
	private void HandleResourceChanged(string inventoryName, string itemName, int amount, int delta, string reason)
	{
		if (inventoryName == "Specialists")
		{
			int cap = InventoryHelper.GetInventoryCap(inventoryName);
			int currentCount = InventoryHelper.GetInventoryCount(inventoryName);

			// bandaid drainer event is conducted when the below conditions are met.
			// 1) no events of bandaid drainer event is running.
			// 2) current inventory count is at the threshold
			if (GetNumberOfBandaidDrainerEvent() == 0 &&
			    currentCount >= (int)(cap * BANDAID_DRAINER_INVENTORY_CAP_THRESHOLD))
			{
				ProtoDrainerCityProject protoProject = SVProtoDatabase.GetDataByTypeAndId<ProtoDrainerCityProject>(BANDAID_DRAINER_EVENT);
				if (protoProject != null)
				{
					CalculateQInventory(null);

					if (_currentQInventory.Count > 0)
					{
						CreateNewCityProject(protoProject);
					}
				}
			}
		}
	}
	#endregion

	#region Simulator Methods

	/// <summary>
	/// Offers a collect action when the job board holds completed projects.
	/// </summary>
	public void SimulatorCreateJobBoardActions(CitySimulationActionFactory actionFactory)
	{
		if (JobBoardController.Instance.NumCompletedProjects > 0)
		{
			actionFactory.CreateCollectJobBoardAction();
		}
	}

	/// <summary>
	/// While completed work waits on the board, no start actions are offered. Otherwise it offers
	/// every Available normal project when completion is allowed, and every unstarted drainer.
	/// </summary>
	public void SimulatorCreateActions(CitySimulationActionFactory actionFactory)
	{
		if (JobBoardController.Instance.NumCompletedProjects > 0)
		{
			return;
		}

		foreach (CityProject project in _normalCityProjects)
		{
			if (project != null)
			{
				if (project.State == CityProject.CityProjectState.Available)
				{
					if (CanCompleteNormalEvent())
					{
						actionFactory.CreateStartCityProjectAction(project);
					}
				}
			}
		}

		List<CityProject> unstartedDrainerProjects = Instance.GetUnstartedDrainerProjects();
		foreach (CityProject project in unstartedDrainerProjects)
		{
			actionFactory.CreateStartCityProjectAction(project);
		}
	}

	/// <summary>
	/// Refuses a normal start while the completion cooldown is running, matching the check in
	/// SimulatorCreateActions.
	/// </summary>
	public void SimulatorPayForAndStartCityProject(CityProject project)
	{
		if (project.Type == CityProjectType.Normal && !CanCompleteNormalEvent())
		{
			return;
		}
		HandleStartCityProject(project);
	}

	/// <summary>
	/// Collecting frees board space, so normal spawning is requested right after.
	/// </summary>
	public void SimulatorCollectJobBoard()
	{
		if (JobBoardController.Instance.NumCompletedProjects > 0)
		{
			JobBoardController.Instance.CollectCompletedProject();
			StartNormalEventSpawning();
		}
	}

	public void SimulatorDismissCityProject(CityProject project)
	{
		project.DismissClickedHandler();
	}
	#endregion

	#region Simulator Methods

	/// <summary>
	/// These reset helpers clear counters or move timers to now, so the next spawn pass acts on
	/// them.
	/// </summary>
	public void ResetEventAges()
	{
		_cityProjectAges.Clear();
	}

	public void ResetProAges()
	{
		_proAges.Clear();
	}

	public void ResetTimedNextSpawnTime()
	{
		_nextTimedEvent = SVTime.CurrentTime;
	}

	public void ResetSpawnedTimedEventFlag()
	{
		_spawnedTimedEventThisSession = false;
	}

	public void ResetDrainerNextSpawnTime()
	{
		_nextDrainerSpawnTime = SVTime.CurrentTime;
	}

	/// <summary>
	/// Clears only the dictionary, which frees room under the pushback cap.
	/// </summary>
	public void ResetScheduledPushbacks()
	{
		_scheduledPushbackEvents.Clear();
	}

	public void ResetNotifCooldowns()
	{
		_lastScheduledNotifTime = 0;
	}

	public void DebugCreateNormalCityProject()
	{
		StartNormalEventSpawning();
	}

	public void DebugSchedulePushbackCityProject()
	{
		_createPushbackEvents = true;
	}

	/// <summary>
	/// Runs a pushback search that creates its pick immediately instead of scheduling it. The
	/// pushback cap still applies.
	/// </summary>
	public void DebugCreatePushbackCityProject(bool bypassUnlockRequirements)
	{
		StartCoroutine(FindPushbackCityProjects(PickPushbackCityProjectImmediate, bypassUnlockRequirements));
	}

	/// <summary>
	/// Lets a timed project spawn on the next pass even if one already spawned this session.
	/// </summary>
	public void DebugCreateTimedCityProject()
	{
		_spawnedTimedEventThisSession = false;
		_nextTimedEvent = SVTime.CurrentTime;
	}

	public void DebugCreateDrainerCityProject()
	{
		_nextDrainerSpawnTime = SVTime.CurrentTime;
	}

	/// <summary>
	/// Creates with debug set, which skips the normal duplicate check but not the position search.
	/// </summary>
	public void DebugCreateSpecificCityProject(string projectID)
	{
		ProtoCityProject project = SVProtoDatabase.GetDataByTypeAndId<ProtoCityProject>(projectID);
		if (project == null)
		{
			Debug.LogError("No city project found with id: " + projectID);
			return;
		}

		CreateNewCityProject(project, true);
	}

	/// <summary>
	/// Marks the project deleted and removes it without raising CityProjectDeleted. Only normal
	/// projects release their demand here. Deleting an ambitious project clears the manager-wide
	/// ambitious flag.
	/// </summary>
	public void DeleteCityProject(CityProject project)
	{
		project.SetProjectDeleted();

		switch (project.Type)
		{
		case CityProjectType.Normal:
			if (_normalCityProjects.Contains(project))
			{
				RemoveNormalCityEvent(project);
			}
			UpdateAskedForPeeps(project, true);
			break;
		case CityProjectType.Pushback:
			_pushbackCityProjects.Remove(project);
			break;
		case CityProjectType.Timed:
			_timedCityProjects.Remove(project);
			break;
		case CityProjectType.Drainer:
			_drainerCityProjects.Remove(project);
			break;
		}

		if (project.IsAmbitious)
		{
			_usedAmbitiousPro = false;
		}
	}

	/// <summary>
	/// Marks every project deleted, empties all lists and resets asked-for totals and demand,
	/// without raising events.
	/// </summary>
	public void DeleteAllProjects()
	{
		int numNormalProjects = _normalCityProjects.Length;
		for (int i = 0; i < numNormalProjects; i++)
		{
			CityProject project = _normalCityProjects[i];
			if (project != null)
			{
				project.SetProjectDeleted();
				_normalCityProjects[i] = null;
			}
		}

		foreach (CityProject project in _pushbackCityProjects)
		{
			project.SetProjectDeleted();
		}

		_pushbackCityProjects.Clear();

		foreach (CityProject project in _timedCityProjects)
		{
			project.SetProjectDeleted();
		}

		_timedCityProjects.Clear();

		foreach (CityProject project in _drainerCityProjects)
		{
			project.SetProjectDeleted();
		}

		_drainerCityProjects.Clear();

		_currentlyAskedForPros.Clear();
		_baseProsDemand.Clear();
	}
	#endregion

	#region Save/Load

	/// <summary>
	/// Normal slots are written with null placeholders. The other lists are written only when
	/// non-empty. Ages, deck seed and index, scheduled pushbacks and the timed, notification and
	/// completion times are always written.
	/// </summary>
	public BlobSaveDictionary GetBlobDataToSave()
	{
		BlobSaveDictionary retVal = new BlobSaveDictionary();

		//Save normal projects
		//Saved as a list because indices are important, and when using dicts the order is random
		BlobSaveDictionary blob = null;
		List<BlobSaveDictionary> normalSaves = new List<BlobSaveDictionary>();
		foreach (CityProject project in _normalCityProjects)
		{
			if (project != null)
			{
				blob = project.Save();
				if (blob != null)
				{
					normalSaves.Add(blob);
				}
			}
			else
			{
				normalSaves.Add(null);
			}
		}
		if (normalSaves.Count > 0)
		{
			retVal.Add(NORMAL_PROJECTS_KEY, new BlobSaveList(normalSaves.GetEnumerator()));
		}

		//Save pushback projects
		List<BlobSaveDictionary> pushbackSaves = new List<BlobSaveDictionary>();
		foreach (CityProject project in _pushbackCityProjects)
		{
			blob = project.Save();
			if (blob != null)
			{
				pushbackSaves.Add(blob);
			}
		}
		if (pushbackSaves.Count > 0)
		{
			retVal.Add(PUSHBACK_PROJECTS_KEY, new BlobSaveList(pushbackSaves.GetEnumerator()));
		}

		//Save timed projects
		List<BlobSaveDictionary> timedSaves = new List<BlobSaveDictionary>();
		foreach (CityProject project in _timedCityProjects)
		{
			blob = project.Save();
			if (blob != null)
			{
				timedSaves.Add(blob);
			}
		}
		if (timedSaves.Count > 0)
		{
			retVal.Add(TIMED_PROJECTS_KEY, new BlobSaveList(timedSaves.GetEnumerator()));
		}

		//Save drainer projects
		List<BlobSaveDictionary> drainerSaves = new List<BlobSaveDictionary>();
		foreach (CityProject project in _drainerCityProjects)
		{
			blob = project.Save();
			if (blob != null)
			{
				drainerSaves.Add(blob);
			}
		}
		if (drainerSaves.Count > 0)
		{
			retVal.Add(DRAINER_PROJECTS_KEY, new BlobSaveList(drainerSaves.GetEnumerator()));
		}

		//Save AskRanks
		retVal.Add(EVENT_AGES_KEY, new BlobSaveDictionary(_cityProjectAges.GetEnumerator()));

		//Save DemandRanks
		retVal.Add(PRO_AGES_KEY, new BlobSaveDictionary(_proAges.GetEnumerator()));

		// Save Pushback FullCycle seed and index
		retVal.Add(PUSHBACK_DECK_OF_CARDS_SEED, _fullCycleSeed);
		retVal.Add(PUSHBACK_DECK_OF_CARDS_INDEX, _fullCycleIndex);

		//Save our scheduled pushback events
		retVal.Add(PUSHBACK_SCHEDULED_EVENTS, new BlobSaveDictionary(_scheduledPushbackEvents.GetEnumerator()));

		//Save our timed event timer
		retVal.Add(NEXT_TIMED_EVENT, _nextTimedEvent);

		//Save our scheduled notif times
		retVal.Add(LAST_SCHEDULED_NOTIF, _lastScheduledNotifTime);

		retVal.Add(NEXT_NORMAL_EVENT_COMPLETION_TIME, _nextNormalEventCompletionTime);

		return retVal;
	}

	/// <summary>
	/// Callbacks are null in visit mode and the scalar times are restored either way. Projects,
	/// ages and schedules load only at home. Normal projects keep their saved state. Pushback and
	/// timed projects saved in progress go straight to confirmation. Drainers are kept up to the
	/// level cap unless they are band-aid drainers, and in-progress drainers are completed without
	/// being added. Completed projects of every kind are deleted.
	/// </summary>
	public void RestoreFromBlobData(Dictionary<string, object> membersAndValues)
	{
		CityProject.CityProjectAction startCityProject = (SVVisitModeManager.VisitMode) ? null : HandleStartCityProject;
		CityProject.CityProjectAction deleteCityProject = (SVVisitModeManager.VisitMode) ? null : HandleDeleteCityProject;
		CityProject.CityProjectAction completeCityProject = (SVVisitModeManager.VisitMode) ? null : HandleCompleteCityProject;

		//Process normal project data
		var normalProjectsList = membersAndValues.GetList<Dictionary<string, object>>(NORMAL_PROJECTS_KEY);
		var pushbackProjectsList = membersAndValues.GetList<Dictionary<string, object>>(PUSHBACK_PROJECTS_KEY);
		var timedProjectsList = membersAndValues.GetList<Dictionary<string, object>>(TIMED_PROJECTS_KEY);
		var drainerProjectsList = membersAndValues.GetList<Dictionary<string, object>>(DRAINER_PROJECTS_KEY);

		//Process local save data
		var eventAgesDict = membersAndValues.GetDictionary(EVENT_AGES_KEY);
		var demandRanksDict = membersAndValues.GetDictionary(PRO_AGES_KEY);

		var pushbackScheduledEventsDict = membersAndValues.GetDictionary(PUSHBACK_SCHEDULED_EVENTS);

		_fullCycleSeed = membersAndValues.GetOrDefaultInt32(PUSHBACK_DECK_OF_CARDS_SEED, 0);
		_fullCycleIndex = membersAndValues.GetOrDefaultInt32(PUSHBACK_DECK_OF_CARDS_INDEX, 0);
		_nextTimedEvent = membersAndValues.GetOrDefaultInt64(NEXT_TIMED_EVENT, 0);
		_lastScheduledNotifTime = membersAndValues.GetOrDefaultInt64(LAST_SCHEDULED_NOTIF, 0);
		_nextNormalEventCompletionTime = membersAndValues.GetOrDefaultInt64(NEXT_NORMAL_EVENT_COMPLETION_TIME, 0);

		if (!SVVisitModeManager.VisitMode)
		{
			if (normalProjectsList != null)
			{
				foreach (Dictionary<string, object> savedCityProject in normalProjectsList)
				{
					if (savedCityProject == null)
					{
						continue;
					}

					CityProject project = CityProject.LoadCityProject(savedCityProject, startCityProject, deleteCityProject, completeCityProject);
					if (project == null)
					{
						continue;
					}

					//load our existing variables
					UpdateAskedForPeeps(project);

					if (project.IsAmbitious)
					{
						_usedAmbitiousPro = true;
					}

					//readd those projects to the list
					if (project.State == CityProject.CityProjectState.Available ||
					    project.State == CityProject.CityProjectState.Dismissed ||
					    project.State == CityProject.CityProjectState.CompleteConfirmation ||
					    project.State == CityProject.CityProjectState.InProgress)
					{
						//these projects will update themselves from here
						AddNormalCityEvent(project);
					}
					else if (project.State == CityProject.CityProjectState.Complete)
					{
						project.SetProjectDeleted();
					}
				}
			}

			if (pushbackProjectsList != null)
			{
				foreach (Dictionary<string, object> savedCityProject in pushbackProjectsList)
				{
					CityProject project = CityProject.LoadCityProject(savedCityProject, startCityProject, deleteCityProject, completeCityProject);
					if (project == null)
					{
						continue;
					}

					//load our existing variables
					UpdateAskedForPeeps(project);

					if (project.IsAmbitious)
					{
						_usedAmbitiousPro = true;
					}

					//readd those projects to the list
					if (project.State == CityProject.CityProjectState.Available ||
					    project.State == CityProject.CityProjectState.Dismissed ||
					    project.State == CityProject.CityProjectState.CompleteConfirmation)
					{
						//these projects will update themselves from here
						_pushbackCityProjects.Add(project);
					}
					else if (project.State == CityProject.CityProjectState.InProgress)
					{
						_pushbackCityProjects.Add(project);
						project.SetProjectCompleteConfirmation();
					}
					else if (project.State == CityProject.CityProjectState.Complete)
					{
						project.SetProjectDeleted();
					}
				}
			}

			if (timedProjectsList != null)
			{
				foreach (Dictionary<string, object> savedCityProject in timedProjectsList)
				{
					CityProject project = CityProject.LoadCityProject(savedCityProject, startCityProject, deleteCityProject, completeCityProject);
					if (project == null)
					{
						continue;
					}

					if (project.IsAmbitious)
					{
						_usedAmbitiousPro = true;
					}

					//readd those projects to the list
					if (project.State == CityProject.CityProjectState.Available ||
					    project.State == CityProject.CityProjectState.Dismissed ||
					    project.State == CityProject.CityProjectState.CompleteConfirmation)
					{
						//these projects will update themselves from here
						_timedCityProjects.Add(project);
					}
					else if (project.State == CityProject.CityProjectState.InProgress)
					{
						_timedCityProjects.Add(project);
						project.SetProjectCompleteConfirmation();
					}
					else if (project.State == CityProject.CityProjectState.Complete)
					{
						project.SetProjectDeleted();
					}
				}
			}

			if (drainerProjectsList != null)
			{
				foreach (Dictionary<string, object> savedCityProject in drainerProjectsList)
				{
					CityProject project = CityProject.LoadCityProject(savedCityProject, startCityProject, deleteCityProject, completeCityProject);
					if (project == null)
					{
						continue;
					}

					if (project.IsAmbitious)
					{
						_usedAmbitiousPro = true;
					}

					// The row is fetched here because restore can run before activation has loaded
					// it.
					_currentCityProjectDataTableRow = CityProjectDataTables.GetRowForLevelEqualAndAbove(SVLevelManager.Instance.Level);
					int allowedDrainerEvents = _currentCityProjectDataTableRow.allowedDrainerEvents;

					//readd those projects to the list
					if (project.State == CityProject.CityProjectState.Available ||
					    project.State == CityProject.CityProjectState.Dismissed ||
					    project.State == CityProject.CityProjectState.CompleteConfirmation)
					{
						//there should only be one city project at a time, unless it is all massive debt.
						if (_drainerCityProjects.Count < allowedDrainerEvents || project.Data.id == BANDAID_DRAINER_EVENT)
						{
							//these projects will update themselves from here
							_drainerCityProjects.Add(project);
						}
					}
					else if (project.State == CityProject.CityProjectState.InProgress)
					{
						project.SetProjectComplete();
					}
					else if (project.State == CityProject.CityProjectState.Complete)
					{
						project.SetProjectDeleted();
					}
				}
			}

			// Ages and schedules are cleared before being refilled, unlike the project lists,
			// which are appended to.
			_cityProjectAges.Clear();
			if (eventAgesDict != null)
			{
				foreach (string eventID in eventAgesDict.Keys)
				{
					var value = System.Convert.ToInt32(eventAgesDict[eventID]);
					_cityProjectAges.Add(eventID, value);
				}
			}

			_proAges.Clear();
			if (demandRanksDict != null)
			{
				foreach (string eventID in demandRanksDict.Keys)
				{
					var value = System.Convert.ToInt32(demandRanksDict[eventID]);
					_proAges.Add(eventID, value);
				}
			}

			_scheduledPushbackEvents.Clear();
			if (pushbackScheduledEventsDict != null)
			{
				foreach (string eventId in pushbackScheduledEventsDict.Keys)
				{
					var value = System.Convert.ToInt64(pushbackScheduledEventsDict[eventId]);
					_scheduledPushbackEvents.Add(eventId, value);
				}
			}
		}
	}
	#endregion
}
