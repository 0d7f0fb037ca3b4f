/*
 * Runs a building that rolls specialist loot when its charge fills, shows progress and ready picks
 * above it, and hands that loot out on tap, from an action-bar button or during city simulation.
 * Charging arrives through the IChargeable callbacks: ChargeAmountUpdated animates the meter, and
 * ChargeCapacityReached calls MakeSpawnReady, which rolls loot through CacheLoot and starts a
 * coroutine that moves the picks into their charged states. _currentLoot is the central state:
 * non-null means ready. It is saved to and restored from the user blob, and CollectLoot clears it
 * after granting every item. _tempState holds the BuildingState flags that HandlePick pushes to
 * the pick display.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SpecialistSpawnerBuilding : SVTouchBehavior, IUserBlobCallbacksBase, IUserBlobCallbacks2, IComponentInterface, IChargeable, ISimulationEntity, IPreserveDataAcrossUpgrades
{
    private const float BOUNCE_DELAY = 0f;
    private const string ALLOW_SPECIALISTS_FLAG = "AllowSpecialists";
    private const string ALLOW_COLLECT_SPECIALISTS_FLAG = "AllowCollectSpecialists";
    /// <summary>
    /// Key for the serialized loot list in the user blob; changing it would leave loot in earlier
    /// saves unread.
    /// </summary>
    private string CACHED_LOOT_KEY = "c";
    private string SPECIALIST_PROGRESS_PICK_NAME = "specialistProgress";
    private string SPECIALIST_HARVEST_PICK_NAME = "collectSpecialist";
    private string SPECIALIST_EFFECT_PICK_NAME = "specialistEffect";

    private IProtoDropTable _dropTableData;
    private StreetDetector _streetDetector;
    private PickDisplay _pickDisplay;
    private VertexAnimator _vertexAnimator;
    private MeshMergeableBuilding _meshMergeableBuilding;
    private GuitarPickHouseSpecialistMeter _chargePick;
    private UnifiedPick _collectPick;
    /// <summary>
    /// Loot rolled when the charge filled. Null means nothing is waiting to be collected, and
    /// AllowCharge then stops refusing on this account.
    /// </summary>
    private ProtoItemAmount[] _currentLoot;
    /// <summary>
    /// Static, so once any spawner sees the AllowSpecialists flag, every spawner shows collect
    /// actions and pick states for the rest of the process.
    /// </summary>
    private static bool ALLOW_SHOW_COLLECT_ACTION;
    private BuildingState _tempState;

    /// <summary>
    /// Static event raised once per specialist entry collected, from any spawner.
    /// </summary>
    public static SpecialistCollectedHandler SpecialistCollected = null;

    //delegates
    public delegate void SpecialistCollectedHandler(SpecialistSpawnerBuilding spawnerBuilding, ProtoItemAmount itemAmount);

    //helper to raise events
    public static void RaiseSpecialistCollected(SpecialistSpawnerBuilding spawnerBuilding, ProtoItemAmount itemAmount)
    {
        if (SpecialistCollected != null)
        {
            SpecialistCollected(spawnerBuilding, itemAmount);
        }
    }

    private SVDataScript _dataScript;
    private ActionBarController _actionBarController;
    private ChargeableBuilding _chargeableBuilding;
    private PushbackEventTarget _pushbackEventTarget;
    /// <summary>
    /// The pending ShowChargedPickDelayed enumerator, kept so OnEnable can start it again and
    /// CollectLoot can stop it.
    /// </summary>
    private IEnumerator _coroutine;
    private bool restartCoroutine;
    private bool AUTO_COLLECT_PROS;

    public void Awake()
    {
        SVGameManager.Instance.RegisterComponentForUserBlob(this);

        if (null == _pickDisplay)
        {
            _pickDisplay = gameObject.GetComponent<PickDisplay>();
        }
    }

    private void OnEnable()
    {
        // Starts the stored enumerator again only after a disable that happened while one was
        // pending.
        if (restartCoroutine && _coroutine != null)
        {
            StartCoroutine(_coroutine);
        }
        restartCoroutine = false;
    }

    private void OnDisable()
    {
        restartCoroutine = true;
    }

    private void Start()
    {
        _dataScript = gameObject.GetComponent<SVDataScript>();
        // RestoreFromBlobData may already have set this from the same source; it is read again
        // here.
        _dropTableData = _dataScript.Data as IProtoDropTable;

        _streetDetector = gameObject.GetComponent<StreetDetector>();
        _vertexAnimator = gameObject.GetComponent<VertexAnimator>();
        _meshMergeableBuilding = gameObject.GetComponent<MeshMergeableBuilding>();

        _actionBarController = gameObject.GetComponent<ActionBarController>();
        if (_actionBarController != null)
        {
            _actionBarController.ActionBarSpawned += HandleActionBarSpawned;
            _actionBarController.ActionBarDismissed += HandleActionBarDismissed;
        }

        _chargeableBuilding = gameObject.GetComponent<ChargeableBuilding>();

        _pushbackEventTarget = gameObject.GetComponent<PushbackEventTarget>();

        // HandlePick spawns the picks first, so UpdateCharge has a meter to set.
        HandlePick();
        UpdateCharge();
    }

    private void OnDestroy()
    {
        if (_actionBarController != null)
        {
            _actionBarController.ActionBarSpawned -= HandleActionBarSpawned;
            _actionBarController.ActionBarDismissed -= HandleActionBarDismissed;
        }
    }

    private void UpdateCharge()
    {
        if (_chargePick != null && _chargeableBuilding != null)
        {
            _chargePick.SilentSetCharge(_chargeableBuilding.CurrentCharge, _chargeableBuilding.MaxCharge);
        }
    }

    private void HandleActionBarSpawned(ActionBarController abc, ActionBar actionBar)
    {
        // With no loot waiting, the bar shows the charge meter. With loot, it gets a harvest
        // button, but only once the AllowSpecialists flag has been seen, which is then latched in
        // the static field.
        if (_currentLoot == null)
        {
            _tempState |= BuildingState.SPECIALISTSPAWNER_CHARGING;

            HandlePick();

            if (_chargePick != null)
            {
                _chargePick.SilentSetCharge(_chargeableBuilding.CurrentCharge, _chargeableBuilding.MaxCharge);
                _chargePick.ShowCharge();
                _chargePick.gameObject.GetComponent<Animation>().Play("ProgressTooltipInDetailed");
            }
        }
        else if (ALLOW_SHOW_COLLECT_ACTION)
        {
            AddHarvestButton(actionBar);
        }
        else if (FlagsHelper.IsFlagSet(SpecialistSpawnerBuilding.ALLOW_SPECIALISTS_FLAG))
        {
            ALLOW_SHOW_COLLECT_ACTION = true;
            AddHarvestButton(actionBar);
        }
    }

    private void AddHarvestButton(ActionBar actionBar)
    {
        ActionBarButton bucketButton = actionBar.AddButton<ActionBarButton>(UIPrefabHelper.HarvestActionBarButtonPrefab(), ActionBar.ButtonPosition.Right);
        bucketButton.Clicked += OnHarvestActionButton;

        bucketButton.SetIcon(GetSpecialistIconFromLoot());
    }

    private void OnHarvestActionButton(object sender, EventArgs e)
    {
        CollectLoot();
        RefreshActionBar();
    }

    private void RefreshActionBar()
    {
        if (_actionBarController != null && _actionBarController.Target == gameObject)
        {
            _actionBarController.RefreshActionBar();
        }
    }

    /// <summary>
    /// Returns the icon of the first specialist in the loot whose proto resolves, or an empty
    /// string when there is no loot or no such entry.
    /// </summary>
    private string GetSpecialistIconFromLoot()
    {
        if (_currentLoot != null)
        {
            for (int i = 0; i < _currentLoot.Length; i++)
            {
                ProtoItemAmount itemAmount = _currentLoot[i];

                if (IsSpecialist(itemAmount))
                {
                    ProtoItem item = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(itemAmount.item);

                    if (item != null)
                    {
                        return item.icon;
                    }
                }
            }
        }

        return string.Empty;
    }

    private void HandleActionBarDismissed(ActionBarController abc, ActionBar actionBar)
    {
        // Clears only the charging flag, so charged flags set by the coroutine survive the bar
        // closing.
        _tempState &= ~BuildingState.SPECIALISTSPAWNER_CHARGING;

        HandlePick();

        if (_chargePick != null)
        {
            _chargePick.HideCharge();
        }
    }

    #region user blob methods

    public BlobSaveDictionary GetBlobDataToSave()
    {
        // Stays null when no loot is cached, so an empty building saves nothing.
        BlobSaveDictionary savedData = null;

        if (_currentLoot != null)
        {
            // Serializes all the current loot
            BlobSaveList lootSaveList = new BlobSaveList();

            for (int i = 0; i < _currentLoot.Length; i++)
            {
                lootSaveList.Add(ProtoItemAmount.Serialize(_currentLoot[i]));
            }

            savedData = new BlobSaveDictionary();
            savedData.Add(CACHED_LOOT_KEY, lootSaveList);
        }

        return savedData;
    }

    public void RestoreFromBlobData(Dictionary<string, object> membersAndValues)
    {
        // Without the key, the building keeps its current state.
        if (membersAndValues.ContainsKey(CACHED_LOOT_KEY))
        {
            // A restored board's buildings get their data back before Start, which the pick below reads.
            _dropTableData = gameObject.GetComponent<SVDataScript>().Data as IProtoDropTable;
            List<object> serializedLoot = membersAndValues[CACHED_LOOT_KEY] as List<object>;

            // Entries that are not strings reach Deserialize as null through the 'as' cast.
            _currentLoot = new ProtoItemAmount[serializedLoot.Count];

            for (int i = 0; i < serializedLoot.Count; i++)
            {
                string entry = serializedLoot[i] as string;
                _currentLoot[i] = ProtoItemAmount.Deserialize(entry);
            }

            // No delay is passed, so after load the charged pick appears at once and no vfx
            // spawns, because vfx needs a positive delay.
            MakeSpawnReady(false);
        }
    }

    public BlobSaveDictionary GetBlobDataToSaveBeforeUpgrade()
    {
        return GetBlobDataToSave();
    }

    public void RestoreFromBlobDataAfterUpgrade(Dictionary<string, object> membersAndValues)
    {
        RestoreFromBlobData(membersAndValues);
    }

    #endregion

    public void MakeSpawnReady(bool delay = true)
    {
        // With a delay, the charged pick waits for the meter's fade-out time, or 4 seconds if the
        // meter has not been spawned yet.
        float secondsDelay = 0f;

        if (delay)
        {
            if (_chargePick != null)
            {
                secondsDelay = _chargePick.fadeOutTime;
            }
            else
            {
                secondsDelay = 4f;
            }
        }

        _coroutine = ShowChargedPickDelayed(secondsDelay);

        // The coroutine yields before its first check, even for a zero delay, so CacheLoot below
        // has filled _currentLoot by the time IsHarvestable runs.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(_coroutine);
        }

        // Loot is rolled only when none is cached, so a restored or uncollected roll is kept.
        if (_currentLoot == null)
        {
            CacheLoot();
        }
        else
        {
            HandlePick();
        }
    }

    /// <summary>
    /// Stops early if the loot holds no specialist. Otherwise it shows the charged effect, spawns
    /// vfx only for delayed runs, and auto-collects when AUTO_COLLECT_PROS is set, the loot fits
    /// and visit mode is off. If it does not auto-collect, it waits out the vfx, drops the effect
    /// flag for delayed runs, checks again and adds the charged flag.
    /// </summary>
    private IEnumerator ShowChargedPickDelayed(float secsDelay)
    {
        yield return new WaitForSeconds(secsDelay);

        if (!IsHarvestable())
        {
            yield break;
        }

        // Plain assignment replaces any charging flag left over from the meter animation.
        _tempState = BuildingState.SPECIALISTSPAWNER_CHARGED_EFFECT;
        _pickDisplay.SetStateEnabled(_tempState, true);

        UpdateCharge();

        if (_collectPick != null && secsDelay > 0f)
        {
            _collectPick.SpawnVfx(gameObject);
        }

        if (AUTO_COLLECT_PROS && CanHarvestLoot() && !SVVisitModeManager.VisitMode)
        {
            _tempState |= BuildingState.SPECIALISTSPAWNER_CHARGED;
            _pickDisplay.SetStateEnabled(_tempState, true);

            CollectLoot();

            yield break;
        }

        if (_collectPick != null)
        {
            yield return new WaitForSeconds(_collectPick.vfxSecs);
        }

        // For undelayed runs the effect flag stays set alongside the charged flag.
        if (_pickDisplay != null && secsDelay > 0f)
        {
            _tempState &= ~BuildingState.SPECIALISTSPAWNER_CHARGED_EFFECT;
        }

        // Loot may have been collected during the wait, so the check runs again.
        if (!IsHarvestable())
        {
            if (_collectPick != null)
            {
                _collectPick.RemoveVfx();
            }

            yield break;
        }

        if (_pickDisplay != null && IsHarvestable())
        {
            _tempState |= BuildingState.SPECIALISTSPAWNER_CHARGED;
            _pickDisplay.SetStateEnabled(_tempState, true);
        }

        if (secsDelay > 0f)
        {
            yield return new WaitForSeconds(0.3f);

            if (_collectPick != null)
            {
                _collectPick.RemoveVfx();
            }
        }
    }

    private void CacheLoot()
    {
        // Does nothing if loot already exists or the building has no harvest drop table.
        if (_currentLoot == null && _dropTableData != null && _dropTableData.harvestDropTable != null)
        {
            ProtoDropTable dropTable = _dropTableData.harvestDropTable;

            List<ProtoItemAmount> itemAmountList = new List<ProtoItemAmount>();
            dropTable.RollForItems(gameObject, ref itemAmountList);

            // Keys are added only after the first-time flow is complete.
            if (GoalsManager.Instance.FTUEComplete())
            {
                RollForKeys(ref itemAmountList);
            }

            _currentLoot = itemAmountList.ToArray();
            UpdatePickSpecialist();

            HandlePick();

            // A save is requested so the roll survives a restart and is not rerolled.
            SVGameManager.RequestSaveUserBlob();
        }
    }

    /// <summary>
    /// Returns a chance from 0 to 1 for one key to drop, reduced as the player holds more of the
    /// keys that the next Specialists inventory upgrade costs. It is 0 when the key is not in that
    /// cost, the held count already meets it, the settings are out of range, or the max is 0.
    /// </summary>
    public static float GetDropRateForKey(string key)
    {
        ProtoInventoryUpgrade inventoryUpgradeProto = InventoryUpgradeManager.Instance.GetNextUpgradeForInventory("Specialists");

        if (inventoryUpgradeProto == null)   // Max
        {
            return 0f;
        }

        int numKeysForNextUpgrade = 0;

        foreach (ProtoItemAmount itemAmountProto in inventoryUpgradeProto.investmentData.costs)
        {
            if (itemAmountProto.item == key)
            {
                numKeysForNextUpgrade = itemAmountProto.amount;

                break;
            }
        }

        if (numKeysForNextUpgrade <= 0)
        {
            return 0f;
        }

        int countOfKeyYetNeeded = InventoryHelper.GetItemCount(key);

        if (countOfKeyYetNeeded >= numKeysForNextUpgrade)
        {
            return 0f;
        }

        // The settings are whole percentages, read per key as key + "_MinDropRate" and key +
        // "_MaxDropRate".
        int minDropRate = (int)SVProtoDatabase.GetSetting(key + "_MinDropRate");
        int maxDropRate = (int)SVProtoDatabase.GetSetting(key + "_MaxDropRate");

        if ((minDropRate > maxDropRate) || (minDropRate < 0) || (maxDropRate > 100))
        {
            Debug.LogError("Key min/max drop rates are valid: (" + minDropRate + "," + maxDropRate + ")");

            return 0f;
        }

        if (maxDropRate == 0)
        {
            return 0f;
        }

        float minDropRateNormalized = (minDropRate / 100.0f);
        float maxDropRateNormalized = (maxDropRate / 100.0f);

        // Example with min 10 and max 40, for an upgrade that needs 8: holding 2 gives a ratio of
        // 0.25 and a rate of 0.40, holding 4 gives 0.5 and 0.30, and holding 6 gives 0.75 and
        // 0.20.
        float ratioComplete = countOfKeyYetNeeded / (float)numKeysForNextUpgrade;

        float dropRate = maxDropRateNormalized;

        if (ratioComplete >= 0.50f)
        {
            dropRate = maxDropRateNormalized * 0.75f;

            if (ratioComplete >= 0.75f)
            {
                dropRate = maxDropRateNormalized * 0.50f;

                if (ratioComplete >= 1.25f)
                {
                    dropRate = minDropRateNormalized;
                }
            }
        }

        // Keeps the result within the configured range. For example, with min 30 and max 40, the
        // 0.20 from the 0.75 step is raised to 0.30.
        dropRate = Mathf.Clamp(dropRate, minDropRateNormalized, maxDropRateNormalized);

        return dropRate;
    }

    /// <summary>
    /// Keys roll only when the loot has at least one specialist. Each name in KEY_ITEM_NAMES gets
    /// an independent roll and adds one key on success, so several keys can drop together.
    /// </summary>
    private void RollForKeys(ref List<ProtoItemAmount> dropItems)
    {
        int specialistCount = 0;

        foreach (ProtoItemAmount loot in dropItems)
        {
            if (IsSpecialist(loot))
            {
                specialistCount++;
            }
        }

        if (specialistCount == 0)
        {
            return;
        }

        foreach (string keyName in InventoryHelper.KEY_ITEM_NAMES)
        {
            float keyDropRate = GetDropRateForKey(keyName);
            float randomPull = UnityEngine.Random.value;

            if (randomPull <= keyDropRate)
            {
                dropItems.Add(new ProtoItemAmount(keyName, 1));
            }
        }
    }

    /// <summary>
    /// Whenever loot is waiting, a tap is consumed, even if collection is blocked because the
    /// first-time flow is unfinished and AllowCollectSpecialists is unset.
    /// </summary>
    public override bool OnTouch(SVGestureEvent gesture)
    {
        bool eventConsumed = false;

        if (_currentLoot != null && gesture is SVTapEvent)
        {
            if (GoalsManager.Instance.FTUEComplete() || FlagsHelper.IsFlagSet(ALLOW_COLLECT_SPECIALISTS_FLAG))
            {
                CollectLoot();
            }
            eventConsumed = true;
        }

        return eventConsumed;
    }

    /// <summary>
    /// True only when a specialist is present and InventoryHelper accepts the whole loot.
    /// </summary>
    public bool CanHarvestLoot()
    {
        if (IsHarvestable() && InventoryHelper.CanAddItems(_currentLoot))
        {
            return true;
        }

        return false;
    }

    public bool IsHarvestable()
    {
        if (_currentLoot != null)
        {
            for (int i = 0; i < _currentLoot.Length; i++)
            {
                ProtoItemAmount itemAmount = _currentLoot[i];
                if (IsSpecialist(itemAmount))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Counts entries, not their amounts; CollectLoot checks this count against Specialists
    /// inventory space.
    /// </summary>
    private int GetNumSpecialistsToDrop()
    {
        int numSpecialistsToDrop = 0;
        if (_currentLoot != null)
        {
            for (int i = 0; i < _currentLoot.Length; i++)
            {
                ProtoItemAmount itemAmount = _currentLoot[i];
                if (IsSpecialist(itemAmount))
                {
                    ++numSpecialistsToDrop;
                }
            }
        }
        return numSpecialistsToDrop;
    }
    
    /// <summary>
    /// If the specialists do not fit, collection is refused and the loot stays cached. Outside
    /// simulation, the camera is centred and the buy-storage prompt opens; each of its three
    /// outcome callbacks reopens the action bar, and during simulation it simply returns. Otherwise
    /// each entry is granted by type. Then the loot is cleared, the pending coroutine is stopped,
    /// the state is reset to None and the picks are refreshed.
    /// </summary>
    private void CollectLoot()
    {
        int numSpecialistsToDrop = GetNumSpecialistsToDrop();
        if (numSpecialistsToDrop > 0 && !InventoryHelper.CanAddToInventory(numSpecialistsToDrop, "Specialists", false))
        {
            if (!CitySimulationManager.Instance.IsSimulating)
            {
                Vector3 worldPos = gameObject.transform.position;
                SVRTSCameraController rtsCamera = SVBaseCameraController.GetActiveCamera<SVRTSCameraController>();
                if (rtsCamera != null)
                {
                    // Keeps the camera's current focus height while moving over the building's x
                    // and z.
                    worldPos.y = rtsCamera.focusTarget.y;
                    float cameraZoomTime = UIPrefabHelper.CenterCameraAnimationSeconds;

                    rtsCamera.FocusAtLocation(worldPos, 0.0f, cameraZoomTime, null);
                }

                string title = "PurchaseMoreSpecialistInventory_Title_CannotCollect";
                string cause = "CannotPurchaseMoreSpecialistInventory";
                string body = "PurchaseMoreSpecialistInventory_Body";
                InventoryUpgradeManager.Instance.AttemptBuyMoreStorage("Specialists", cause, title, body, null,
                delegate (int purchasedIndex, List<ProtoItemAmount> purhcasedItems)
                {
                    ShowActionBar();
                },
                () =>
                {
                    ShowActionBar();
                },
                () =>
                {
                    ShowActionBar();
                });
            }
            return;
        }
        
        for (int i = 0; i < _currentLoot.Length; i++)
        {
            ProtoItemAmount itemAmount = _currentLoot[i];
            if (IsSpecialist(itemAmount))
            {
                PerformSpecialistDrop(itemAmount);
                RaiseSpecialistCollected(this, itemAmount);
            }
            else if (IsKey(itemAmount))
            {
                PerformKeyDrop(itemAmount);
            }
            else
            {
                // Items that are neither specialists nor keys are added without the specialist or
                // key doober paths.
                InventoryHelper.AddItem(itemAmount, "CollectSpecialistFromBuilding", HudResourceUpdateActionType.Doober, "s", gameObject);
            }
        }
        _currentLoot = null;

        if (_coroutine != null)
        {
            StopCoroutine(_coroutine);

            _coroutine = null;

            if (_collectPick != null)
            {
                _collectPick.RemoveVfx();
            }
        }

        _tempState = BuildingState.None;

        UpdateCharge();

        HandlePick();
    }

    private void ShowActionBar()
    {
        // Unity's overloaded equality treats a destroyed component as null, and the prompt
        // callbacks above can run after the building is gone.
        if (this == null)
        {
            return;
        }
        ActionBarController controller = gameObject.GetComponent<ActionBarController>();
        if (controller != null && !controller.IsOpen)
        {
            controller.SpawnActionBar();
        }
    }

    private void PerformSpecialistDrop(ProtoItemAmount specialistDrop)
    {
        Vector3 dooberPathStart = SVDooberPath.GetDooberPathStart(gameObject);
        InventoryHelper.AddItemWithDoober(specialistDrop, new SVDooberPath(DooberPathType.WORLD_TO_HUD, dooberPathStart, Vector3.zero), true, DooberParamsContextName.DEFAULT, 0.0f, 1.0f, "specialist drop", gameObject);
    }

    private void PerformKeyDrop(ProtoItemAmount keyDrop)
    {
        Vector3 dooberPathStart = gameObject.transform.position;
        // Keys start 10 units above the building's pivot rather than at the doober start used for
        // specialists.
        dooberPathStart.y += 10f;
        InventoryHelper.AddItemWithDoober(keyDrop, new SVDooberPath(DooberPathType.WORLD_TO_HUD, dooberPathStart, Vector3.zero), true, DooberParamsContextName.KEY, 0.0f, 1.0f, "key drop", gameObject);
    }

    /// <summary>
    /// Decided by the item proto's target inventory; ids with no proto are not specialists.
    /// </summary>
    private bool IsSpecialist(ProtoItemAmount loot)
    {
        ProtoItem item = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(loot.item);

        return ((item != null) && (item.targetInventory == "Specialists"));
    }

    /// <summary>
    /// Decided only by the "Key_" id prefix.
    /// </summary>
    private bool IsKey(ProtoItemAmount loot)
    {
        return (loot.item.StartsWith("Key_"));
    }

    /// <summary>
    /// Spawns the progress meter, collect pick and effect pick together once, guarded by HasPick on
    /// the progress pick's name. _chargePick and _collectPick stay null until this runs.
    /// </summary>
    private void AddPickData()
    {
        if (null == this)
        {
            return;
        }

        if (!_pickDisplay.HasPick(SPECIALIST_PROGRESS_PICK_NAME))
        {
            PickData pick;

            pick = PickDisplayManager.Instance.GetPickDataByName(SPECIALIST_PROGRESS_PICK_NAME);
            SVGuitarPick specialistProgressPick = pick.SpawnPick(_pickDisplay);
            specialistProgressPick.autoAnimate = false;

            _chargePick = specialistProgressPick.gameObject.GetComponent<GuitarPickHouseSpecialistMeter>();

            pick = PickDisplayManager.Instance.GetPickDataByName(SPECIALIST_HARVEST_PICK_NAME);
            SVGuitarPick unifiedSpecialistPick = pick.SpawnPick(_pickDisplay);

            _collectPick = unifiedSpecialistPick as UnifiedPick;

            UpdatePickSpecialist();

            pick = PickDisplayManager.Instance.GetPickDataByName(SPECIALIST_EFFECT_PICK_NAME);
            pick.SpawnPick(_pickDisplay);
        }
    }

    /// <summary>
    /// Picks are spawned on every call, but states are applied only when collect actions are
    /// allowed. Seeing the flag latches the static field and recurses once, and that call then
    /// takes the first branch.
    /// </summary>
    private void HandlePick()
    {
        AddPickData();

        if (ALLOW_SHOW_COLLECT_ACTION)
        {
            if (_pickDisplay != null)
            {
                _pickDisplay.SetEnabledAndDisabledStates(GetCurrentAnimationState(), BuildingState.SPECIALISTSPAWNER_CHARGING | BuildingState.SPECIALISTSPAWNER_CHARGED | BuildingState.SPECIALISTSPAWNER_CHARGED_EFFECT);
            }
        }
        else if (FlagsHelper.IsFlagSet(SpecialistSpawnerBuilding.ALLOW_SPECIALISTS_FLAG))
        {
            ALLOW_SHOW_COLLECT_ACTION = true;
            HandlePick();
        }
    }

    public BuildingState GetCurrentAnimationState()
    {
        return _tempState;
    }

    void PlayChargeBounceAnimation()
    {
        VertexAnimationData data = VertexAnimationConstants.Instance.HouseChargeAnimationData;

        bool animationStarted = false;
        if (_vertexAnimator != null)
        {
            animationStarted = _vertexAnimator.PlayAnimation(data, true);
        }

        // Merged meshes are disabled and re-enabled after the animation's LengthSeconds, only when
        // an animation actually started.
        if (animationStarted)
        {
            _meshMergeableBuilding.DisableMeshMergeObjects();
            _meshMergeableBuilding.ReenableMeshMergeObjectsDelayed(data.LengthSeconds);
        }
    }

    /// <summary>
    /// The collect pick's icon comes from the cached loot. The meter's sprite and label come from
    /// the first drop-list entry that resolves to a Specialists item, so the meter shows what can
    /// drop before any loot exists. Which entry is first follows the dictionary's enumeration
    /// order.
    /// </summary>
    void UpdatePickSpecialist()
    {
        if (_collectPick != null)
        {
            _collectPick.SelectItem(GetSpecialistIconFromLoot());
        }

        if (_chargePick != null)
        {
            Dictionary<string, int> dropPairs = _dropTableData.harvestDropTable.GetUniqueDropListFromBuildingAndUpgrades(this.gameObject);

            if (dropPairs == null)
            {
                Debug.LogError("null dropPairs for " + name);
                return;
            }

            foreach(KeyValuePair<string, int> dropPair in dropPairs)
            {
                ProtoItem specialistItemProto = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(dropPair.Key);
                if (specialistItemProto == null)
                {
                    continue;
                }

                if (specialistItemProto.targetInventory != "Specialists")
                {
                    continue;
                }

                UISpriteExtensions.SetSpriteWithoutResizing(_chargePick.GetItemSprite(), specialistItemProto.icon);

                if (_chargePick.GetItemLabel() != null)
                {
                    _chargePick.GetItemLabel().text = specialistItemProto.GetItemName();
                }

                break;
            }
        }
    }

    #region chargeable

    /// <summary>
    /// Refuses while loot waits, when the building is not next to roads, while it is under
    /// construction, or while pushback locks it out. A destroyed component also refuses.
    /// chargeAmount is not consulted.
    /// </summary>
    public bool AllowCharge(int chargeAmount)
    {
        if (this == null || gameObject == null)
        {
            return false;
        }

        bool chargeTaps = true;

        if (_currentLoot != null)
        {
            chargeTaps = false;
        }

        if (_streetDetector != null && !_streetDetector.IsAdjacentToRoads)
        {
            chargeTaps = false;
        }

        ConstructableBuilding constructableBuilding = gameObject.GetComponent<ConstructableBuilding>();

        if (null != constructableBuilding && constructableBuilding.Active)
        {
            chargeTaps = false;
        }

        if (_pushbackEventTarget != null && _pushbackEventTarget.IsLockedOut)
        {
            chargeTaps = false;
        }

        return chargeTaps;
    }

    /// <summary>
    /// Each charge raises pushback exhaustion, shows the charging state and animates the meter from
    /// currentCharge - delta to currentCharge. For example, a currentCharge of 6 with a delta of 2
    /// animates from 4 to 6.
    /// </summary>
    public void ChargeAmountUpdated(int currentCharge, int delta, int chargeCapcity)
    {
        if (_pushbackEventTarget != null)
        {
            _pushbackEventTarget.IncrementExhaustion();
        }

        _tempState |= BuildingState.SPECIALISTSPAWNER_CHARGING;

        HandlePick();

        if (_chargePick != null)
        {
            _chargePick.UpdateCharge(currentCharge - delta, currentCharge, chargeCapcity, FinishedChargeAnimCallback);
            // Invoke looks the method up by name, so renaming PlayChargeBounceAnimation would
            // silently stop the bounce.
            Invoke("PlayChargeBounceAnimation", BOUNCE_DELAY);
        }
    }

    private void FinishedChargeAnimCallback()
    {
        UpdateCharge();

        if (this != null)
        {
            const BuildingState newState = BuildingState.SPECIALISTSPAWNER_CHARGING;

            // Clears only the charging flag, leaving any charged flags set by the coroutine.
            _tempState &= ~newState;

            HandlePick();
        }
    }

    public void ChargeCapacityReached()
    {
        // Uses the default delay, so loot is rolled at once and the ready pick appears after the
        // meter fades.
        MakeSpawnReady();
    }
    #endregion

    public void SimulationBuildActions(CitySimulationActionFactory factory)
    {
        if (_currentLoot != null)
        {
            // This checks only for any free space, while CollectLoot checks room for every
            // specialist entry. When they do not fit, CollectLoot returns during simulation
            // without opening the prompt.
            if (InventoryHelper.SpecialistInventory.GetTotalSpaceRemaining() > 0)
            {
                factory.CreateHarvestSpecialistsAction(this);
            }
        }
    }

    public GameObject SimulationExecuteAction(int userData = 0)
    {
        if (_currentLoot != null)
        {
            this.CollectLoot();
        }
        return null;
    }

    public int GetSecondsTilNextInteraction()
    {
        return -1;
    }
}
