using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Forced flow state that allows no inputs except for the
/// targets of the forced flow.  <br/> Example usage: ForcedQuestFlowState Instance =
/// ForcedQuestFlowState.ActivateState();
/// </summary>
public class ForcedQuestFlowState : ForcedFlowCompatibleState
{
    /// <summary>
    /// There is a single slot. AddFlow, AddFlowToGameState and SetCallback each replace any
    /// previous callback, even when passed null.
    /// </summary>
    public Action callback;    // the callback function, called when the tutorial step is complete.

    /// <summary>
    /// Colliders with these names are skipped by EnableHUD. Exit, cloud-sync, error-dialog and
    /// settings controls therefore stay usable during a forced flow.
    /// </summary>
    static readonly List<string> ESCAPED_UI = new List<string>()
    {
        "DebugPanelButton",
        "ExitGame_CancelButton",
        "ExitGame_OKButton",
        "CloudSyncAutomaticDownload_OKButton",
        "CloudSync_ChooseLocalButton",
        "CloudSync_ChooseRemoteButton",
        "CED_EmailButton",
        "CED_IgnoreButton",
        "CED_EmailTo",
        "CED_IgnoreAllButton",
        "CED_HitZone",
        "SettingsButton",
        "PeepDialog_Label_Body"
    };

    /// <summary>
    /// Gets the singleton instance.
    /// </summary>
    public static ForcedQuestFlowState Instance
    {
        get;
        private set;
    }

    public bool IsCurrentState
    {
        get;
        private set;
    }

    /// <summary>
    /// Instance is set only here, so it is null until this component has awoken; ActivateState and
    /// DeactivateState only log an error in that case.
    /// </summary>
    private void Awake()
    {
        // We persist the singleton beyond scene switches so that we can have a successful exit if a new scene is loaded
        // in the middle of a forced flow.
        Instance = this;
        isPersistent = true;
    }

    public void AddFlow(IGestureListener listener, Action onSuccess = null) 
    {
        AddListener(listener);

        callback = onSuccess; 
    }

    public void SetCallback(Action onSuccess)
    {
        callback = onSuccess;
    }

    public void RemoveFlow(IGestureListener listener)
    {
        RemoveListener(listener);
    }

    public void AddFlowToGameState(ForcedFlowCompatibleState gameState, IGestureListener listener, Action onSuccess = null)
    {
        gameState.AddForcedFlowListener(listener);

        callback = onSuccess;
    }

    public void RemoveFlowFromGameState(ForcedFlowCompatibleState gameState, IGestureListener listener)
    {
        gameState.RemoveForcedFlowListener(listener);
    }

    public override void OnEnterState()
    {
        //ActivateState should already be on the stack. If we are coming back
        base.OnEnterState();

        // ActivateState calls OnEnterState directly when this state is already current. This guard
        // keeps the UI disabling and the event subscriptions from happening twice.
        if (!IsCurrentState)
        {
            EnableUI(false);
            IsCurrentState = true;

            //Add Listener to sequence events
            SVSequence.SequenceEvent += OnSequenceEvent;

            //Also need to listen for picks that are added to the guitar pick manager so that we can disable them.
            SVGuitarPickManager.Instance.OnPickAdded += OnPickAdded;
        }

    }

    public override void OnExitState()
    {
        base.OnExitState();

        // Mirrors OnEnterState: it undoes the UI and subscriptions only if they were applied.
        if (IsCurrentState)
        {
            EnableUI(true);

            IsCurrentState = false; //Correct for having changed states without ending.

            //Remove Listener to sequence events
            SVSequence.SequenceEvent -= OnSequenceEvent;

            SVGuitarPickManager.Instance.OnPickAdded -= OnPickAdded;
        }
    }

    /// <summary>
    /// action has been completed without error.
    /// can continue adding to the sequence if desired
    /// </summary>
    public void ActionSatisfied()
    {
        // The slot is cleared before invoking. A callback that installs the next step's callback
        // keeps it, and a second ActionSatisfied does not fire the same callback again.
        if (callback != null)
        {
            Action tempCallback = callback;
            callback = null;
            tempCallback();
        }
    }

    /// <summary>
    /// sets all HUD elements except targetName and its children to disabled
    /// or enabled if isEnable is true.
    /// </summary>
    /// <param name="targetName">Target name.</param>
    /// <returns>returns a reference to the target we enabled or null</returns>
    public GameObject EnableHUD(bool isEnable, string targetName = "", bool setOthers = true)
    {
        // Walks every collider under the UI manager. ESCAPED_UI names and FTUE-enabled dialogs are
        // left alone. A collider named targetName is always enabled. All others are set to
        // isEnable only when setOthers is true. The return value is the last matching target
        // object.
        GameObject goHud = SVUIManager.Instance.gameObject;
        List<Collider> objsToDisable = new List<Collider>();

        SVGameObjectUtil.GetComponentsInChildren<Collider>(goHud.transform, ref objsToDisable);

        // make sure we don't accidentally disable OUR EXIT BUTTONS!!!
        GameObject targetObj = null;
        foreach (Collider obj in objsToDisable)
        {
            if (ESCAPED_UI.Contains(obj.gameObject.name) || SVDialog.IsFtueEnabled(obj.gameObject))
            {
                continue;
            }
            else if (obj.gameObject.name != targetName)
            {
                obj.enabled = !setOthers ? obj.enabled : isEnable;
            }
            else
            {
                obj.enabled = true;
                targetObj = obj.gameObject;
            }
        }

        //Return target reference
        return targetObj;
    }


