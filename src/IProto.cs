/// <summary>
/// Marks a game data record.
/// </summary>
public interface IProto
{
}
