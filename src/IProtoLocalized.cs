/// <summary>
/// A record with its own localization keys.
/// </summary>
public interface IProtoLocalized : IProtoData
{
	string itemsKey { get; }
	string detailsKey { get; }
}
