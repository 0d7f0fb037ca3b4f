/// <summary>
/// Announces every change made to an inventory: OnSVTransactionAdd after items were added,
/// OnSVTransactionRemove after they were taken, with the inventory, the item, the amount that
/// actually moved and the reason given.
/// </summary>
public static class SVTransaction
{
	public delegate void TransactionHandler(string inventoryName, string itemName, int amount, string reason);

	public static event TransactionHandler OnSVTransactionAdd;
	public static event TransactionHandler OnSVTransactionRemove;

	public static void RaiseAdd(string inventoryName, string itemName, int amount, string reason)
	{
		TransactionHandler handler = OnSVTransactionAdd;
		if (handler != null)
		{
			handler(inventoryName, itemName, amount, reason);
		}
	}

	public static void RaiseRemove(string inventoryName, string itemName, int amount, string reason)
	{
		TransactionHandler handler = OnSVTransactionRemove;
		if (handler != null)
		{
			handler(inventoryName, itemName, amount, reason);
		}
	}
}
