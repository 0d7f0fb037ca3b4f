using System.Collections.Generic;
using Wellezo.Core.UnityUtil;

/// <summary>
/// The game's friend append blob manager: besides the transactions, it counts visits to the local player's
/// city in the player's append blob (a visit also leaves a "visitFrom" transaction naming the visitor).
/// </summary>
public class VisitCounterBlobManager : FriendAppendBlobManager
{
	private int _numVisits = -1;

	public override int NumVisits
	{
		get { return _numVisits; }
	}

	/// <summary>
	/// Reads the visit count, then processes the waiting transactions.
	/// </summary>
	protected override void Poll()
	{
		_numVisits = SocialServer.GetVisitCount(SVGameManager.PlayerIDString);
		base.Poll();
	}

	public override void AddVisit(string targetPlayerId, string visitorPlayerId)
	{
		Dictionary<string, object> payload = new Dictionary<string, object>
		{
			{ "action", "visitFrom" },
			{ "playerId", visitorPlayerId },
		};
		SocialServer.AddVisit(targetPlayerId, visitorPlayerId, Json.Serialize(payload));
	}

	public override void CollectVisits()
	{
		SocialServer.ResetVisitCount(SVGameManager.PlayerIDString);
		_numVisits = 0;
	}
}
