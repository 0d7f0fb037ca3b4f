/*
 * Presents one festival as a tappable city building. The festival is resolved lazily from
 * FestivalManager by the data script's proto instance name. Taps open a dialog chosen by the
 * festival state, and a ruined building offers a purchase that triggers a rebuild. Update polls
 * the state every frame, treats Idle and Complete as Active, hides the previous state's models,
 * creates the new state's models on first use, and then shows them. The simulation methods mirror
 * the tap behaviour: one lists the actions the current state allows, and the other performs one of
 * them.
 */
using System.Collections.Generic;

using UnityEngine;

[RequireComponent(typeof(SVDataScript))]
public class FestivalBuilding : SVTouchBehavior, IUserBlobCallbacksBase, IUserBlobCallbacks2, IComponentInterface, ISimulationEntity, IRebuildable
{
    public Festival _festival;

    /// <summary>
    /// Looks up the festival on first access and caches it in _festival. GetFestival creates a
    /// festival when the id is unknown, so the lookup does not come back empty as long as
    /// FestivalManager.Instance exists. A value already placed in the public _festival field skips
    /// the lookup.
    /// </summary>
    public Festival festival {
        get {
            if (_festival == null)
            {
                SVDataScript dataScript = gameObject.GetComponent<SVDataScript>();
                _festival = FestivalManager.Instance.GetFestival(dataScript.ProtoInstanceName);
            }
            return _festival;
        }
    }

    protected CenterOnSelect _centerCameraComp = null;

    /// <summary>
    /// The camera is centred for every gesture, not only taps. The method returns true only when a
    /// dialog was opened. Taps in Rebuilding, or in any state the switch does not list, such as
    /// Waiting, return false.
    /// </summary>
    public override bool OnTouch(SVGestureEvent gesture)
    {
        bool eaten = false;

        if (_centerCameraComp != null)
        {
            _centerCameraComp.CenterCamera(false, false);
        }

        if (gesture is SVTapEvent)
        {
            FestivalState state = festival.State;

            switch (state)
            {
                case FestivalState.Ruined:
                {
                    CityUnlockPreReqDialog dialog = CityUnlockPreReqDialog.OpenLandmarkDialog(festival.Data);
                    // RebuildableBuilding is looked up when the purchase completes, not when the
                    // dialog opens. If the component is missing, the purchase triggers nothing
                    // here.
                    dialog.SetPurchaseCallback(delegate ()
                    {
                        RebuildableBuilding rebuildable = gameObject.GetComponent<RebuildableBuilding>();
                        if (rebuildable != null)
                        {
                            rebuildable.TryRebuild();
                        }
                    });
                    eaten = true;
                    break;
                }

                case FestivalState.Rebuilding:
                    break;

                case FestivalState.Idle:
                case FestivalState.Active:
                case FestivalState.Complete:
                {
                    FestivalDialog.Open(festival);
                    eaten = true;
                    break;
                }

                case FestivalState.Cooldown:
                {
                    FestivalCooldownDialog.Open(festival);
                    eaten = true;
                    break;
                }
            }
        }

        return eaten;
    }

    #region RebuildableBuilding

    public ProtoItemAmount[] RebuildCosts {
        get { return festival.Data.investmentData.costs; }
    }

    public int RebuildTime {
        get { return festival.RebuildDuration; }
    }

    /// <summary>
    /// The cast to int happens before clamping. For example, with UnlockMoment 1000 and a current
    /// time of 1250, the difference is -250, which clamps to 0 once the unlock moment has passed.
    /// </summary>
    public int RebuildTimeLeft {
        get
        {
            long time = SVTime.CurrentTime;
            return Mathf.Max((int)(festival.UnlockMoment - time), 0);
        }
    }

    public bool CanRebuild()
    {
        return (festival.State == FestivalState.Ruined);
    }

    /// <summary>
    /// Waiting counts as rebuilding even though CanRebuild is already false, so the rebuild is
    /// treated as still in progress until it is finished.
    /// </summary>
    public bool IsRebuilding()
    {
        return (festival.State == FestivalState.Rebuilding ||
                festival.State == FestivalState.Waiting);
    }

    /// <summary>
    /// Only stamps the rebuild start time when the festival is Ruined. In any other state the call
    /// does nothing.
    /// </summary>
    public void Rebuild()
    {
        if (CanRebuild())
        {
            long time = SVTime.CurrentTime;
            festival.rebuildMoment = time;
        }
    }

    public void Rush()
    {
        festival.Rush();
    }

    #endregion

    /// <summary>
    /// Registers with the game manager for user blob save and restore. CenterOnSelect is optional,
    /// and OnTouch checks it for null.
    /// </summary>
    public void Awake()
    {
        SVGameManager.Instance.RegisterComponentForUserBlob(this);
        _centerCameraComp = gameObject.GetComponent<CenterOnSelect>();
    }

    #region Building State

