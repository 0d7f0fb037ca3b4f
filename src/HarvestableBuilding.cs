/*
 * Runs one building's timed production cycle. Loot becomes collectable once the clock reaches
 * HarvestTime; a tap or a simulation action then moves it into inventory, and the building sits
 * idle until Fund starts the next countdown. Start reads the prototype data and calls Init, which
 * registers the building with HarvestManager. Update polls the clock so the became-harvestable
 * notifications fire once per cycle, and road disconnect and connect pause and resume the timer by
 * shifting HarvestTime. Loot that does not fit in inventory is kept in _remainingRewards and
 * offered again on the next harvest. State is saved as a small keyed blob, and picks and
 * action-bar contents are refreshed through UpdateView.
 */
using UnityEngine;
using Wellezo.Core.Util;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Wellezo.Dravalin.ZLocalization;

[RequireComponent(typeof(ResourceSpawner))]
public class HarvestableBuilding : SVTouchBehavior, IUserBlobCallbacksBase, IUserBlobCallbacks2, IComponentInterface, IStateAnimated, ISimulationEntity, IFundable, IRushable, IPreserveDataAcrossUpgrades
{
	/// <summary>
	/// Name used to fetch and detect the harvest pick in PickDisplayManager and PickDisplay;
	/// PROGRESS_PICK_NAME plays the same role for the rush pick.
	/// </summary>
	protected const string PICK_HARVESTABLE_DATA_NAME 	= "collectCoins";
	private const string PROGRESS_PICK_NAME				= "rushableProgress";
	
	/// <summary>
	/// Save-blob keys; RestoreFromBlobData reads the same strings that GetBlobDataToSave writes, so
	/// changing one breaks loading of existing saves.
	/// </summary>
	private const string HARVEST_TIME_KEY = "h";
	private const string HARVEST_TIME_MOD_KEY = "hm";
	private const string LAST_PAUSE_TIME_KEY = "p";
	private const string FUNDING_OPTION_KEY = "fo";
	private const string WORKING_FICTION_KEY = "wf";
	private const string REMAINING_REWARDS_KEY = "r";
	
	/// <summary>
	/// Localization package for the "working" status shown on the action bar.
	/// </summary>
	private const string LOC_PKG = "Dialogs";

	private SVDataScript _dataScript = null;
	/// <summary>
	/// Set from the resource-changed event and consumed in Update, so any number of inventory
	/// changes within one frame cause a single UpdateView.
	/// </summary>
	private bool _resourcesChanged = false;
	/// <summary>
	/// -1 means not paused; any other value is the SVTime at which PauseHarvest was called.
	/// </summary>
	protected long _lastPauseTime = -1;
	/// <summary>
	/// Unboosted cooldown in seconds; always read through HarvestCooldown, which applies the boost
	/// percentage.
	/// </summary>
	private int _harvestCooldown = 0;
	/// <summary>
	/// Read in Awake to decide whether to listen for resource changes, and in AddPickData to decide
	/// whether to spawn the harvest pick.
	/// </summary>
	public bool _showHarvestPick = true;
	/// <summary>
	/// True once Update has raised the became-harvestable notifications for the current cycle;
	/// ResetHarvest, PauseHarvest and ForceHarvestable clear it so they can fire again.
	/// </summary>
	protected bool _sawHarvestable = false;

	private IProtoShowWorkingFiction _workingFiction;
	private ProtoDropTable _dropTable;
	/// <summary>
	/// Parallel to _harvestLootMax: entry j of the max array caps the item of entry j here.
	/// GetRewards walks the max array's length, so it must not be longer than this one.
	/// </summary>
	private ProtoItemAmount[] _harvestLoot;
	private int[] _harvestLootMax;
	
	protected PickDisplay _pickDisplay = null;
	protected SVGuitarPick _rushablePickObject = null;
		
	/// <summary>
	/// Built the first time an action bar opens while the building is working, then kept and reused
	/// on later openings.
	/// </summary>
	protected PickData _rushablePickData = null;

	private StreetDetector _streetDetector = null;
	private TouchAnimation _touchAnimation = null;
	protected ActionBarController _actionBarController = null;
    private AnimationStateController _animationStateController = null;
	private BuildingStatesVisualization _buildingStatesVisualizationController = null;
	/// <summary>
	/// Collected in Start; until then it is null, which CanHarvestLoot treats as "cannot harvest".
	/// </summary>
	private HarvestBonusBase[] _harvestBonuses;

	public Behavior _fundBehavior;
	public Behavior _rushBehavior;

	protected bool _showRushablePick = false;

	// Remaining rewards is for when the building has been harvested, but the player cannot immediately collect rewards
	// Due to being full, or in some other way unable to actually get the full rewards.
	private List<ProtoItemAmount> _remainingRewards;

	/// <summary>
	/// Static events fire for every building and pass the building along; the instance events below
	/// fire only for this one.
	/// </summary>
	public static event HarvestableBuildingHandler BuildingHarvested;
	public static event HarvestableBuildingHandler BuildingHarvestTimerStarted;
	public static event HarvestableBuildingHandler BuildingBecameHarvestable;
	public static event HarvestableBuildingHandler BuildingHarvestResumed;
	public static event HarvestableBuildingHandler BuildingHarvestPaused;
    
	public delegate void HarvestedHandler();
    public event HarvestedHandler Harvested;
	public event HarvestedHandler HarvestTimerStarted;
    public event HarvestedHandler BecameHarvestable;
	public event FundableHandler BecameFundable;
	public event FundableHandler Funded;
    public delegate void HarvestableBuildingInitializedHandler(HarvestableBuilding harvestableBuilding);
    public event HarvestableBuildingInitializedHandler HarvestableBuildingInitialized;
    public delegate void HarvestableBuildingHandler(HarvestableBuilding harvestedBuilding);
    public delegate void HarvestRewardCollected(HarvestableBuilding building, ProtoItemAmount reward, bool isBonus);
    public static event HarvestRewardCollected RewardCollected;
	
	/// <summary>
	/// Fires RewardCollected once per reward item, not once per list; nothing runs when there is no
	/// subscriber.
	/// </summary>
	private static void RaiseRewardsCollected(HarvestableBuilding building, List<ProtoItemAmount> rewards, bool isBonus)
	{
		if (RewardCollected != null)
		{
			foreach (ProtoItemAmount reward in rewards)
			{
				RewardCollected(building, reward, isBonus);
			}
		}
	}

