using System.Collections.Generic;

/// <summary>
/// A reading position in a conversation: NextMessages hands out the messages that arrived since the last call
/// (all known ones on the first), oldest first.
/// </summary>
public class SVConversationMessageCursor
{
	private readonly SVConversationInfo _conversation;
	private long _lastMessageId;

	public SVConversationMessageCursor(SVConversationInfo conversation)
	{
		_conversation = conversation;
	}

	public List<SVConversationMessage> NextMessages
	{
		get
		{
			List<SVConversationMessage> next = new List<SVConversationMessage>(0);
			foreach (SVConversationMessage message in _conversation.Messages)
			{
				if (message.MessageID > _lastMessageId)
				{
					next.Add(message);
				}
			}
			if (next.Count > 0)
			{
				_lastMessageId = next[next.Count - 1].MessageID;
			}
			return next;
		}
	}
}
