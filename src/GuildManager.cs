using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Dravalin.GuildsModelV2;
using Wellezo.Dravalin.GuildsV2;

/// <summary>
/// Keeps the local player's guild (CurrentGuild) in step with the guilds service: asks again every
/// "GuildRefreshSeconds" (runtime setting, 30 by default) and on Refresh, and tells listeners when the guild
/// changes, a join request was accepted, the player was made leader or was removed. It also picks up the
/// player's guild notifications, hands the guild's campaign record to GuildEventManager, and names the members as
/// the players whose requests GuildRequestsManager follows.
/// </summary>
public class GuildManager : MonoBehaviour
{
	private static GuildInfo _currentGuild;
	private static readonly EventMessenger _eventMessenger = new EventMessenger();
	private static bool _refreshing;
	private static List<GuildResultCallback> _refreshCallbacks = new List<GuildResultCallback>();

	private float _nextPoll;

	public static event Action CurrentGuildChanged;
	public static event Action RequestAccepted;
	public static event Action PromotedToLeader;
	public static event Action KickedFromGuild;
	public static event Action<string> GuildRejectedJoin;

	/// <summary>
	/// Guilds the local player asked to join and that have not answered yet.
	/// </summary>
	public static readonly HashSet<string> RequestedGuildIds = new HashSet<string>();

	public static GuildInfo CurrentGuild
	{
		get { return _currentGuild; }
	}

	public static EventMessenger EventMessenger
	{
		get { return _eventMessenger; }
	}

	/// <summary>
	/// Guilds open up once the city has a guild building.
	/// </summary>
	public static bool IsUnlocked
	{
		get { return GuildBuildingComponent.IsPurchased(); }
	}

	/// <summary>
	/// Number of the guild event week, counted from GuildEventManager.GuildCampaignEpoch, weeksAgo weeks back.
	/// </summary>
	public static int WeekBucket(int weeksAgo)
	{
		long week = (SVTime.CurrentUnix() - GuildEventManager.GuildCampaignEpoch) / 604800L;
		return (int)(week - weeksAgo);
	}

	private void Update()
	{
		if (Time.realtimeSinceStartup < _nextPoll || string.IsNullOrEmpty(SVGameManager.PlayerIDString))
		{
			return;
		}
		_nextPoll = Time.realtimeSinceStartup + SVZRuntime.GetOrDefault("GuildRefreshSeconds", 30);
		Refresh();
		EventMessenger.TakeMessages(OnMessages);
	}

	private void Awake()
	{
		GuildRequestsManager.GetInterestingPlayers += OnGetInterestingPlayers;
	}

	private void OnDestroy()
	{
		GuildRequestsManager.GetInterestingPlayers -= OnGetInterestingPlayers;
		_currentGuild = null;
		RequestedGuildIds.Clear();
	}

	/// <summary>
	/// The guild's members' requests are followed.
	/// </summary>
	private static void OnGetInterestingPlayers(Action<string> callback)
	{
		if (_currentGuild == null || _currentGuild.Members == null)
		{
			return;
		}
		foreach (GuildMemberInfo member in _currentGuild.Members)
		{
			callback(member.Id);
		}
	}

	private static void OnMessages(List<Dictionary<string, object>> messages)
	{
		foreach (Dictionary<string, object> message in messages)
		{
			Dictionary<string, object> data = WellezoUtil.GetDictionary(message, "data");
			string type = data == null ? null : WellezoUtil.GetOrDefaultString(data, "guildNotifType", null);
			if (type == WellezoConvert.ToStringInvariant(GuildNotificationType.RequestDirty) && GuildRequestsManager.Instance != null)
			{
				GuildRequestsManager.Instance.UpdateNow();
			}
		}
	}

	/// <summary>
	/// Asks the service which guild the local player is in. Calls made while one is under way share its answer.
	/// </summary>
	public static void Refresh(GuildResultCallback callback = null)
	{
		if (callback != null)
		{
			_refreshCallbacks.Add(callback);
		}
		if (_refreshing)
		{
			return;
		}
		_refreshing = true;
		Guilds.GetForPlayer(SVGameManager.PlayerIDString, result =>
		{
			_refreshing = false;
			if (result.Result == Result.Success && result.ResponseContainer.SingleItem != null)
			{
				FullGuildDataModel model = result.ResponseContainer.SingleItem;
				if (_currentGuild != null && _currentGuild.Id == model.Id)
				{
					bool wasLeader = _currentGuild.LocalPlayerIsLeader;
					_currentGuild.Apply(model);
					if (!wasLeader && _currentGuild.LocalPlayerIsLeader && PromotedToLeader != null)
					{
						PromotedToLeader();
					}
				}
				else
				{
					bool accepted = RequestedGuildIds.Contains(model.Id);
					RequestedGuildIds.Clear();
					SetCurrentGuild(new GuildInfo(model));
					if (accepted && RequestAccepted != null)
					{
						RequestAccepted();
					}
				}
			}
			else if (result.ResponseCodeAsEnum == ResultCode.PLAYER_NOT_IN_GUILD && _currentGuild != null)
			{
				// The service no longer lists the player, who did not leave from here: a leader removed them.
				SetCurrentGuild(null);
				if (KickedFromGuild != null)
				{
					KickedFromGuild();
				}
			}
			List<GuildResultCallback> callbacks = _refreshCallbacks;
			_refreshCallbacks = new List<GuildResultCallback>();
			foreach (GuildResultCallback waiting in callbacks)
			{
				waiting(result);
			}
			// Last, as the event manager rebuilds the whole week from the record.
			ProcessGuildEvents();
		});
	}