	/// <summary>
	/// A harvest also reports the building as fundable, since OnHarvest leaves HarvestTime at 0 and
	/// the building then waits for funding.
	/// </summary>
	private void RaiseHarvested()
	{
		if (Harvested != null) { Harvested(); }
		if (BuildingHarvested != null) { BuildingHarvested(this); }
		if (BecameFundable != null) { BecameFundable(); }
	}
	
	/// <summary>
	/// Starting the timer is reported to IFundable listeners as Funded.
	/// </summary>
	private void RaiseHarvestTimerStarted()
	{
		if (HarvestTimerStarted != null) { HarvestTimerStarted(); }
		if (BuildingHarvestTimerStarted != null) { BuildingHarvestTimerStarted(this); }
		if (Funded != null) { Funded(); }
	}
	
	private void RaiseBecameHarvestable()
	{
		if (BecameHarvestable != null) { BecameHarvestable(); }
		if (BuildingBecameHarvestable != null) { BuildingBecameHarvestable(this); }
		SVGameNotifications.RaiseHarvestableState(this);
	}
		
	/// <summary>
	/// 0 means no timer is running (idle or awaiting funding); otherwise it is the SVTime at which
	/// the building becomes harvestable.
	/// </summary>
	public long HarvestTime			{ get; protected set; }
	/// <summary>
	/// Percentage reduction of the cooldown; for example 20 means a cycle 20% shorter.
	/// </summary>
	public float HarvestTimeBoostModifier { get; protected set; }
	public ProtoItemAmount HarvestLoot	{ get; protected set; }
	public ProtoItemAmount[] SecondaryHarvestLoot { get; protected set; }
	public int HarvestCooldown
	{
		get
		{
			// Example: raw cooldown 3600 and modifier 25 give 3600 * 0.75 = 2700 seconds. The cast
			// truncates any fraction.
			return (int)(_harvestCooldown * (1f - HarvestTimeBoostModifier * 0.01f));
		}
		protected set
		{
			_harvestCooldown = value;
		}
	}
	/// <summary>
	/// Set by Fund and reset to 0 whenever state is restored from a save.
	/// </summary>
	public long LastFundedTime		{ get; protected set; }
	public string SourceId { get; private set; }
	
	/// <summary>
	/// A harvestable is active if, from the perspective of the user, 
	/// it is producing coins. 
	/// </summary>					
	public bool IsActive
	{
		get
		{
			// In visit mode only the pause state counts. Otherwise the building is active when it
			// has an unpaused running timer, or whenever leftover rewards are pending, even if it
			// is paused or the timer is 0.
			if (SVVisitModeManager.VisitMode)
			{
				return _lastPauseTime < 0;
			}
			return (_lastPauseTime < 0 && HarvestTime > 0) || _remainingRewards != null;
		}
	}

	public virtual bool IsHarvestable
	{
		get
		{
			if (SVVisitModeManager.VisitMode)
			{
				return IsActive;
			}
			// Harvestable once the clock has reached HarvestTime; in visit mode any active
			// building counts as harvestable.
			return IsActive && !(HarvestTime > SVTime.CurrentTime);
		}
	}
	
	public virtual int TimeToHarvestReady
	{
		get
		{
			// While active, this is the seconds left until HarvestTime; when inactive, it is the
			// full boosted cooldown. Overdue times clamp to 0, which includes leftover rewards
			// with HarvestTime 0.
			int timeToHarvestReady = IsActive ? (int)(HarvestTime - SVTime.CurrentTime) : HarvestCooldown;
			return Mathf.Max(timeToHarvestReady, 0);
		}
	}
	
	public virtual float HarvestAmountPerSecond
	{
		get
		{
			float harvestAmount = HarvestLoot.amount;
			float harvestTime = HarvestCooldown;
			// Float division by the boosted cooldown, so a cooldown of 0 yields infinity or NaN
			// instead of throwing.
			return harvestAmount / harvestTime;
		}
	}
	
	/// <summary>
	/// True if this building became harvestable before the target building, or
	/// if the target building is null, or if the target building is never harvestable.
	/// 
	/// Return false if this building will never become harvestable.
	/// </summary>
	public bool HarvestTimeIsEarlierThan(HarvestableBuilding building)
	{
		// Example: this 500, other 0 gives true; this 500, other 400 gives false. A HarvestTime of
		// 0 on this building always gives false.
		bool earlier = false;
		
		if (HarvestTime > 0)
		{
			if (building == null || building.HarvestTime == 0 || HarvestTime < building.HarvestTime)
			{
				earlier = true;
			}
		}
		
		return earlier;
	}

	/// <summary>
	/// Read by ShouldShowHarvestPick; the setter refreshes the view so the pick appears or hides at
	/// once.
	/// </summary>
	private bool _isHarvestPickHolder = true;
	public bool IsPickHolder
	{
		get
		{
			return _isHarvestPickHolder;
		}
		set
		{
			_isHarvestPickHolder = value;
			UpdateView();
		}
	}
	
    public void Awake()
    { 
		// Registers the component with the game manager's user-blob mechanism, which it implements
		// through IUserBlobCallbacks.
		SVGameManager.Instance.RegisterComponentForUserBlob(this);
		
		if (_showHarvestPick)
        {
			// Subscribed only when the harvest pick is shown; OnDestroy removes the handler either
			// way, which is harmless for a handler that was never added.
			SVEngineNotifications.ResourceChanged += OnResourceChanged;
        }

		// Empty item id and amount -1 until Init replaces them; GetRewards skips loot whose id is
		// empty.
		HarvestLoot = new ProtoItemAmount(string.Empty, -1);
		SecondaryHarvestLoot = null;
		HarvestCooldown = 0;
		// Init forces a start-harvestable building ready only while this is still 0, so a saved
		// time restored before Init keeps its value.
		HarvestTime = 0; // non-zero indicates the building has been initialized
		LastFundedTime = 0;
		SourceId = string.Empty;

		// Re-applies area-of-effect timer boosts once added entities have finished loading.
		SVEntityChunkManager.LoadAddedEntitiesComplete += OnAllEntitiesLoaded;
    }
    
