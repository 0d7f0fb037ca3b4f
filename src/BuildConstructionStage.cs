/*
 * Runs the timed build step: on run it either restores a saved finish time or derives one from the
 * building's build duration minus a percentage boost. It then shows a rushable progress pick and
 * starts a coroutine that finishes the stage when the timer ends or the pick reports done. Rushing
 * sets the finish time to now and finishes at once. The boost can change while the timer runs,
 * moving the finish time by the matching share of the base duration.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/**
 * Shows the construction progress pick with a timer above the box, which can be rushed.
 * It transitions automatically to the next stage when the timer runs out.
 */
public class BuildConstructionStage : ConstructionStage, IComponentInterface, IRushable
{
    public const string CONSTRUCTION_PICK_NAME = "rushableProgress";
    
    /// <summary>
    /// Short keys for the saved finish time and boost percentage; GetSaveData writes the same keys
    /// that OnRun reads.
    /// </summary>
    private const string FINISH_TIME_KEY = "f";
    private const string BUILDING_TIME_BOOST_KEY = "bm";
    
    private ActionBarController   _actionBarController = null;
    private PickDisplay           _pickDisplay = null;
    private RushableBuilding      _rushableBuilding = null;
    private GuitarPickRushable    _pick = null;
    /// <summary>
    /// Before Run, a positive value set by SetSpecificBuildTime is a duration, and OnRun turns it
    /// into an absolute time on the SVTime.CurrentTime clock. -1 means the duration comes from
    /// building data.
    /// </summary>
    private long                  _finishTime = -1;

    public float BuildingTimeBoostModifier
    {
        get; protected set;
    }

