/*
 * Confirms blocking a player. Init stores the target's zid and name, and DialogStart fills the
 * body text with that name and hooks the button. The click blocks the zid through SocialManager,
 * notifies the static listeners, closes the dialog, tracks the click and shows a fly-off notice.
 */
using System;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

/// <summary>
/// Asks whether to block a player; confirming blocks them (their chat lines, requests and visits are hidden)
/// and tells OnPlayerBlocked listeners.
/// </summary>
public class BlockConfirmDialog : CityUIDialog
{
	public delegate void BlockHandler(string zid);

	[SerializeField]
	protected SVButtonCallDelegate _blockButton;

	[SerializeField]
	protected UILabel _label;

	public string TargetZid { get; set; }

	public string TargetName { get; set; }

	/// <summary>
	/// Static, so subscribers hear blocks from every instance of this dialog.
	/// </summary>
	public static event BlockHandler OnPlayerBlocked;

	public void Init(string zid, string name)
	{
		TargetZid = zid;
		TargetName = name;
	}

	/// <summary>
	/// Init must run before this, or TargetName is null when the label text is built.
	/// </summary>
	protected override void DialogStart()
	{
		_label.text = ZLoc.T2("Dialogs", "Profile_BlockBody", new object[]
		{
			"name", TargetName
		});
		_blockButton.Clicked += OnBlock;
	}

	protected override void DialogDestroyed()
	{
		_blockButton.Clicked -= OnBlock;
	}

	private void OnBlock(object sender, EventArgs e)
	{
		SocialManager.Instance.BlockId(TargetZid);
		if (OnPlayerBlocked != null)
		{
			OnPlayerBlocked(TargetZid);
		}
		CloseDialog(false);
		StatManager.Instance.TrackCount("dialog", "click", "player_profile", "block", null, null, 1, TargetZid);
		SVFlyOffTextManager.Instance.SpawnTextScreenCenter(ZLoc.T2("Dialogs", "Profile_PlayerBlocked"), 1f, Color.white, true, true);
	}
}