    // Use this for initialization
    protected virtual void Start ()
	{
		// Each cached component may be absent; the handlers below are hooked up only for those
		// that exist.
		_streetDetector = gameObject.GetComponent<StreetDetector>();
		_actionBarController = gameObject.GetComponent<ActionBarController>();
		_animationStateController = gameObject.GetComponent<AnimationStateController>();
		_buildingStatesVisualizationController = gameObject.GetComponent<BuildingStatesVisualization>();
		_pickDisplay = gameObject.GetComponent<PickDisplay>();
		_touchAnimation = gameObject.GetComponent<TouchAnimation>();
        _harvestBonuses = gameObject.GetComponents<HarvestBonusBase>();
		
		if (_streetDetector != null)
		{
			_streetDetector.OnRoadConnected += HandleOnRoadConnected;
			_streetDetector.OnAllRoadsDisconnected += HandleOnAllRoadsDisconnected;
		}
		
		if (_actionBarController != null)
		{
			_actionBarController.ActionBarSpawned += OnActionBarSpawned;
			_actionBarController.ActionBarDismissed += OnActionBarDismissed;
			// Two handlers run on dismissal; both end in UpdateView.
			_actionBarController.ActionBarDismissed += HandleActionBarToggled;
		}

#region Data initialization
		// Initialize building state if not taken care of already (i.e. random building)
		AreaOfEffectInventoryTracker.OnAreaOfEffectHarvestTimerChanged += HandleAreaOfEffectHarvestTimerChanged;
		
		_dataScript = gameObject.GetComponent<SVDataScript>();
		if (_dataScript != null)
		{
	        ProtoData data = SVProtoDatabase.GetDataByTypeAndId<ProtoData>(_dataScript.ProtoInstanceName);

			ProtoItemAmount[] harvestLoot = null;
			int[] harvestLootMax = null;
			int harvestTime = 0;
			bool startHarvestable = false;

			// Each capability comes from a separate interface, so a prototype may supply loot and
			// time, caps and a drop table in any mix.
			if (data is IProtoHarvestable)
			{
				IProtoHarvestable harvestableData = data as IProtoHarvestable;
				harvestLoot = harvestableData.harvestLoot;
				harvestTime = harvestableData.timeBetweenHarvests;
				startHarvestable = harvestableData.startHarvestable;
			}

			if (data is IProtoHarvestableCapped)
			{
				IProtoHarvestableCapped harvestableCappedData = data as IProtoHarvestableCapped;
				harvestLootMax = harvestableCappedData.harvestLootMax;
			}
			
			// If harvestable does not specify harvestable loot then default it to nothing. 
			if (harvestLoot == null)
			{
				// After this default harvestLoot is never null, so the next check depends only on
				// harvestTime.
				harvestLoot = new ProtoItemAmount[] { new ProtoItemAmount(string.Empty, 0) };
			}

			// Init runs only for a positive time between harvests; otherwise the building never
			// registers with HarvestManager and its cooldown stays 0.
			if (harvestLoot != null && harvestTime > 0)
			{
				ProtoDropTable dropTable = null;
				if (data is IProtoDropTable)
				{
					IProtoDropTable dropTableObject = data as IProtoDropTable;
					dropTable = dropTableObject.harvestDropTable;
				}

				Init(harvestLoot, dropTable, harvestTime, startHarvestable, harvestLootMax);
			}
			
			// Set even when Init was skipped.
			SourceId = data.id;
		}
#endregion
		
		UpdateView();
    }

	/// <summary>
	/// Every static subscription is removed here, or those events would keep calling back into the
	/// destroyed component.
	/// </summary>
	protected virtual void OnDestroy()
	{
		if (_streetDetector != null)
		{
			_streetDetector.OnRoadConnected -= HandleOnRoadConnected;
			_streetDetector.OnAllRoadsDisconnected -= HandleOnAllRoadsDisconnected;
		}

		if (_actionBarController != null)
		{
			_actionBarController.ActionBarSpawned -= OnActionBarSpawned;
			_actionBarController.ActionBarDismissed -= OnActionBarDismissed;
			_actionBarController.ActionBarDismissed -= HandleActionBarToggled;
		}
		
		AreaOfEffectInventoryTracker.OnAreaOfEffectHarvestTimerChanged -= HandleAreaOfEffectHarvestTimerChanged;
		SVEngineNotifications.ResourceChanged -= OnResourceChanged;
		SVEntityChunkManager.LoadAddedEntitiesComplete -= OnAllEntitiesLoaded;
	}
	
	/// <summary>
	/// Copies the loot and cooldown, keeps the drop table, caps and raw loot for GetRewards, and
	/// forces the building ready if startHarvestable is set and no time exists yet. It then
	/// re-registers with HarvestManager, notifies listeners and applies timer boosts last, so they
	/// adjust any time set above.
	/// </summary>
	public virtual void Init(ProtoItemAmount[] harvestLoot, ProtoDropTable harvestDropTable, int harvestCooldown, bool startHarvestable, int[] harvestLootMax)
	{
		// We do this so that the building is going to be properly reregistered after we set the harvest time.
		HarvestManager.Instance.RemoveBuilding(this);

		SetHarvestLootAndCooldown(harvestLoot, harvestCooldown);
		_dropTable = harvestDropTable;
		_harvestLootMax = harvestLootMax;
		_harvestLoot = harvestLoot;
		
		if (HarvestTime == 0)
		{
			if (startHarvestable)
			{
				ForceHarvestable();
			}      
		}
 
		HarvestManager.Instance.AddBuilding(this);
		
		if (HarvestableBuildingInitialized != null)
		{
			HarvestableBuildingInitialized(this);
		}
        ApplyHarvestTimeBoostEffects();
	}

	private void SetHarvestLootAndCooldown(ProtoItemAmount[] harvestLoot, int harvestCooldown)
	{
		// The first entry becomes the primary loot and the rest are copied to
		// SecondaryHarvestLoot; three entries give a primary plus two secondaries. With one entry
		// SecondaryHarvestLoot keeps its previous value, and without items only the cooldown
		// changes.
		if (harvestLoot.HasItems())
		{
			HarvestLoot = new ProtoItemAmount(harvestLoot[0]);
			if(harvestLoot.Length > 1)
			{
				SecondaryHarvestLoot = new ProtoItemAmount[harvestLoot.Length - 1];
				for (int i=1; i < harvestLoot.Length; i++)
				{
					SecondaryHarvestLoot[i-1] = new ProtoItemAmount(harvestLoot[i]);
				}
			}
		}

		HarvestCooldown = harvestCooldown;
	}

    private void OnAllEntitiesLoaded()
    {
        ApplyHarvestTimeBoostEffects();
    }

