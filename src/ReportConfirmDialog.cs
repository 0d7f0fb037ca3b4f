/*
 * Confirms a report on a player's profile. On confirm it files a report, raises a static event
 * with the player ID, closes, records a stat and shows a notice.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

public class ReportConfirmDialog : CityUIDialog
{
	public delegate void ReportHandler(string zid);

	[SerializeField]
	protected SVButtonCallDelegate _reportButton;

	[SerializeField]
	protected UILabel _label;

	public string TargetZid { get; set; }

	public string TargetName { get; set; }

	/// <summary>
	/// Static event, so subscribers outlive any one dialog and must remove their own handlers.
	/// </summary>
	public static event ReportHandler OnPlayerReported;

	public void Init(string zid, string name)
	{
		TargetZid = zid;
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

	private void OnReport(object sender, EventArgs e)
	{
		// Extra report data is attached only when the target is found as a friend. Otherwise the
		// report goes out with a null data dictionary.
		Friend friendByPID = SocialManager.Instance.GetFriendByPID(TargetZid);
		Dictionary<string, object> dictionary = null;
		if (friendByPID != null)
		{
			dictionary = friendByPID.GetJsonReportData();
		}
		GuildContextMenus.MakeCSReport(TargetZid, "profile", "Profile inappropriate", null, dictionary);
		// The report is filed before listeners are told. The null check skips the call when no one
		// has subscribed.
		if (ReportConfirmDialog.OnPlayerReported != null)
		{
			ReportConfirmDialog.OnPlayerReported(TargetZid);
		}
		CloseDialog(false);
		StatManager.Instance.TrackCount("dialog", "click", "player_profile", "report", null, null, 1, TargetZid);
		SVFlyOffTextManager.Instance.SpawnTextScreenCenter(ZLoc.T2("Dialogs", "Profile_ReportSent"), 1f, Color.white, true, true);
	}
}
