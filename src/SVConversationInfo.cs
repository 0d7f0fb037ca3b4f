using System;
using System.Collections.Generic;

/// <summary>
/// A conversation of the conversation service (a guild's chat) as this device follows it: the messages
/// received so far (SVConversationManager fetches new ones), sending, reporting and the read mark.
/// </summary>
public class SVConversationInfo
{
	private static readonly Dictionary<string, SVConversationInfo> _open = new Dictionary<string, SVConversationInfo>();

	private readonly List<SVConversationMessage> _messages = new List<SVConversationMessage>();

	/// <summary>
	/// Raised for every message newly received in any followed conversation.
	/// </summary>
	public static event Action<SVConversationMessage> OnConversationMessageReceived;

	private SVConversationInfo(string id)
	{
		Id = id;
	}

	public string Id { get; private set; }

	/// <summary>
	/// Received messages, oldest first.
	/// </summary>
	public List<SVConversationMessage> Messages
	{
		get { return _messages; }
	}

	public long LastMessageID
	{
		get { return _messages.Count == 0 ? 0L : _messages[_messages.Count - 1].MessageID; }
	}

	/// <summary>
	/// Highest message id the player has seen.
	/// </summary>
	public long MarkedReadMessageID { get; private set; }

	public int UnreadCount
	{
		get { return _messages.FindAll(m => m.MessageID > MarkedReadMessageID).Count; }
	}

	/// <summary>
	/// The followed conversation with this id; null when it is not followed.
	/// </summary>
	public static SVConversationInfo Get(string conversationId)
	{
		SVConversationInfo conversation;
		return conversationId != null && _open.TryGetValue(conversationId, out conversation) ? conversation : null;
	}

	/// <summary>
	/// Starts following conversationId (or returns the one already followed).
	/// </summary>
	public static SVConversationInfo Open(string conversationId)
	{
		SVConversationInfo conversation = Get(conversationId);
		if (conversation == null)
		{
			conversation = new SVConversationInfo(conversationId);
			_open[conversationId] = conversation;
		}
		return conversation;
	}

	public static void Close(string conversationId)
	{
		_open.Remove(conversationId);
	}

	internal static IEnumerable<SVConversationInfo> All
	{
		get { return new List<SVConversationInfo>(_open.Values); }
	}

	/// <summary>
	/// Takes in messages from the service: those not yet known are added in order and announced.
	/// </summary>
	internal void Receive(List<Dictionary<string, object>> stored)
	{
		foreach (Dictionary<string, object> entry in stored)
		{
			SVConversationMessage message = new SVConversationMessage(Id, entry);
			if (message.MessageID <= LastMessageID)
			{
				continue;
			}
			_messages.Add(message);
			if (OnConversationMessageReceived != null)
			{
				OnConversationMessageReceived(message);
			}
		}
	}

	/// <summary>
	/// Posts text with meta as the signed-in player; callback gets null once it is stored, or why it was not.
	/// The sent message is received like any other.
	/// </summary>
	public void SendMessage(string text, Dictionary<string, object> meta, Action<string> callback)
	{
		string playerId = SVGameManager.PlayerIDString;
		Dictionary<string, object> stored = string.IsNullOrEmpty(playerId) ? null : ChatServer.Post(Id, playerId, text, meta);
		Wellezo.Dravalin.ServiceReplies.Deliver(() =>
		{
			if (stored != null)
			{
				Receive(ChatServer.Read(Id, LastMessageID, 0));
			}
			if (callback != null)
			{
				callback(stored == null ? "Not signed in: the conversation service cannot be reached." : null);
			}
		});
	}

	public void SetMarkedReadMessageID(long messageId)
	{
		if (messageId > MarkedReadMessageID)
		{
			MarkedReadMessageID = messageId;
		}
	}

	public void ReportMessage(SVConversationMessage message, string reason)
	{
		ChatServer.Report(Id, message.MessageID, SVGameManager.PlayerIDString, reason);
	}
}
