using System;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

/// <summary>
/// A small player card (picture, name, city, level, "new" and "visit" badges) used in the neighbour bar, chat,
/// guild and franchise lists. Set up for a player, a tap opens that player's profile. It can also show an
/// NPC icon, a "+N more" or a total instead of a player.
/// </summary>
public class MiniProfile : MonoBehaviour
{
	public UISprite PictureSprite;
	public UILabel NameLabel;
	public UILabel CityNameLabel;
	public UILabel LevelLabel;
	public UILabel MoreLabel;
	public GameObject NewBadge;
	public UILabel NewBadgeLabel;
	public GameObject VisitBadge;
	public UIViewController Views;

	/// <summary>
	/// Called when a profile opened from this card closes.
	/// </summary>
	public Action OnMiniProfileDialogClosedDelegate;

	private string _playerId;
	private bool _openProfileOnTap;
	private Transform _followTarget;
	private string _statsPhylum;
	private string _statsClass;

	public string PlayerId
	{
		get { return _playerId; }
	}

	/// <summary>
	/// Shows playerId (the local player, or another player whose profile is loaded on demand). A null
	/// playerId shows an empty card. scrollView lets a drag on the card scroll it; followTarget is where an
	/// opened profile places itself; statsPhylum/statsClass name the tap for tracking.
	/// </summary>
	public void SetupWithPlayer(string playerId, bool showName = true, bool showCityName = true, bool showLevel = true, bool openProfileOnTap = true,
		UIScrollView scrollView = null, Transform followTarget = null, string statsPhylum = null, string statsClass = null)
	{
		_playerId = playerId;
		_openProfileOnTap = openProfileOnTap && !string.IsNullOrEmpty(playerId);
		_followTarget = followTarget;
		_statsPhylum = statsPhylum;
		_statsClass = statsClass;
		SetScrollView(scrollView);
		SetActive(NameLabel, showName);
		SetActive(CityNameLabel, showCityName);
		SetActive(LevelLabel, showLevel);
		SetActive(MoreLabel, false);
		if (string.IsNullOrEmpty(playerId))
		{
			ShowPlayer(null);
			return;
		}
		if (playerId == SVGameManager.PlayerIDString || SocialManager.Instance.GetFriendByPID(playerId) != null)
		{
			ShowPlayer(playerId);
			return;
		}
		ShowPlayer(null);
		SocialManager.Instance.GetGameDataForFriends(new System.Collections.Generic.List<string> { playerId }, () =>
		{
			if (this != null && _playerId == playerId)
			{
				ShowPlayer(playerId);
			}
		});
	}

	private void ShowPlayer(string playerId)
	{
		string name = string.Empty;
		string city = string.Empty;
		int level = 0;
		if (playerId != null && playerId == SVGameManager.PlayerIDString)
		{
			name = SocialManager.Instance.AnonymousPlayerName;
			city = PlayerManager.Instance != null ? PlayerManager.Instance.CityName : string.Empty;
			level = SVLevelManager.Instance != null ? SVLevelManager.Instance.Level : 0;
		}
		else if (playerId != null)
		{
			Friend friend = SocialManager.Instance.GetFriendByPID(playerId);
			if (friend != null)
			{
				name = friend.AnonymousOrCityName;
				city = friend.CityName;
				level = friend.Level;
			}
		}
		SetText(NameLabel, name);
		SetText(CityNameLabel, city);
		SetText(LevelLabel, level > 0 ? WellezoConvert.ToStringInvariant(level) : string.Empty);
	}

	/// <summary>
	/// An NPC face instead of a player.
	/// </summary>
	public void SetupWithIcon(string spriteName)
	{
		_playerId = null;
		_openProfileOnTap = false;
		if (PictureSprite != null)
		{
			PictureSprite.SetSpriteWithoutResizing(spriteName);
		}
		SetText(NameLabel, string.Empty);
		SetText(CityNameLabel, string.Empty);
		SetText(LevelLabel, string.Empty);
		SetActive(MoreLabel, false);
	}

	/// <summary>
	/// "+count": more players than the list shows.
	/// </summary>
	public void SetupWithMore(int count)
	{
		_playerId = null;
		_openProfileOnTap = false;
		SetActive(MoreLabel, true);
		SetText(MoreLabel, "+" + WellezoConvert.ToStringInvariant(count));
		SetText(NameLabel, string.Empty);
		SetText(CityNameLabel, string.Empty);
		SetText(LevelLabel, string.Empty);
	}

	/// <summary>
	/// The number of players in the list (shown on the placeholder card).
	/// </summary>
	public void SetupWithTotal(int total, UIScrollView scrollView = null)
	{
		SetScrollView(scrollView);
		SetActive(MoreLabel, true);
		SetText(MoreLabel, WellezoConvert.ToStringInvariant(total));
	}

	public void SetNewBadgeVisible(bool visible)
	{
		if (NewBadge != null)
		{
			NewBadge.SetActive(visible);
		}
	}

	/// <summary>
	/// The "new" badge says new friend (isFriend) or new follower.
	/// </summary>
	public void UpdateNewBadgeText(bool isFriend)
	{
		SetText(NewBadgeLabel, ZLoc.T("Dialogs", isFriend ? "NeighborBar_NewFriend" : "NeighborBar_NewFollower"));
	}

	public void SetVisitBadgeVisible(bool visible)
	{
		if (VisitBadge != null)
		{
			VisitBadge.SetActive(visible);
		}
	}

	/// <summary>
	/// NGUI tap: opens the profile of the shown player.
	/// </summary>
	private void OnClick()
	{
		if (!_openProfileOnTap)
		{
			return;
		}
		if (!string.IsNullOrEmpty(_statsPhylum))
		{
			StatManager.Instance.TrackCount("dialog", "click", _statsPhylum, _statsClass, null, null, 1, _playerId);
		}
		ProfileDialog profile = SVUIManager.Instance.OpenDialogByProtoIdAndGetComponent<ProfileDialog>("ProfileDialog");
		if (profile == null)
		{
			return;
		}
		Friend friend = SocialManager.Instance.GetFriendByPID(_playerId);
		if (_playerId == SVGameManager.PlayerIDString || friend == null)
		{
			profile.Init(PlayerManager.Instance.CityName, SVGameManager.PlayerIDString, _followTarget);
		}
		else
		{
			profile.Init(friend.CityName, friend.PlayerID, _followTarget);
		}
		profile.OnActionTooltipClosed = OnMiniProfileDialogClosedDelegate;
	}

	private void SetScrollView(UIScrollView scrollView)
	{
		if (scrollView == null)
		{
			return;
		}
		UIDragScrollView drag = GetComponent<UIDragScrollView>() ?? gameObject.AddComponent<UIDragScrollView>();
		drag.scrollView = scrollView;
	}

	private static void SetText(UILabel label, string text)
	{
		if (label != null)
		{
			label.text = text;
		}
	}

	private static void SetActive(Component component, bool active)
	{
		if (component != null)
		{
			component.gameObject.SetActive(active);
		}
	}
}
