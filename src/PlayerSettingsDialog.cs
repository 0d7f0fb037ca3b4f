/*
 * Drives the settings dialog. On start it reads the current audio, battery saver, spend
 * confirmation, notification and social sign-in state into the toggles. It fills the notification
 * and community grids from proto data and shows the version, device and player ID. Click handlers
 * flip each setting and write it back to its owner, such as PlayerPrefs, the flags store or the
 * social manager. A static dialog-closing event is subscribed in Awake and removed in OnDestroy;
 * it records which view was open when this dialog closes. Choosing a different language reloads
 * the game.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo;
using Wellezo.Dravalin;
using Wellezo.Dravalin.Api;
using Wellezo.Dravalin.Services.Social;
using Wellezo.Dravalin.Services.Authentication;
using Wellezo.Dravalin.ZLocalization;
using Wellezo.ZooLib;
using Wellezo.Dravalin.Services.ClientProperty;
using Wellezo.Core.Util;
using Wellezo.Core.UnityUtil;
using Wellezo.ZAP.BlobIO;
using Wellezo.ZAP.Unity;

/// <summary>
/// Handles the display/use of the social (and possibly non-social) access links
/// </summary>
public class PlayerSettingsDialog : MonoBehaviour
{
	#region Inspector Properties

	// Game/user related
	public SVTab MusicToggle;
	public SVTab SoundToggle;
	public SVTab batterySaveModeToggle;

	// Social Networks
	public SVTab GameCenterToggle;
	public SVTab GooglePlayToggle;
	public SVTab FaceBookToggle;
	public SVTab SpendConfirmationToggle;
	public SVTab AdvancedNotifsToggle;

	// Values
	public UILabel UserIDLabel;
	public UILabel MusicLabel;
	public UILabel SoundLabel;
	public UILabel FPSLabel;
	public UILabel FaceBookLabel;
	public UILabel  GameCenterLabel;
	public UILabel  SpendConfirmationLabel;
	public SVLocLabel LanguageLabel;
	public UILabel NotificationsLabelIos;
	public UILabel NotificationsLabelAndroid;
	public UILabel versionLabel;
	public UILabel deviceLabel;
	public UILabel zidLabel;
	
	public GuildLanguageButton guildLanguageButton;

	// Dialogs
	public GameObject spendConfirmDialog;

	// Notifs
	public GameObject notifGrid;
	public UIScrollView notifScrollView;
	public GameObject notifTogglePrefab;

	// Community
	public GameObject communityGrid;
	public GameObject communityLinkPrefab;
	public GameObject gamesGrid;		// slightly different layout
	public GameObject gamesLinkPrefab;	// slightly different layout
	public GameObject fullScreenWidget;

	#endregion // Inspector Properties

	#region Member Variables

	/// <summary>
	/// Each view is a separate bit, but HandleDialogClosing compares views.CurrentView with single
	/// values only, so a combined value, like all, is reported as none.
	/// </summary>
	[Flags]
	public enum View
	{
		all      = 0x01,
		general  = 0x02,
		help 	 = 0x04,
		community= 0x08,
		info	 = 0x10,
		notifications = 0x20,
		moregames = 0x40
	}

	/// <summary>
	/// Set each time OnToggleHCConfirm opens the confirmation dialog, and used by the handlers to
	/// reach its buttons and close it.
	/// </summary>
	private GameObject 	_spendConfirmDialogInstance;

	/// <summary>
	/// This object's dialog component, used to pick this dialog out of the static closing event.
	/// </summary>
	private CityUIDialog _dialog;

	#endregion // Member Variables

	#region Inspector Properties

	/// <summary>
	/// Holds view controlling information to hide categories and entire pages in
	/// the various views of this dialog
	/// </summary>
	/// <remarks>
	/// We use a custom type here so we can place it in the inspector
	/// </remarks>
	[UIViewControllerEnum(typeof(View))]
	public UIViewController views;

	#endregion // Inspector Properties


	#region Monobehaviour

	/// <summary>
	/// Awake() is called right when the dialog is created
	/// </summary>
	private void Awake()
	{
		// Setup and the event subscription happen only in play mode; removing the handler in
		// OnDestroy does nothing when it was never added.
		if (Application.isPlaying) {

			// configure the views
			UIViewSelector.SetViewControllersInChildren(this.gameObject, this.views);

			// start with the general view shown
			this.views.SetView((int)View.general);

			_dialog = GetComponent<CityUIDialog>(); 

			// DialogClosing is static, so the subscription outlives this dialog unless OnDestroy
			// removes it.
			SVDialog.DialogClosing += HandleDialogClosing;
		}
	}

	/// <summary>
	/// OnDestroy()
	/// </summary>
	private void OnDestroy()
	{
		SVDialog.DialogClosing -= HandleDialogClosing;
		
	}

	/// <summary>
	/// Start()
	/// </summary>
	private void Start()
	{
		if ( Application.isPlaying )
		{
			// All platform-specific controls are hidden first and two are shown again below, so
			// the Game Center toggle and the iOS label stay hidden.
			GameCenterToggle.gameObject.SetActive(false);
			GooglePlayToggle.gameObject.SetActive(false);
			NotificationsLabelIos.gameObject.SetActive(false);
			NotificationsLabelAndroid.gameObject.SetActive(false);
			
			// Fix to ensure notification text is correctly displayed on android
			NotificationsLabelAndroid.gameObject.SetActive(true);
			GooglePlayToggle.gameObject.SetActive(true);

			// Each toggle mirrors whether its network currently has an authenticated session.
			FaceBookToggle.IsActive = SocialManager.SessionIsAuthenticated(ZDKSNID.Facebook);
			GameCenterToggle.IsActive = SocialManager.SessionIsAuthenticated(ZDKSNID.GameCenter);
			GooglePlayToggle.IsActive = SocialManager.SessionIsAuthenticated(ZDKSNID.Google);

			batterySaveModeToggle.IsActive = CityDefconManager.GetBatterySaverMode();

			// The flag holds 1 when purchase confirmation is turned off, so the toggle is on only
			// while it is 0.
			int flagValue = FlagsHelper.GetFlag("disableHCConfirm");
			SpendConfirmationToggle.IsActive = flagValue == 0;
			
			// A toggle is on when its sound group is not muted.
			MusicToggle.IsActive = !SVSoundManager.Instance.GetGroupMute(ProtoSoundGroup.music);
			SoundToggle.IsActive = !SVSoundManager.Instance.GetGroupMute(ProtoSoundGroup.fx);
			
			AdvancedNotifsToggle.IsActive = LocalNotificationManager.Instance.IsPowerUser;
			notifScrollView.gameObject.SetActive(LocalNotificationManager.Instance.IsPowerUser);
			versionLabel.text = SVPlugin.GetBundleVersion();
			deviceLabel.text = SystemInfo.deviceModel;
			// The player ID appears only when a client session object exists; otherwise the label
			// is blank.
			zidLabel.text = DapiClientV2.Singleton.CurrentSessionObject != null ? SVGameManager.PlayerIDString : string.Empty;

			// The language button calls back here when a language is chosen and when its menu
			// closes.
			guildLanguageButton.LanguageChangedDelegate = OnLanguageSelected;
			guildLanguageButton.OnLanguageDialogClosed = OnLanguageDialogClosed;
			guildLanguageButton.MenuParent = gameObject;
			
			PopulateNotifications();
			PopulateCommunity();
		}
	}

	#endregion // Monobehaviour

	/// <summary>
	/// PopulateNotifications()
	/// </summary>
	private void PopulateNotifications()
	{
		// Adds one NotificationToggle under notifGrid for every ProtoNotif entry, copying its
		// notification types and local flag and localizing its label from the Dialogs table.
		Dictionary<string, ProtoNotif> notifs = SVProtoDatabase.GetDataByType<ProtoNotif>(/* caching = */ true);

		foreach (KeyValuePair<string, ProtoNotif> pair in notifs)
		{
			var proto = pair.Value;
			GameObject go = NGUITools.AddChild(notifGrid, notifTogglePrefab);
			var toggle = go.GetComponent<NotificationToggle>();
			toggle.notifTypes = proto.notifTypes;
			toggle.isLocal = proto.isLocal;
			toggle.label.text = ZLoc.T2("Dialogs", proto.locKey);
		}
	}

	private void PopulateCommunity()
	{
		// Builds one link per ProtoLink whose type is community or games; the switch adds nothing
		// for any other type.
		Dictionary<string, ProtoLink> links = SVProtoDatabase.GetDataByType<ProtoLink>(/* can cache = */ true);

		foreach (KeyValuePair<string, ProtoLink> pair in links)
		{
			var proto = pair.Value;
			// Don't show the link if both the app and web URLs are empty
			if (SVZRuntime.GetOrDefault(proto.zrtAppUrlKey, null) == string.Empty && SVZRuntime.GetOrDefault(proto.zrtWebUrlKey, null) == string.Empty)
			{
				// A link is dropped only when both runtime lookups return the empty string; a null
				// result from either one, the default passed here, keeps it.
				continue;
			}
			
			// There's only a few types at this point, so brute force is acceptable
			switch(proto.type)
			{
				// Community links in the top grid
				case "community":
				{
					// Community links take their icon from the proto's icon, while games links
					// below set iconUrl and also fill a sub-label.
					var go = NGUITools.AddChild(communityGrid, communityLinkPrefab);
					var link = SVGameObjectUtil.GetComponentInChildren<ZrtLink>(go);

					UIHelper.SetIcon(link.icon, proto.icon);

					link.label.text = ZLoc.T2("Dialogs", proto.locKey);
					
					// Both the proto's fixed package and URLs and the runtime key names are copied
					// onto the link.
					link.package = proto.package;
					link.webUrl = proto.webUrl;
					link.appUrl = proto.appUrl;
	                link.zrtPackageKey = proto.zrtPackageKey;
	                link.zrtWebUrlKey = proto.zrtWebUrlKey;
	                link.zrtAppUrlKey = proto.zrtAppUrlKey;

					// Stat tracking for the links
					var counter = link.gameObject.AddComponent<ButtonClickStatTracker>();
					// Clicks are counted under settings, click and community, with the proto's
					// stat name as the class.
					counter.Counter = "settings";
					counter.Kingdom = "click";
					counter.Phylum = "community";
					counter.Class = proto.stat;
					break;
				}
				
				// More Games links in the scroll view
				case "games":
				{
					var go = NGUITools.AddChild(gamesGrid, gamesLinkPrefab);
					var link = SVGameObjectUtil.GetComponentInChildren<ZrtLink>(go);

					link.iconUrl = proto.iconUrl;

					link.label.text = ZLoc.T2("Dialogs", proto.locKey);
					link.labelSubText.text = ZLoc.T2("Dialogs", proto.locKeySubText);
					
					link.package = proto.package;
					link.webUrl = proto.webUrl;
					link.appUrl = proto.appUrl;
                    link.zrtPackageKey = proto.zrtPackageKey;
                    link.zrtWebUrlKey = proto.zrtWebUrlKey;
                    link.zrtAppUrlKey = proto.zrtAppUrlKey;

					// Stat tracking for the links
					var counter = link.gameObject.AddComponent<ButtonClickStatTracker>();
					counter.Counter = "settings";
					counter.Kingdom = "click";
					counter.Phylum = "moregames";
					counter.Class = proto.stat;
                    // Games clicks also record the package, using the runtime value for the
                    // package key when there is one and the proto package otherwise.
                    counter.Family = SVZRuntime.GetOrDefault(link.zrtPackageKey, link.package);
					break;
				}
			}
			
		}
	}
	
	#region UI Functions

	/// <summary>
	/// OnResetClick()
	/// </summary>
	public void OnResetClick(object sender, EventArgs e)
	{
		// The reset runs only from the confirm callback: it logs, clears the user blob and reloads
		// the game.
		SVGenericDialog.OpenLocalized("Settings_Reset_Game", "Settings_Reset_Confirm", "Settings_Reset_Yes", () =>
		{
			SVDebugLog.SplunkLog("PlayerSettingsDialog.OnResetClick", "ResetUserBlob");
		    SVGameManager.ResetUserBlob();
		    SVGameLoadManager.Reload();
		});
	}

	public void OnMusicClick()
	{
		// Reads the mute state from before the change; a muted group becomes unmuted, so the
		// toggle takes the old muted value. Example: while music plays, muted is false, the toggle
		// turns off and mutemusic is stored as 1.
		var tempIsMusicMuted = SVSoundManager.Instance.GetGroupMute(ProtoSoundGroup.music);
		MusicToggle.IsActive = tempIsMusicMuted;
		PlayerPrefs.SetInt("mutemusic", !tempIsMusicMuted ? 1 : 0);
		SVSoundManager.Instance.UpdateSoundsEnabled();
	}

	public void OnSoundFxClick()
	{
		// Same pattern as OnMusicClick, with the new state stored under mutesfx.
		var tempIsSoundFxMuted = SVSoundManager.Instance.GetGroupMute(ProtoSoundGroup.fx);
		SoundToggle.IsActive = tempIsSoundFxMuted;
		PlayerPrefs.SetInt("mutesfx", !tempIsSoundFxMuted ? 1 : 0);
		SVSoundManager.Instance.UpdateSoundsEnabled();
	}

	public void OnBatterySaveClick()
	{
		// The toggle and the stored mode both take the opposite of the current value.
		var tempShouldSave = CityDefconManager.GetBatterySaverMode();
		batterySaveModeToggle.IsActive = !tempShouldSave;
		CityDefconManager.Instance.SetBatterySaverMode(!tempShouldSave);
	}

	#endregion // UI Functions

	#region Networks

	public void OnFBClick()
	{
		ToggleSN(ZDKSNID.Facebook, FaceBookToggle);
	}
	
	/// <summary>
	/// Resyncs the Facebook toggle with the current session state.
	/// </summary>
	void FacebookConnectCallback()
	{
		FaceBookToggle.IsActive = SocialManager.SessionIsAuthenticated(ZDKSNID.Facebook);
	}
	
	public void OnGameCenterClick()
	{
		// This handler toggles the Google sign-in and GooglePlayToggle, the control that Start
		// leaves visible.
		ToggleSN(ZDKSNID.Google, GooglePlayToggle);
	}

	public void OnNotifsClicked()
	{
		// Flips the power-user setting; the toggle and the notification list's visibility follow
		// the new value.
		var isPower = LocalNotificationManager.Instance.IsPowerUser;
		AdvancedNotifsToggle.IsActive = !isPower;
		LocalNotificationManager.Instance.IsPowerUser = !isPower;
        if (notifScrollView != null)
        {
            notifScrollView.gameObject.SetActive(!isPower); 
        }
	}

	/// <summary>
	/// Returns true only when a connect attempt was started. False means there is no connectivity,
	/// or an existing session was logged out and its toggle turned off.
	/// </summary>
	private bool ToggleSN(ZDKSNID snid, SVTab tab)
	{
		if (!SocialManager.FastConnectivityCheck())
		{
			SVGenericDialog.OpenLocalized("NeighborBar_LoginError_Generic", "NeighborBar_LoginError_Body", "OK");
			return false;
		}

		if (SocialManager.SessionIsAuthenticated(snid))
		{
			SocialManager.Logout(snid, false);
			tab.IsActive = false;
			return false;
		}

		// The callback runs when the connect attempt finishes, so the toggle may change after this
		// method returns. Only a successful Facebook connect collects the connect reward.
		SocialManager.Instance.Connect(snid, delegate(bool success)
		{
			tab.IsActive = success;

			// Handle collection of the FB Facebook reward when appropriate
			if (snid == ZDKSNID.Facebook)
			{
				if (success)
				{
					FacebookConnectDialog.CollectFBIncentive();
				}
			}
		});

		return true;
	}

	#endregion // Networks


	private void OnToggleHCConfirm()
	{
		// The confirmation dialog must carry a ButtonList with at least three buttons, in the
		// order on, off and close.
		_spendConfirmDialogInstance = SVUIManager.Instance.OpenDialog(spendConfirmDialog.GetComponent<CityUIDialog>());

		ButtonList buttonList = _spendConfirmDialogInstance.GetComponent<ButtonList>();

		buttonList.buttons[0].Clicked += SpendConfirmOn;
		buttonList.buttons[1].Clicked += SpendConfirmOff;
		buttonList.buttons[2].Clicked += CloseSpendConfirm;
	}

	private void SpendConfirmOn(object sender, EventArgs e)
	{
		SetSpendConfirmEnabled(true);
	}

	private void SpendConfirmOff(object sender, EventArgs e)
	{
		SetSpendConfirmEnabled(false);
	}

	private void SetSpendConfirmEnabled(bool on)
	{
		// On maps to flag 0 and off to 1, matching how Start reads the flag.
		int flagValue = (on) ? 0 : 1;
		FlagsHelper.SetFlag("disableHCConfirm", flagValue);
		SpendConfirmationToggle.IsActive = flagValue == 0;
		// Handlers are detached before the dialog closes, so this instance's buttons no longer
		// call back here.
		CloseSpendConfirm(null, null);
		_spendConfirmDialogInstance.GetComponent<CityUIDialog>().CloseDialog(false);
	}

	private void CloseSpendConfirm(object sender, EventArgs e)
	{
		// Removes exactly the three handlers added in OnToggleHCConfirm.
		ButtonList buttonList = _spendConfirmDialogInstance.GetComponent<ButtonList>();
		buttonList.buttons[0].Clicked -= SpendConfirmOn;
		buttonList.buttons[1].Clicked -= SpendConfirmOff;
		buttonList.buttons[2].Clicked -= CloseSpendConfirm;
	}

	private void OnLanguageDialogClosed()
	{
		StatManager.Instance.TrackCount("settings", "click", "language_select", "back", 1);
	}

	private void OnLanguageSelected()
	{
		// Does nothing when no localization manager exists.
		if (ZLocManager.Instance != null)
		{
			SVUIManager.Instance.ForceCloseAllDialogs();
			string selectedLanguage = guildLanguageButton.locale;
			StatManager.Instance.TrackCount("settings", "click", "language_select", selectedLanguage, 1);
			// Compared before the new locale is assigned; choosing the current language only
			// closes the dialogs and records the stat.
			bool needLoadingScreen = ZLocManager.Instance.Locale != selectedLanguage;
			ZLocManager.Instance.Locale = selectedLanguage;
			if (needLoadingScreen)
			{
				StatManager.Instance.TrackLanguage(selectedLanguage);

				// Progress is saved before the reload only once the first-time experience is
				// complete.
				if(GoalsManager.Instance.FTUEComplete())
				{
					SVGameManager.Instance.SaveImmediate();
				}	
				SVGameLoadManager.Reload();
			}
		}
	}

	#region easy navigation between views
	private void OnNotificationsClick()
	{
		// show the notifications view
		this.views.SetView((int)View.notifications);
	}

	#endregion // easy navigation between views

	private void HandleDialogClosing(SVDialog dialog, bool cancelled)
	{
		// The event fires for every dialog, so only this dialog's closing is tracked.
		if( dialog == _dialog ) {
			// Stays none for the all view or any value not matched below.
			var view = "none";
			switch( views.CurrentView ) {
				case (int)View.general:
					view = "general";
					break;
				case (int)View.help:
					view = "help";
					break;
				case (int)View.community:
					view = "community";
					break;
				case (int)View.info:
					view = "info";
					break;
				case (int)View.notifications:
					view = "notifications";
					break;
				case (int)View.moregames:
					view = "moregames";
					break;
			}

			StatManager.Instance.TrackCount("settings", "click", view, "close", 1);
		}
	}

	public void OnTroubleshootingClick()
	{
		CustomerSupportManager.Instance.OpenTroubleshooting();
	}
}