    void HandleAreaOfEffectHarvestTimerChanged(HarvestableBuilding building)
    {
        // The event is static and fires for any building, so this filters to itself; the null test
        // covers a destroyed Unity object, which compares equal to null.
        if (this != null && this == building && this.isActiveAndEnabled)
        {
            StartCoroutine(DelayApplyHarvestBoostEffects());
        }
    }

    IEnumerator DelayApplyHarvestBoostEffects()
    {
        // Waits until the end of the frame so the bonus is read after the rest of that frame's
        // updates.
        yield return new WaitForEndOfFrame();
        ApplyHarvestTimeBoostEffects();
    }

    /// <summary>
    /// Applies only the change since the last applied boost. Example: base 3600, applied 10%, now
    /// 25% gives 15%, so 540 seconds come off a running timer; a drop back to 0% adds 360 back. It
    /// returns early, leaving the modifier unchanged, without a data script, harvestable data or an
    /// SVObstruction.
    /// </summary>
    private void ApplyHarvestTimeBoostEffects()
    {
        if (null == _dataScript)
        {
            return;
        }
        ProtoData data = SVProtoDatabase.GetDataByTypeAndId<ProtoData>(_dataScript.ProtoInstanceName);
        if (!(data is IProtoHarvestable))
        {
            return;
        }
        int normalHarvestTime = (data as IProtoHarvestable).timeBetweenHarvests;

        SVObstruction svObstruction = GetComponent<SVObstruction>();
        if (svObstruction == null)
        {
            return;
        }
        float boostPercentage = AreaOfEffectManager.GetTargetBonus(AreaOfEffectType.BUSINESS_TIMER, svObstruction);
        float boostModifier = boostPercentage - HarvestTimeBoostModifier;
        
        int boostSeconds = (int)(normalHarvestTime * boostModifier * 0.01f);

        // Only a running timer is shifted; idle buildings get the new boost through
        // HarvestCooldown when ResetHarvest computes the next time.
        if (HarvestTime > 0)
        {
            HarvestTime -= boostSeconds;
        }

        HarvestTimeBoostModifier = boostPercentage;
    }
	
	/// <summary>
	/// Get blob data to save (save state)
	/// </summary>
	public BlobSaveDictionary GetBlobDataToSave()
	{
		BlobSaveDictionary toSave = new BlobSaveDictionary();

		toSave.Add(HARVEST_TIME_KEY, HarvestTime);
		toSave.Add(LAST_PAUSE_TIME_KEY, _lastPauseTime);
		toSave.Add(HARVEST_TIME_MOD_KEY, HarvestTimeBoostModifier);
		// Optional keys are written only when present; restore leaves the matching fields
		// untouched when a key is absent.
		if (_workingFiction != null)
		{
			// The fiction is saved by its prototype id and looked up again by id on restore.
			toSave.Add(WORKING_FICTION_KEY, ((_workingFiction as ProtoData).id));
		}
		
		if (_remainingRewards != null)
		{
			toSave.Add(REMAINING_REWARDS_KEY, InventoryHelper.SaveItemList(_remainingRewards.ToArray()));
		}
		
		// Lets subclasses append their own keys to the same dictionary.
		AddBlobData(ref toSave);

		return toSave;
	}

	protected virtual void AddBlobData(ref BlobSaveDictionary result)
	{
	}
		
	/// <summary>
	/// Restore building state from save file
	/// </summary>
	public void RestoreFromBlobData(Dictionary<string, object> membersAndValues)
	{
		// Missing keys fall back to the same defaults Awake sets.
		HarvestTime = membersAndValues.GetOrDefaultInt64(HARVEST_TIME_KEY, 0);
		// A missing pause key loads as -1, meaning not paused.
		_lastPauseTime = membersAndValues.GetOrDefaultInt64(LAST_PAUSE_TIME_KEY, -1);
		HarvestTimeBoostModifier = membersAndValues.GetOrDefaultSingle(HARVEST_TIME_MOD_KEY, 0);
		string workingFictionId = membersAndValues.GetOrDefaultString(WORKING_FICTION_KEY, string.Empty);
		if (!string.IsNullOrEmpty(workingFictionId))
		{
			_workingFiction = SVProtoDatabase.GetDataByTypeAndId<IProtoShowWorkingFiction>(workingFictionId);
		}
		
		object remainingRewards;
		if (membersAndValues.TryGetValue(REMAINING_REWARDS_KEY, out remainingRewards))
		{
			// Leftover rewards come back as a list of saved entries and are rebuilt into item
			// amounts.
			ProtoItemAmount[] remainingReward = InventoryHelper.LoadItemList(remainingRewards as List<object>);
			_remainingRewards = new List<ProtoItemAmount>(remainingReward);
		}

		// Because we're restoring the time remaining, the last time funded is no longer valid.
		LastFundedTime = 0;
		// Subclass hook that reads the keys added by AddBlobData.
		RestoreBlobData(membersAndValues);
	}

	protected virtual void RestoreBlobData(Dictionary<string, object> membersAndValues)
	{
	}
	
	/// <summary>
	/// Upgrades reuse the normal save format, so the timer, pause, boost and leftovers carry over
	/// to the upgraded building.
	/// </summary>
	public BlobSaveDictionary GetBlobDataToSaveBeforeUpgrade()
	{
		return GetBlobDataToSave();
	}
	
	public void RestoreFromBlobDataAfterUpgrade(Dictionary<string, object> membersAndValues)
	{
		RestoreFromBlobData(membersAndValues);
	}
	
	public override bool OnTouch(SVGestureEvent gesture)
	{
		// Only taps count; the result is true whenever the building was harvestable, even if a
		// full inventory blocked collection.
		return (gesture is SVTapEvent) && TryHarvest(true);
	}
	
	public bool TryHarvest(bool showFlyOffText)
	{
		bool tryHarvest = false;
		if (IsHarvestable)
		{
			tryHarvest = true;
			// Passes allowPartial so a harvest can go ahead when only part of the loot fits; the
			// rest is kept by CollectHarvestLoot.
			if (CanHarvestLoot(true))
			{
				Harvest(showFlyOffText);
			}
			else
			{
				// The item name is filled in only when the primary loot itself cannot be added;
				// otherwise the full-inventory notices get an empty name.
				string itemName = string.Empty;
				if (!InventoryHelper.CanAddItem(HarvestLoot))
				{
					itemName = HarvestLoot.item;
				}
				SVGameNotifications.RaiseInventoryFull(InventoryHelper.GetInventoryNameForItem(itemName), itemName);
				InventoryHelper.ShowHarvestFailMessage(itemName);
			}
		}
		
		return tryHarvest;
	}

