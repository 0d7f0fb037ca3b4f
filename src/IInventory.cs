/// <summary>
/// A named store of item counts.
/// </summary>
public interface IInventory
{
	string GetName();

	int GetCount(string itemName);

	void Add(string itemName, int amount, string reason = "grant/receive", bool allowMaxOverflow = false);
}
