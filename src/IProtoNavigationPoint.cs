/// <summary>
/// A record whose building peeps walk to.
/// </summary>
public interface IProtoNavigationPoint : IProtoData
{
}
