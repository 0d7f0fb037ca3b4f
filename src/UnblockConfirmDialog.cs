/*
 * Confirms unblocking a player. On confirm it unblocks the ID, raises a static event, closes,
 * records a stat and shows a notice.
 */
using System;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

public class UnblockConfirmDialog : CityUIDialog
{
	public delegate void UnblockHandler(string zid);

	[SerializeField]
	protected SVButtonCallDelegate _unblockButton;

	[SerializeField]
	protected UILabel _label;

	public string TargetZid { get; set; }

	public string TargetName { get; set; }

	public static event UnblockHandler OnPlayerUnblocked;

	public void Init(string zid, string name)
	{
		TargetZid = zid;
		TargetName = name;
	}

	protected override void DialogStart()
	{
		_label.text = ZLoc.T2("Dialogs", "Profile_UnblockBody", new object[]
		{
			"name", TargetName
		});
		_unblockButton.Clicked += OnUnblock;
	}

	protected override void DialogDestroyed()
	{
		_unblockButton.Clicked -= OnUnblock;
	}

	/// <summary>
	/// The player is unblocked before listeners are told, so handlers see the new block state. The
	/// dialog closes afterward.
	/// </summary>
	private void OnUnblock(object sender, EventArgs e)
	{
		SocialManager.Instance.UnblockId(TargetZid);
		if (UnblockConfirmDialog.OnPlayerUnblocked != null)
		{
			UnblockConfirmDialog.OnPlayerUnblocked(TargetZid);
		}
		CloseDialog(false);
		StatManager.Instance.TrackCount("dialog", "click", "player_profile", "unblock", null, null, 1, TargetZid);
		SVFlyOffTextManager.Instance.SpawnTextScreenCenter(ZLoc.T2("Dialogs", "Profile_PlayerUnblocked"), 1f, Color.white, true, true);
	}
}