	internal static void SetCurrentGuild(GuildInfo guild)
	{
		_currentGuild = guild;
		if (CurrentGuildChanged != null)
		{
			CurrentGuildChanged();
		}
	}

	/// <summary>
	/// Hands the current guild's campaign record to the guild event manager, which rebuilds the week from it.
	/// </summary>
	internal static void ProcessGuildEvents()
	{
		if (_currentGuild != null && GuildEventManager.Instance != null)
		{
			GuildEventManager.Instance.Process(_currentGuild.CampaignActions);
		}
	}

	/// <summary>
	/// Stores the local player's campaign entry (playerData, part of CurrentGuild.CampaignActions) with the guild.
	/// </summary>
	public static void TrackEvent(Dictionary<string, object> playerData, Action<CallbackArgs> callback)
	{
		if (_currentGuild == null)
		{
			if (callback != null)
			{
				callback(new GuildProgrammaticResultArgs(Result.Failure, ResultCode.PLAYER_NOT_IN_GUILD));
			}
			return;
		}
		Members.SetData(_currentGuild.Id, playerData, result =>
		{
			if (callback != null)
			{
				callback(result);
			}
		});
	}

	/// <summary>
	/// Counts goods the local player gave to guild requests (playerId: whose request; not kept).
	/// </summary>
	public static void TrackDonated(string playerId, int amount)
	{
		TrackStat("donated", amount);
	}

	/// <summary>
	/// Counts goods the local player collected from guild requests (playerId: who gave; not kept).
	/// </summary>
	public static void TrackReceived(string playerId, int amount)
	{
		TrackStat("received", amount);
	}

	private static void TrackStat(string stat, int amount)
	{
		if (_currentGuild != null && amount > 0)
		{
			Members.AddStat(_currentGuild.Id, stat, amount, null);
		}
	}

	/// <summary>
	/// Posts message to the chat of guild guildId as the local player.
	/// </summary>
	public static void SendCustomMessageToChat(string guildId, GuildChatMessage message)
	{
		string conversationId = GuildChatManager.ConversationIdForGuild(guildId);
		bool followed = SVConversationInfo.Get(conversationId) != null;
		SVConversationInfo.Open(conversationId).SendMessage(message.Text, message.Meta, error =>
		{
			if (error != null)
			{
				Debug.LogError("Guild chat message not sent: " + error);
			}
			// The chat of a guild the player is not in is only written to, not followed.
			if (!followed && GuildChatManager.ChatConversation != SVConversationInfo.Get(conversationId))
			{
				SVConversationInfo.Close(conversationId);
			}
		});
	}

	/// <summary>
	/// Withdraws the local player's open join requests.
	/// </summary>
	public static void DeletePendingRequests()
	{
		RequestedGuildIds.Clear();
		Pending.DeleteMine(null);
	}

	public static void RaiseGuildRejectedJoin(string guildId)
	{
		RequestedGuildIds.Remove(guildId);
		if (GuildRejectedJoin != null)
		{
			GuildRejectedJoin(guildId);
		}
	}

	/// <summary>
	/// Tells the player why the guilds service refused a request.
	/// </summary>
	public static void ShowErrorResultDialog(ResultCode code)
	{
		SVGenericMultifunctionDialog dialog = SVGenericMultifunctionDialog.OpenLocalized("GuildError_Title", "GuildError_" + code, "OK");
		if (dialog != null)
		{
			dialog.DismissOnAnyButton = true;
		}
	}

	/// <summary>
	/// Opens the guild manager, or a dialog saying guilds are locked. With guildId (and showCurrentGuild false)
	/// it opens on that guild: the player's own guild page when it is theirs, its details otherwise.
	/// </summary>
	public static void OpenManagerOrLockedDialog(bool showCurrentGuild = true, string guildId = null)
	{
		if (!IsUnlocked)
		{
			SVGenericMultifunctionDialog locked = SVGenericMultifunctionDialog.OpenLocalized("GuildLocked_Title", "GuildLocked_Body", "OK");
			if (locked != null)
			{
				locked.DismissOnAnyButton = true;
			}
			return;
		}
		if (showCurrentGuild || string.IsNullOrEmpty(guildId) || (_currentGuild != null && _currentGuild.Id == guildId))
		{
			OpenManager(GuildManagerDialog.PanelType.Default, null);
			return;
		}
		Guilds.Get(guildId, result =>
		{
			GuildInfo guild = result.Result == Result.Success && result.ResponseContainer.SingleItem != null ? new GuildInfo(result.ResponseContainer.SingleItem) : null;
			OpenManager(guild != null ? GuildManagerDialog.PanelType.MoreInfo : GuildManagerDialog.PanelType.Default, guild);
		});
	}

	private static void OpenManager(GuildManagerDialog.PanelType panel, GuildInfo guild)
	{
		GuildManagerDialog dialog = SVUIManager.Instance.OpenDialogByProtoIdAndGetComponent<GuildManagerDialog>("GuildManagerDialog");
		if (dialog != null)
		{
			dialog.InitiallyDisplayedPanel = panel;
			dialog.InitiallyDisplayedGuild = guild;
		}
	}
}
