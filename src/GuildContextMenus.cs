using System.Collections.Generic;

/// <summary>
/// Actions offered on players in the guild screens; MakeCSReport sends a report about a player to customer
/// support through the social service.
/// </summary>
public static class GuildContextMenus
{
	/// <summary>
	/// Reports targetPlayerId: category ("profile", "chat"), the reason, the reported message's id if any and
	/// the target's profile data.
	/// </summary>
	public static void MakeCSReport(string targetPlayerId, string category, string reason, string messageId, Dictionary<string, object> data)
	{
		SocialServer.Report(SVGameManager.PlayerIDString, targetPlayerId, category, reason, messageId, data);
	}
}
