using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Rolls of drop tables: a free roll (each roll independent, by the table's drop rates) and a
/// deck draw (LootDeck), where DropTableManager deals the table's drop items as cards from a
/// shuffled deck, so every item comes up in its share before the deck is dealt again.
/// </summary>
public static class DropTableExtensions
{
	/// <summary>
	/// Rolls the table once and appends the rewards of the drop it gives to drops; a null table
	/// gives nothing.
	/// </summary>
	public static void RollForItems(this ProtoDropTable table, GameObject building, ref List<ProtoItemAmount> drops)
	{
		if (drops == null)
		{
			drops = new List<ProtoItemAmount>();
		}
		if (table == null)
		{
			return;
		}
		table.RollForItems(building, ref drops);
	}

	/// <summary>
	/// The index (below numCards) of the table's drop item dealt next from its deck.
	/// </summary>
	public static int GetNextCard(ProtoDropTable table, int numCards)
	{
		if (numCards <= 0)
		{
			return 0;
		}
		if (DropTableManager.Instance == null)
		{
			return Random.Range(0, numCards);
		}
		return DropTableManager.Instance.DealCard(table, numCards);
	}
}
