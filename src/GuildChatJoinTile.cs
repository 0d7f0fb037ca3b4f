using System;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

/// <summary>
/// A join request in the guild chat. Leaders get accept and reject buttons (OnJoinButton, OnRejectButton);
/// other members only see who asked.
/// </summary>
public class GuildChatJoinTile : GuildChatTile
{
	public UILabel descriptionLabel;

	/// <summary>
	/// Shown only while the tile can still be answered by a leader.
	/// </summary>
	public GameObject leaderButtons;

	public event Action OnJoinButton;

	public event Action OnRejectButton;

	private bool _isLeader;

	public bool IsLeader
	{
		get { return _isLeader; }
		set
		{
			_isLeader = value;
			if (leaderButtons != null)
			{
				leaderButtons.SetActive(value);
			}
		}
	}

	public void SetPlayerId(string playerId)
	{
		SetDescription(ZLoc.T("Dialogs", "UnknownPlayer"));
		base.SetPlayerId(playerId, friend =>
		{
			if (friend != null)
			{
				SetDescription(friend.AnonymousOrCityName);
			}
		});
	}

	private void SetDescription(string name)
	{
		if (descriptionLabel != null)
		{
			descriptionLabel.text = ZLoc.T2("Dialogs", "GuildChatPanel_JoinRequest", "name", name);
		}
	}

	/// <summary>
	/// NGUI button handlers (UIButton's On Click).
	/// </summary>
	public void OnJoinClicked()
	{
		if (OnJoinButton != null)
		{
			OnJoinButton();
		}
	}

	public void OnRejectClicked()
	{
		if (OnRejectButton != null)
		{
			OnRejectButton();
		}
	}
}
