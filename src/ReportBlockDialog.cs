/*
 * Profile menu for reporting, blocking or unblocking another player. It follows a target transform
 * each frame. On start it wires its buttons and shows either Block or Unblock based on the current
 * block state. Each button closes this dialog and opens a matching confirm dialog with the
 * target's ID, name or message. Init must run before DialogStart so the label and block check see
 * the target.
 */
using System;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

public class ReportBlockDialog : CityUIDialog
{
	[SerializeField]
	protected SVButtonCallDelegate _reportButton;

	[SerializeField]
	protected SVButtonCallDelegate _reportChatMessageButton;

	[SerializeField]
	protected SVButtonCallDelegate _blockButton;

	[SerializeField]
	protected SVButtonCallDelegate _unblockButton;

	[SerializeField]
	protected SVDialog _reportDialog;

	[SerializeField]
	protected SVDialog _reportChatMessageDialog;

	[SerializeField]
	protected SVDialog _blockDialog;

	[SerializeField]
	protected SVDialog _unblockDialog;

	[SerializeField]
	protected UILabel _label;

	public Transform Target { get; set; }

	public string TargetZid { get; set; }

	public string TargetName { get; set; }

	public SVConversationMessage TargetMessage { get; set; }

	/// <summary>
	/// Leaves TargetMessage as it was; use the three-argument overload when the chat-message report
	/// button is present.
	/// </summary>
	public void Init(string zid, string name)
	{
		TargetZid = zid;
		TargetName = name;
	}

	public void Init(string zid, string name, SVConversationMessage message)
	{
		TargetZid = zid;
		TargetName = name;
		TargetMessage = message;
	}

	/// <summary>
	/// Moves the dialog to the target's position every frame, so it stays anchored to the target.
	/// </summary>
	private void Update()
	{
		if (Target != null)
		{
			base.transform.position = Target.position;
		}
	}

	protected override void DialogStart()
	{
		_reportButton.Clicked += OnReport;
		// The chat-message report button is optional. It is null-checked here and in
		// DialogDestroyed.
		if (_reportChatMessageButton != null)
		{
			_reportChatMessageButton.Clicked += OnReportChatMessage;
		}
		_blockButton.Clicked += OnBlock;
		_unblockButton.Clicked += OnUnblock;
		_label.text = ZLoc.T2("Dialogs", "Profile_ReportBlockBody", new object[]
		{
			"name", TargetName
		});
		// Only one of the two buttons is visible, chosen from the block state when the dialog
		// starts.
		if (SocialManager.Instance.IsBlocked(TargetZid))
		{
			_unblockButton.gameObject.SetActive(true);
			_blockButton.gameObject.SetActive(false);
		}
		else
		{
			_unblockButton.gameObject.SetActive(false);
			_blockButton.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Removes exactly the handlers added in DialogStart, so the buttons keep no references to a
	/// destroyed dialog.
	/// </summary>
	protected override void DialogDestroyed()
	{
		_reportButton.Clicked -= OnReport;
		if (_reportChatMessageButton != null)
		{
			_reportChatMessageButton.Clicked -= OnReportChatMessage;
		}
		_blockButton.Clicked -= OnBlock;
		_unblockButton.Clicked -= OnUnblock;
	}

	/// <summary>
	/// Closes this menu first, then hands the target to the new dialog's Init. This assumes the
	/// dialog prefab has a ReportConfirmDialog component.
	/// </summary>
	private void OnReport(object sender, EventArgs e)
	{
		CloseDialog(false);
		GameObject gameObject = SVUIManager.Instance.OpenDialog(_reportDialog);
		gameObject.GetComponent<ReportConfirmDialog>().Init(TargetZid, TargetName);
	}

	private void OnReportChatMessage(object sender, EventArgs e)
	{
		CloseDialog(false);
		GameObject gameObject = SVUIManager.Instance.OpenDialog(_reportChatMessageDialog);
		gameObject.GetComponent<ReportChatMessageConfirmDialog>().Init(TargetMessage, TargetName);
	}

	private void OnBlock(object sender, EventArgs e)
	{
		CloseDialog(false);
		GameObject gameObject = SVUIManager.Instance.OpenDialog(_blockDialog);
		gameObject.GetComponent<BlockConfirmDialog>().Init(TargetZid, TargetName);
	}

	private void OnUnblock(object sender, EventArgs e)
	{
		CloseDialog(false);
		GameObject gameObject = SVUIManager.Instance.OpenDialog(_unblockDialog);
		gameObject.GetComponent<UnblockConfirmDialog>().Init(TargetZid, TargetName);
	}
}
