using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Dravalin.GuildsModelV2;
using Wellezo.Dravalin.GuildsV2;

/// <summary>
/// This component controls the navigation amongst the guild dialog's various UI panels,
/// and acts as a hub of communication among all of those panels. This only makes
/// any sense to use when ALL of the panels are together in one dialog.
/// </summary>
public class GuildManagerDialog : MonoBehaviour
{
	/// <summary>
	/// Handler type for the static members-refreshed notification.
	/// </summary>
	public delegate void OnGuildMembersRefreshedHandler();

	public static event OnGuildMembersRefreshedHandler OnGuildMembersRefreshed;

	/// <summary>
	/// Static, so subscribers receive it from any dialog instance. The null check covers the case
	/// where nobody is subscribed.
	/// </summary>
	public static void RaiseOnGuildMembersRefreshed()
	{
		if (OnGuildMembersRefreshed != null)
		{
			OnGuildMembersRefreshed();
		}
	}

	public GameObject TabsContainer;

	public GameSettingsTab TabMyGuild;
	public GameSettingsTab TabBrowse;
	public GameSettingsTab TabSearch;
	public GameSettingsTab TabCreate;

	public GameObject NetworkInfoPanelPrefab;
	public GameObject BrowsePanelPrefab;
	public GameObject CreatePanelPrefab;
	public GameObject EditPanelPrefab;
	public GameObject MoreInfoPanelPrefab;
	public GameObject MyGuildPanelPrefab;
	public GameObject SearchPanelPrefab;
	public GameObject SearchResultsPanelPrefab;

	public GameObject NetworkInfoPanelAnchor;
	public GameObject BrowsePanelAnchor;
	public GameObject CreatePanelAnchor;
	public GameObject EditPanelAnchor;
	public GameObject MoreInfoPanelAnchor;
	public GameObject MyGuildPanelAnchor;
	public GameObject SearchPanelAnchor;
	public GameObject SearchResultsPanelAnchor;

	public GuildNetworkInfoPanel NetworkInfoPanel;
	public GuildBrowsePanel BrowsePanel;

	public GuildCreatePanel CreatePanel;
	public GuildEditPanel EditPanel;

	public GuildMoreInfoPanel MoreInfoPanel;
	public GuildMoreInfoPanel MyGuildPanel;
	public GuildSearchPanel SearchPanel;

	public GuildSearchResultsPanel SearchResultsPanel;

	private GuildBasePanel _moreInfoPanelRedirector;
	private GameSettingsTab[] allTabs;
	private GuildBasePanel[] allPanels;
	private GuildBasePanel activePanel;

	public SVDialog CreationSuccessDialogPrefab;

	public GameObject ContextMenuAnchor;
	public GameObject ContextMenuPrefab;

	public GameObject SpinnerPrefab;
	public GameObject SpinnerAnchor;

	private GameObject Spinner;

	/// <summary>
	/// Backing property for <see cref="Guild"/>
	/// </summary>
	private GuildInfo _guild;

	/// <summary>
	/// The guild that the local player belongs to, if any.
	/// </summary>
	public GuildInfo Guild
	{
		get { return _guild; }
		// The setter also updates MyGuildPanel so that panel always shows the same guild as this
		// property. Before Awake has instantiated the panel, only the field changes.
		private set
		{
			_guild = value;

			if(MyGuildPanel != null)
			{
				MyGuildPanel.guild = _guild;
			}
		}
	}

	/// <summary>
	/// Indicates whether or not the local player is the leader of their guild.
	/// </summary>
	public bool IsLeader { get { return Guild != null && Guild.LocalPlayerIsLeader; } }

	#region Various Stuff

	/// <summary>
	/// If not Default, the display will switch to this panel after the initial RefreshAll
	/// has completed (instead of using the default of showing My Guild or Browse Guilds).
	/// </summary>
	public PanelType InitiallyDisplayedPanel { get; set; }

	/// <summary>
	/// This is a workaround to be used only when <see cref="InitiallyDisplayedPanel"/>
	/// is set to <see cref="PanelType.MoreInfo"/>. In that case, this should also be
	/// set so that it has a GuildInfo instance to populate <see cref="MoreInfoPanel"/>
	/// with.
	/// </summary>
	public GuildInfo InitiallyDisplayedGuild { get; set; }