	/// <summary>
	/// Checks a single item: the first leftover reward when there are leftovers, otherwise the
	/// primary loot. Secondary loot, drops and bonuses are not checked.
	/// </summary>
	public virtual bool CanHarvestLoot(bool allowPartial=false)
	{
		if (_harvestBonuses == null)
		{
			return false;
		}
		
		ProtoItemAmount toCheck;
		if ( _remainingRewards != null )
		{
			toCheck = _remainingRewards[0];
		}
		else
		{
			toCheck = HarvestLoot;			
		}
		
		bool canHarvest = InventoryHelper.CanAddItem(toCheck, allowPartial);
		
		return canHarvest;
	}
	
	/// <summary>
	/// Order matters: collection may set _remainingRewards, OnHarvest then clears the timer, and
	/// only after that do listeners and the view see the new state.
	/// </summary>
	protected void Harvest(bool showFlyOffText)
	{  	
		CollectHarvestLoot(showFlyOffText);
		OnHarvest();
		RaiseHarvested();
		UpdateView();
		RefreshActionBar();

		SVSoundManager.Instance.StopAllSoundsFromWorldSource(this.gameObject);
	}
	
	/// <summary>
	/// Adds (multiplier - 1) for each bonus that offers the item. Example: bonuses with multipliers
	/// 1.5 and 2 both offering it give 0.5 + 1 = 1.5.
	/// </summary>
	public float GetBonusMultiplier(string itemName)
	{
		float multiplier = 0f;
		for (int h = 0; h < _harvestBonuses.Length;h++)
		{
			List<ProtoItemAmount> bonusRewards = _harvestBonuses[h].GetBonusRewards(_dropTable, HarvestLoot);
			foreach (ProtoItemAmount item in bonusRewards)
			{
				if (item.item == itemName)
				{
					multiplier += _harvestBonuses[h].GetHarvestLootMultiplier() - 1;
					break;
				}
			}
		}
		
		return multiplier;
	}
	
	// returns the number of bonus items awarded for this harvest.
	public int GetBonusItemAmount(string itemName)
	{
		int bonusAmount = 0;
		// Unlike GetBonusMultiplier, every matching entry of each bonus is counted, not just the
		// first.
		for (int h = 0; h < _harvestBonuses.Length;h++)
		{
			List<ProtoItemAmount> bonusRewards = _harvestBonuses[h].GetBonusRewards(_dropTable, HarvestLoot);
			foreach (ProtoItemAmount item in bonusRewards)
			{
				if (item.item == itemName)
				{
					bonusAmount += item.amount;
				}
			}
		}
		
		return bonusAmount;
	}
	
	public int GetBonusItemAmountPercent(string itemName)
	{
		int bonusAmount = GetBonusItemAmount(itemName);			
		int maxLoot = int.MaxValue;
		for (int i = 0; i < _harvestLoot.Length; i++)
		{
			if (_harvestLootMax != null && _harvestLoot[i].item == itemName)
			{
				maxLoot = _harvestLootMax[i];
			}
		}

		// The bonus percentage is limited by the headroom up to the cap. Example: primary amount
		// 100, bonus 30 and cap 120 give min(20, 30) = 20. When several loot entries match, the
		// last one's cap is used.
		return Mathf.Min(Mathf.CeilToInt(((float)maxLoot - HarvestLoot.amount)/HarvestLoot.amount*100), Mathf.CeilToInt(bonusAmount/(float)HarvestLoot.amount*100));
	}
	
	private List<ProtoItemAmount> GetRewards()
	{
		// Leftovers are returned as they are: no new drop roll, bonus or cap is applied to them.
		if ( _remainingRewards != null )
		{
			return _remainingRewards;
		}
		
		List<ProtoItemAmount> rewards = new List<ProtoItemAmount>();

		
		if(HarvestLoot != null && !string.IsNullOrEmpty(HarvestLoot.item))
			rewards.Add(HarvestLoot);
		
		if (SecondaryHarvestLoot != null)
		{
			foreach (ProtoItemAmount item in SecondaryHarvestLoot)
			{
				if(!string.IsNullOrEmpty(item.item))
					rewards.Add(item);
			}
		}
				
        // The drop table is rolled on each call, so each harvest can yield different drops.
        if (_dropTable != null)
        {
            List<ProtoItemAmount> drops = new List<ProtoItemAmount>();
            _dropTable.RollForItems(this.gameObject, ref drops);
            rewards.AddRange(drops);
        }
				
		List<List<ProtoItemAmount>> bonus = new List<List<ProtoItemAmount>>();
		List<DooberParamsContextName> bonusName = new List<DooberParamsContextName>();
		for (int h = 0; h < _harvestBonuses.Length; h++)
		{
			bonus.Add(_harvestBonuses[h].GetBonusRewards(_dropTable, HarvestLoot));
			bonusName.Add(_harvestBonuses[h].GetRewardContext());
		}
		foreach (List<ProtoItemAmount> bonusRewards in bonus)
		{
			foreach (ProtoItemAmount item in bonusRewards)
			{
				bool found = false;
				for (int i = 0; i < rewards.Count; i++)
				{
					// Bonus items merge into an existing entry with the same item id. The entry is
					// copied first so the building's own HarvestLoot and SecondaryHarvestLoot
					// objects are not changed. Example: coins 100 plus a bonus of 20 gives a new
					// entry of 120; a bonus item with no match is appended.
					if (rewards[i].item.Equals(item.item))
					{
						found = true;
						rewards[i] = new ProtoItemAmount(rewards[i]);
						rewards[i].amount += item.amount;
						break;
					}
				}
				
				if (!found)
				{
					rewards.Add(item);
				}
			}
		}
		
		// Any Harvest Bonus applied should always be completely awarded.
		bonus.Clear();
		
		// Cap rewards at max if there is harvest loot max.
		if (_harvestLootMax != null)
		{
			// Example: coins at 120 with a cap of 110 drop to 110. The amount is set on the list
			// entry in place.
			for (int i = 0; i < rewards.Count; i++)
			{
				for (int j = 0; j < _harvestLootMax.Length; j++)
				{
					if (_harvestLoot[j].item == rewards[i].item)
					{
						rewards[i].amount = Mathf.Min(_harvestLootMax[j], rewards[i].amount);
					}
				}
			}
		}
		
		return rewards;
	}
			
