/*
 * Shows the guild chat as a scrolling table of tiles and sends the chat messages the player types.
 * Each frame, Update calls UpdateMessages, which drops tiles that are no longer valid and adds
 * tiles for pending guild item requests and join requesters. It then reads new conversation
 * messages from a cursor, gives each a derived id, holds them in deferredMessages and turns them
 * into tiles. allTiles and sortedTiles together track every live tile by id, with sortedTiles in
 * insertion order so the oldest tile can be trimmed first. LateUpdate repositions the table once
 * per dirty frame, and Close runs at most once, after which Update does nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Dravalin.GuildsV2;
using Wellezo.Dravalin.ZLocalization;

public class GuildChatPanel : MonoBehaviour 
{

	public GuildChatContainerPanel MainPanel;
	public UIScrollView draggablePanel;
	public UITable table;
	public UIInput InputField;
	public GameObject	SendMessageContainer;
	public GameObject	SendingMessageContainer;
	public GameObject	SystemMessagePrefab;
	public GameObject	ChatPrefabSelf;
	public GameObject	ChatPrefabOther;
	public GameObject 	JoinRequestPrefab;
	public GameObject	RequestPrefab;
	public GameObject	RequestPrefabFestivals;
	
	public ButtonGuildRequest RequestButton;

	/// <summary>
	/// Conversation and read cursor are rebuilt together by Reset; Update only processes messages
	/// while the cursor is non-null.
	/// </summary>
	private SVConversationInfo chatConversationInfo;
	private SVConversationMessageCursor chatMessageCursor;
	/// <summary>
	/// Live tiles keyed by the id from GetChatMessageId, GetChatMessageIdJoin or
	/// GetChatMessageIdRequest, so a second message with the same id replaces the first tile
	/// instead of adding another.
	/// </summary>
	private Dictionary<string, GuildChatTile> allTiles = new Dictionary<string, GuildChatTile>();
	/// <summary>
	/// Ids in the order AddTile added them; PopTile removes from the front, so the oldest tile goes
	/// first.
	/// </summary>
	private List<string> sortedTiles = new List<string>(0);
	/// <summary>
	/// Parsed messages waiting for a tile, keyed by id; an entry stays here across frames while an
	/// expirable tile still holds its id.
	/// </summary>
	private Dictionary<string,GuildChatMessage> deferredMessages = new Dictionary<string,GuildChatMessage>();
	
	/// <summary>
	/// Used in UpdateMessages with a post-increment compare, so with the value 2 the counts 0, 1
	/// and 2 pass and at most three requesters are checked per frame.
	/// </summary>
	public static int ChatJoinLimit = 2;
	private bool _restrict = true;
	private bool _isLayoutDirty;//True if table needs repositioning.
	
	/// <summary>
	/// Raised after UpdateMessages has marked a batch with at least one non-null message as read.
	/// </summary>
	public static event System.Action OnConversationUpdateComplete;

	private void GuildManager_KickedFromGuild ()
	{
		Close();
	}
		
	protected void OnDestroy()
	{
		if (draggablePanel != null)
		{
			draggablePanel.onDragStarted -= OnDragStarted;
		}

		SocialManager.OnBlockPlayer -= OnBlockPlayer;
		GuildManager.KickedFromGuild -= GuildManager_KickedFromGuild;
	}

	/// <summary>
	/// Any block or unblock rebuilds the whole chat, so tiles from blocked players are left out
	/// when messages are read again.
	/// </summary>
	private void OnBlockPlayer(string playerId, bool blocked)
	{
		Reset();                
	}

	/// <summary>
	/// Replaces the cursor with a new one on the current conversation and destroys every tile; the
	/// loop stops early if PopTile finds nothing to remove, so it cannot spin forever.
	/// </summary>
	private void Reset()
	{
		chatConversationInfo = GuildChatManager.ChatConversation;
		if (chatConversationInfo != null)
		{
			chatMessageCursor = new SVConversationMessageCursor(chatConversationInfo);
		}
		else
		{
			chatMessageCursor = null;
		}
		
		while (allTiles.Count > 0)
		{
			if (!PopTile())	break;
		}
		
		_isLayoutDirty = true;
	}
		
	private void Start()
	{
		// Skips subscriptions and setup when not in play mode, matching the guard in Update.
		if (!Application.isPlaying)
		{
			return;
		}

		if (draggablePanel != null)
		{
			draggablePanel.onDragStarted +=  OnDragStarted;
		}

		SocialManager.OnBlockPlayer += OnBlockPlayer;
		GuildManager.KickedFromGuild += GuildManager_KickedFromGuild;

		Reset();

		if(InputField != null)
		{
			InputField.value = string.Empty;
			InputField.defaultText = ZLoc.T("Dialogs", "GuildChatPanel_TypeHere");
		}
		SetSendMessageState(false);
				
		if (RequestButton != null)
		{
			int limit = GuildBuildingComponent.GetGoodsRequestLimit();
			ProtoItemAmount amount = new ProtoItemAmount(InventoryHelper.GOODS_ITEM_NAME, limit);
			
			// The parent transform is captured here at Start time, so the request button callback
			// reopens guild chat under that same parent later.
			Transform old = null;
			if (MainPanel != null && MainPanel.Content != null)
				old = MainPanel.Content.transform.parent;
			
			RequestButton.Init(GuildRequestsManager.RequestCategory.Basic, amount, () => {
				if (old != null)
					TabbedConversationCell.ShowGuildChat(old);
				});
		}

		// Member list is refreshed so the GetMember checks in HandleRequest and CreateRequestTile
		// see current members.
		if (GuildManager.CurrentGuild != null)
		{
			GuildManager.CurrentGuild.RefreshMembers();
		}
	}
	
	private void Update()
	{
		if (!Application.isPlaying)
		{
			return;
		}
	
		// After Close has started, no more messages are read and no more tiles are created.
		if (closing == true)	return;
		
		if (GuildChatManager.ChatConversation == null)
		{
			Close();
			return;
		}
		
		// On failed connectivity the panel closes first, then shows a toaster that lasts 5.
		if (SocialManager.FastConnectivityCheck() == false)
		{
			Close();
			UIPrefabHelper.ShowInfoToaster(ZLoc.T("Dialogs", "MDSToaster_Title"), ZLoc.T2("Dialogs", "MDSToaster_Description"), 5);
			return;
		}

		if (table != null && chatMessageCursor != null)
		{
			UpdateMessages(chatConversationInfo, chatMessageCursor);
		}

		// Trimming only runs on frames where the layout has changed; it removes the oldest tiles
		// until at most ChatTileLimit (100) remain.
		if (_isLayoutDirty && table != null)
		{
			while (allTiles.Count > ChatTileLimit)
			{
				if (!PopTile())	break;
			}
		}
	}
	
    string GetChatMessageIdJoin(string playerId)
    {
        return playerId;
    }
    
    string GetChatMessageIdRequest(string playerId, string payloadId)
    {
        return playerId + "_" + payloadId;
    }
    
    /// <summary>
    /// Derives the dedupe key for a conversation message; a null result makes UpdateMessages skip
    /// the message.
    /// </summary>
    string GetChatMessageId(GuildChatMessage gcm)
    {
        // The counter is bumped even for messages that are later skipped, so counters in ids and
        // names need not be consecutive.
        ChatTileCount++;
		switch (gcm.Type)
		{
		case "playerJoinedRequest":
			{
				return GetChatMessageIdJoin(gcm.FromPlayerId);
			}
		case "receipt":
		case "response":
		case "request":
			{
				// Request, response and receipt messages for the same target player and payload
				// share one id, for example "p1_x" for player "p1" and payload "x", so each
				// replaces the tile of the one before.
				return GetChatMessageIdRequest(gcm.ToPlayerId, new GuildRequestsManager.Payload(WellezoUtil.GetDictionary(gcm.Meta, "payload")).Id);
			}
		case "rush":
			{
				// Rush messages never get a tile.
				return null;
			}
		default:
			{
				// Other types get a unique, zero-padded id; CreationTime 1234 with counter 5 gives
				// "0000001234_00000005_chat".
				return string.Format("{0:D10}_{1:D8}_chat", System.Convert.ToInt64(gcm.CreationTime), ChatTileCount);
			}
		}
    }

	/// <summary>
	/// Works in a fixed order: drop invalid tiles, add request and requester tiles that are not yet
	/// shown, read new messages into deferredMessages, build tiles from them, then mark the batch
	/// read.
	/// </summary>
	void UpdateMessages(SVConversationInfo conversationInfo, SVConversationMessageCursor messageCursor)
	{
		// Keys are collected first and removed afterwards, because allTiles cannot be changed
		// while it is being enumerated.
		List<string> tileToRemove = new List<string>(0); 
		foreach(var kvp in allTiles)
		{
			if (kvp.Value.IsValid())	continue;
			
			tileToRemove.Add(kvp.Key);
		}
		
		foreach(var id in tileToRemove)
		{
			var tile = allTiles[id];
			RemoveTile(tile);
			_isLayoutDirty = true;
		}
		
		if (GuildRequestsManager.Instance != null && GuildManager.CurrentGuild != null)
		{
			List<GuildRequestsManager.Request> requests = GuildRequestsManager.Instance.GetAllRequests();
			foreach (GuildRequestsManager.Request request in requests)
			{
                string id = GetChatMessageIdRequest(request.playerId, request.Payload.Id);
                if (allTiles.ContainsKey(id) == true)	continue;
                
				HandleRequest(request, id);
			}
		}
		
		if (GuildManager.CurrentGuild != null)
		{
			// Only leaders refresh the requester list here, and HandleRequester also returns early
			// for non-leaders.
			if (GuildManager.CurrentGuild != null && GuildManager.CurrentGuild.LocalPlayerIsLeader)
			{
				GuildManager.CurrentGuild.RefreshRequesters(null, false);
			}
			
			int requesterCount = 0;
			foreach (var requester in GuildManager.CurrentGuild.Requesters)
			{
				if (requesterCount++ > ChatJoinLimit)	break;
				
                string id = GetChatMessageIdJoin(requester.Id);
                if (allTiles.ContainsKey(id) == true)	continue;
                
				HandleRequester(requester.Id, id);
			}
		}

		bool valid = false;
		long readId = 0;
		// Only the messages the cursor has not handed out before; null entries are skipped and do
		// not count as a valid batch.
		var response = messageCursor.NextMessages;
		foreach (SVConversationMessage acm in response)
		{
			if (acm == null) continue;
			
			valid = true;
			
			// readId ends up as the highest MessageID in the batch, and that value is passed to
			// SetMarkedReadMessageID.
			if (readId < acm.MessageID)
				readId = acm.MessageID;
			
			GuildChatMessage parsed = new GuildChatMessage(acm);
			
			// Messages created before the local player joined the guild are dropped, as is
			// everything while there is no guild or local player.
			if (GuildManager.CurrentGuild == null || GuildManager.CurrentGuild.LocalPlayer == null || parsed.CreationTime < GuildManager.CurrentGuild.LocalPlayer.JoinDateMilliseconds)	
				continue;
			
			string id = GetChatMessageId(parsed);
			if (string.IsNullOrEmpty(id))	continue;
			
			// A later message with the same id overwrites an earlier one in the same batch, so
			// only the last one gets a tile.
			deferredMessages[id] = parsed;			
		}
		
		List<string> cache = new List<string>(0);
		foreach(var kvp in deferredMessages)
		{
			GuildChatTile tile;
			if (allTiles.TryGetValue(kvp.Key, out tile))
			{
				// While an expirable tile from the request or requester lists holds this id, the
				// message waits; it stays in deferredMessages until that tile fails IsValid and is
				// removed.
				if (tile.CanExpire)
					continue;

				Destroy(tile.gameObject);
				allTiles.Remove(kvp.Key);
				sortedTiles.Remove(kvp.Key);//repopulated by AddTile()
			}
			// Marked for removal before the tile is built, so a message that CreateChatMessageTile
			// ignores (blocked sender, unhandled type) is still dropped.
			cache.Add(kvp.Key);
			
			CreateChatMessageTile(kvp.Value, kvp.Key);
		}
		
		foreach(var id in cache)
		{
			deferredMessages.Remove(id);
		}
				
		if (valid && conversationInfo != null)
		{
			conversationInfo.SetMarkedReadMessageID(readId);
			
			if (OnConversationUpdateComplete != null)
			{
				OnConversationUpdateComplete();
			}
		}
		
		// Stays false during the first pass, so the backlog loaded on opening plays no sounds;
		// later tiles do.
		playSoundsOnInboundMessages = true;
	}

	//Add this flag to gets around an NGUI behaviour
	//where dragging will run OutsizeOfBounds coroutine
	//forever until panel has been restricted.
	private void LateUpdate()
	{
		// Restricting continues every frame until OnDragStarted clears _restrict.
		if (_restrict && draggablePanel != null)
			draggablePanel.RestrictWithinBounds(false, true, false);

		if (_isLayoutDirty && table != null)
		{
			table.Reposition();
			draggablePanel.ResetPosition();
			_isLayoutDirty = false;
		}
	}

	/// <summary>
	/// When the user manually drags the panel,
	/// revert back to draggable mode.
	/// </summary>
	void OnDragStarted()
	{
		_restrict = false;
	}
	
	/// <summary>
	/// Removes the first listed tile that still exists and returns true, or false when there is
	/// nothing to remove.
	/// </summary>
	bool PopTile()
	{
		if (allTiles == null || allTiles.Count <= 0)	return false;
		
		for (int i = 0; i < sortedTiles.Count; ++i)
		{
			string id = sortedTiles[i];
			if (id == null)	continue;
			
			GuildChatTile tile = allTiles[id];
			if (tile == null)	continue;
			
			RemoveTile(tile);
			
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Removes the tile from both collections by its UniqueId, so the two stay in step, and then
	/// destroys its GameObject.
	/// </summary>
	void RemoveTile(GuildChatTile tile)
	{
		string id = tile.UniqueId;
		allTiles.Remove(id);
		sortedTiles.Remove(id);
		Destroy(tile.gameObject);
	}
	
	/// <summary>
	/// If the id already has a tile, the old one is destroyed and the id moves to the end of
	/// sortedTiles, making the new tile the newest for trimming.
	/// </summary>
	void AddTile(GuildChatTile tile, string id)
	{
		tile.UniqueId = id;
	    GuildChatTile old;
        if (allTiles.TryGetValue(id, out old) && old != null)
	    {
            sortedTiles.Remove(id);
            Destroy(old.gameObject);
        }

        allTiles[id] = tile;
        sortedTiles.Add(id);
        ChatTileCount++;
		_isLayoutDirty = true;
	}
	
	/// <summary>
	/// Builds a join-request tile with leader buttons; it is keyed by player id, so each requester
	/// has at most one tile.
	/// </summary>
	void HandleRequester(string playerId, string id)
	{
        if (GuildManager.CurrentGuild.LocalPlayerIsLeader == false)	return;
        if (SocialManager.Instance.IsBlocked(playerId))	return;
        

        var tile = CreateJoinRequestTile(true, playerId);
        if (tile != null)
        {
            // The "c_" prefix with the current unix time and tile counter names requester tiles
            // apart from the "a_" and "b_" names given to other tiles.
            tile.name = string.Format("c_{0:D10}_{1:D8}_chat", SVTime.CurrentUnix(), ChatTileCount);
			AddTile(tile, id);
		}
	}
	
	/// <summary>
	/// Builds a tile from a live item request rather than a chat message; it is marked CanExpire so
	/// a chat message with the same id waits until this tile stops being valid.
	/// </summary>
	void HandleRequest(GuildRequestsManager.Request request, string id)
	{
		if (request == null)	return;
		if (request.Payload.Amount <= 0)	return;
		
		GuildRequestsManager.RequestCategory category;
		if (!request.Payload.GetCategory(out category))
			return;
		
		// Festival requests are shown whatever their guildId; other categories must belong to the
		// current guild.
		if (category != GuildRequestsManager.RequestCategory.Festival && 
		    request.guildId != GuildManager.CurrentGuild.Id)		return;

        if (GuildManager.CurrentGuild.GetMember(request.playerId) == null)	return;//not member
		
        if (!GuildChatRequestTile.IsValid(request))	return;

		GameObject prefab = category == GuildRequestsManager.RequestCategory.Festival ? RequestPrefabFestivals : RequestPrefab;
        if (prefab == null)	return;
		
		GameObject tileGo = table.gameObject.AddChild(prefab);
		var tile = tileGo.GetComponent<GuildChatRequestTile>();
        if (tile != null)
        {
            // A synthetic request message is built so the tile can use the same SetMessage path as
            // requests that arrive through chat.
            GuildChatMessage acm = new GuildChatMessage("request");
            acm.FromZid = request.playerId;
            acm.CreationTime = request.Payload.Timestamp;
            acm.FromPlayerId = request.playerId;
            acm.ToPlayerId = request.playerId;
            acm.Meta["payload"] = request.meta;
            tile.SetMessage(acm);
            tile.CanExpire = true;
            tile.CloseParentDialog = Close;
			// Names start with "a" for the local player's own requests and "b" for other players'
			// requests.
			string t = request.playerId == SVGameManager.PlayerIDString ? "a" : "b";
            tile.name = string.Format("{0}_{1:D10}_{2:D8}_chat", t, request.Payload.Timestamp, ChatTileCount);
			
			AddTile(tile, id);
        }
    }
	
	/// <summary>
	/// This method is responsible for modifing and rendering
	/// each individual message received.
	/// </summary>
	/// <param name="acm">The message to be rendered.</param>
	private void CreateChatMessageTile(GuildChatMessage acm, string id)
	{
		// Tiles that are still null after the switch (unhandled types or filtered cases) are not
		// added.
		GuildChatTile tile = null;
		
		if (SocialManager.Instance.IsBlocked(acm.FromPlayerId))	return;

		switch (acm.Type)
		{
		case "chat":
			{
				tile = CreateChatTile(acm);
			}
			break;
		case "playerCreated":
			{
				tile = CreateSystemMessageTile(true, acm, "GuildChatPanel_PlayerCreated");
				if (GuildManager.CurrentGuild != null)
				{
					GuildManager.CurrentGuild.RefreshMembers();
				}
			}
			break;
		case "playerJoined":
			{
				tile = CreateSystemMessageTile(true, acm, "GuildChatPanel_PlayerJoined");
				if (GuildManager.CurrentGuild != null)
				{
					GuildManager.CurrentGuild.RefreshMembers();
				}
			}
			break;
		case "playerAccept":
			{
				tile = CreateSystemMessageTile(true, acm, "GuildChatPanel_PlayerJoined");
				if (GuildManager.CurrentGuild != null)
				{
					GuildManager.CurrentGuild.RefreshMembers();
				}
			}
			break;
		case "playerDeny":
			{
				tile = CreateSystemMessageTile(false, acm, "GuildChatPanel_PlayerDeny");
			}
			break;
		case "playerLeft":
			{
				// Leave notices are shown only to the leader, but every member refreshes the
				// member list.
				if (GuildManager.CurrentGuild.LocalPlayerIsLeader)
				{
					tile = CreateSystemMessageTile(false, acm, "GuildChatPanel_PlayerLeft");
				}
				if (GuildManager.CurrentGuild != null)
				{
					GuildManager.CurrentGuild.RefreshMembers();
				}
			}
			break;
		case "playerKicked":
			{
				tile = CreateSystemMessageTile(false, acm, "GuildChatPanel_PlayerKicked");
				if (GuildManager.CurrentGuild != null)
				{
					GuildManager.CurrentGuild.RefreshMembers();
				}
			}
			break;
		case "playerJoinedRequest":
			{
				// Leaders see join requests through HandleRequester instead, so the chat message
				// shows only a read-only tile to other members.
				if (GuildManager.CurrentGuild.LocalPlayerIsLeader == false)
				{
					tile = CreateJoinRequestTile(false, acm.FromPlayerId);
				}

			}
			break;
		case "request":
			{
				tile = CreateRequestTile(acm);
			}
			break;
		case "response":
			{
				// A response tile is shown only to the player it is addressed to, and a receipt
				// only to the player who sent it.
				if (acm.ToPlayerId == SVGameManager.PlayerIDString)
				{
					tile = CreateRequestTile(acm);
				}
			}
			break;
		case "receipt":
			{
				if (acm.FromPlayerId == SVGameManager.PlayerIDString)
				{
					tile = CreateRequestTile(acm);
				}
			}
			break;
		}

		if (tile == null)	return;
        tile.name = string.Format("a_{0:D10}_{1:D8}_chat", System.Convert.ToInt64(acm.CreationTime), ChatTileCount);
        AddTile(tile, id);
	}

	/// <summary>
	/// isLeader true gives the accept and deny buttons and makes the tile expirable; false is the
	/// display-only form.
	/// </summary>
	private GuildChatJoinTile CreateJoinRequestTile(bool isLeader, string playerId)
	{
		GuildChatJoinTile tile = table.gameObject.AddChild(JoinRequestPrefab)
			.GetComponent<GuildChatJoinTile>();
		tile.IsLeader = isLeader;
		tile.CanExpire = isLeader;
		tile.SetPlayerId(playerId);

		// Shared by accept and deny: on success the requester list is refreshed; on failure the
		// result code is shown in an error dialog.
		GuildResultCallback finish = delegate(CallbackArgs result)
		{
			if (result.Result == DRAVALIN_RESULT_CODE.RESULT_SUCCESS)
			{
				if (GuildManager.CurrentGuild != null)
				{
					GuildManager.CurrentGuild.RefreshRequesters(null, true);
				}
			}
			else
			{
				GuildManager.ShowErrorResultDialog(result.ResponseCodeAsEnum);
			}
		};
		
		// Clearing IsLeader takes the buttons away before the server answers, and marking the
		// layout dirty lets the table reflow.
		tile.OnJoinButton += () => {
			_isLayoutDirty = true;
			tile.IsLeader = false;
			GuildManager.CurrentGuild.AcceptRequest(playerId, finish);
		};
		
		tile.OnRejectButton += () => {
			_isLayoutDirty = true;
			tile.IsLeader = false;
			GuildManager.CurrentGuild.DenyRequest(playerId, finish);
		};
		
		if (playSoundsOnInboundMessages)
			SVEngineNotifications.RaiseSound("sndCoopRecvMessage");
		return tile;
	}

	private GuildChatSystemTile CreateSystemMessageTile(bool goodThing, GuildChatMessage acm, string messageLocKey)
	{
		var fromPlayerId = acm.FromPlayerId;
		// For system events with no target the sender is used as the subject too, so at least one
		// name can be filled in.
		var toPlayerId = string.IsNullOrEmpty(acm.ToPlayerId) ? acm.FromPlayerId : acm.ToPlayerId;

		GuildChatSystemTile tile = table.gameObject.AddChild(SystemMessagePrefab)
			.GetComponent<GuildChatSystemTile>();
		tile.IsGood = goodThing;

		// The description first uses placeholder names and is rewritten once both players have
		// loaded.
		string fromName = ZLoc.T("Dialogs", "UnknownPlayer");
		string toName = ZLoc.T("Dialogs", "UnknownPlayer");
		
		tile.description = ZLoc.T2("Dialogs", messageLocKey,
			"fromName", fromName,
			"toName", toName);
		
		// The target player loads first and the sender after it; each step checks whether the
		// panel or tile has been destroyed, which Unity reports as equal to null.
		tile.SetPlayerId(toPlayerId, (Friend toFriend) =>
		{
			if (this == null || tile == null) return;

			tile.EnsureFriendIsLoaded(fromPlayerId, (Friend fromFriend) =>
			{
				if (this == null || tile == null) return;

				string fromN = ZLoc.T("Dialogs", "UnknownPlayer");
				if (fromFriend != null)
				{
					fromN = fromFriend.AnonymousOrCityName;
				}

				string toN = ZLoc.T("Dialogs", "UnknownPlayer");
				if (toFriend != null)
				{
					toN = toFriend.AnonymousOrCityName;
				}

				tile.description = ZLoc.T2("Dialogs", messageLocKey,
					"fromName", fromN,
					"toName", toN);
			}
			);
		}
		);
		
		if (playSoundsOnInboundMessages)
			SVEngineNotifications.RaiseSound("sndCoopRecvMessage");
		return tile;
	}

    private GuildChatMessageTile CreateChatTile(GuildChatMessage message)
    {
        // The self or other prefab is chosen by sender, and only messages from others play the
        // receive sound.
        GameObject prefab = message.FromMyself ? ChatPrefabSelf : ChatPrefabOther;
        var tileGo = table.gameObject.AddChild(prefab);
        var tile = tileGo.GetComponent<GuildChatMessageTile>();
        tile.SetMessage(message);
        
        if (playSoundsOnInboundMessages && message.FromMyself == false)
            SVEngineNotifications.RaiseSound("sndCoopRecvMessage");
        
        return tile;
    }

    /// <summary>
    /// Returns null, so no tile is added, when there is no guild, the target is not a member, the
    /// payload fails IsSatisfied, the category cannot be read or the prefab is missing.
    /// </summary>
    private GuildChatRequestTile CreateRequestTile(GuildChatMessage message)
	{
		if (GuildManager.CurrentGuild == null)	return null;
        if (GuildManager.CurrentGuild.GetMember(message.ToPlayerId) == null) return null;//not member
		GuildRequestsManager.Payload payload = new GuildRequestsManager.Payload(WellezoUtil.GetDictionary(message.Meta, "payload"));
        if (payload == null || !GuildChatRequestTile.IsSatisfied(payload))	return null;
			
		GuildRequestsManager.RequestCategory category;
		if (!payload.GetCategory(out category))
			return null;

		GameObject prefab = category == GuildRequestsManager.RequestCategory.Festival ? RequestPrefabFestivals : RequestPrefab;
		if (prefab == null)	return null;
		
		GameObject requestTileGameObject = table.gameObject.AddChild(prefab);
		GuildChatRequestTile requestTile = requestTileGameObject.GetComponent<GuildChatRequestTile>();
		requestTile.SetMessage(message);
		requestTile.CloseParentDialog = Close;
		return requestTile;
	}

	public void OnSendClicked()
	{
		//If something goes wrong on this call...
		//block the user from being softlocked.
		try
		{
			Debug.Log(InputField.value);
		}
		catch(System.Exception exception)
		{
			SVDebugLog.SplunkLogSampled("OnSendClicked exception: " + exception.ToString());
			InputField.value = string.Empty;
			return;
		}
		
		// The input is cleared only when a send has started; an empty message or a missing
		// conversation leaves the text in place.
		if (SendTextMessage(InputField.value))
		{
			InputField.value = string.Empty;
		}
	}

	/// <summary>
	/// Shows the sending container while a send is waiting for its callback and the send controls
	/// otherwise; the input text is cleared both times.
	/// </summary>
	private void SetSendMessageState(bool isSendingMessage)
	{
		if (SendingMessageContainer != null)
		{
			SendingMessageContainer.SetActive(isSendingMessage);
		}
		if (SendMessageContainer != null)
		{
			SendMessageContainer.SetActive(!isSendingMessage);
		}
		if (InputField != null)
		{
			InputField.value = string.Empty;
		}
	}

	/// <summary>
	/// Upper bound used by the trimming loop in Update.
	/// </summary>
	private static int ChatTileLimit = 100;
	/// <summary>
	/// Incremented both when an id is derived and when a tile is added; it feeds tile names and
	/// default ids.
	/// </summary>
	private int ChatTileCount = 0;
	private bool playSoundsOnInboundMessages;
	private bool closing;
	
	#region Message Send Methods
	/// <summary>
	/// Given a string, attempts to construct an outgoing GuildChatMessage item.
	/// </summary>
	/// <param name="text"></param>
	/// <returns>True if the message was sent, false if the text is empty or there is no conversation.</returns>
	private bool SendTextMessage(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return false;
		}
		
		if (chatConversationInfo != null)
		{
			GuildChatMessage acm = new GuildChatMessage("chat");
			acm.Text = text;
			
			// Send controls are swapped out until the callback runs, whether the send succeeded or
			// failed.
			SetSendMessageState(true);
			SendMessage (acm, delegate(string errorMessage)
		    {
				// The panel may be destroyed before the server answers; Unity's null check on this
				// covers that case.
				if (this == null)	return;
				
				if (errorMessage != null)
				{
					Debug.LogError("SendTextMessage Error: " + errorMessage);
					UIPrefabHelper.ShowInfoToaster(string.Empty, ZLoc.T("Dialogs", "GuildChatPanel_FailedToSendMessage"), 5);
				}
				else
				{
					SVEngineNotifications.RaiseSound("sndCoopSendMessage");
				}
				SetSendMessageState(false);
			});
			
			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Sends a message to the chat conversation.
	/// </summary>
	/// <param name="acm"></param>
	/// <param name="callback"></param>
	private void SendMessage(GuildChatMessage acm, System.Action<string> callback = null)
	{
		// With no conversation nothing is sent and the callback never runs.
		if (chatConversationInfo != null)
		{
			chatConversationInfo.SendMessage(acm.Text, acm.Meta, (errorMessage) =>
			{
				if (callback != null)
				{
					callback(errorMessage);
				}
				else if (errorMessage != null)
				{
						Debug.LogError(errorMessage);
				}
			});
		}
	}
	#endregion
	
	private void Close()
	{
		// The flag makes repeat calls from Update, the kick event or tile callbacks do nothing
		// after the first.
		if (closing == true)	return;
		closing = true;
		
		if (MainPanel != null)
		{
			MainPanel.Close(true);
		}
	}

}