	/// <summary>
	/// Indicates the dialog should not process its Update method because
	/// the component is no longer in a valid state or is busy doing something else. 
	/// </summary>
	private bool blockUpdateMethod;

	private bool busy;

	/// <summary>
	/// Read on every use, so a runtime setting change applies to the next reschedule. Falls back to
	/// 60 seconds.
	/// </summary>
	private int kSecondsBetweenFullMemberRefreshes
	{
		get { return SVZRuntime.GetOrDefault("GuildDialogRefreshSeconds", 60); }
	}

	private DateTime nextMemberRequesterRefresh;

	private bool closing = false;

	#endregion

	#region Panel Instantiation & Init

	/// <summary>
	/// A missing prefab or anchor leaves the serialized reference untouched. The component may sit
	/// on the instance root or on one of its children.
	/// </summary>
	private void InstantiatePanel<T>(GameObject prefab, GameObject anchor, ref T panel)
		where T : Component
	{
		if (prefab == null || anchor == null)
		{
			return;
		}

		GameObject instance = NGUITools.AddChild(anchor, prefab);
		panel = instance.GetComponent<T>();
		if (panel == null)
		{
			panel = instance.GetComponentInChildren<T>();
		}
	}

	private void Awake()
	{
		InstantiatePanel(NetworkInfoPanelPrefab, NetworkInfoPanelAnchor, ref NetworkInfoPanel);
		InstantiatePanel(BrowsePanelPrefab, BrowsePanelAnchor, ref BrowsePanel);
		InstantiatePanel(CreatePanelPrefab, CreatePanelAnchor, ref CreatePanel);
		InstantiatePanel(EditPanelPrefab, EditPanelAnchor, ref EditPanel);
		InstantiatePanel(MoreInfoPanelPrefab, MoreInfoPanelAnchor, ref MoreInfoPanel);
		InstantiatePanel(MyGuildPanelPrefab, MyGuildPanelAnchor, ref MyGuildPanel);
		InstantiatePanel(SearchPanelPrefab, SearchPanelAnchor, ref SearchPanel);
		InstantiatePanel(SearchResultsPanelPrefab, SearchResultsPanelAnchor, ref SearchResultsPanel);

		allTabs = new GameSettingsTab[]
		{
			TabMyGuild,
			TabBrowse,
			TabSearch,
			TabCreate
		};
		// Collected after instantiation so the new panels are included. Passing true also finds
		// inactive ones.
		allPanels = GetComponentsInChildren<GuildBasePanel>(true);

		// manage active tab & panel:
		foreach(GameSettingsTab tab in allTabs)
		{
			tab.Selected += OnAnyTabSelected;
		}
		foreach(GuildBasePanel panel in allPanels)
		{
			panel.Manager = this;
			panel.gameObject.SetActive(false); // all panels are hidden by default
		}

		TabBrowse.Selected += OnBrowseSelected;
		BrowsePanel.MoreInfoClicked += BrowsePanel_MoreInfoClicked;

		MoreInfoPanel.BackClicked += MoreInfoPanel_BackClicked;
		MoreInfoPanel.JoinClicked += JoinGuildHandler;
		MoreInfoPanel.EditButtonClicked += MyGuildPanel_EditButtonClicked;

		CreatePanel.CreatedGuild += CreatePanel_CreatedGuild;

		EditPanel.BackButtonClicked += EditPanel_BackButtonClicked;
		EditPanel.ChangesCommitted += EditPanel_ChangesCommitted;

		// Leaving only triggers a GuildManager refresh. Update then notices that CurrentGuild no
		// longer matches Guild and switches panels.
		MyGuildPanel.LeftGuild += ManagerRefresh;
		MyGuildPanel.EditButtonClicked += MyGuildPanel_EditButtonClicked;

		// Must come after MyGuildPanel is instantiated, so the setter can pass the guild through
		// to it.
		Guild = GuildManager.CurrentGuild;

		MyGuildPanel.Populate(GuildManager.CurrentGuild);
		if (GuildManager.CurrentGuild!=null)
		{
			GuildBuildingComponent.LogStat("view_guild_detail", GuildManager.CurrentGuild.Id);
		}
		SearchPanel.SearchRequested += SearchPanel_SearchClicked;
		SearchResultsPanel.MoreInfoClicked += SearchResultsPanel_MoreInfoClicked;

		// These are static events that outlive the dialog, so they are unsubscribed in OnDestroy.
		GuildManager.RequestAccepted += GuildManager_RequestAccepted;
		GuildManager.PromotedToLeader += GuildManager_PromotedToLeader;
		GuildManager.KickedFromGuild += GuildManager_KickedFromGuild;

		SVEngineNotifications.UIOpenDialog += OnOpenDialog;
	}

