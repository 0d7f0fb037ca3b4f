/// <summary>
/// A record that can be held in an inventory, and the inventory it goes to.
/// </summary>
public interface IProtoInventoryItem : IProtoData
{
	string targetInventory { get; }
}
