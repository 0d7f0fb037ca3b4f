using System.Collections.Generic;

/// <summary>
/// One line of a conversation as the conversation service numbered and stored it.
/// </summary>
public class SVConversationMessage
{
	public SVConversationMessage(string conversationId, Dictionary<string, object> stored)
	{
		ConversationID = conversationId;
		MessageID = WellezoUtil.GetOrDefaultInt64(stored, "id", 0L);
		FromPlayerId = WellezoUtil.GetOrDefaultString(stored, "from", string.Empty);
		Text = WellezoUtil.GetOrDefaultString(stored, "text", string.Empty);
		Meta = WellezoUtil.GetDictionary(stored, "meta") ?? new Dictionary<string, object>();
		CreationTime = WellezoUtil.GetOrDefaultInt64(stored, "ts", 0L) / 1000L;
	}

	public string ConversationID { get; private set; }

	/// <summary>
	/// Position in the conversation; later messages have higher ids.
	/// </summary>
	public long MessageID { get; private set; }

	public string FromPlayerId { get; private set; }

	public string Text { get; private set; }

	/// <summary>
	/// Structured content sent with the text (the guild chat's message type, addressee and payload).
	/// </summary>
	public Dictionary<string, object> Meta { get; private set; }

	/// <summary>
	/// When the service stored the message, in unix seconds.
	/// </summary>
	public long CreationTime { get; private set; }
}
