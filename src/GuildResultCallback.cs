using Wellezo.Dravalin.GuildsV2;

/// <summary>
/// Called with the outcome of a guild request (join, accept and the like).
/// </summary>
public delegate void GuildResultCallback(CallbackArgs result);
