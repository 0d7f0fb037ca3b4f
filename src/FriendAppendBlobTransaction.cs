using System.Collections.Generic;

/// <summary>
/// One transaction a player left in another player's append blob: who sent it, for which part of the game
/// (Type, e.g. "socialManager") and its JSON payload.
/// </summary>
public class FriendAppendBlobTransaction
{
	public FriendAppendBlobTransaction(Dictionary<string, object> stored)
	{
		FromPlayerId = WellezoUtil.GetOrDefaultString(stored, "from", string.Empty);
		Type = WellezoUtil.GetOrDefaultString(stored, "type", string.Empty);
		Payload = WellezoUtil.GetOrDefaultString(stored, "payload", string.Empty);
		Timestamp = WellezoUtil.GetOrDefaultInt64(stored, "ts", 0L);
	}

	public string FromPlayerId { get; private set; }

	public string Type { get; private set; }

	/// <summary>
	/// The transaction's data as JSON text.
	/// </summary>
	public string Payload { get; private set; }

	/// <summary>
	/// When it was left, in unix seconds.
	/// </summary>
	public long Timestamp { get; private set; }
}
