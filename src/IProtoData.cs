/// <summary>
/// A game data record known by its id.
/// </summary>
public interface IProtoData : IProto
{
	string id { get; }
}
