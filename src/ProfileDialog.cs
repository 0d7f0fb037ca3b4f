/*
 * Shows a profile dialog for either the local player or another player, depending on whether a
 * friend record is found for the given id. Init fills the name and city labels, a grid of stat
 * rows, a mini profile and up to three franchise cards, then starts a server request whose
 * callback fills the guild section. That callback stores the guild in _guildResult, which the
 * view, promote and eject handlers need before they do anything. DialogStart subscribes the button
 * handlers and static events, and DialogDestroyed removes the same set. Tooltip-closed callbacks
 * are each invoked at most once, then cleared.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Wellezo.Dravalin.GuildsV2;
using Wellezo.Dravalin.ZLocalization;

public class ProfileDialog : CityUIDialog
{
	[SerializeField] protected SVButtonCallDelegate _visitButton;		// Button that initiates a trip to be a visitor on our friend's City.
	[SerializeField] protected UILabel _cityNameLabel;					// Label of our friend's city.
	[SerializeField] protected SVButtonCallDelegate _clickBlocker;		// Button to block all other input when expanded.
	[SerializeField] protected Vector3 _uiFollowOffset = new Vector3(0f, 50f, 0f);
	/// <summary>
	/// Disabled when Init receives a uiTransform, so that Update's own vertical tracking of that
	/// transform is the only positioning applied.
	/// </summary>
	[SerializeField] protected SVUIFollowTarget _uiFollowTarget;		// Module designed to dynamically follow NGUI targets (for backwards compatibility)

	// profile tab
	[SerializeField] protected UILabel _playerName;
	[SerializeField] protected UILabel _cityQuote;
	[SerializeField] protected UILabel _language;
	[SerializeField] protected UILabel _population;
	[SerializeField] protected UILabel _franchiseStatus;
	[SerializeField] protected UILabel _followerCount;
	[SerializeField] protected UILabel _guildName;
	/// <summary>
	/// Stat row that Init creates empty and hidden; the guild callback fills it with the join date
	/// and shows it only when the viewed player is found as a member.
	/// </summary>
	private ProfileStat _guildJoined;
	[SerializeField] protected UILabel _guildRank;
	[SerializeField] protected UILabel _guildTrophies;
	[SerializeField] protected UISprite _guildBannerSprite;
	
	// stats tab
	[SerializeField] protected GameObject _statGrid;
	[SerializeField] protected GameObject _statPrefab;

	// franchise tab
	[SerializeField] protected UISprite _franchiseBadge;
	
	// edit tab
	[SerializeField] protected UITab _editTab;
	[SerializeField] protected SVButtonCallDelegate _editButton;

	//report tab for managing guild members
	[SerializeField] protected SVButtonCallDelegate _viewGuildButton;

	/// <summary>
	/// Opened for a report when TargetMessage is null; _reportDialogChat is used when a chat
	/// message is attached.
	/// </summary>
	[SerializeField] protected SVDialog _reportDialog;
	[SerializeField] protected SVDialog _reportDialogChat;
	[SerializeField] protected SVButtonCallDelegate _reportBlockButton;

	/// <summary>
	/// Shown only when the viewed player is new, their visit taps are allowed and the visit button
	/// is active.
	/// </summary>
	[SerializeField] protected GameObject _NewCityTooltip;

	/// <summary>
	/// Non-null once a report dialog has been opened from here; later report clicks return early
	/// while it is set.
	/// </summary>
	private ReportBlockDialog reportDialog;
	[SerializeField] protected MiniProfile _miniProfile;
	[SerializeField] protected GameObject _miniProfileContainer;

	/// <summary>
	/// Parent for franchise card holders; LoadFranchises empties it before adding cards.
	/// </summary>
	public UIGrid itemGrid;
	[SerializeField] protected GameObject _cardHolderPrefab;
	[SerializeField] protected Material _maskMaterial;

	public MiniProfile MiniProfilePrefab
	{
		get { return _miniProfile; }
	}

	public Friend Friend
	{
		get { return _friend; }
	}

	public Material MaskMaterial
	{
		get { return _maskMaterial; }
	}

	[SerializeField] protected GameObject _franchiseContainer;
	[SerializeField] protected GameObject _noFranchisesContainer;

	// friend controls
	[SerializeField] protected SVButtonCallDelegate _followButton;
	[SerializeField] protected SVButtonCallDelegate _unfollowButton;
	[SerializeField] protected GameObject _guildContainer;
	[SerializeField] protected SVButtonCallDelegate _guildPromoteButton;
	[SerializeField] protected UILabel _guildPromoteButtonLabel;
	[SerializeField] protected SVButtonCallDelegate _guildEjectButton;
	[SerializeField] protected GameObject _noGuildContainer;

	public string PlayerId
	{
		get;
		private set;
	}

	/// <summary>
	/// Null means the dialog shows the local player; most methods branch on this to pick data
	/// sources and visible controls.
	/// </summary>
	private Friend _friend;
	/// <summary>
	/// Anchor whose height Update follows; stays null unless Init is given a transform.
	/// </summary>
	private Transform _uiTransform;
	/// <summary>
	/// Guild of the viewed player, set only by a successful guild server callback.
	/// </summary>
	private GuildInfo _guildResult;

	/// <summary>
	/// Invoked and cleared by CloseTooltip, so subscribers hear about a close once.
	/// </summary>
	public Action OnActionTooltipClosed;
	/// <summary>
	/// Receives true when the dialog closes through CloseTooltip and false when an action (visit,
	/// eject, view guild) closes it; cleared after each call.
	/// </summary>
	public Action<bool> OnActionTooltipClosedNaturally;
	
	/// <summary>
	/// Static switch that replaces franchise and guild loading with fixed sample content.
	/// </summary>
	public static bool enableDebug;

	/// <summary>
	/// Message attached when the dialog is opened from a conversation; its presence selects the
	/// chat variant of the report dialog.
	/// </summary>
	public SVConversationMessage TargetMessage 
	{ 
		get; 
		set;
	}

	/// <summary>
	/// The follow and unfollow buttons share one handler, which decides from the current following
	/// state whether to follow or unfollow.
	/// </summary>
	protected override void DialogStart()
	{
		HUDTweenManager.RaiseTween(HUDTweenType.DisperseAll);

		FranchiseDataManager.PlayerFranchisesUpdated += OnPlayerFranchisesUpdated;

		_visitButton.Clicked += OnVisitButtonClicked;
		_editButton.Clicked += OnEditButtonClicked;
		_viewGuildButton.Clicked += OnViewGuildButtonClicked;
		_reportBlockButton.Clicked += OnReportBlockButtonClicked;
		_followButton.Clicked += OnFollowButtonClicked;
		_unfollowButton.Clicked += OnFollowButtonClicked;
		_guildPromoteButton.Clicked += OnPromoteButtonClicked;
		_guildEjectButton.Clicked += OnEjectClicked;

		SVDialog.DialogClosing += HandleDialogClosing;
	}

	/// <summary>
	/// CloseTooltip runs first so pending tooltip callbacks still fire before the handlers are
	/// detached.
	/// </summary>
	protected override void DialogDestroyed()
	{
		FranchiseDataManager.PlayerFranchisesUpdated -= OnPlayerFranchisesUpdated;

		//Closes all currently open Named-Child Dialogs and their children
		CloseTooltip();

		_visitButton.Clicked -= OnVisitButtonClicked;
		_editButton.Clicked -= OnEditButtonClicked;
		_viewGuildButton.Clicked -= OnViewGuildButtonClicked;
		_reportBlockButton.Clicked -= OnReportBlockButtonClicked;
		_followButton.Clicked -= OnFollowButtonClicked;
		_unfollowButton.Clicked -= OnFollowButtonClicked;
		_guildPromoteButton.Clicked -= OnPromoteButtonClicked;
		_guildEjectButton.Clicked -= OnEjectClicked;

		SVDialog.DialogClosing -= HandleDialogClosing;
	}

	/// <summary>
	/// Keeps the dialog's x and z and sets y to the anchor's y plus 0.22 world units; for example
	/// an anchor at y 1.0 puts the dialog at y 1.22.
	/// </summary>
	private void Update()
	{
		if (_uiTransform != null)
		{
			Vector3 newPos = _uiTransform.position;
			newPos.y += 0.22f;
			Vector3 thisPos = transform.position;
			transform.position = new Vector3(thisPos.x, newPos.y, thisPos.z);
		}
	}

	/// <summary>
	/// Passing the local player id means Init skips the friend lookup, so _friend stays as it was
	/// and the local player's data is shown on a fresh dialog.
	/// </summary>
	public void InitForPlayer(bool edit = false)
	{
		Init(PlayerManager.Instance.CityName, SVGameManager.PlayerIDString, null, edit);
	}

	public void InitForFriend(Friend friend)
	{
		Init(friend.CityName, friend.PlayerID);
	}

	/// <summary>
	/// TargetMessage is read only when the report button is clicked, so setting it after Init is
	/// enough.
	/// </summary>
	public void InitForFriend(Friend friend, SVConversationMessage message)
	{
		Init(friend.CityName, friend.PlayerID);
		TargetMessage = message;
	}

	public static string FormatDate(long timestamp)
	{
		DateTime dateTime = SVTime.UnixTimeStampToDateTime(timestamp, false);
		string dateTimeString = Wellezo.Dravalin.ZLocalization.LocaleFormatter.formatDate(dateTime, "date");
		return dateTimeString;
	}

	/// <summary>
	/// Order matters: PlayerId and _friend must be set before UpdateProfile and the isPlayer test,
	/// because both read _friend to choose data sources.
	/// </summary>
	public void Init(string cityName, string playerId, Transform uiTransform = null, bool edit = false)
	{
		PlayerId = playerId;
		_cityNameLabel.text = cityName;

		if (uiTransform != null)
		{
			_uiTransform = uiTransform;
			if (_uiFollowTarget != null)
			{
				_uiFollowTarget.enabled = false;
			}
		}

		// If no friend matches the id, _friend stays null and the dialog falls back to the local
		// player's stats and controls.
		if (playerId != SVGameManager.PlayerIDString)
		{
			_friend = SocialManager.Instance.GetFriendByPID(playerId);

			// Refreshes a pending festival request for this player, if one exists.
			GuildRequestsManager.Request request = GuildRequestsManager.GetRequest(PlayerId, GuildRequestsManager.RequestCategory.Festival);
			if (request != null)
			{
				request.Refresh();
			}
		}
		// Called directly so the position is right before the first frame renders.
		Update();

		UpdateProfile();

		bool isPlayer = _friend == null;
		_editButton.gameObject.SetActive(isPlayer);
		// Visiting is offered only for another player and not while already visiting that same
		// player.
		_visitButton.gameObject.SetActive((!isPlayer) && (!(SVVisitModeManager.VisitMode && (playerId == VisitState.Instance.TargetPlayerID))));

		//clear old stats
		while(_statGrid.transform.childCount > 0)
		{
			// Detaching before destroying drops childCount at once, since Unity's destroy takes
			// effect later; without it this loop would not end.
			Transform childToRemove = _statGrid.transform.GetChild(0);
			childToRemove.parent = null;
			NGUITools.Destroy(childToRemove.gameObject);
		}


		// The order of these calls fixes each row's name and its alternating divider line in
		// AddStat.
		if(isPlayer)
		{
			AddStat("Profile_StatStarted", FormatDate(SocialManager.Instance.FirstPlayedTimestamp));
			AddStat("Profile_StatNumHouses", ProfileStats.Instance.NumHousesPlaced);
			AddStat("Profile_StatNumBusinesses", ProfileStats.Instance.NumBusinessesPlaced);
			AddStat("Profile_StatNumExpansions", ProfileStats.Instance.NumExpansionsCompleted);
			AddStat("Profile_StatCoins", ProfileStats.Instance.MostCoinsProducedInADay);
			AddStat("Profile_StatVisits", NeighborVisitManager.Instance.GetMaxTrainVisitors());
			AddStat("Profile_StatTotalVisits", NeighborVisitManager.Instance.GetTotalVisitors());
			AddStat("Profile_StatFranchises" , ProfileStats.Instance.MostFranchisesFunded);
		}
		else
		{
			AddStat("Profile_StatStarted", FormatDate(_friend.FirstPlayedTimestamp));
			AddStat("Profile_StatNumHouses", _friend.NumHousesPlaced);
			AddStat("Profile_StatNumBusinesses", _friend.NumBusinessesPlaced);
			AddStat("Profile_StatNumExpansions", _friend.NumExpansionsCompleted);
			AddStat("Profile_StatCoins", _friend.MaxCoinsProduced);
			AddStat("Profile_StatVisits", _friend.MaxVisits);
            AddStat("Profile_StatTotalVisits", _friend.NumVisits);
			AddStat("Profile_StatFranchises" , _friend.MaxFranchisesFunded);
		}

		// Added after the other stats so it appears last once the guild callback reveals it.
		_guildJoined = AddStat("Profile_StatJoined" , string.Empty);
		_guildJoined.gameObject.SetActive(false);

		// Only another player can count as new; the local player never does.
		bool newPlayer = _friend != null && _friend.IsNewPlayer;

		//Add small profile pic
		if(_miniProfileContainer != null)
		{
			GameObject miniProfileInstance = NGUITools.AddChild(_miniProfileContainer, _miniProfile.gameObject);
			MiniProfile mini = miniProfileInstance.GetComponent<MiniProfile>();
			mini.SetupWithPlayer(playerId, false, true, true, false);

			// The mini profile view and visit badge depend on whether visit taps are allowed for
			// this player; the view is changed only for new players.
			if(NeighborVisitManager.Instance.AreVisitTapsAllowed(playerId))
			{
				if(newPlayer)
				{
					mini.Views.SetView(4096);
				}
				mini.SetVisitBadgeVisible(true);
				if(_NewCityTooltip != null)
				{
					_NewCityTooltip.SetActive(newPlayer && _visitButton != null && _visitButton.gameObject != null && _visitButton.gameObject.activeSelf);
				}
			}
			else
			{
				if(newPlayer)
				{
					mini.Views.SetView(2048);
				}
				mini.SetVisitBadgeVisible(false);
				if(_NewCityTooltip != null)
				{
					_NewCityTooltip.SetActive(false);
				}
			}
		}


		//clear previous data
		if(enableDebug)
		{
			_franchiseContainer.SetActive(false);
			_noFranchisesContainer.SetActive(true);
		}
		else
		{
			// Franchise data is requested and the cards are built from what is already loaded;
			// OnPlayerFranchisesUpdated rebuilds them when a friend's update arrives.
			FranchiseBlobLoadingManager.Instance.LoadBlob(playerId, false);
			LoadFranchises();
		}


		if(enableDebug)
		{
			List<string> difFranchises = new List<string>();
			difFranchises.Add("L1_business_farmersMarket");
			difFranchises.Add("L1_business_farmersMarket");
			difFranchises.Add("L1_business_farmersMarket");
			LoadDebugFranchises(difFranchises);
		}


		// Opens directly on the edit tab when InitForPlayer was called with edit set.
		if (edit)
		{
			_editTab.Select();
		}
	}

	private void OnPlayerFranchisesUpdated(object sender, FranchiseUpdateEventArgs e)
	{
		// Updates for other players, and any update while showing the local player, are ignored.
		if (_friend == null
		 || e.PlayerId != _friend.PlayerID)
		{
			return;
		}

		LoadFranchises();
	}

	public void OnSave()
	{
		// Re-reads all profile labels so edited values appear at once.
		UpdateProfile();
	}

	/// <summary>
	/// Shows the correct follow button according to the following status.
	/// </summary>
	private void UpdateFollowButton()
	{
		if(_friend == null)
		{
			_followButton.gameObject.SetActive(false);
			_unfollowButton.gameObject.SetActive(false);
			
			int numFollowers = NeighborVisitManager.Instance.GetTotalFollowers();
			// The local player gets no follow buttons, only a total follower count.
			_followerCount.text = ZLoc.T2("Dialogs", "Profile_Followers", new object[] { "amount", numFollowers });
		}
		else
		{
			if(NeighborVisitManager.Instance.IsFollowing(_friend.PlayerID))
			{
				_followButton.gameObject.SetActive(false);
				_unfollowButton.gameObject.SetActive(true);
			}
			else
			{
				_followButton.gameObject.SetActive(true);
				_unfollowButton.gameObject.SetActive(false);
			}

			int numFollowers = NeighborVisitManager.Instance.GetFriendNumFollowers(_friend);
			_followerCount.text = ZLoc.T2("Dialogs", "Profile_Followers", new object[] { "amount", numFollowers });
		}
	}

	/// <summary>
	/// Follow or unfollow this friend.
	/// </summary>
	private void OnFollowButtonClicked(object sender, EventArgs e)
	{
		if(_friend != null)
		{
			// Toggles the state, then UpdateFollowButton swaps which button is visible and
			// refreshes the count.
			if(NeighborVisitManager.Instance.IsFollowing(_friend.PlayerID))
			{
				NeighborVisitManager.Instance.UnfollowFriend(_friend.PlayerID, true);
			}
			else
			{
				NeighborVisitManager.Instance.FollowFriend(_friend.PlayerID, true);
			}
		}
		UpdateFollowButton();
	}

	private void OnPromoteButtonClicked(object sender, EventArgs e)
	{
		// Does nothing until the guild callback has set _guildResult, and only for another player
		// who is found as a member.
		if (_guildResult != null && _friend != null)
		{
			GuildInfo info = _guildResult;
			GuildMemberInfo memberInfo = info.GetMember(_friend.PlayerID);
			if (memberInfo != null)
			{
				// show confirmation
				string title = !memberInfo.IsLeader ? "GuildPromoteMemberConfirmation_Title" : "GuildDemoteMemberConfirmation_Title";
				string body = !memberInfo.IsLeader ? "GuildPromoteMemberConfirmation_Body" : "GuildDemoteMemberConfirmation_Body";
				var dialog = SVGenericMultifunctionDialog.OpenLocalized(title, body, "Yes", "No");
				dialog.SetButtonCallbacks(() =>
				                          {
					if (memberInfo.IsLeader)
					{
						info.DemoteMember(_friend.PlayerID, OnPromoted);
					}
					else
					{
						info.PromoteMember(_friend.PlayerID, OnPromoted);
					}

					// The button stays hidden until OnPromoted shows it again and refreshes its
					// label.
					_guildPromoteButton.gameObject.SetActive(false);
				}, () =>
				                          {
					// do nothing
				});
			}
		}
	}

	/// <summary>
	/// The confirmation is opened before this dialog closes; its Yes callback still uses this
	/// instance's _guildResult and _friend.
	/// </summary>
	private void OnEjectClicked(object sender, EventArgs e)
	{
		// show confirmation
		var dialog = SVGenericMultifunctionDialog.OpenLocalized("GuildEjectMemberConfirmation_Title", "GuildEjectMemberConfirmation_Body", "Yes", "No");
		dialog.SetButtonCallbacks(ConfirmEjectMember, () =>
		                          {
			// do nothing
		});

		// close the profile dialog
		if(OnActionTooltipClosedNaturally != null)
		{
			OnActionTooltipClosedNaturally(false);
			OnActionTooltipClosedNaturally = null;
		}
		CloseDialog(false, false);

	}

	private void ConfirmEjectMember()
	{
		// Kicks only when both the guild and the viewed friend are known; otherwise confirming
		// does nothing.
		if (_guildResult != null && _friend != null)
		{
			GuildInfo info = _guildResult;
			info.KickMember(_friend.PlayerID);
		}
	}

	private void OnPromoted(CallbackArgs args)
	{
		// The callback arguments are ignored; the button returns whatever the outcome.
		_guildPromoteButton.gameObject.SetActive(true);
		UpdateGuildPromoteButton();
	}

	private void OnVisitButtonClicked(object sender, System.EventArgs e)
	{
		if(OnActionTooltipClosedNaturally != null)
		{
			OnActionTooltipClosedNaturally(false);
			OnActionTooltipClosedNaturally = null;
		}
		
		// OnActionTooltipClosedNaturally was already cleared above, so CloseTooltip fires only
		// OnActionTooltipClosed and then closes the dialog.
		CloseTooltip();

		if (_friend != null)
		{
			//close the dialogs that might be open already
			string[] dialogNames = new string[]{"HostRewardsDialog","AlliancesManager","FranchiseHQDialog","FranchiseRequestsDialog","ActionBar","CoreDialog"};
			foreach(string dialogName in dialogNames)
			{
				SVDialog dialog = SVUIManager.Instance.GetOpenDialog(dialogName);
				if(dialog != null)
				{
					dialog.CloseDialog(true, true);
				}
			}

			// close ourselves ignoring the guild manager animation
			CloseDialog(true, true);

			// close the neighbor bar through the current hud
			SVHud hud = SVUIManager.Instance.CurrentHud;
			if (hud != null)
			{
				ButtonOpenNeighborBar naber = hud.gameObject.GetComponentInChildren<ButtonOpenNeighborBar>();
				if (naber != null)
				{
					naber.CloseNeighorBar(false);
				}
			}
			
			// The visit is tracked before NeighborVisitManager starts it.
			StatManager.Instance.TrackCount("dialog", "click", "player_profile", "visit_city", null, null, 1, _friend.PlayerID);
			NeighborVisitManager.Instance.VisitFriend(_friend);
		}
	}

	private void OnEditButtonClicked(object sender, EventArgs e)
	{
		_editTab.Select();
	}

	private void OnViewGuildButtonClicked(object sender, EventArgs e)
	{
		// Without a loaded guild the click is ignored and the dialog stays open.
		if (_guildResult != null)
		{
			if(OnActionTooltipClosedNaturally != null)
			{
				OnActionTooltipClosedNaturally(false);
				OnActionTooltipClosedNaturally = null;
			}
			StatManager.Instance.TrackCount("dialog", "click", "player_profile", "view_guild", null, null, 1, _guildResult.Id);
			GuildManager.OpenManagerOrLockedDialog(false, _guildResult.Id);	 // let manager decide which guild to attach to
		
			CloseDialog(false, false);
		}
	}

	private void OnReportBlockButtonClicked(object sender, EventArgs e)
	{
		// Prevents a second report dialog while one has been opened from here.
		if(reportDialog != null)
		{
			return;
		}

		if (_friend != null)
		{
			bool chatRoomReport = (this.TargetMessage != null);
			var dialogPrefab = (chatRoomReport == false) ? _reportDialog : _reportDialogChat;
			var reportGO = SVUIManager.Instance.OpenDialog(dialogPrefab);
			reportDialog = reportGO.GetComponent<ReportBlockDialog>();
			// The report targets the friend's anonymous name and any attached chat message.
			reportDialog.Init(_friend.PlayerID, _friend.AnonymousName, this.TargetMessage);
			reportDialog.Target = _reportBlockButton.transform;

		}
	}



	/// <summary>
	/// Closes any active tooltip by this method in this dialog instance.
	/// </summary>
	private void CloseTooltip()
	{
		if(OnActionTooltipClosed != null)
		{
			OnActionTooltipClosed();
			OnActionTooltipClosed = null;
		}

		if(OnActionTooltipClosedNaturally != null)
		{
			OnActionTooltipClosedNaturally(true);
			OnActionTooltipClosedNaturally = null;
		}

		// Unity's overloaded equality makes this false once the object is destroyed, so no close
		// is attempted then.
		if(this != null)
		{
			GetComponent<SVDialog>().CloseDialog(false, false);
		}
	}

	private void UpdateProfile()
	{
		// For the local player the report button is hidden, since reporting oneself makes no
		// sense.
		if (_friend == null)
		{
			_reportBlockButton.gameObject.SetActive(false);
			
			_cityNameLabel.text = PlayerManager.Instance.CityName;


			if(!string.IsNullOrEmpty(PlayerManager.Instance.PlayerGender))
			{
				// When a gender is set it is joined to the name through the TwoStrings template,
				// or shown alone when no player name exists.
				string gender = PlayerManager.GetLocalizedGender(PlayerManager.Instance.PlayerGender, false);

				if (!string.IsNullOrEmpty(SocialManager.Instance.PlayerName))
				{
					_playerName.text = ZLoc.T2("Dialogs", "TwoStrings", new object[] { "first", SocialManager.Instance.AnonymousPlayerName, "second", gender } );
				}
				else
				{
					_playerName.text = gender;
				}
			}
			else
			{
				if (!string.IsNullOrEmpty(SocialManager.Instance.PlayerName))
				{
					_playerName.text = SocialManager.Instance.AnonymousPlayerName;
				}
				else
				{
					_playerName.text = string.Empty;
				}
			}
		
			_cityQuote.text = PlayerManager.Instance.CityQuote;
			_language.text = ZLoc.T2("Dialogs", "Profile_Language", new object[] { "language", ZLocManager.Instance.GetLanguageNameInNativeLanguage(ZLocManager.Instance.Locale) });
			_population.text = ZLoc.T2("Dialogs", "Profile_Population", new object[] { "amount", InventoryHelper.Population });

			string playerId = SVGameManager.PlayerIDString;

			// SetGuildInfo clears the guild labels and starts the request; the placeholders set
			// below show until a successful callback replaces name, trophies and rank.
			SetGuildInfo(playerId);

			_followerCount.text = ZLoc.T2("Dialogs", "Profile_Followers", new object[] { "amount", NeighborVisitManager.Instance.GetTotalFollowers() });
			_guildName.text = ZLoc.T2("Dialogs", "Profile_Guild", new object[] { "guild", string.Empty });
			_guildRank.text = ZLoc.T2("Dialogs", "Profile_GuildRank", new object[] { "amount", 0 });
			_guildTrophies.text = ZLoc.T2("Dialogs", "Profile_GuildTrophies", new object[] { "amount", 0 });
		}
		else
		{
			_cityNameLabel.text = _friend.CityName;
			
			string languageName = ZLocManager.Instance.GetLanguageNameInNativeLanguage(_friend.LanguageLocale);
			// A translated name from the App table, keyed by the locale, takes precedence over the
			// native language name.
			if(ZLoc.Exists("App", _friend.LanguageLocale))
			{
				languageName = ZLoc.T("App", _friend.LanguageLocale);
			}
			
			if (!string.IsNullOrEmpty(_friend.Gender))
			{
				_playerName.text = ZLoc.T2("Dialogs", "TwoStrings", new object[] { "first", _friend.AnonymousName, "second", PlayerManager.GetLocalizedGender(_friend.Gender, false) } );
			}
			else
			{
				_playerName.text = _friend.AnonymousName;
			}

			_cityQuote.text = _friend.cityQuote;
			_language.text = ZLoc.T2("Dialogs", "Profile_Language", new object[] { "language", languageName });
			_population.text = ZLoc.T2("Dialogs", "Profile_Population", new object[] { "amount", _friend.Population });

			SetGuildInfo(_friend.PlayerID);
		}

		// Runs for both branches, so follow buttons and follower count are always refreshed with
		// the profile.
		UpdateFollowButton();
	}

	private ProfileStat AddStat(string labelKey, int amount)
	{
		// Formats the number through the Amount template and reuses the string overload.
		return AddStat(labelKey, ZLoc.T2("Dialogs", "Amount", new object[] { "amount", amount } ));
	}

	private ProfileStat AddStat(string labelKey, string amount)
	{
		// The row index before adding names the object, zero-padded, so rows added in order are
		// named 0000, 0001 and so on.
		int count = _statGrid.transform.childCount;
		GameObject newChild = NGUITools.AddChild(_statGrid, _statPrefab);
		newChild.name = (count).ToStringInvariant("0000");

		ProfileStat newStat = newChild.GetComponent<ProfileStat>();
		newStat._nameLabel.text = ZLoc.T("Dialogs", labelKey);
		newStat._amountLabel.text = amount;
		// Even indexes show the divider line: row 0 and row 2 show it, rows 1 and 3 do not.
		newStat._lineSprite.SetActive((count & 1) == 0);

		return newStat;
	}

	private void LoadDebugFranchises(List<string> franchiseIds)
	{
		for (int i = 0; i < franchiseIds.Count; i++)
		{
		}
	}

	private void LoadFranchises()
	{
		// Stays null when a friend has an empty player id, which leads to the no-franchises view.
		List<string> franchiseIds = null;

		if (_friend == null)
		{
			franchiseIds = FranchiseDataManager.Instance.GetFranchiseIdsForPlayerId(SVGameManager.PlayerIDString);
		}
		else if (!string.IsNullOrEmpty(_friend.PlayerID))
		{
			franchiseIds = FranchiseDataManager.Instance.GetFranchiseIdsForPlayerId(_friend.PlayerID);
		}

		UIHelper.RemoveAllChildren(itemGrid.gameObject);

		bool added = false;

		if (franchiseIds != null)
		{
			// Caps the pinned cards at three; ids that fail lookup do not use up a slot. For ids
			// a, b, c, d with b unknown, cards for a, c and d are shown.
			int maxFranchisePins = 3;
			foreach (string franchiseId in franchiseIds)
			{
				if(maxFranchisePins == 0)
				{
					break;
				}

				if (LoadFranchise(franchiseId))
				{
					added = true;
					--maxFranchisePins;
				}
			}
		}

		// Exactly one of the two containers is visible, chosen by whether any card was added.
		_franchiseContainer.SetActive(added);
		_noFranchisesContainer.SetActive(!added);
	}

	private bool LoadFranchise(string franchiseId)
	{
		FranchiseDataModel franchise = null;
		if (FranchiseDataManager.Instance.TryGetFranchiseById(franchiseId, out franchise))
		{
			//grab businessInfo for the sprite
			GameObject holder = NGUITools.AddChild(itemGrid.gameObject, _cardHolderPrefab);

			ProfileFranchiseCard card = SVGameObjectUtil.GetComponentInChildren<ProfileFranchiseCard>(holder);

			if (card != null)
			{
				card.Setup(franchise.GetBusinessPrefab(), franchise.Name, franchise.Members.Count, franchise.MaxMemberCount);
			}

			// Counts as added once the holder exists, even when no card component is found inside
			// it.
			return true;
		}

		return false;
	}

	/// <summary>
	/// Receives closing events for every dialog; only this dialog's close resets the HUD tween
	/// raised in DialogStart and is tracked.
	/// </summary>
	private void HandleDialogClosing (SVDialog dialog, bool cancelled)
	{
		// Guards against the static event reaching a destroyed instance.
		if (this == null)
		{
			return;
		}

		if (StatManager.Instance == null)
		{
			return;
		}

		if (dialog == this)
		{
			HUDTweenManager.RaiseReset(HUDTweenType.DisperseAll);
			StatManager.Instance.TrackCount("dialog", "click", "player_profile", "close", null, null, 1, ((_friend == null) ? null : _friend.PlayerID));
		}
	}

	private void SetGuildInfo(string playerId)
	{
		// Hidden until debug data or a successful guild callback shows it.
		_guildContainer.SetActive(false);

		if (enableDebug)
		{
			_guildTrophies.text = "Gold Trophies: 1";
			_guildName.text = "Guild: MyGuild";
			_guildRank.text = ZLoc.T2("Dialogs", "Profile_GuildRank", new object[] { "amount", 5 });
			_guildContainer.SetActive(true);
			_noGuildContainer.SetActive(false);
		}
		else
		{

			if (_guildName != null)
			{
				_guildName.text = string.Empty;
			}
			if (_guildTrophies != null)
			{
				_guildTrophies.text = string.Empty;
			}
			if (_guildRank != null)
			{
				_guildRank.text = string.Empty;
			}

			// enableDebug is false in this branch, so loading needs a non-empty id and at least
			// one guild label to fill.
			bool needToLoadGuildInfo = enableDebug || (!string.IsNullOrEmpty(playerId)) && (_guildName != null || _guildTrophies != null || _guildRank != null);
			if (!needToLoadGuildInfo)
			{
				_noGuildContainer.SetActive(true);
				return;
			}
			_noGuildContainer.SetActive(false);
	
			GuildInfo.GetInfoFromServerByPlayerId(playerId, (result, guildInfo) =>
			{
				// The reply may arrive after the dialog is destroyed; then nothing is touched.
				if (this == null)
				{
					return;
				}

				bool success = result == Wellezo.Dravalin.GuildsV2.Result.Success;

				// A failed request or missing guild shows the no-guild view and leaves
				// _guildResult unchanged.
				if (!success || guildInfo == null)
				{
					_noGuildContainer.SetActive(true);
					return;
				}

				_guildResult = guildInfo;

				if (_guildName != null)
				{
					_guildName.text = guildInfo.Name;
				}
			
				// show joined date
				if (_guildJoined != null && _guildResult != null)
				{
					// Id of the player being viewed, used to find their membership for the join
					// date.
					string id = (_friend == null) ? SVGameManager.PlayerIDString : _friend.PlayerID;
					GuildMemberInfo member = _guildResult.GetMember(id);
					if (member != null)
					{
						long date = member.JoinDateMilliseconds;
						// The join date is clamped to no earlier than the viewed player's
						// first-play time.
						long firstPlayed = (_friend == null) ? SocialManager.Instance.FirstPlayedTimestamp : _friend.FirstPlayedTimestamp;
						// For example a join time of 500 with a first-play time of 800 displays
						// 800.
						if(date < firstPlayed)
						{
							date = firstPlayed;
						}
						_guildJoined._amountLabel.text = FormatDate(date);
						_guildJoined.gameObject.SetActive(true);
					}
				}

				// show promote / eject buttons if we are the leader
				if (GuildManager.CurrentGuild != null && guildInfo.Id == GuildManager.CurrentGuild.Id && GuildManager.CurrentGuild.LocalPlayerIsLeader &&
				    SVGameManager.PlayerIDString != playerId)
				{
					_viewGuildButton.gameObject.SetActive(false);
					_guildPromoteButton.gameObject.SetActive(true);
					_guildEjectButton.gameObject.SetActive(true);
					UpdateGuildPromoteButton();
				}

				if (_guildTrophies != null)
				{
					_guildContainer.SetActive(true);
					int trophies = 0;
					// Only the best tier present is shown: Places holding "2" as 4 and "3" as 1
					// give a silver count of 4.
					if (guildInfo.Places.TryGetValue("1", out trophies))
					{
						_guildTrophies.text = ZLoc.T2("Dialogs", "Profile_GuildGold", new object[] { "amount", trophies });
					}

					else if (guildInfo.Places.TryGetValue("2", out trophies))
					{
						_guildTrophies.text = ZLoc.T2("Dialogs", "Profile_GuildSilver", new object[] { "amount", trophies });
					}

					else if (guildInfo.Places.TryGetValue("3", out trophies))
					{
						_guildTrophies.text = ZLoc.T2("Dialogs", "Profile_GuildBronze", new object[] { "amount", trophies });
					}

					else
					{
						// When no tier key exists TryGetValue leaves trophies at 0, which the
						// no-trophies text receives.
						_guildTrophies.text = _guildTrophies.text = ZLoc.T2("Dialogs", "Profile_GuildNoTrophies", new object[] { "amount", trophies });
					}
				}

				if (_guildRank != null)
				{
					// Rank is looked up by the viewed id; a non-member shows "??".
					GuildMemberInfo member = guildInfo.GetMember(playerId);
					if (member != null)
					{
						_guildRank.text = ZLoc.T2("Dialogs", "Profile_GuildRank", new object[] { "amount", member.Rank });
					}
					else
					{
						_guildRank.text = ZLoc.T2("Dialogs", "Profile_GuildRank", new object[] { "amount", "??" });
					}
				}

				string bannerName = guildInfo.BannerIcon;
				if (string.IsNullOrEmpty(bannerName))
				{
					// Falls back to a default banner sprite when the guild has none.
					bannerName = "GuildFlag001";
				}

				if (_guildBannerSprite != null)
				{
					_guildBannerSprite.SetSpriteWithoutResizing(bannerName);
				}
			});
		}
	}

	private void UpdateGuildPromoteButton()
	{
		// Does nothing until both the guild and friend are known; a non-leader member gets the
		// Promote label, and a leader or a player not found gets Demote.
		if (_guildResult != null && _friend != null)
		{
			GuildMemberInfo info = _guildResult.GetMember(_friend.PlayerID);
			if (info != null && !info.IsLeader)
			{
				_guildPromoteButtonLabel.text = ZLoc.T2("Dialogs", "Profile_Promote");
			}
			else
			{
				_guildPromoteButtonLabel.text = ZLoc.T2("Dialogs", "Profile_Demote");
			}
		}
	}
}
