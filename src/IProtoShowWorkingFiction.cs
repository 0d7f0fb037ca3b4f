/// <summary>
/// A record a building shows while it works on it.
/// </summary>
public interface IProtoShowWorkingFiction : IProtoData
{
}