    /// <summary>
    /// Stays null until the first Update, so the first frame always runs the state-change branch.
    /// Models are keyed by the state cast to int, and each state keeps a list because it can have
    /// both a building model and an actor model.
    /// </summary>
    private FestivalState? currentState;
    private Dictionary<int, List<FestivalBuildingState>> models = new Dictionary<int, List<FestivalBuildingState>>();

    /// <summary>
    /// Adds the model to the state's list even when it is null; Hide and Show skip null entries.
    /// The returned name counts models per state, so the second Active model is named
    /// "collider_Active2".
    /// </summary>
    private string LinkBuildingState(FestivalState state, FestivalBuildingState buildingState)
    {
        List<FestivalBuildingState> list;
        if (!models.TryGetValue((int)state, out list))
        {
            models[(int)state] = list = new List<FestivalBuildingState>();
        }
        list.Add(buildingState);

        return "collider_" + state.ToString() + list.Count;
    }

    /// <summary>
    /// Does nothing for a null state or a state that has no registered models.
    /// </summary>
    private void Hide(FestivalState? state)
    {
        if (!state.HasValue)
        {
            return;
        }

        List<FestivalBuildingState> list;
        if (!models.TryGetValue((int)state.Value, out list))
        {
            return;
        }

        foreach (FestivalBuildingState modelRef in list)
        {
            if (modelRef != null)
            {
                modelRef.Hide();
            }
        }
    }

    /// <summary>
    /// Same guards as Hide: a null or unregistered state is ignored.
    /// </summary>
    private void Show(FestivalState? state)
    {
        if (!state.HasValue)
        {
            return;
        }

        List<FestivalBuildingState> list;
        if (!models.TryGetValue((int)state.Value, out list))
        {
            return;
        }

        foreach (FestivalBuildingState modelRef in list)
        {
            if (modelRef != null)
            {
                modelRef.Show();
            }
        }
    }

    /// <summary>
    /// An empty prefab name returns null without registering anything. A state whose prefab names
    /// are both empty therefore gets no models entry, and it is built again on each later
    /// transition into that state.
    /// </summary>
    private FestivalBuildingState InstantiateBuildingState(FestivalState state, string prefab)
    {
        if (string.IsNullOrEmpty(prefab))
        {
            return null;
        }

        GameObject assetPrefab = SVAssetManager.Load<GameObject>(prefab);
        GameObject instance = (GameObject)GameObject.Instantiate(assetPrefab);
        // Parents the model to the building with zero local offset and unit scale, so it sits on
        // the building's origin.
        instance.transform.parent = transform;
        instance.transform.localPosition = Vector3.zero;
        instance.transform.localScale = Vector3.one;
        FestivalBuildingState buildingState = instance.GetComponent<FestivalBuildingState>();

        instance.name = LinkBuildingState(state, buildingState);

        return buildingState;
    }

    private void InstantiateBuildingState(FestivalState state, ProtoFestivalState stateData)
    {
        FestivalBuildingState buildingState = InstantiateBuildingState(state, stateData.prefabName);
        if (buildingState != null)
        {
            // The state data itself serves as the ambient animation source. Only the main model
            // receives the ambient and setpiece animations; the actor model receives only its
            // in-animation.
            buildingState.ambientAnimation = stateData;
            buildingState.setpieceAnimation = stateData.setpieceAnimation;
        }

        FestivalBuildingState actorState = InstantiateBuildingState(state, stateData.actorPrefabName);
        if (actorState != null)
        {
            actorState.inAnimation = stateData.actorAnimation;
        }
    }

    /// <summary>
    /// Any existing entry for the state means its models are already built. For Ruined, a
    /// FestivalBuildingState on the building itself is reused before a prefab is instantiated. Idle
    /// and Complete have no case because Update maps both to Active.
    /// </summary>
    private void LazyInstantiateState(FestivalState state)
    {
        if (models.ContainsKey((int)state))
        {
            return;
        }

        FestivalBuildingState festivalBuildingState;
        switch (state) {
            case FestivalState.Ruined:
                festivalBuildingState = gameObject.GetComponent<FestivalBuildingState>();
                if (festivalBuildingState != null) {
                    LinkBuildingState(FestivalState.Ruined, festivalBuildingState);
                }
                else {
                    InstantiateBuildingState(FestivalState.Ruined, festival.Data.ruinedState);
                }
                break;
            case FestivalState.Rebuilding:
                InstantiateBuildingState(state, festival.Data.rebuildingState);
                break;
            case FestivalState.Waiting:
                InstantiateBuildingState(state, festival.Data.waitingState);
                break;
            case FestivalState.Active:
                InstantiateBuildingState(state, festival.Data.activeState);
                break;
            case FestivalState.Cooldown:
                InstantiateBuildingState(state, festival.Data.cooldownState);
                break;
        }
    }

#endregion

#region Unity Callbacks

