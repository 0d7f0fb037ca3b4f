namespace Wellezo.Dravalin.GuildsModelV2
{
	/// <summary>
	/// The guilds service's answer to a request: what happened, or why it was refused.
	/// </summary>
	public enum ResultCode
	{
		SUCCESS,
		REQUEST_JOIN_OPEN_GUILD_SUCCEEDED,
		REQUEST_JOIN_CLOSED_GUILD_SUCCEEDED,
		REQUEST_JOIN_INVITE_ACCEPTED,
		NETWORK_ERROR,
		GUILD_NOT_FOUND,
		GUILD_NAME_TAKEN,
		GUILD_FULL,
		PLAYER_ALREADY_IN_GUILD,
		PLAYER_NOT_IN_GUILD,
		REQUEST_NOT_FOUND,
		NOT_AUTHORIZED,
	}
}
