using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fetches new messages of every followed conversation from the conversation service every
/// "ConversationPollSeconds" (runtime setting, 2 by default) and hands them to their SVConversationInfo.
/// </summary>
public class SVConversationManager : MonoBehaviour
{
	/// <summary>
	/// How many of the latest messages a newly followed conversation starts with.
	/// </summary>
	public const int InitialHistory = 100;

	private float _nextPoll;

	private void Update()
	{
		if (Time.realtimeSinceStartup < _nextPoll || string.IsNullOrEmpty(SVGameManager.PlayerIDString))
		{
			return;
		}
		_nextPoll = Time.realtimeSinceStartup + SVZRuntime.GetOrDefault("ConversationPollSeconds", 2);
		PollNow();
	}

	public static void PollNow()
	{
		foreach (SVConversationInfo conversation in SVConversationInfo.All)
		{
			List<Dictionary<string, object>> fresh = ChatServer.Read(conversation.Id, conversation.LastMessageID, conversation.LastMessageID == 0 ? InitialHistory : 0);
			if (fresh.Count > 0)
			{
				conversation.Receive(fresh);
			}
		}
	}
}