    /// <summary>
    /// Example: moving from Idle to Complete maps both to Active, so no swap happens. Moving from
    /// Cooldown to Idle hides the Cooldown models and shows the Active ones.
    /// </summary>
    private void Update()
    {
        FestivalState state = festival.State;
        FestivalState mapped = state;

        switch(state) {
        case FestivalState.Idle:
        case FestivalState.Complete:
            mapped = FestivalState.Active;
            break;
        }

        // A null currentState never equals a state, which forces the first swap. Hiding comes
        // first, then creation, then showing, so the new state's models are built before Show
        // looks them up.
        if (mapped != currentState)
        {
            FestivalState? oldState = currentState;
            if (oldState.HasValue)
            {
                Hide(currentState);
            }

            LazyInstantiateState(mapped);
            currentState = mapped;
            Show(currentState);
        }
    }

#endregion

#region IUserBlobCallbacks

    /// <summary>
    /// Writes an empty dictionary, because festival data is saved by FestivalManager's own
    /// GetBlobDataToSave.
    /// </summary>
    public BlobSaveDictionary GetBlobDataToSave()
    {
        BlobSaveDictionary result = new BlobSaveDictionary();

        return result;
    }

    /// <summary>
    /// Null or empty data is skipped, which includes the empty entry that GetBlobDataToSave above
    /// writes.
    /// </summary>
    public void RestoreFromBlobData(System.Collections.Generic.Dictionary<string, object> membersAndValues)
    {
        if (membersAndValues != null && membersAndValues.Count > 0)
        {
            festival.RestoreFromBlobData(membersAndValues);
        }
    }

#endregion

#region ISimulationEntity

    /// <summary>
    /// Ruined adds a repair action unless a FeatureLock is present and locked. Waiting adds a
    /// completion action. Active and Idle add one order action for each Idle or Active order whose
    /// item stock is on hand, so several actions can be queued. Other states add nothing.
    /// </summary>
    public void SimulationBuildActions(CitySimulationActionFactory factory)
    {
        FestivalState state = festival.State;
        switch (state) {
        case FestivalState.Ruined:
            {
                FeatureLock festivalLock = gameObject.GetComponent<FeatureLock>();
                if (festivalLock == null || !festivalLock.IsLocked())
                {
                    factory.CreateRepairFestivalGroundsAction(this);
                }
            } break;

        case FestivalState.Waiting:
            {
                factory.CreateCompleteFestivalGroundsAction(this);
            } break;

        case FestivalState.Active:
        case FestivalState.Idle:
            foreach (FestivalOrder order in festival.Orders())
            {
                if (order == null)
                {
                    continue;
                }
                if (order.State == FestivalOrderState.Idle ||
                    order.State == FestivalOrderState.Active)
                {
                    if (InventoryHelper.CheckItem(order.stack.item, order.stack.amount))
                    {
                        factory.CreateCompleteFestivalOrderAction(this);
                    }
                }
            }
            break;
        }
    }

    /// <summary>
    /// The parameter is not read; what happens depends only on the current festival state. At most
    /// one order is completed per call, because the break on the success path leaves the foreach.
    /// </summary>
    public GameObject SimulationExecuteAction(int x)
    {
        FestivalState state = festival.State;
        switch (state) {
        case FestivalState.Ruined:
            {
                FeatureLock festivalLock = gameObject.GetComponent<FeatureLock>();
                if (festivalLock == null || !festivalLock.IsLocked())
                {
                    RebuildableBuilding building = gameObject.GetComponent<RebuildableBuilding>();
                    if (building != null)
                    {
                        building.TryRebuild();
                    }
                }
            } break;

        case FestivalState.Waiting:
            {
                RebuildableBuilding building = gameObject.GetComponent<RebuildableBuilding>();
                if (building != null)
                {
                    building.FinishRebuilding();
                }
            } break;

        case FestivalState.Active:
        case FestivalState.Idle:
            foreach (FestivalOrder order in festival.Orders())
            {
                if (order == null)
                {
                    continue;
                }
                if (order.State == FestivalOrderState.Idle ||
                    order.State == FestivalOrderState.Active)
                {
                    // Wraps the single stack so the array-based inventory check and removal can be
                    // used. The items are removed before the completion event is raised and before
                    // the order is harvested.
                    ProtoItemAmount[] cost = new ProtoItemAmount[1] { order.stack };
                    if (InventoryHelper.CheckItems(cost))
                    {
                        InventoryHelper.RemoveItems(cost, "FestivalOrder", HudResourceUpdateActionType.Instant);
                        Festival.RaiseFestivalOrderCompleted(order.stack, order.rewards);
                        festival.HarvestCompletedOrder(order, gameObject, null);
                        break;
                    }
                }
            }
            break;
        }

        return gameObject;
    }

	public int GetSecondsTilNextInteraction() {
		return -1;	// interact now, we now have complete knowledge of next interaction needs
	}
	
	#endregion
}
