/*
 * Routes engine events to UI responses, subscribing in Awake and unsubscribing in OnDestroy. It
 * opens localized dialogs for save errors, new or missing downloadable content, required updates
 * and failed friend visits, switches the HUD on state changes, and handles the hardware back
 * button. It also installs UIHitCheck as the touch manager's test for whether a touch belongs to
 * UI. That test uses a static flag, set by ForceUISwallowedTouch, to claim the rest of a gesture.
 * The missing-DLC dialog is kept in a field because a later event rewrites its text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

//Dynamically listen to game events and assist with opening new dialogs via the GenericMultifunctionDialog. 
//This is accessible a single instance via the UIManager, therefore this code runs all the time. 
//We only want to write code which querys and utilizes other systems, we don't want to keep any state information in this dialog
public class GeneralGameEventsUIManager : MonoBehaviour
{
	private SVGenericMultifunctionDialog handleMissingDLCDialog;
	/// <summary>
	/// Stops write-error dialogs from stacking, and the dialog's close callback clears it so a
	/// later error can show again.
	/// </summary>
	private bool isBlobWriteIOErrorDialogOpen;

	private void Awake()
	{
		SVGameState.StateEntered += OnStateEntered;
		SVBlobIO.DidBlobWriteIOError += OnDidBlobWriteIOError;
		SVAssetManager.DownloadProcessFoundNewFiles += OnDownloadProcessFoundNewFiles;
		SVAssetManager.AppUpdateRequiredForNewContent += OnAppUpdateRequiredForNewContent;
		SVVisitModeManager.FriendVisitFoundNoBlob += OnFriendVisitFoundNoBlob;
		SVGameLoadManager.DidBeginHandleMissingDLC += OnDidBeginHandleMissingDLC;
		SVGameLoadManager.MissingDLCRequiresAppUpdate += OnMissingDLCRequiresAppUpdate;
		SVHardware.BackButtonInvoked += OnBackButtonInvoked;
		SVFastFinish.DidShowFastFinishPrompt += OnDidShowFastFinishPrompt;
		SVTouchManager.UIHitCheck = UIHitCheck;
	}

	private void OnDestroy()
	{
		SVGameState.StateEntered -= OnStateEntered;
		SVBlobIO.DidBlobWriteIOError -= OnDidBlobWriteIOError;
		SVAssetManager.DownloadProcessFoundNewFiles -= OnDownloadProcessFoundNewFiles;
		SVAssetManager.AppUpdateRequiredForNewContent -= OnAppUpdateRequiredForNewContent;
		SVVisitModeManager.FriendVisitFoundNoBlob -= OnFriendVisitFoundNoBlob;
		SVGameLoadManager.DidBeginHandleMissingDLC -= OnDidBeginHandleMissingDLC;
		SVGameLoadManager.MissingDLCRequiresAppUpdate -= OnMissingDLCRequiresAppUpdate;
		SVHardware.BackButtonInvoked -= OnBackButtonInvoked;
		SVFastFinish.DidShowFastFinishPrompt -= OnDidShowFastFinishPrompt;
	}

	private void OnStateEntered(object sender, SVGameState.GameStateEventArgs e)
	{
		SVUIManager.Instance.SwitchHUD(e.hudPrefab);
	}

	private void OnDidBlobWriteIOError()
	{
		if (!isBlobWriteIOErrorDialogOpen)
		{
			isBlobWriteIOErrorDialogOpen = true;
			SVGenericDialog.OpenLocalized("Error", "BlobIO_WriteError", "OK", () => { isBlobWriteIOErrorDialogOpen = false; });
		}
	}

	private void OnDownloadProcessFoundNewFiles()
	{
		SVGenericMultifunctionDialog dialog = SVGenericMultifunctionDialog.OpenLocalized("DLC_Title", "DLC_Available", "Yes", "No");

		dialog.HardwareBackButtonIndex = 1;
		dialog.DismissOnAnyButton = true;

		// Declared outside both callbacks so the second can close the wait dialog the first one
		// opened. It stays null if the first callback never runs.
		SVGenericMultifunctionDialog waitForSaveDialog = null;
		dialog.SetButtonCallbacks(
		  () =>
		  {
			  // Accepting hands SaveUserBlobAndObserve two callbacks: one opens a non-closable
			  // waiting dialog, the other closes it if it was opened and then reloads. Declining
			  // does nothing.
			  SVGameManager.Instance.SaveUserBlobAndObserve(
				() =>
				{
					waitForSaveDialog = SVGenericMultifunctionDialog.OpenLocalized("BlobSave_Title", "BlobSave_PleaseWaitDisk");
					waitForSaveDialog.ShowCloseButton = false;
					waitForSaveDialog.SwitchToWaiting();
				},
				() =>
				{
					if (waitForSaveDialog != null)
					{
						waitForSaveDialog.Close();
					}

					SVGameLoadManager.Reload();
				}
				);
		  },
		  () =>
		  {
		  }
		  );
	}

	private void OnAppUpdateRequiredForNewContent()
	{
		SVGenericDialog.OpenLocalized("DLC_Title", "DLC_NeedAppUpdate", "OK");
	}

	private void OnFriendVisitFoundNoBlob()
	{
		SVGenericDialog.OpenLocalized("NeighborVisit_VersionConflict_Title", "NeighborVisit_VersionConflict_Body", "Okay");
	}

	private void OnDidBeginHandleMissingDLC()
	{
		// Suspend gameplay / input processing
		SVGameStateManager.Instance.PushGameState(SVQuittingState.Instance);

		string title = ZLoc.T("Dialogs", "DLC_Title");
		string desc = ZLoc.T("Dialogs", "DLC_Required");
		// Stored so OnMissingDLCRequiresAppUpdate can change the text of this same dialog, which
		// means that event is expected after DidBeginHandleMissingDLC.
		handleMissingDLCDialog = SVGenericMultifunctionDialog.Open(title, desc);

		// Customize dialog
		handleMissingDLCDialog.ShowCloseButton = false;
		// With no close button and no dismissal by button or outside tap, the dialog stays up in
		// its waiting state.
		handleMissingDLCDialog.DismissOnAnyButton = false;
		handleMissingDLCDialog.DismissOnFocusOutside = false;
		handleMissingDLCDialog.SwitchToWaiting();
	}

	private void OnMissingDLCRequiresAppUpdate()
	{
		string title = ZLoc.T("Dialogs", "SystemMessage_ForceUpgrade_Title");
		string desc = ZLoc.T("Dialogs", "SystemMessage_ForceUpgrade_Description");
		handleMissingDLCDialog.SetLocKeys(title, desc);
		// Keeps the dialog waiting with the force-upgrade text but drops the spinner, and none of
		// the dismissal settings change.
		handleMissingDLCDialog.SwitchToWaitingWithoutSpinner();
	}

	private void OnBackButtonInvoked()
	{
		ICollection<string> activeSequences = SVSequenceManager.Instance.GetActiveSequenceNames();
		// While any sequence is active, back-button presses take the FTUE-specific path instead of
		// the general one.
		if (activeSequences.Count > 0)
		{
			HandleFTUEBackButtonInvoked();
			return;
		}

		bool reportDialogDismissed = false;

		// If dialog, attempt to dismiss dialog
		SVUIManager manager = SVUIManager.Instance;
		if (manager != null && manager.AnyOpenDialogs())
		{
			// Only the last dialog in the open list is handled.
			SVDialog currentDialog = manager.GetOpenDialogs().Last();
			BackButtonFlags backButtonFlags = new BackButtonFlags();

			// Check if dialog has custom HW back button handling
			MonoBehaviour[] components = currentDialog.gameObject.GetComponents<MonoBehaviour>();
			// Every IHardwareBackButtonHandler on the dialog's object receives the same flags by
			// ref, so a later component can override an earlier one's choice.
			foreach (MonoBehaviour component in components)
			{
				IHardwareBackButtonHandler HWBackButtonHandler = component as IHardwareBackButtonHandler;
				if (HWBackButtonHandler != null)
				{
					HWBackButtonHandler.OnHardwareBackButtonPressed(ref backButtonFlags);
				}
			}

			// If dialog has BackButtonEnabled=false, exit this method
			if (!backButtonFlags.BackButtonEnabled)
			{
				return;
			}

			// If dialog has CloseDialogInEngine=false, don't close the dialog
			if (backButtonFlags.CloseDialogInEngine)
			{
				currentDialog.CloseDialog(false);
			}

			reportDialogDismissed |= backButtonFlags.ReportDialogDismissed;
		}
		reportDialogDismissed |= SVTooltip.DismissAllTooltips();

		if (SVHardware.Singleton.DismissUICallback != null)
		{
			reportDialogDismissed |= SVHardware.Singleton.DismissUICallback();
		}

		// The exit callback fires only if neither the dialog, the tooltips nor DismissUICallback
		// reported dismissing something.
		if (!reportDialogDismissed && SVHardware.Singleton.BackButtonExitCallback != null)
		{
			SVHardware.Singleton.BackButtonExitCallback();
		}
	}

	private void HandleFTUEBackButtonInvoked()
	{
		// If dialog, attempt to dismiss dialog, otherwise attempt to dismiss game (unless this is an in-game dialog)
		SVUIManager manager = SVUIManager.Instance;
		if (manager != null)
		{
			if (manager.AnyOpenDialogs())
			{
				SVDialog currentDialog = manager.GetOpenDialogs().Last();
				SVGenericMultifunctionDialog genericDialog = currentDialog.GetComponent<SVGenericMultifunctionDialog>();
				// During a sequence only Android back-confirm dialogs and the settings and
				// language dialogs close. Any other open dialog triggers the exit callback
				// instead.
				if ((genericDialog != null && genericDialog.IsAndroidBackConfirmDialog) || currentDialog.dialogIdentifier == "SettingsDialog" || currentDialog.dialogIdentifier == "LanguageSelectDialog")
				{
					currentDialog.CloseDialog(false);
				}
				else
				{
					if (SVHardware.Singleton.BackButtonExitCallback != null)
					{
						SVHardware.Singleton.BackButtonExitCallback();
					}

					return;
				}
			}
			else
			{
				if (SVHardware.Singleton.BackButtonExitCallback != null)
				{

					SVHardware.Singleton.BackButtonExitCallback();
				}
			}
		}
	}

	private void OnFailedToGoOnline()
	{
		SVGenericMultifunctionDialog dialog = SVGenericMultifunctionDialog.Open(ZLoc.T("Dialogs", "Error"), ZLoc.T("Dialogs", "LocalBlobFatalError"), ZLoc.T("Dialogs", "RetryButton"));
		dialog.SetButtonCallbacks(new Action(SVGameLoadManager.Reload));
		dialog.ShowCloseButton = false;
	}

	private void OnDidShowFastFinishPrompt(Action callback)
	{
		SVGenericDialog.Open(string.Empty, "Perform action?", "Okay", callback, null);
	}

	/// <summary>
	/// Set by ForceUISwallowedTouch to treat the current gesture as UI. UIHitCheck clears it when a
	/// gesture is instant or ends, or when it is passed null.
	/// </summary>
	private static bool _uiSwallowedTouch;
	public static void ForceUISwallowedTouch()
	{
		_uiSwallowedTouch = true;
	}

	private bool UIHitCheck(Vector2 position, SVGestureEvent sve)
	{
		bool isUI = _uiSwallowedTouch;

		// if ui touch hasn't been handled and no dialog is open to trap the touch
		if (!SVUIManager.Instance.AnyOpenDialogs())
		{
			// wierd stonehenge visitor related bug we need to work around
			if (sve is SVDragEvent || sve is SVPinchEvent || sve is SVTwoFingerDragEvent || sve is SVTwistEvent)
			{
				// With no dialog open, drag, pinch, two-finger drag and twist gestures always go
				// to the world and reset any forced swallow.
				isUI = false;
				_uiSwallowedTouch = false;
				return isUI;
			}
		}

		//ngui ui test
		if (!_uiSwallowedTouch)
		{
			// Without a forced swallow, the NGUI camera raycast decides whether the touch hits UI.
			isUI = UICamera.Raycast(position);
		}
		else
		{
			// pass null to indicate a forced reset from opening a dialog
			// otherwise check on end/instant
			if (sve == null || sve.Phase == GesturePhase.Instant || sve.Phase == GesturePhase.End)
			{
				// isUI already came from the flag, so this final touch is still reported as UI
				// before the flag resets.
				_uiSwallowedTouch = false;
			}
		}

		return isUI;
	}
}
