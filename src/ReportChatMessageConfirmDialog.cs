/*
 * Confirms a report on one chat message. On confirm it files the report through the message's
 * conversation, closes and shows a "report sent" notice.
 */
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

public class ReportChatMessageConfirmDialog : CityUIDialog
{
	[SerializeField]
	protected SVButtonCallDelegate _reportButton;

	[SerializeField]
	protected UILabel _label;

	public SVConversationMessage TargetMessage { get; set; }

	public string TargetName { get; set; }

	public void Init(SVConversationMessage message, string name)
	{
		TargetMessage = message;
		TargetName = name;
	}

	protected override void DialogStart()
	{
		_label.text = ZLoc.T2("Dialogs", "Profile_ReportBody", new object[]
		{
			"name", TargetName
		});
		_reportButton.Clicked += OnReport;
	}

	protected override void DialogDestroyed()
	{
		_reportButton.Clicked -= OnReport;
	}

	private void OnReport(object sender, System.EventArgs e)
	{
		// If no conversation is found for the message's ID, no report is filed, but the dialog
		// still closes and the notice is still shown.
		SVConversationInfo sVConversationInfo = SVConversationInfo.Get(TargetMessage.ConversationID);
		if (sVConversationInfo != null)
		{
			sVConversationInfo.ReportMessage(TargetMessage, "The message is offensive.");
		}
		CloseDialog(false);
		SVFlyOffTextManager.Instance.SpawnTextScreenCenter(ZLoc.T2("Dialogs", "Profile_ReportSent"), 1f, Color.white, true, true);
	}
}
