/// <summary>
/// A player level record.
/// </summary>
public interface IProtoLevel : IProtoData
{
}
