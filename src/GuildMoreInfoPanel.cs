/*
 * Shows one guild's details and members and decides which actions to offer. Populate sets guild
 * and calls Refresh, which fills the labels, compares the shown guild with
 * GuildManager.CurrentGuild to show join, leave or edit, and rebuilds the member cards. Join is
 * not handled here: JoinClicked gets the guild and a callback that refreshes the panel once the
 * handler answers. Leave calls the guild's Leave and raises LeftGuild on success; edit and back
 * only raise their events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Dravalin.GuildsV2;

/// <summary>
/// One guild in full: name, description, banner, whether it is open, its minimum level and a
/// card per member. A player without a guild can ask to join (JoinClicked, which the manager
/// answers); a member can leave (LeftGuild once the service agrees); the leader can edit
/// (EditButtonClicked). Serves both as the "more info" page of another guild and as the
/// player's own guild page.
/// </summary>
public class GuildMoreInfoPanel : GuildBasePanel
{
	public event Action BackClicked;
	public event Action<GuildInfo, GuildResultCallback> JoinClicked;
	public event Action EditButtonClicked;
	public event Action LeftGuild;

	[SerializeField] protected UILabel _nameLabel;
	[SerializeField] protected UILabel _descriptionLabel;
	[SerializeField] protected UILabel _memberCountLabel;
	[SerializeField] protected UILabel _minLevelLabel;
	[SerializeField] protected UILabel _openLabel;
	[SerializeField] protected UISprite _bannerSprite;
	[SerializeField] protected GuildMemberCard _memberCardPrefab;
	[SerializeField] protected UIGrid _memberGrid;
	[SerializeField] protected UIScrollView _memberScrollView;
	[SerializeField] protected SVButtonCallDelegate _backButton;
	[SerializeField] protected SVButtonCallDelegate _joinButton;
	[SerializeField] protected SVButtonCallDelegate _editButton;
	[SerializeField] protected SVButtonCallDelegate _leaveButton;

	/// <summary>
	/// Cards made by the last ShowMembers, destroyed and rebuilt on every Refresh.
	/// </summary>
	private readonly List<GuildMemberCard> _cards = new List<GuildMemberCard>();
	private bool _busy;

	/// <summary>The guild shown.</summary>
	public GuildInfo guild { get; set; }

	private void Awake()
	{
		HookButtons(true);
	}

	private void OnDestroy()
	{
		HookButtons(false);
	}

	private void HookButtons(bool hook)
	{
		SVButtonCallDelegate.Hook(_backButton, OnBackClicked, hook);
		SVButtonCallDelegate.Hook(_joinButton, OnJoinClicked, hook);
		SVButtonCallDelegate.Hook(_editButton, OnEditClicked, hook);
		SVButtonCallDelegate.Hook(_leaveButton, OnLeaveClicked, hook);
	}

	public void Populate(GuildInfo guildInfo)
	{
		guild = guildInfo;
		Refresh();
	}

	public override void Refresh()
	{
		GuildInfo shown = guild;
		bool hasGuild = shown != null;
		if (_nameLabel != null)
		{
			_nameLabel.text = hasGuild ? shown.Name : string.Empty;
		}
		if (_descriptionLabel != null)
		{
			_descriptionLabel.text = hasGuild ? (shown.Description ?? string.Empty) : string.Empty;
		}
		if (_memberCountLabel != null)
		{
			_memberCountLabel.text = hasGuild && shown.Members != null ? shown.Members.Count.ToString() : "0";
		}
		if (_minLevelLabel != null)
		{
			_minLevelLabel.text = hasGuild ? shown.MinLevel.ToString() : string.Empty;
		}
		if (_openLabel != null)
		{
			_openLabel.text = hasGuild ? LocHelper.TDialog(shown.Open ? "Guild_Open" : "Guild_Closed") : string.Empty;
		}
		if (_bannerSprite != null && hasGuild && !string.IsNullOrEmpty(shown.BannerIcon))
		{
			UIHelper.SetIcon(_bannerSprite, shown.BannerIcon);
		}

		GuildInfo playerGuild = GuildManager.CurrentGuild;
		// Membership is decided by matching guild id, not by reference.
		bool isMember = hasGuild && playerGuild != null && playerGuild.Id == shown.Id;
		bool isLeader = isMember && playerGuild.LocalPlayerIsLeader;
		// A guild the player has already asked to join hides the join button while its id is in
		// RequestedGuildIds.
		bool requested = hasGuild && GuildManager.RequestedGuildIds.Contains(shown.Id);
		// E.g. a player at level 4 viewing a guild with minimum level 5 gets no join button.
		bool levelTooLow = hasGuild && SVLevelManager.Instance.Level < shown.MinLevel;
		if (_joinButton != null)
		{
			// Join is offered only to a player without a guild who has not asked already and meets
			// the level.
			_joinButton.gameObject.SetActive(hasGuild && playerGuild == null && !requested && !levelTooLow);
		}
		if (_leaveButton != null)
		{
			_leaveButton.gameObject.SetActive(isMember);
		}
		if (_editButton != null)
		{
			_editButton.gameObject.SetActive(isLeader);
		}

		ShowMembers(hasGuild ? shown : null);
	}

	private void ShowMembers(GuildInfo shown)
	{
		// Old cards are destroyed first so repeated refreshes do not stack duplicates.
		foreach (GuildMemberCard card in _cards)
		{
			if (card != null)
			{
				NGUITools.Destroy(card.gameObject);
			}
		}
		_cards.Clear();
		if (shown == null || shown.Members == null || _memberCardPrefab == null)
		{
			return;
		}
		// Falls back to the panel's own object when no grid is set.
		GameObject parent = _memberGrid != null ? _memberGrid.gameObject : gameObject;
		foreach (GuildMemberInfo member in shown.Members)
		{
			GameObject cardObject = NGUITools.AddChild(parent, _memberCardPrefab.gameObject);
			GuildMemberCard card = cardObject.GetComponent<GuildMemberCard>();
			card.Setup(shown, member);
			_cards.Add(card);
		}
		if (_memberGrid != null)
		{
			// Layout and scroll position are reset after the cards are added, so the new cards are
			// arranged and the list returns to its start.
			_memberGrid.Reposition();
		}
		if (_memberScrollView != null)
		{
			_memberScrollView.ResetPosition();
		}
	}

	private void OnBackClicked(object sender, EventArgs e)
	{
		if (BackClicked != null)
		{
			BackClicked();
		}
	}

	private void OnJoinClicked(object sender, EventArgs e)
	{
		if (guild == null || JoinClicked == null)
		{
			return;
		}
		JoinClicked(guild, delegate(CallbackArgs result)
		{
			// The panel may be gone when the handler answers; Refresh runs only while it exists.
			if (this != null)
			{
				Refresh();
			}
		});
	}

	private void OnEditClicked(object sender, EventArgs e)
	{
		if (EditButtonClicked != null)
		{
			EditButtonClicked();
		}
	}

	private void OnLeaveClicked(object sender, EventArgs e)
	{
		GuildInfo shown = guild;
		if (_busy || shown == null)
		{
			return;
		}
		_busy = true;
		// The busy flag blocks a second leave request until this callback runs.
		shown.Leave(delegate(CallbackArgs result)
		{
			_busy = false;
			if (this == null || IsFatal(result))
			{
				return;
			}
			if (result.Result != Result.Success)
			{
				GuildManager.ShowErrorResultDialog(result.ResponseCodeAsEnum);
				return;
			}
			if (LeftGuild != null)
			{
				LeftGuild();
			}
		});
	}
}
