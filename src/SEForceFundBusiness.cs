/*
 * Guides the player through funding a business. It makes the building harvestable and forces a tap
 * on it; once the action bar appears, only the goods-supply button stays usable, and clicking it
 * finishes the effect. OnStart caches the HarvestableBuilding and ActionBarController from the
 * found object and hooks two events. SetupBasedOnState picks the next step from the building's
 * state and runs again after every harvest. ActionBarSpawned schedules UpdateState for the end of
 * the frame. OnLeaveNode unhooks both events and stops that coroutine.
 */
using UnityEngine;
using System.Collections;
using SVSpaceDLL;

public class SEForceFundBusiness : SVSequenceEffect
{
    [SerializeField] protected GameObjectFinder _businessFinder;

    HarvestableBuilding _harvestableBuilding;
    ActionBarController _actionBarController;

    protected override void OnValidateTask()
    {
        base.OnValidateTask();
        // IsValid is checked first, so a missing finder and a finder that fails validation give
        // different messages.
        if (!_businessFinder.IsValid)
        {
            Fail("No business finder specified to get a business to fund for!");
            return;
        }
        else if (!_businessFinder.ValidateFinder())
        {
            Fail("Business finder failed validation!");
            return;
        }
    }

    protected override void OnLeaveNode()
    {
        base.OnLeaveNode();
        // BuildingHarvested is static, so the handler must be removed here or it keeps calling
        // into this effect after the node is left.
        HarvestableBuilding.BuildingHarvested -= OnBuildingHarvested;
        if (_actionBarController != null)
        {
            _actionBarController.ActionBarSpawned -= OnActionBarSpawned;
        }
        StopAllCoroutines();
    }

    protected override void OnStart()
    {
        base.OnStart();

        GameObject target;
        if (_businessFinder.TryGetTarget(out target))
        {
            _harvestableBuilding = target.GetComponent<HarvestableBuilding>();
            if (_harvestableBuilding != null)
            {
                HarvestableBuilding.BuildingHarvested += OnBuildingHarvested;
                _actionBarController = target.GetComponent<ActionBarController>();
                _actionBarController.ActionBarSpawned += OnActionBarSpawned;
                SetupBasedOnState();
            }
            else
            {
                Fail("No Harvestable Building component found on the building : " + target.name + " !");
            }
        }
        else
        {
            Fail("Couldn't get a building to wait for construction on!");
        }
    }

    /// <summary>
    /// There are three cases. A harvestable building gets an arrow and a forced tap. Otherwise, in
    /// ForcedQuestFlowState, the action bar is opened directly. In any other state, a forced tap
    /// opens it.
    /// </summary>
    private void SetupBasedOnState()
    {
        // An active building is first forced harvestable, so it falls into the harvestable branch
        // below.
        if (_harvestableBuilding.IsActive)
        {
            _harvestableBuilding.ForceHarvestable();
        }

        if (_harvestableBuilding.IsHarvestable)
        {
            if (!_harvestableBuilding.CanHarvestLoot(false))
            {
                // When CanHarvestLoot(false) returns false, the HarvestLoot amount is taken out of
                // the inventory instantly before the tap is forced.
                InventoryHelper.RemoveItem(_harvestableBuilding.HarvestLoot, "FTUE Removal", HudResourceUpdateActionType.Instant, string.Empty, null);
            }
            BouncyArrow.AttachArrow(_harvestableBuilding.gameObject, BouncyArrow.ArrowDirection.Down, 0f);
            ForceBusinessClick();
        }
        else if(ForcedQuestFlowState.Instance.IsCurrentState)
        {
            OpenOrRefreshActionBar();
        }
        else // NOTE: In non-forced flow, the player clicking on the building is how the action bar is started / spawned.
        {
            ForceBusinessClick();
        }
    }

