/*
 * Shows the visited player's mini profile, city, name, motto, population and follower count, read
 * from VisitState.Instance.TargetFriend and NeighborVisitManager. Setup rebuilds the mini profile,
 * fills the labels, then calls UpdateFollow and UpdateActions. A coroutine started on enable
 * re-runs UpdateActions every second, so the countdown text and tap checkmarks stay current.
 * Follow and unfollow clicks are passed to NeighborVisitManager, but the buttons only swap when
 * UpdateFollow is called again. Hide collapses the widget to zero width and returns the resulting
 * width.
 */
using System;
using System.Collections;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

public class VisitPlayerInfo : MonoBehaviour
{
	[SerializeField]
	protected UILabel _cityLabel;

	[SerializeField]
	protected UILabel _nameLabel;

	[SerializeField]
	protected UILabel _mottoLabel;

	[SerializeField]
	protected UILabel NumPopulationLabel;

	[SerializeField]
	public UILabel NumFollowersLabel;

	[SerializeField]
	protected GameObject _miniProfilePrefab;

	[SerializeField]
	protected GameObject _miniProfileAnchor;

	[SerializeField]
	protected UILabel _noActionsLabel;

	[SerializeField]
	protected GameObject _actionGroup;

	[SerializeField]
	protected GameObject[] _actionChecks;

	public SVButtonCallDelegate ProfileButton;

	public SVButtonCallDelegate FollowButton;

	public SVButtonCallDelegate UnfollowButton;

	private UIWidget _uiWidget;

	/// <summary>
	/// -1 means the widget width has not been recorded yet; Hide stores it on its first call and
	/// restores it from then on.
	/// </summary>
	private int _originalWidth = -1;

	private void Awake()
	{
		if (ProfileButton != null)
		{
			ProfileButton.Clicked += OnProfile;
		}
		if (FollowButton != null)
		{
			FollowButton.Clicked += OnFollow;
			// Both follow buttons start hidden until UpdateFollow shows exactly one of them.
			FollowButton.gameObject.SetActive(false);
		}
		if (UnfollowButton != null)
		{
			UnfollowButton.Clicked += OnUnfollow;
			UnfollowButton.gameObject.SetActive(false);
		}
	}

	private void Start()
	{
		// Unity runs OnEnable before Start, so this second call restarts the timer loop;
		// StopAllCoroutines in OnEnable keeps only one loop alive.
		OnEnable();
	}

	private void OnEnable()
	{
		StopAllCoroutines();
		StartCoroutine(CheckTimers());
	}

	private IEnumerator CheckTimers()
	{
		while (true)
		{
			// The wait comes before each update, so the first refresh after enabling comes one
			// second later.
			yield return new WaitForSeconds(1f);
			UpdateActions();
		}
	}

	public void Setup()
	{
		// Detaching each child lowers childCount at once even if destruction is deferred, which is
		// what lets this loop end.
		while (_miniProfileAnchor.transform.childCount > 0)
		{
			Transform child = _miniProfileAnchor.transform.GetChild(0);
			child.parent = null;
			NGUITools.Destroy(child.gameObject);
		}
		GameObject miniProfileObject = NGUITools.AddChild(_miniProfileAnchor, _miniProfilePrefab);
		MiniProfile miniProfile = miniProfileObject.GetComponent<MiniProfile>();
		miniProfile.SetupWithPlayer(VisitState.Instance.TargetFriend.PlayerID, false, true, true, true, null, null, null, null);
		_cityLabel.text = VisitState.Instance.TargetFriend.CityName;
		_nameLabel.text = VisitState.Instance.TargetFriend.AnonymousName;
		_mottoLabel.text = VisitState.Instance.TargetFriend.cityQuote;
		NumPopulationLabel.text = WellezoConvert.ToStringInvariant(VisitState.Instance.TargetFriend.Population);
		UpdateFollow();
		UpdateActions();
	}

	public void UpdateFollow()
	{
		bool isFollowing = NeighborVisitManager.Instance.IsFollowing(VisitState.Instance.TargetPlayerID);
		int friendNumFollowers = NeighborVisitManager.Instance.GetFriendNumFollowers(VisitState.Instance.TargetFriend);
		NumFollowersLabel.text = WellezoConvert.ToStringInvariant(friendNumFollowers);
		FollowButton.gameObject.SetActive(!isFollowing);
		UnfollowButton.gameObject.SetActive(isFollowing);
	}

	private void UpdateActions()
	{
		// The message is hidden while taps are allowed and no bonus was given; otherwise a key is
		// chosen in priority order: blocked, already acted on this player, actions still
		// remaining, or none left.
		if (VisitState.Instance.VisitTapsAllowed && !VisitState.Instance.VisitBonusGiven)
		{
			_noActionsLabel.gameObject.SetActive(false);
		}
		else
		{
			string key;
			if (SocialManager.Instance.IsBlockedDuringVisit())
			{
				key = "VisitHUD-Blocked";
			}
			else if (NeighborVisitManager.Instance.HasVisitActionOccurred(VisitState.Instance.TargetPlayerID))
			{
				key = "VisitHUD-ActionsDone";
			}
			else if (NeighborVisitManager.Instance.GetNumVisitActionsRemaining() > 0)
			{
				key = "VisitHUD-NoActions";
			}
			else
			{
				key = "VisitHUD-NoTours";
			}
			// For example, an action time of 1000 and a current time of 880 give 120 seconds; the
			// value turns negative once that time has passed.
			long secondsToActionTime = NeighborVisitManager.Instance.GetVisitActionTime() - SVTime.CurrentUnix();
			string timeText = SVTime.SecondsAsFormattedString((int)secondsToActionTime, 2);
			_noActionsLabel.gameObject.SetActive(true);
			_noActionsLabel.text = ZLoc.T2("Dialogs", key, "time", timeText);
		}
		// Each entry in _actionChecks stands for one tap; with 3 checks and 1 tap remaining,
		// usedTaps is 2, so checks 0 and 1 show and check 2 is hidden.
		int usedTaps = _actionChecks.Length - NeighborVisitManager.Instance.GetNumVisitTapsRemaining(VisitState.Instance.TargetPlayerID);
		for (int i = 0; i < _actionChecks.Length; i++)
		{
			GameObject actionCheck = _actionChecks[i];
			if (actionCheck != null)
			{
				actionCheck.SetActive(i < usedTaps);
			}
		}
		UIGrid grid = _actionGroup.GetComponentInChildren<UIGrid>();
		if (grid != null)
		{
			grid.enabled = true;
		}
	}

	private void OnUnfollow(object sender, EventArgs e)
	{
		NeighborVisitManager.Instance.UnfollowFriend(VisitState.Instance.TargetPlayerID, true);
	}

	private void OnFollow(object sender, EventArgs e)
	{
		NeighborVisitManager.Instance.FollowFriend(VisitState.Instance.TargetPlayerID, true);
	}

	private void OnProfile(object sender, EventArgs e)
	{
	}

	/// <summary>
	/// Hiding sets width 0 and deactivates the object; showing restores the width recorded on the
	/// first call, so the return value is 0 or that width.
	/// </summary>
	public float Hide(bool hide)
	{
		if (_uiWidget == null)
		{
			_uiWidget = GetComponent<UIWidget>();
		}
		if (_originalWidth == -1)
		{
			_originalWidth = _uiWidget.width;
		}
		if (hide)
		{
			_uiWidget.width = 0;
			base.gameObject.SetActive(false);
		}
		else
		{
			_uiWidget.width = _originalWidth;
			base.gameObject.SetActive(true);
		}
		return _uiWidget.width;
	}
}
