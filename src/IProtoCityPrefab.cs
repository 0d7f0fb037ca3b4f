/// <summary>
/// A record placed in the city through its prefab.
/// </summary>
public interface IProtoCityPrefab : IProtoPrefab
{
}