    /// <summary>
    /// The argument is ignored, so any harvest re-checks this effect's building. For example, after
    /// the forced harvest the building is no longer harvestable, so this call opens the action bar
    /// or forces another tap.
    /// </summary>
    private void OnBuildingHarvested(HarvestableBuilding harvestedBuilding)
    {
        SetupBasedOnState();
    }

    private void OpenOrRefreshActionBar()
    {
        // The handler is called directly here because an already open bar is not spawned again.
        if (_actionBarController.IsOpen)
        {
            OnActionBarSpawned(_actionBarController, _actionBarController.ActiveActionBar);
        }
        else
        {
            _actionBarController.SpawnActionBar();
        }
    }
    
    private void OnActionBarSpawned(ActionBarController source, ActionBar actionBar)
    {
        // Stopping first leaves only one pending UpdateState when the bar is spawned or refreshed
        // more than once.
        StopAllCoroutines();
        StartCoroutine(UpdateState());
    }

    private IEnumerator UpdateState()
    {
        // Do this at the end of the frame to avoid state transition loops
        yield return new WaitForEndOfFrame();

        if (ForcedQuestFlowState.Instance.IsCurrentState)
        {
            ForcedQuestFlowState.Instance.EnableHUD(false, string.Empty, true);
        }

        var buttonTransforms = _actionBarController.ActiveActionBar.AllButtons();

        // Only show and enable the FUND SIMCASH button
        EnableBarButton("ActionBarButtonGoodsSupply", buttonTransforms, OnFundButtonClicked);
    }

    /// <summary>
    /// Only buttons whose object name contains the given name are enabled, get the click handler
    /// and get an arrow. Every other button's collider is disabled, so a null or empty name
    /// disables them all.
    /// </summary>
    private void EnableBarButton(string name, System.Collections.Generic.List<Transform> allButtonTransforms, System.EventHandler clickHandler)
    {
        for (var i = 0; i < allButtonTransforms.Count; i++)
        {
            Transform currentTransform = allButtonTransforms[i];
            ActionBarButton currentButton = currentTransform.GetComponent<ActionBarButton>();
            if (!string.IsNullOrEmpty(name) && currentTransform.gameObject.name.Contains(name))
            {
                currentButton.SetColliderEnabled(true);
                currentButton.Clicked += clickHandler;
                BouncyArrow.AttachArrow(currentButton.ButtonObject, BouncyArrow.ArrowDirection.Down, 0f);
            }
            else
            {
                currentButton.SetColliderEnabled(false);
            }
        }
    }

    private void OnFundButtonClicked(object sender, System.EventArgs e)
    {
        _actionBarController.DismissActionBar(false);
        Finish();
    }

    private void ForceBusinessClick()
    {
        // Nothing is forced unless the current state is a ForcedFlowCompatibleState. Otherwise the
        // effect just waits for events.
        ForcedFlowCompatibleState currentState = SVGameStateManager.Instance.CurrentState() as ForcedFlowCompatibleState;

        if (currentState != null)
        {
            ForcedGameBoardFlow forcedFlow = new ForcedGameBoardFlow(_harvestableBuilding.gameObject);
            // StampableMask is added to the flow's layer mask.
            forcedFlow.layerMask |= StampablePlacementController.StampableMask;

            // Outside ForcedQuestFlowState, the flow itself restricts input: the entity touch
            // controller is bypassed, other gestures are blocked and the HUD is hidden.
            if (!(currentState is ForcedQuestFlowState))
            {
                forcedFlow.HandleWithEntityTouchController = false;
                ForcedQuestFlowState.Instance.EnableHUD(false, string.Empty, true);
                forcedFlow.AllowOtherGestures = false;
            }

            // The completion callback removes the flow from the same state it was added to.
            ForcedQuestFlowState.Instance.AddFlowToGameState(currentState, forcedFlow, () => {
                ForcedQuestFlowState.Instance.RemoveFlowFromGameState(currentState, forcedFlow);
            });
        }
    }
}
