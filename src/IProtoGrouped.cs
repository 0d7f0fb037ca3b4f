/// <summary>
/// A record that belongs to a named group (house, storage, ...).
/// </summary>
public interface IProtoGrouped : IProtoData
{
	string groupName { get; }
}
