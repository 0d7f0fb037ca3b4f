/*
 * Marks an inventory transaction as adding to or deducting from stock.
 */
namespace SimCity
{
	public enum InventoryTransactionType
	{
		ADD,
		DEDUCT
	}
}
