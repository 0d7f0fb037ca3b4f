using System;
using System.Collections.Generic;

/// <summary>
/// A guild chat line read as the guild chat's kinds of message: Type ("chat", "request", "response",
/// "receipt", "rush", "playerJoined", "playerLeft", ...), who it comes from, whom it concerns (ToPlayerId) and
/// its request payload. Type, addressee and payload travel in the conversation message's Meta.
/// </summary>
public class GuildChatMessage
{
	private const string TypeKey = "type";
	private const string ToKey = "toId";
	private const string PayloadKey = "payload";

	/// <summary>
	/// A new message of this type from the local player, to be sent.
	/// </summary>
	public GuildChatMessage(string type)
	{
		Meta = new Dictionary<string, object>();
		Type = type;
		Text = string.Empty;
		FromPlayerId = SVGameManager.PlayerIDString;
		FromZid = FromPlayerId;
		CreationTime = SVTime.CurrentUnix();
	}

	/// <summary>
	/// A received conversation message read as a guild chat message.
	/// </summary>
	public GuildChatMessage(SVConversationMessage message)
	{
		Source = message;
		Meta = new Dictionary<string, object>(message.Meta);
		Text = message.Text;
		FromPlayerId = message.FromPlayerId;
		FromZid = message.FromPlayerId;
		CreationTime = message.CreationTime;
	}

	/// <summary>
	/// The conversation message this was read from; null for one built here.
	/// </summary>
	public SVConversationMessage Source { get; private set; }

	public Dictionary<string, object> Meta { get; private set; }

	public string Text { get; set; }

	public string Type
	{
		get { return WellezoUtil.GetOrDefaultString(Meta, TypeKey, "chat"); }
		set { Meta[TypeKey] = value; }
	}

	public string FromPlayerId { get; set; }

	public string FromZid { get; set; }

	/// <summary>
	/// The player the message concerns: the requester of a request, the answered requester, the kicked member.
	/// </summary>
	public string ToPlayerId
	{
		get { return WellezoUtil.GetOrDefaultString(Meta, ToKey, null); }
		set { Meta[ToKey] = value; }
	}

	public Dictionary<string, object> Payload
	{
		get { return WellezoUtil.GetDictionary(Meta, PayloadKey); }
		set { Meta[PayloadKey] = value; }
	}

	/// <summary>
	/// When it was written, in unix seconds.
	/// </summary>
	public long CreationTime { get; set; }

	public bool FromMyself
	{
		get { return FromPlayerId == SVGameManager.PlayerIDString; }
	}
}