	/// <summary>
	/// When a profile dialog opens, closes this dialog if that dialog's action tooltip is closed other than naturally.
	/// </summary>
	/// <param name="dialogId">Id of the dialog that was opened</param>
	private void OnOpenDialog(string dialogId)
	{
		if (dialogId != "ProfileDialog") return;

		SVDialog sVDialog = SVUIManager.Instance.GetOpenDialog(dialogId);

		if (sVDialog == null) return;

		ProfileDialog profileDialog = sVDialog.GetComponent<ProfileDialog>();

		if (profileDialog == null)
			return;

		// This replaces any callback already set on the profile dialog. Unity's overloaded
		// equality makes this == null true once this component is destroyed.
		profileDialog.OnActionTooltipClosedNaturally = (bool naturally) =>
		{
			if (this == null)
				return;

			if (!naturally)
			{
				SVDialog thisDialog = gameObject.GetComponent<SVDialog>();
				if (thisDialog != null)
				{
					thisDialog.CloseDialog(false, false);
				}
			}
		};

	}

	private void MyGuildPanel_EditButtonClicked()
	{
		SwitchActivePanel(EditPanel);
	}

	/// <summary>
	/// The panels are not refreshed here. Update picks up the new CurrentGuild on a later frame.
	/// </summary>
	private void CreatePanel_CreatedGuild()
	{
		GuildManager.Refresh(result =>
		{
			if(HandleFatalError(result))
			{
				return;
			}

			if (CreationSuccessDialogPrefab != null)
				SVUIManager.Instance.OpenDialog(CreationSuccessDialogPrefab);
		} );
	}

	private void OnDialogClosing()
	{
		HUDTweenManager.RaiseReset(HUDTweenType.DisperseAll);
	}

	private void OnDestroy()
	{
		GuildBuildingComponent.LogStat("cancel");

		GuildManager.RequestAccepted -= GuildManager_RequestAccepted;
		GuildManager.PromotedToLeader -= GuildManager_PromotedToLeader;
		GuildManager.KickedFromGuild -= GuildManager_KickedFromGuild;

		SVEngineNotifications.UIOpenDialog -= OnOpenDialog;
	}

	#endregion

	#region Tab Panel Mapping

	private GuildBasePanel GetPanelForTab(GameSettingsTab tab)
	{
		if (tab == TabMyGuild) return MyGuildPanel;
		if (tab == TabBrowse) return BrowsePanel;
		if (tab == TabSearch) return SearchPanel;
		if (tab == TabCreate) return CreatePanel;
		// Only the four tabs in allTabs are mapped. Any other tab throws.
		throw new ArgumentException("Unknown tab", "tab");
	}

	/// <summary>
	/// Handles when any tab is selected. Reaches into the given tab to find the associated
	/// panel and show that panel while hiding the previous panel. Also causes a refresh of
	/// the panel's contents.
	/// </summary>
	/// <param name="tab">The tab which is selected.</param>
	private void OnAnyTabSelected(GameSettingsTab tab)
	{
		GuildBasePanel nextPanel = GetPanelForTab(tab);
		SwitchActivePanel(nextPanel);

		if (activePanel != null && activePanel.gameObject.activeSelf)
		{
			activePanel.Refresh();
		}
	}

