// Stand-in for the maker's conversation (chat) service, the far side of SVConversationInfo: an in-process server
// keeping each conversation as one JSON file (conversation_<id>.json: numbered messages and reports) under
// StoreFolder, so a line one player posts is read back by every other player of that conversation.
using System.Collections.Generic;
using System.IO;
using Wellezo.Core.UnityUtil;

public static class ChatServer
{
	private static string _storeFolder;

	/// <summary>
	/// Folder holding the conversation files; by default "chat" under the service host's StoreRoot.
	/// </summary>
	public static string StoreFolder
	{
		get { return _storeFolder ?? Path.Combine(ServiceStandIns.ServiceHost.StoreRoot, "chat"); }
		set { _storeFolder = value; }
	}

	private static string PathOf(string conversationId)
	{
		return Path.Combine(StoreFolder, "conversation_" + conversationId + ".json");
	}

	private static Dictionary<string, object> Load(string conversationId)
	{
		string path = PathOf(conversationId);
		Dictionary<string, object> record = File.Exists(path) ? Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object> : null;
		if (record == null)
		{
			record = new Dictionary<string, object> { { "nextId", 1L }, { "messages", new List<object>() }, { "reports", new List<object>() } };
		}
		return record;
	}

	private static void Save(string conversationId, Dictionary<string, object> record)
	{
		Directory.CreateDirectory(StoreFolder);
		File.WriteAllText(PathOf(conversationId), Json.Serialize(record));
	}

	/// <summary>
	/// Adds a message from fromPlayerId; returns it as stored: { "id", "from", "text", "meta", "ts" (unix ms) }.
	/// </summary>
	public static Dictionary<string, object> Post(string conversationId, string fromPlayerId, string text, Dictionary<string, object> meta)
	{
		Dictionary<string, object> record = Load(conversationId);
		long id = WellezoUtil.GetOrDefaultInt64(record, "nextId", 1L);
		Dictionary<string, object> message = new Dictionary<string, object>
		{
			{ "id", id },
			{ "from", fromPlayerId },
			{ "text", text ?? string.Empty },
			{ "meta", Json.Deserialize(Json.Serialize(meta ?? new Dictionary<string, object>())) },
			{ "ts", System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
		};
		((List<object>)record["messages"]).Add(message);
		record["nextId"] = id + 1;
		Save(conversationId, record);
		return message;
	}

	/// <summary>
	/// Messages with an id above afterId, oldest first, at most the newest `limit` of them.
	/// </summary>
	public static List<Dictionary<string, object>> Read(string conversationId, long afterId, int limit)
	{
		List<Dictionary<string, object>> found = new List<Dictionary<string, object>>();
		foreach (object entry in (List<object>)Load(conversationId)["messages"])
		{
			Dictionary<string, object> message = entry as Dictionary<string, object>;
			if (message != null && WellezoUtil.GetOrDefaultInt64(message, "id", 0L) > afterId)
			{
				found.Add(message);
			}
		}
		if (limit > 0 && found.Count > limit)
		{
			found.RemoveRange(0, found.Count - limit);
		}
		return found;
	}

	public static void Report(string conversationId, long messageId, string reporterId, string reason)
	{
		Dictionary<string, object> record = Load(conversationId);
		((List<object>)record["reports"]).Add(new Dictionary<string, object>
		{
			{ "messageId", messageId }, { "reporter", reporterId }, { "reason", reason ?? string.Empty }, { "ts", System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
		});
		Save(conversationId, record);
	}
}
