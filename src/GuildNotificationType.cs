/// <summary>
/// Kinds of guild notification sent with guild requests.
/// </summary>
public enum GuildNotificationType
{
	RequestDirty
}