	private void SwitchActivePanel(GuildBasePanel panel)
	{
		if (activePanel != null)
		{
			activePanel.gameObject.SetActive(false);
		}

		activePanel = panel;
		activePanel.gameObject.SetActive(true);
		// A GuildSearchResultsPanel also passes this check. It keeps its own maxLevel but still
		// logs the browse view.
		if (panel is GuildBrowsePanel)
		{
			if (!(panel is GuildSearchResultsPanel))
				(panel as GuildBrowsePanel).maxLevel = SVLevelManager.Instance.Level;
			GuildBuildingComponent.LogStat("view", null, "browse_guilds");
		} else if (panel is GuildCreatePanel)
		{
			GuildBuildingComponent.LogStat("view", null, "create_guild");
		}

	}

	#endregion

	#region Begin (Initial Update Pass)

	/// <summary>
	/// Checks for fatal error results (network errors) and responds by closing the dialog.
	/// </summary>
	/// <returns>True if the dialog has been closed, false if not.</returns>
	public bool HandleFatalError(CallbackArgs result)
	{
		// Only NetworkFail counts as fatal. Callers carry on for every other result, including
		// errors.
		if(result.Result == Wellezo.Dravalin.GuildsV2.Result.NetworkFail)
		{
			// Update stays blocked even if this component is already destroyed or has no SVDialog.
			// True is returned in those cases too, so callers stop.
			blockUpdateMethod = true;
			if(this != null && gameObject != null)
			{
				SVDialog thisDialog = this.gameObject.GetComponent<SVDialog>();
				if (thisDialog != null)
				{
					closing = true;
					thisDialog.CloseDialog(false, false);
					SocialManager.ShowOfflineToaster();
				}
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// The tabs are hidden and the waiting panel is shown until the first GuildManager refresh
	/// answers.
	/// </summary>
	private void Start()
	{
		HUDTweenManager.RaiseTween(HUDTweenType.DisperseAll);

		TabsContainer.SetActive(false);
		SwitchActivePanel(NetworkInfoPanel);
		NetworkInfoPanel.SwitchToWaiting();

		blockUpdateMethod = true; // prevent Update from running until the initial refresh has completed

		if (Spinner == null && SpinnerPrefab != null && SpinnerAnchor != null)
		{
			Spinner = NGUITools.AddChild(SpinnerAnchor, SpinnerPrefab);
		}

		GuildManager.Refresh(result =>
		{
			if(Spinner != null)
			{
				// Removed before the error check, so the spinner is gone whichever way the refresh
				// ends.
				Destroy(Spinner);
			}

			if(HandleFatalError(result))
			{
				// Fatal error has been handled
				return;
			}

			if(this == null)
			{
				// object's been destroyed
				return;
			}

			blockUpdateMethod = false; // allow Update to run; the first time this is set to false & Update is allowed to run

			TabsContainer.SetActive(true);
			NetworkInfoPanel.gameObject.SetActive(false);

			// Consumes InitiallyDisplayedPanel and schedules the first member refresh before
			// Update is unblocked.
			Refresh(true); // this will switch us to the "correct" initial panel
		});
	}

	#endregion

	#region Update Stuff

	private void Update()
	{
		// this dialog does not get notifications, so we have to check for changes manually, 

		if(closing) return;

		// Proactive fast connectivity check
		if(!SocialManager.FastConnectivityCheckWithToaster())
		{
			// If no SVDialog is found, closing stays false and this check repeats every frame.
			SVDialog thisDialog = this.gameObject.GetComponent<SVDialog>();
			if(thisDialog != null)
			{
				closing = true;
				thisDialog.CloseDialog(false, false);
				return;
			}
		}

		if(blockUpdateMethod)
		{
			return; // return if we're busy already and don't want to run any of this stuff yet
		}

		// This is a reference comparison, so a new GuildInfo instance for the same guild also
		// triggers a full refresh.
		if(GuildManager.CurrentGuild != Guild)
		{
			// we seem to have left/joined/been invited to/kicked from a guild, which might require us to switch panels:
			// (NOTE: if I did my job right [haha], then nearly all of these cases are covered by ManagerRefresh
			// instead of being handled here, but there are a few odd cases, and this is cheap anyway)
			Refresh(true);
		}

		// The time is pushed forward before the asynchronous call, so later frames don't start
		// duplicate requests. With the default of 60 seconds, members are fetched at most once a
		// minute, and any Refresh pushes that further out.
		if(SVDateTime.Now >= nextMemberRequesterRefresh)
		{
			// this doesn't need to happen every frame or even every refresh,
			// but it also doesn't hurt to do it whenever we do a refresh, too
			nextMemberRequesterRefresh = SVDateTime.Now.AddSeconds(kSecondsBetweenFullMemberRefreshes);

			// this can't hurt to double check, but the property should be null
			// if there's no guild for us, so it's probably technically unnecessary
			// to check for null here:
			if(Guild != null)
			{
				Guild.RefreshMembers(result =>
				{
					if(this == null)
					{
						return;
					}

					if(HandleFatalError(result))
					{
						return;
					}

					Refresh(false);
				});
			}
		}
	}

	#endregion

	#region Scene Stage Handlers Section

	/// <summary>
	/// The requesters call is not awaited. Its result is only checked for a network failure, and
	/// the tabs and panels update straight away.
	/// </summary>
	private void Refresh(bool switchToInitialTab)
	{
		// update guild info
		Guild = GuildManager.CurrentGuild;

		// reset next refresh datetime after any refresh:
		nextMemberRequesterRefresh = SVDateTime.Now.AddSeconds(kSecondsBetweenFullMemberRefreshes);

		if(Guild != null)
		{
			// refresh requesters, briefly:
			Guild.RefreshRequesters(result =>
			{
				if(this == null)
				{
					return;
				}

				if(HandleFatalError(result))
				{
					return;
				}
			});
		}

		// update tabs:
		UpdateTabVisibility();

		// refresh panels:
		if(switchToInitialTab)
		{
			SwitchToInitialPanel();
		}

		if (activePanel != null && activePanel.gameObject.activeSelf)
		{
			activePanel.Refresh();
		}
	}

	private void ManagerRefresh()
	{
		GuildManager.Refresh();
	}

	void OnBrowseSelected(GameSettingsTab obj)
	{
		BrowsePanel.Refresh();
	}

	void OnSearchSelected(GameSettingsTab obj)
	{
	}



	/// <summary>
	/// Repositioning the grid closes the gap left when the My Guild tab is hidden.
	/// </summary>
	private void UpdateTabVisibility()
	{
		TabMyGuild.gameObject.SetActive(Guild != null);

		UIGrid grid = TabsContainer.GetComponent<UIGrid>();
		if(grid != null)
		{
			grid.Reposition();
		}
	}

	/// <summary>
	/// Cleared after use, so later Refresh(true) calls, such as after being kicked, fall back to
	/// the default panel.
	/// </summary>
	private void SwitchToInitialPanel()
	{
		SwitchToSpecificPanel(InitiallyDisplayedPanel);

		// clear the value so it doesn't persist in case the dialog instance persists:
		InitiallyDisplayedPanel = PanelType.Default;
	}

	/// <summary>
	/// In the Search, Create and MoreInfo cases the Browse tab is selected first and the panel is
	/// swapped afterwards. If selecting the tab switches panels synchronously, the reverse order
	/// would undo the swap.
	/// </summary>
	private void SwitchToSpecificPanel(PanelType panel)
	{
		switch(panel)
		{
			default:
				if(Guild != null)
				{
					MyGuildPanel.Populate(Guild);
					TabMyGuild.Select();
				}
				else
				{
					TabBrowse.Select();
				}
				break;

			case PanelType.Browse:
				TabBrowse.Select();
				break;

			case PanelType.Search:
				TabBrowse.Select();
				SwitchActivePanel(SearchPanel);
				break;

			case PanelType.Create:
				TabBrowse.Select();
				SwitchActivePanel(CreatePanel);
				break;

			// Without a guild to show, this falls back to plain Browse. Back from MoreInfo returns
			// to BrowsePanel.
			case PanelType.MoreInfo:
				if(InitiallyDisplayedGuild != null)
				{
					TabBrowse.Select();
					_moreInfoPanelRedirector = BrowsePanel;
					SwitchActivePanel(MoreInfoPanel);
					MoreInfoPanel.Populate(InitiallyDisplayedGuild);
					GuildBuildingComponent.LogStat("view_guild_detail", InitiallyDisplayedGuild.Id);
				}
				else
				{
					TabBrowse.Select();
				}
				break;

			case PanelType.MyGuild:
				if(Guild != null)
				{
					TabMyGuild.Select();
				}
				else
				{
					TabBrowse.Select();
				}
				// Runs even when Guild is null, so the panel is populated with null.
				MyGuildPanel.Populate(Guild);
				break;

			// Only leaders can open Edit. Other members land on My Guild, and players without a
			// guild land on Browse.
			case PanelType.Edit:
				if(IsLeader)
				{
					TabMyGuild.Select();
					SwitchActivePanel(EditPanel);
				}
				else if(Guild != null)
				{
					TabMyGuild.Select();
				}
				else
				{
					TabBrowse.Select();
				}
				break;
		}
	}

	#endregion

	#region Local Events Passed From Child Classes

	private void BrowsePanel_MoreInfoClicked(GuildInfo guild)
	{
		_moreInfoPanelRedirector = BrowsePanel;
		SwitchActivePanel(MoreInfoPanel);
		MoreInfoPanel.Populate(guild);
		GuildBuildingComponent.LogStat("view_guild_detail", guild.Id);
	}

	private void SearchResultsPanel_MoreInfoClicked(GuildInfo guild)
	{
		_moreInfoPanelRedirector = SearchResultsPanel;
		SwitchActivePanel(MoreInfoPanel);
		MoreInfoPanel.Populate(guild);
		GuildBuildingComponent.LogStat("view_guild_detail", guild.Id);
	}

	private void MoreInfoPanel_BackClicked()
	{
		// Falls back to Browse if MoreInfo was reached without a recorded origin.
		GuildBasePanel previous = _moreInfoPanelRedirector != null ? _moreInfoPanelRedirector : BrowsePanel;
		SwitchActivePanel(previous);
		Refresh(false);
	}

	#region SearchLocalEvents

	private void SearchPanel_SearchClicked(string guildName)
	{
		SwitchActivePanel(SearchResultsPanel);
		SearchResultsPanel.PerformSearch(guildName);
	}

	#endregion

	#region BusinessLogicLocalEvents

	private void GuildManager_RequestAccepted()
	{
		GuildManager.Refresh(result =>
		{
			if(HandleFatalError(result))
			{
				return;
			}
			// Membership changed, so the starting panel is chosen again. PromotedToLeader passes
			// false and keeps the current panel.
			Refresh(true);
		});
	}

	private void GuildManager_PromotedToLeader()
	{
		GuildManager.Refresh(result =>
		{
			if(HandleFatalError(result))
			{
				return;
			}
			Refresh(false);
		});
	}

	private void GuildManager_KickedFromGuild()
	{
		GuildManager.Refresh(result =>
		{
			if(HandleFatalError(result))
			{
				return;
			}
			Refresh(true);
		});
	}

	#endregion

	#region JoinEventHandling

	private const string lsOK = "OK";
	private const string lsJoinHeader = "GuildJoin_Header";
	private const string lsJoiningBody = "GuildJoin_JoiningBody";
	private const string lsReqSent = "GuildJoin_RequestSent";
	private const string lsJoined = "GuildJoin_Success";

	private void JoinGuildHandler(GuildInfo guildInfo, GuildResultCallback callback)
	{
		// While a join is in flight, further clicks are dropped and their callbacks are never
		// invoked.
		if(busy)
		{
			return;
		}

		busy = true;

		var dialog = SVGenericMultifunctionDialog.OpenLocalized(lsJoinHeader, lsJoiningBody);
		dialog.DismissOnAnyButton = true;
		dialog.SwitchToWaiting();

		// Captured before the asynchronous call so the reply handler does not depend on guildInfo.
		var guildName = guildInfo.Name;
		var guildId = guildInfo.Id;

		Pending.PostRequestOrInvite(guildId, null, (Wellezo.Dravalin.GuildsV2.CallbackArgs<Wellezo.Dravalin.GuildsModelV2.GuildMembersDataModel> result) =>
		{
			// Cleared before the destroyed-object check so the flag never stays set.
			busy = false;

			if(this == null)
			{
				return; // guard against this null possibility before allowing anything else to execute
			}

			if(HandleFatalError(result))
			{
				return;
			}

			Dictionary<string, object> locdict = new Dictionary<string, object>();
			locdict["guildName"] = guildName;
			switch(result.ResponseCodeAsEnum)
			{
				// The request is only pending for a closed guild. The caller's callback waits
				// until the player dismisses the dialog.
				case ResultCode.REQUEST_JOIN_CLOSED_GUILD_SUCCEEDED:
					GuildManager.SendCustomMessageToChat(guildId, new GuildChatMessage("playerJoinedRequest"));
					// Unity null: the dialog may already be destroyed, for example after being
					// dismissed.
					if(dialog != null)
					{
						GuildBuildingComponent.LogStat("request_to_join", guildId, channel: 1);
						dialog.SetLocKeys(lsJoinHeader, lsReqSent, lsOK);
						dialog.SetLocReplacements(locdict);
						dialog.DismissOnFocusOutside = true;
						dialog.SetButtonCallbacks(() =>
						{
							if(callback != null)
							{
								callback(result);
							}
						});
						dialog.SwitchToReady();
						GuildManager.RequestedGuildIds.Add(guildId);
					}
					else if(callback != null)
					{
						callback(result);
					}
					break;

				case ResultCode.SUCCESS:
				// These results mean the player is now a member. Pending requests are dropped, and
				// ManagerRefresh lets Update switch to My Guild.
				case ResultCode.REQUEST_JOIN_OPEN_GUILD_SUCCEEDED:
				case ResultCode.REQUEST_JOIN_INVITE_ACCEPTED:
					GuildBuildingComponent.LogStat("join_guild",guildId,channel:1,screenName:"public");
					GuildManager.SendCustomMessageToChat(guildId, new GuildChatMessage("playerJoined"));
					GuildManager.DeletePendingRequests();
					if(dialog != null)
					{
						dialog.Close();
					}
					ManagerRefresh();
					if(callback != null)
					{
						callback(result);
					}
					break;

				default:
					// request failed for whatever reason
					if(dialog != null)
					{
						dialog.Close();
					}
					GuildManager.RaiseGuildRejectedJoin(guildId);
					GuildManager.ShowErrorResultDialog(result.ResponseCodeAsEnum);
					if(callback != null)
					{
						callback(result);
					}
					break;
			}
		});
	}

	#endregion

	#region Edit Panel Event Handling

	private void EditPanel_BackButtonClicked()
	{
		TabMyGuild.Select();
	}

	/// <summary>
	/// Refreshed explicitly so the committed edits show even if selecting the tab does not refresh
	/// the panel.
	/// </summary>
	private void EditPanel_ChangesCommitted()
	{
		TabMyGuild.Select();
		MyGuildPanel.Refresh();
	}

	#endregion

	/// <summary>
	/// Used by the nav buttons for non-tabbed panel switches within a panel
	/// where it simplifies things if this dialog can help coordinate the swap.
	/// </summary>
	/// <param name="TargetPanel">The panel to switch to.</param>
	public void OnNavButtonClicked(GuildManagerDialogNavButton sender, GuildBasePanel TargetPanel )
	{
		SwitchActivePanel(TargetPanel);

		if (activePanel != null && activePanel.gameObject.activeSelf)
		{
			activePanel.Refresh();
		}
	}

	#endregion Local Events Passed From Child Classes

	#region Enums

	/// <summary>
	/// How to indicate which panel to initially display in the dialog.
	/// </summary>
	public enum PanelType
	{
		Default,
		Browse,
		Search,
		Create,
		MoreInfo,
		MyGuild,
		Edit,
	}

	#endregion
}
