using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the guild screens' player cards: holds the guild and member shown and the values a card displays
/// (from the member record and the player's profile); Refresh draws them.
/// </summary>
public abstract class GuildCommonPlayerCard : MonoBehaviour
{
	protected GuildInfo _guild;

	protected GuildMemberInfo _member;

	public string PlayerId
	{
		get { return _member != null ? _member.Id : null; }
	}

	protected bool IsLeader
	{
		get { return _member != null && _member.IsLeader; }
	}

	protected int Rank
	{
		get { return _member != null ? _member.Rank : 0; }
	}

	protected int Trophies
	{
		get { return _member != null ? _member.Trophies : 0; }
	}

	protected int Donated7Days
	{
		get { return _member != null ? _member.Donated7Days : 0; }
	}

	protected int Received7Days
	{
		get { return _member != null ? _member.Received7Days : 0; }
	}

	protected int Level
	{
		get
		{
			if (PlayerId == SVGameManager.PlayerIDString)
			{
				return SVLevelManager.Instance.Level;
			}
			Friend friend = SocialManager.Instance.GetFriendByPID(PlayerId);
			return friend != null ? friend.Level : 0;
		}
	}

	protected int Population
	{
		get
		{
			if (PlayerId == SVGameManager.PlayerIDString)
			{
				return InventoryHelper.Population;
			}
			Friend friend = SocialManager.Instance.GetFriendByPID(PlayerId);
			return friend != null ? friend.Population : 0;
		}
	}

	/// <summary>
	/// Shows member of guild; draws at once and again when the player's profile has loaded.
	/// </summary>
	public void Setup(GuildInfo guild, GuildMemberInfo member)
	{
		_guild = guild;
		_member = member;
		GuildManagerDialog.OnGuildMembersRefreshed += OnMembersRefreshed;
		Refresh();
		SocialManager.Instance.GetMissingFriends(new List<string> { member.Id }, ids =>
		{
			if (this != null)
			{
				Refresh();
			}
		});
	}

	private void OnMembersRefreshed()
	{
		if (this != null && _guild != null && _member != null)
		{
			GuildMemberInfo current = _guild.GetMember(_member.Id);
			if (current != null)
			{
				_member = current;
				Refresh();
			}
		}
	}

	protected virtual void OnDestroy()
	{
		GuildManagerDialog.OnGuildMembersRefreshed -= OnMembersRefreshed;
	}

	protected abstract void Refresh();
}
