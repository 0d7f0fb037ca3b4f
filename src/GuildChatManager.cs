/*
 * Keeps one static conversation matching the player's current guild. On start and on every guild
 * change it opens the conversation for the guild id and closes the previous one; when destroyed it
 * closes it.
 */
using UnityEngine;

/// <summary>
/// Follows the chat of the local player's guild: ChatConversation is that guild's conversation, or null
/// without a guild.
/// </summary>
public class GuildChatManager : MonoBehaviour
{
	private static SVConversationInfo _chatConversation;

	public static SVConversationInfo ChatConversation
	{
		get { return _chatConversation; }
	}

	public static string ConversationIdForGuild(string guildId)
	{
		// For guild id 42 this gives "guild_42".
		return "guild_" + guildId;
	}

	private void Awake()
	{
		GuildManager.CurrentGuildChanged += OnGuildChanged;
		OnGuildChanged();
	}

	private void OnDestroy()
	{
		GuildManager.CurrentGuildChanged -= OnGuildChanged;
		if (_chatConversation != null)
		{
			SVConversationInfo.Close(_chatConversation.Id);
			_chatConversation = null;
		}
	}

	private void OnGuildChanged()
	{
		GuildInfo guild = GuildManager.CurrentGuild;
		string wanted = guild == null ? null : ConversationIdForGuild(guild.Id);
		// Same guild: the open conversation is kept rather than reopened.
		if (_chatConversation != null && _chatConversation.Id == wanted)
		{
			return;
		}
		if (_chatConversation != null)
		{
			SVConversationInfo.Close(_chatConversation.Id);
		}
		_chatConversation = wanted == null ? null : SVConversationInfo.Open(wanted);
	}
}