	protected virtual void CollectHarvestLoot(bool showFlyOffText)
	{
		List<ProtoItemAmount> rewards = GetRewards();
		
		List<ProtoItemAmount> added = new List<ProtoItemAmount>();
		// The return value becomes _remainingRewards. When it is not null, IsActive,
		// CanHarvestLoot and GetRewards treat it as pending leftovers; only the items actually
		// added are reported to listeners.
		_remainingRewards = InventoryHelper.PartialAddItems(rewards, ref added, "HarvestLoot", 
															HudResourceUpdateActionType.Doober,
															InventoryHelper.ShowFlyOffText(showFlyOffText),
															gameObject);
		
		RaiseRewardsCollected(this, added, false);
	}
	
	protected virtual void OnHarvest()
	{
		// Clearing the timer leaves the building idle, and once no leftovers remain it can be
		// funded again.
		HarvestTime = 0;
	}
	
	/// <summary>
	/// Clears the timer and any pause but raises no events and refreshes only the pick, not the
	/// animation state.
	/// </summary>
	public void MakeFundable()
	{
		// Reset funding timer
		HarvestTime = 0;
		
		_lastPauseTime = -1;
		UpdateGuitarPick();
	}
	
	/// <summary>
	/// Events fire before the new time is set, so listeners still read the old HarvestTime. The
	/// boost runs before the time is computed so HarvestCooldown uses the current modifier.
	/// Example: cooldown 3600 with a 25% boost sets HarvestTime to now + 2700.
	/// </summary>
	public void ResetHarvest()
	{
		RaiseHarvestTimerStarted();
		ApplyHarvestTimeBoostEffects();
		HarvestTime = SVTime.CurrentTime + HarvestCooldown;
        
		_sawHarvestable = false;
		OnResetHarvest();
        UpdateView();
	}
    
    protected virtual void OnResetHarvest()
    {
        if (_touchAnimation != null)
        {
            _touchAnimation.PlayTouchAnimation();
        }
    }
	
	protected void RefreshActionBar()
	{
		// Refreshes only when the open action bar targets this building.
		if (_actionBarController != null && _actionBarController.Target == this.gameObject)
		{
			_actionBarController.RefreshActionBar();
		}
	}

	private void HandleActionBarToggled(ActionBarController source, ActionBar actionBar)
	{
		UpdateView();
	}
    
    private void OnActionBarSpawned(ActionBarController source, ActionBar actionBar)
    {
		_showRushablePick = false;

		// A harvestable building gets a harvest button. A working one instead gets a status line
		// and the rush pick, which is visible only while the bar stays open.
		if (IsHarvestable)
		{
			ActionBarButton harvestButton = actionBar.AddButton<ActionBarButton>(UIPrefabHelper.HarvestActionBarButtonPrefab(), ActionBar.ButtonPosition.Right); 
			harvestButton.Clicked += OnHarvestActionButton;
			PickBestIconForButton(harvestButton);
		}
		else if (IsActive)
		{
			if (_dataScript != null && _dataScript.Data != null)
			{
				actionBar.SetStatus(ZLoc.T(LOC_PKG, "ActionBar_Working"));
			}
			
			// Create custom pick for rushing the timer to end
			if (_rushablePickData == null)
			{
				_rushablePickData = PickDisplayManager.Instance.GetPickDataByName(PROGRESS_PICK_NAME);
				_rushablePickObject = SVGuitarPickManager.Instance.SpawnCustomPick(_pickDisplay.gameObject.transform, 10, null, _rushablePickData.pick.gameObject, true);
				GuitarPickRushable rushable = _rushablePickObject.GetComponent<GuitarPickRushable>();
				rushable.Init(this);
				string iconName = GetBestLootIcon();
				if (!string.IsNullOrEmpty(iconName))
				{
					rushable.SetIcon(iconName);
				}
				
				// The pick data now points at the spawned instance rather than the template it was
				// created from.
				_rushablePickData.pick = _rushablePickObject;
				_rushablePickData.shouldShowPick = ShouldShowRushablePick;
				
				_pickDisplay.AddPickData(_rushablePickData);
			}
			
			_showRushablePick = true;
		}
        
        UpdateView();
    }

    private void OnActionBarDismissed(ActionBarController source, ActionBar actionBar)
    {
		_showRushablePick = false;
        UpdateView();
    }

	private void PickBestIconForButton(ActionBarButton button)
	{
		ProtoItem item = GetBestLootItemToDisplay();
		
		if (item != null)
		{
			button.SetIcon(item.icon);
		}
		else 
		{
			button.ResetIcon();
		}
	}

	private ProtoItem GetBestLootItemToDisplay()
	{
		// Get the loot item (this should be the bonus amount if applicable)
		ProtoItem item = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(HarvestLoot.item);
		// A drop table's first reward is preferred over the primary loot when choosing what to
		// display.
		if (_dropTable != null && _dropTable.dropItems != null && _dropTable.dropItems.Length > 0 && _dropTable.dropItems[0].rewards != null && _dropTable.dropItems[0].rewards.Length > 0)
		{
			item = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(_dropTable.dropItems[0].rewards[0].item);
		}
		
		return item;
	}

	private string GetBestLootIcon()
	{
		string iconName = string.Empty;
		ProtoItem item = GetBestLootItemToDisplay();
		bool isSpecialist = false;
		
		if (item != null)
		{
			// Items aimed at the specialists inventory all share one specialist icon instead of
			// their own.
			isSpecialist = item.targetInventory == "Specialists";
			if (isSpecialist)
			{
				iconName = UIPrefabHelper.SpecialistIconName;
			}
			else 
			{
				iconName = item.icon;
			}
		}

		return iconName;
	}

	private void OnHarvestActionButton(object sender, System.EventArgs e)
	{
        TryHarvest(true);

        // These is no InputController generated events for the action bar actions. Those events are only meant to be
        // for the game board and should be left that way. But since we need to get the same touch behavior locks for
        // some action bar buttons the delayed lock won't fix it for that case. We must call the force lock method in
        // that case which is basicly an extretly short transition-based touch lock (always ignoring touch until the
        // next pass through Update() in GeneralGameEventsUIManager.
        GeneralGameEventsUIManager.ForceUISwallowedTouch();
	}

