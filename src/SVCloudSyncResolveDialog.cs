using System;
using UnityEngine;

/// <summary>
/// The cloud-sync choice ("CloudSyncDialog"): shows the save on this device and the save in the
/// cloud, each with its name and summary, and reports which one the player keeps when the dialog
/// closes. Unless cancelling is allowed, only its two buttons close it.
/// </summary>
public class SVCloudSyncResolveDialog : MonoBehaviour
{
	public enum Choice
	{
		LOCAL,
		REMOTE
	}

	public UILabel localNameLabel;
	public UILabel localInfoLabel;
	public UILabel remoteNameLabel;
	public UILabel remoteInfoLabel;
	public SVButtonCallDelegate localButton;
	public SVButtonCallDelegate remoteButton;

	private SVDialog _dialog;
	private Action<Choice> _onChoice;
	private Choice? _choice;

	private void Awake()
	{
		_dialog = GetComponent<SVDialog>();
		SVDialog.DialogClosing += HandleDialogClosing;
		if (localButton != null)
		{
			localButton.Clicked += OnLocalButtonClicked;
		}
		if (remoteButton != null)
		{
			remoteButton.Clicked += OnRemoteButtonClicked;
		}
	}

	private void OnDestroy()
	{
		SVDialog.DialogClosing -= HandleDialogClosing;
	}

	/// <summary>
	/// Fills in the two saves; onChoice gets the player's pick when the dialog closes (REMOTE when it
	/// was dismissed without one).
	/// </summary>
	public void DisplayLocalVsRemoteOptions(string localName, string localInfo, string remoteName, string remoteInfo, bool allowCancel, Action<Choice> onChoice)
	{
		SetText(localNameLabel, localName);
		SetText(localInfoLabel, localInfo);
		SetText(remoteNameLabel, remoteName);
		SetText(remoteInfoLabel, remoteInfo);
		_onChoice = onChoice;
		_choice = null;
		if (_dialog != null && !allowCancel)
		{
			_dialog.DismissOnFocusOutside = false;
		}
	}

	private static void SetText(UILabel label, string text)
	{
		if (label != null)
		{
			label.text = text ?? string.Empty;
		}
	}

	private void OnLocalButtonClicked(object sender, EventArgs e)
	{
		Choose(Choice.LOCAL);
	}

	private void OnRemoteButtonClicked(object sender, EventArgs e)
	{
		Choose(Choice.REMOTE);
	}

	private void Choose(Choice choice)
	{
		_choice = choice;
		if (_dialog != null)
		{
			_dialog.CloseDialog(false, true);
		}
		else
		{
			Report();
		}
	}

	private void HandleDialogClosing(SVDialog dialog, bool cancelled)
	{
		if (dialog == _dialog)
		{
			Report();
		}
	}

	private void Report()
	{
		Action<Choice> onChoice = _onChoice;
		_onChoice = null;
		if (onChoice != null)
		{
			onChoice(_choice ?? Choice.REMOTE);
		}
	}
}
