/// <summary>
/// A record whose building spawns peeps.
/// </summary>
public interface IProtoPeepSpawner : IProtoData
{
}
