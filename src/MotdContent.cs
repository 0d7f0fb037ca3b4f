/*
 * Base behaviour for the content prefab that a message dialog spawns. The dialog hands itself over
 * through SetDialogData, which then calls the OnDialogDataSet hook for subclasses. MotdData is
 * read through that dialog and is null until it is set. Confirm closes the dialog, removes the HUD
 * icon and starts the message's sequence, while cancel closes it and re-creates the icon.
 */
using UnityEngine;

public class MotdContent : MonoBehaviour
{
	public ProtoMotd MotdData
	{
		get
		{
			return (!(this._motdDialog != null)) ? null : this._motdDialog.MotdData;
		}
	}

	public void SetDialogData(MotdDialog motd)
	{
		this._motdDialog = motd;
		this.OnDialogDataSet();
	}

	protected void CloseDialog()
	{
		if (this._motdDialog != null)
		{
			this._motdDialog.CloseDialog(false, false);
		}
	}

	/// <summary>
	/// Returns without effect when there is no message, sequence id, manager or created sequence.
	/// </summary>
	public void StartMotdSequence()
	{
		if (this.MotdData == null || string.IsNullOrEmpty(this.MotdData.sequenceId))
		{
			return;
		}
		SVSequenceManager instance = SVSequenceManager.Instance;
		if (instance == null)
		{
			return;
		}
		SVSequence svsequence = instance.CreateAndGetSequenceById(this.MotdData.sequenceId);
		if (svsequence == null)
		{
			return;
		}
		MotdSequenceHelper component = svsequence.GetComponent<MotdSequenceHelper>();
		if (component != null)
		{
			component.AdjustSequenceForMotd(this.MotdData);
		}
		instance.StartSequence(svsequence, true);
	}

	public void RemoveMotdHudIcon()
	{
		if (this.MotdData != null && MotdManager.Instance != null)
		{
			MotdManager.Instance.RemoveContextualHud(this.MotdData);
		}
	}

	public void UpdateMotdHudIcon()
	{
		if (this.MotdData != null && MotdManager.Instance != null)
		{
			MotdManager.Instance.CreateContextualHud(this.MotdData);
		}
	}

	protected virtual void HandleConfirm()
	{
		this.CloseDialog();
		this.RemoveMotdHudIcon();
		this.StartMotdSequence();
	}

	protected virtual void HandleCancel()
	{
		this.CloseDialog();
		this.UpdateMotdHudIcon();
	}

	protected virtual void OnDialogDataSet()
	{
	}

	protected MotdDialog _motdDialog;
}
