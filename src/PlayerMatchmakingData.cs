/// <summary>
/// One player matchmaking found.
/// </summary>
public class PlayerMatchmakingData
{
	public PlayerMatchmakingData(string playerId)
	{
		PlayerId = playerId;
	}

	public string PlayerId { get; private set; }
}
