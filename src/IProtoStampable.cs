/// <summary>
/// A record that can be placed repeatedly in one go.
/// </summary>
public interface IProtoStampable : IProtoData
{
	bool IsStampable { get; }
}