    protected void Update()
    {
        if (_resourcesChanged)
        {
            _resourcesChanged = false;
            UpdateView();
        }

		if (!_sawHarvestable)
		{
			// Fires once per cycle. Leftover rewards with HarvestTime 0 satisfy this at once, so
			// pending leftovers show as harvestable on the next frame.
			if (IsActive && HarvestTime <= SVTime.CurrentTime)
			{
				_sawHarvestable = true;
				RaiseBecameHarvestable();
				UpdateView();
				OnBecameHarvestable();
			}
		}
	}
	
	private void UpdateView()
	{
		// Each visual piece is refreshed only if its component exists on this object.
		UpdateGuitarPick();

		if (_animationStateController != null)
		{
            _animationStateController.UpdateAnimationState();
		}
		
		if (_buildingStatesVisualizationController != null)
		{
			_buildingStatesVisualizationController.UpdateAnimationState();
		}
	}
	
	protected virtual void UpdateGuitarPick()
	{
		AddPickData();
		
		if (_pickDisplay != null)
		{
			// The pick display is given the current state together with the harvestable and
			// working states.
			_pickDisplay.SetEnabledAndDisabledStates(GetCurrentAnimationState(), BuildingState.HARVEST_HARVESTABLE | BuildingState.HARVEST_WORKING);
		}
	}
	
	/// <summary>
	/// Spawns the harvest pick only once, since HasPick blocks duplicates. It is safe to call from
	/// every UpdateView and from the pick's own update callback. The pick starts inactive and not
	/// auto-animated, and PickDisplay decides when to show it through ShouldShowHarvestPick.
	/// Nothing is spawned while there is no icon name.
	/// </summary>
	private void AddPickData()
	{
		string pickIconItemName = GetPickIconItemName();		
		if (!string.IsNullOrEmpty(pickIconItemName) && PickDisplayManager.Instance != null)
		{
			PickDisplayManager pdMgr = PickDisplayManager.Instance;
			// Create custom pick for picking up money
			if (_showHarvestPick && _pickDisplay != null && !_pickDisplay.HasPick(PICK_HARVESTABLE_DATA_NAME))
			{
				PickData harvestPickData = pdMgr.GetPickDataByName(PICK_HARVESTABLE_DATA_NAME);
				SVGuitarPick harvestPickObject = SVGuitarPickManager.Instance.SpawnCustomPick(gameObject.transform, 10, null, harvestPickData.pick.gameObject, true);
				
				if (harvestPickObject != null)
				{
					UnifiedPick up = harvestPickObject.GetComponent<UnifiedPick>();
				
					if (up != null)
					{
						up.SelectItem(pickIconItemName);
					}
			
					harvestPickObject.autoAnimate = false;
					harvestPickObject.gameObject.SetActive(false);
					harvestPickData.pick = harvestPickObject;
				
					harvestPickData.shouldShowPick += ShouldShowHarvestPick;
					harvestPickData.OnUpdate += OnUpdatePick;
					
					_pickDisplay.AddPickData(harvestPickData);
				}
			}
		}
	}
	
	protected virtual bool ShouldShowHarvestPick(SVGuitarPick pick)
	{
		return _isHarvestPickHolder;
	}

	protected bool ShouldShowRushablePick(SVGuitarPick pick)
	{
		return _showRushablePick;
	}
	
	private void OnUpdatePick(SVGuitarPick pick)
	{
		AddPickData();
	}
	
	/// <summary>
	/// Uses the same preference as GetBestLootItemToDisplay: the first drop-table reward's icon,
	/// then the primary loot's icon, else an empty string.
	/// </summary>
	protected virtual string GetPickIconItemName()
	{
		ProtoItem protoItemToUse = null;
		if (_dropTable != null && _dropTable.dropItems != null && _dropTable.dropItems.Length > 0 && _dropTable.dropItems[0].rewards != null && _dropTable.dropItems[0].rewards.Length > 0)
		{
			protoItemToUse = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(_dropTable.dropItems[0].rewards[0].item);
			return protoItemToUse.icon;
		}
		
		// Use harvest loot sprite
		protoItemToUse = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(HarvestLoot.item);
		if (protoItemToUse != null)
		{
			return protoItemToUse.icon;
		}
		
		return string.Empty;
	}

	protected virtual void OnBecameHarvestable()
	{
		RefreshActionBar();
	}

	/// <summary>
	/// Makes this harvestable, regardless of whether or not is is too many harvestables.
	/// If harvestable has been paused, it will be unpaused harvestable is true.
	/// </summary>
	public virtual void ForceHarvestable()
	{
		// Makes the building ready now and unpauses it, then calls Update so the
		// became-harvestable notifications fire during this call. A paused building is paused
		// again afterwards with a new pause stamp, which clears _sawHarvestable so the
		// notifications can fire again after resuming.
		HarvestTime = SVTime.CurrentTime;

		// We use this old functionality to force a building to be paused after using ForceHarvestable.
		bool paused = _lastPauseTime >= 0;
		_lastPauseTime = -1;
		_sawHarvestable = false;

		Update();

		if (!IsActive)
		{
			Debug.LogError("Attempted to make " + gameObject.name + " harvestable, but it is inactive!");
		}

		if (paused)
		{
			PauseHarvest();
		}
	}
	
    private void HandleOnAllRoadsDisconnected(StreetDetector streetDetector)
    {
        PauseHarvest();
    }
	
	public void PauseHarvest()
	{
		// Calling this while already paused moves the stamp to now, so a later resume adds only
		// the time since the latest call.
		_lastPauseTime = SVTime.CurrentTime;

		_sawHarvestable = false;
        UpdateView();
		
		if (BuildingHarvestPaused != null)
		{
			BuildingHarvestPaused(this);
		}
	}
    
    private void HandleOnRoadConnected(StreetDetector streetDetector)
    {
        ResumeHarvest();
    }
	
    public void ResumeHarvest()
    {       
        // Example: ready at 1000, paused at 400 and resumed at 700, so HarvestTime becomes 1300.
        // BuildingHarvestResumed is raised even when the building was not paused.
        if (_lastPauseTime > 0)
        {
			// Only update timer if it has been started (0 means that funding mode is active)
			if (HarvestTime != 0)
            {
				HarvestTime = HarvestTime + (SVTime.CurrentTime - _lastPauseTime);
            }
            
            _lastPauseTime = -1;
            
            // An idle building that has just been unpaused is announced as fundable.
            if (CanFund())
            {
                if (BecameFundable != null)
                {
                    BecameFundable();
                }
            }
        }
        
        UpdateView();
 
		if (BuildingHarvestResumed != null)
		{
			BuildingHarvestResumed(this);
		}
    }

