/// <summary>
/// A record shown through a prefab.
/// </summary>
public interface IProtoPrefab : IProtoData
{
	string prefab { get; }
}