    public override bool ShouldSaveState
    {
        get
        {
            return true;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        SVVisitModeManager.VisitModeChanged += OnVisitModeChanged;
    }

    protected void OnDestroy()
    {
        SVVisitModeManager.VisitModeChanged -= OnVisitModeChanged;
    }
    
    protected override void OnRun(Dictionary<string, object> runData)
    {
        _rushableBuilding = GetStageComponent<RushableBuilding>();
        
        if (_rushableBuilding != null) 
        {
            _rushableBuilding.rushableBuilding.Interface = constructableBuilding;
        }
        
        _actionBarController = GetStageComponent<ActionBarController>();

        if (runData != null && runData.ContainsKey(FINISH_TIME_KEY))
        {
            // The restored value is already absolute. If the timer ran out while away, the stage
            // finishes right after the one-frame wait in WaitForFinish.
            _finishTime = (long)runData[FINISH_TIME_KEY];
            if (runData.ContainsKey(BUILDING_TIME_BOOST_KEY)) {
                // Convert.ToSingle accepts whatever numeric type the stored value holds.
                BuildingTimeBoostModifier = System.Convert.ToSingle(runData[BUILDING_TIME_BOOST_KEY]);
            }
        }
        else
        {
            long buildSeconds = 0;
            if (_finishTime <= 0) {  
                // Get this value from the building data.
                IProtoBuildable buildingData = constructableBuilding.BuildableData;
                if (buildingData != null) {
                    buildSeconds = GetModifiedTimeInSeconds();
                }
            }
            else {
                buildSeconds = _finishTime;
            }             
            // Example: a 3600-second base time with a boost of 25 gives 2700, so the finish is
            // CurrentTime + 2700.
            _finishTime = SVTime.CurrentTime + buildSeconds;
            _actionBarController.RefreshActionBar();
        }

        InitPickAndCoroutine();
    }

    public override BlobSaveDictionary GetSaveData() {
        long finish = _finishTime;
        // An inactive stage reports the finish time it would get if started now, without changing
        // _finishTime.
        if (!Active) {
            long secs = 0;
            if (finish <= 0) {  
                // Get this value from the building data.
                IProtoBuildable buildingData = constructableBuilding.BuildableData;
                if (buildingData != null) {
                    secs = GetModifiedTimeInSeconds();
                }
            }
            else {
                secs = finish;
            }             
            finish = SVTime.CurrentTime + secs;
        }
        
        BlobSaveDictionary outputData = new BlobSaveDictionary();
        outputData.Add(FINISH_TIME_KEY, finish);
        outputData.Add(BUILDING_TIME_BOOST_KEY, (float)BuildingTimeBoostModifier);
        return outputData;
    }
    
    /// <summary>
    /// Before Run this value is read as a duration; once the stage is running it directly replaces
    /// the absolute finish time.
    /// </summary>
    public void SetSpecificBuildTime(long buildTime) {
        _finishTime = buildTime;
    }

    
    protected override void OnFinish()
    {
        RemovePick();

        if (_actionBarController != null)
        {
            _actionBarController.RefreshActionBar();
        }
    }

    public void ApplyBuildTimeAoEBoost(float modifier) {
        // Boosts are percentages of the base duration, applied as a difference from the current
        // boost. Example: with a base of 3600, moving the boost from 0 to 10 brings the finish 360
        // earlier, and moving it back to 0 pushes it 360 later.
        float delta = modifier - BuildingTimeBoostModifier;
        if (delta == 0.0f) {
            return;
        }
        int timeInSeconds = 1;
        IProtoBuildable buildingData = constructableBuilding.BuildableData;
        if (buildingData != null) {
            timeInSeconds = buildingData.investmentData.timeInSeconds;
        }

        int deltaTime = Mathf.RoundToInt((timeInSeconds * delta) * 0.01f);
        // Only a running timer is moved, but the new modifier is stored either way and shapes any
        // later duration.
        if (TimeLeft() > 0) {
            _finishTime = _finishTime - deltaTime;
        }
        BuildingTimeBoostModifier = modifier;
    }

    private int GetModifiedTimeInSeconds() {
        int timeInSeconds = 1;
        IProtoBuildable buildingData = constructableBuilding.BuildableData;
        if (buildingData != null) {
            timeInSeconds = buildingData.investmentData.timeInSeconds;
        }
        // With no building data the base is 1, so any boost under 50 rounds to a delta of 0 and
        // leaves 1 second.
        int deltaTime = Mathf.RoundToInt((timeInSeconds * BuildingTimeBoostModifier) * 0.01f);
        timeInSeconds -= deltaTime;
        return timeInSeconds;
    }

    public void SetSelectedState(bool selected)
    {
        if (_pickDisplay != null)
        {
            _pickDisplay.SetStateEnabled(BuildingState.ACTION_BAR_TARGET, selected);            
        }
    }

    private void AddPick()
    {
        if (_pickDisplay == null)
        {
            _pickDisplay = GetStageComponent<PickDisplay>();
        }

        // Adds the pick only while time remains, and only once per display.
        if (CanRush() && !_pickDisplay.HasPick(CONSTRUCTION_PICK_NAME))
        {
            PickData constructionInfo = PickDisplayManager.Instance.GetPickDataByName(CONSTRUCTION_PICK_NAME);
            SVGuitarPick spawnedPick = constructionInfo.SpawnPick(_pickDisplay);
            _pick = spawnedPick.GetComponent<GuitarPickRushable>();     

            _pick.Init(constructableBuilding);
            // Clicking the pick opens the action bar.
            spawnedPick.ClickHandler += delegate
            {
                if (_actionBarController != null)
                {
                    _actionBarController.SpawnActionBar();
                }
            };

            // Shows the pick in its selected state when there is no action bar controller or the
            // bar is already open.
            SetSelectedState(_actionBarController == null || _actionBarController.IsOpen);
        }
    }

    private void RemovePick()
    {
        if (_pickDisplay != null)
        {
            _pickDisplay.RemovePickData(_pickDisplay.GetPick(CONSTRUCTION_PICK_NAME));
            // Cleared so that AddPick fetches the display again after a rebuild.
            _pickDisplay = null;
        }
    }

    private IEnumerator WaitForFinish()
    {
        //calling Finish() results in this destroying itself, so to prevent race conditions, we must wait at least 1 frame before proceeding
        yield return new WaitForEndOfFrame();

        // Polls once a second while time remains, switching the pick to its free look once
        // RushCost drops to 0.
        while (CanRush())
        {
            if (_rushableBuilding != null && _rushableBuilding.RushCost == 0 && _pick.IsFree() == false)
            {
                _pick.SetIsFree();
            }

            yield return new WaitForSeconds(1);
        }

        // Then waits frame by frame until the pick reports it is finished or the finish time is
        // more than one second past; the loop ends at once if no pick exists.
        while (_pick != null && !_pick.Finished && TimeLeft() >= -1)
        {
            yield return new WaitForEndOfFrame();
        }

        // Finish ignores calls once the state is Finished, so a coroutine that outlives a rush or
        // a restart has no further effect.
        Finish();
    }

    public bool CanRush()
    {
        return TimeLeft() > 0;
    }
    
    public int TimeLeft()
    {
        // Turns negative once the finish time has passed.
        return (int)(_finishTime - SVTime.CurrentTime);
    }

    public int TotalTime() {
        int timeInSeconds = 1;
        IProtoBuildable buildingData = constructableBuilding.BuildableData;
        if (buildingData != null) {
            timeInSeconds = GetModifiedTimeInSeconds();
        }

        return timeInSeconds;
    }
    
    protected override void OnRush()
    {
        // TimeLeft becomes 0, so CanRush returns false and the waiting coroutine leaves its
        // polling loop.
        _finishTime = SVTime.CurrentTime;

        if (_actionBarController != null)
        {
            _actionBarController.DismissActionBar(false);
        }
        
        Finish();
    }

    private void OnVisitModeChanged(bool visitMode)
    {
        // Only a running stage rebuilds its pick; skipped or finished stages are left as they are.
        if (visitMode == false && _state == State.Running)
        {
            InitPickAndCoroutine();
        }
    }

    private void InitPickAndCoroutine()
    {
        RemovePick();
        AddPick();
        StartCoroutine(WaitForFinish());
    }

    /// <summary>
    /// Explicit interface member that forwards to ConstructionStage.Rush, which calls OnRush.
    /// </summary>
    void IRushable.Rush() {
        Rush();
    }
}
