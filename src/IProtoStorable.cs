/// <summary>
/// A record whose building can be put into building storage.
/// </summary>
public interface IProtoStorable : IProtoData
{
	bool storable { get; }
}
