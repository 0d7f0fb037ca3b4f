/// <summary>
/// A record whose building affects the cells around it.
/// </summary>
public interface IProtoAreaOfEffect : IProtoData
{
	ProtoAreaOfEffect areaOfEffect { get; }
}