    public GameObject EnablePick(bool isEnable, string targetName = "")
    {
        GameObject target = null;

        return target;
    }


    /// <summary>
    /// Setup this instance.
    /// </summary>
    public override void Setup()
    {
        // When a main game camera exists it is added through AddCameraController, making it
        // listener index 0.
        base.Setup();

        // If not null we need to detect the camera gestures
        CityCameraController cityCameraController = CityCameraController.MainGameCamera;
        if (cityCameraController != null)
        {
            AddCameraController(cityCameraController);
        }
    }

    private void EnableUI(bool enabled)
    {
        // disable/enable interactions with the HUD
        EnableHUD(enabled);

        // disable/enable interactions with picks
        EnablePick(enabled);

        //Un/Pause Pick Animations
        if (enabled)
        {
            SVGuitarPickManager.Instance.enablePickClicking();
        }
        else
        {
            SVGuitarPickManager.Instance.disablePickClicking();
        }
    }

    public void EnableSettingsButton(bool enabled)
    {
        // Finds the button by a fixed path under the current HUD: TopLeft/Settings/SettingsButton.
        Collider hudSettingColider = SVUIManager.Instance.CurrentHud.transform.FindChild("TopLeft").FindChild("Settings").FindChild("SettingsButton").GetComponent<Collider>();
        if (hudSettingColider != null)
        {
            hudSettingColider.enabled = enabled;
        }
    }

    /// <summary>
    /// Called when a pick is added to the scene.
    /// This method disables the pick because only other forces should enable interaction
    /// </summary>
    /// <param name="pick">Pick.</param>
    /// <param name="target">Target.</param>
    private void OnPickAdded(SVGuitarPick pick, GameObject target)
    {
        // Passing true includes inactive children, so colliders on parts of the pick that are not
        // yet active are disabled too.
        Collider[] colliders = pick.gameObject.GetComponentsInChildren<Collider>(true);
        foreach (Collider collider in colliders)
        {
            collider.enabled = false;
        }
    }

    /// <summary>
    /// Pushes this state to the state manager only if it is not on the stack.
    /// </summary>
    /// <returns>
    /// The state when activeated.
    /// </returns>
    public static ForcedQuestFlowState ActivateState()
    {
        // Leaves placement, edit or market state by popping it first, closing an open MarketDialog
        // before the market pop, then pushes this state. If this state is already current, it only
        // re-runs OnEnterState, which IsCurrentState guards.
        if (Instance == null)
        {
            Debug.LogError("ForcedQuestFlowState is null!");
        }
        else
        {
            var currState = SVGameStateManager.Instance.CurrentState();

            if (currState != Instance)
            {

                if (currState is MarketPlacementState)
                {
                    //exit from the placement state
                    SVGameStateManager.Instance.PopGameState();
                }
                else if (currState is EditState)
                {
                    //exit from the edit state
                    SVGameStateManager.Instance.PopGameState();
                }
                else if (currState is MarketState)
                {
                    SVDialog openDialog = SVUIManager.Instance.GetOpenDialog("MarketDialog");
                    if (openDialog != null)
                    {
                        openDialog.CloseDialog(false, false);
                    }
                    //exit the market state
                    SVGameStateManager.Instance.PopGameState();
                }

                SVGameStateManager.Instance.PushGameState(Instance);
                PickDisplayManager.Instance.SetPickMode(PickDisplay.MODE.DEFAULT);
            }
            else
            {
                Instance.OnEnterState();
            }
        }

        // Camera interaction over dialogs stays off while a forced flow is active; DeactivateState
        // turns it back on. This line also runs when Instance is null.
        if (CityCameraController.MainGameCamera != null)
        {
            CityCameraController.MainGameCamera.allowCameraInteractionOverDialog = false;
        }
        return Instance;
    }

    /// <summary>
    /// A failed sequence ends the forced flow; every other event type is ignored.
    /// </summary>
    private static void OnSequenceEvent(SequenceEventType eventType, SVSequence sourceSequence, string customEventData)
    {
        if (eventType == SequenceEventType.Failed)
        {
            DeactivateState();
        }
    }

    /// <summary>
    /// Removes the state from stack.
    /// </summary>
    /// <returns><c>true</c> if, removed from stack, <c>false</c> otherwise.</returns>
    public static bool DeactivateState()
    {
        var removedState = false;

        if (Instance == null)
        {
            Debug.LogError("ForcedQuestFlowState is null!");
        }
        else
        {
            //If the removed state and the current state are the same
            var state = SVGameStateManager.Instance.RemoveStateFromStack(Instance);
            // Returns true only when the stack reports removing this instance.
            if (state == Instance)
            {
                removedState = true;
            }
        }
        if (CityCameraController.MainGameCamera != null)
        {
            CityCameraController.MainGameCamera.allowCameraInteractionOverDialog = true;
        }

        return removedState;
    }
}
