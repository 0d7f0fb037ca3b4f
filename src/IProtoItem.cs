/// <summary>
/// An inventory item with an icon.
/// </summary>
public interface IProtoItem : IProtoInventoryItem
{
	string icon { get; }
}