	// there may be savings by only updating the requested inventories.
	void OnResourceChanged(string inventoryName, string itemName, int amount, int delta, string reason)
	{
		// Only sets the flag; the view refresh happens once in the next Update.
		_resourcesChanged = true;
	}
	
	//---------------------------------------------------------------------
	// IRushable
    //---------------------------------------------------------------------

	public virtual bool CanRush()
	{
		// Rushing is allowed only while the countdown is running.
		return IsActive && !IsHarvestable;
	}

	public int TimeLeft()
	{
		return TimeToHarvestReady;
	}
	
	public int TotalTime()
	{
		return HarvestCooldown;
	}
	
	public void Rush()
	{
		// The building is made ready before the rush behavior runs.
		ForceHarvestable();
		BehaviorManager.RunBehavior(_rushBehavior, gameObject);
	}
    
	//---------------------------------------------------------------------
	// ISimulationEntity
	//---------------------------------------------------------------------
    public void SimulationBuildActions(CitySimulationActionFactory factory)
    {
        // harvest
        if ((IsHarvestable) && (CanHarvestLoot(true)))
        {
            factory.CreateHarvestCoinsAction(this);
        }
    }

    public GameObject SimulationExecuteAction(int userData = 0)
    {
        if ((IsHarvestable) && (CanHarvestLoot(true)))
        {
            Harvest(false);
        }

		// Always returns null.
		return null;
    }

    public int GetSecondsTilNextInteraction()
    {
		// -1 marks an inactive building with no pending interaction.
		return !IsActive ? -1 : TimeToHarvestReady;
    }
		

	//---------------------------------------------------------------------
	// IFundable
    //---------------------------------------------------------------------
	public bool CanFund()
	{
		// Pending leftovers make the building active, so it cannot be funded until they are
		// collected; a paused building cannot be funded either.
		return _lastPauseTime < 0 && !IsActive;
	}
	
	public void Fund()
	{
		// The funding time is stamped before ResetHarvest starts the new countdown.
		LastFundedTime = SVTime.CurrentTime;
		ResetHarvest();
		BehaviorManager.RunBehavior(_fundBehavior, gameObject);
	}

	public int GetFundingTime()
	{
		return HarvestCooldown;
	}
		
	public int GetRewardAmount()
	{
		return HarvestLoot.amount;
	}
    
	//---------------------------------------------------------------------
	// IStateAnimated
    //---------------------------------------------------------------------
	public virtual BuildingState GetCurrentAnimationState()
	{
		// Harvestable is checked before working, since every harvestable building is also active.
		if (IsHarvestable)
		{
			return BuildingState.HARVEST_HARVESTABLE;
		}
		else if (IsActive)
		{
			return BuildingState.HARVEST_WORKING;
		}
		
		return BuildingState.HARVEST_IDLE;
	}

	/// <summary>
	/// Cache from item id to building id. Only drop-table matches are stored; factory matches and
	/// misses are not, so a miss rescans all buildings each time.
	/// </summary>
	private static Dictionary<string, string> _buildingIdsForItem = new Dictionary<string, string>();
	/// <summary>
	/// Returns the building name of a harvestable building who's dropable contains the provided itemId, 
	/// possibly buried in a random drop of a drop table.
	/// </summary>
	/// <param name="itemId">The item identifier.</param>
	/// <returns>name of the harvestable building.</returns>
	public static string GetBuildingIdForItemDrop(string itemId)
	{
		if (_buildingIdsForItem.ContainsKey(itemId))
		{
			return _buildingIdsForItem[itemId];
		}
		Dictionary<string, ProtoBuilding> protoBuildings = SVProtoDatabase.GetDataByType<ProtoBuilding>(true); 
		foreach (KeyValuePair<string, ProtoBuilding> building in protoBuildings)
		{
			// A building can be found through its own drop table, a factory's production-order
			// rewards, or an attraction's mastery drop table.
			ProtoAttraction attraction = building.Value as ProtoAttraction;
			ProtoCraft factory = building.Value as ProtoCraft;
			IProtoDropTable dropable = building.Value as IProtoDropTable;
			if (dropable == null)
			{
				if (attraction == null && factory == null)
				{
					continue;
				}
			}
			ProtoDropTable dropTable = null;
			// Buildings with their own drop table use it, even if they are also a factory or an
			// attraction.
			if (dropable != null)
			{
				dropTable = dropable.harvestDropTable;
			}
			else
			{
				if (factory != null)
				{
					if (factory.productionOrderOptionIds != null)
                    {
                        foreach (string investOrder in factory.productionOrderOptionIds)
                        {
                            if (!string.IsNullOrEmpty(investOrder))
                            {
                                ProtoProductionOrderOption option = SVProtoDatabase.GetDataByTypeAndId<ProtoProductionOrderOption>(investOrder);
                                if (option != null && option.investment != null && option.investment.rewards != null)
                                {
                                    // find anything with investment reward ids matching our itemId
                                    // this only works for single type investment time, maybe not mult, for a given itemId...
                                    foreach (ProtoItemAmount reward in option.investment.rewards)
                                    {
                                        // Returns on the first factory order that rewards the
                                        // item, without adding it to the cache.
                                        if (reward.item == itemId)
                                            return building.Key; // we found our rewards building (probably harvest pick)
                                    }
                                }
                            }
                        }
					}
				}
				else if (attraction != null)
				{
					// The drop table named by the attraction's first mastery bucket is used.
					ProtoMastery protoMastery = SVProtoDatabase.GetDataByTypeAndId<ProtoMastery>(attraction.protoMasteryTableID);
					ProtoMasteryBucket protoMasteryBucket = protoMastery.buckets[0];
					dropTable = SVProtoDatabase.GetDataByTypeAndId<ProtoDropTable>(protoMasteryBucket.stringValue);
				}
			}
			
			// The first building in the database's iteration order whose drop table contains the
			// item wins and is cached.
			if (dropTable != null && dropTable.HasDropItem(itemId))
			{
				_buildingIdsForItem.Add(itemId, building.Key);
				return building.Key;
			}
		}
		
		return null;
	}
}
