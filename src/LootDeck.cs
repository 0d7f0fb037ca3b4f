using UnityEngine;

public class LootDeck : MonoBehaviour
{
	public string DropTableID
	{
		get;
		set;
	}
	
// Obtain the real reference to the droptable via the ID.
	public ProtoDropTable DropTable
	{
		get { return this.DropTableID != null ? SVProtoDatabase.GetDataByTypeAndId<ProtoDropTable>(this.DropTableID) : null; }
	}

// Roll the deck for the loot.
	public ProtoItemAmount[] PerformRoll()
	{
		// The table is looked up once, so the same instance is used for the empty check and the
		// index.
		ProtoDropTable FoundDropTable = DropTable;
		ProtoItemAmount[] Rewards = null;

		// If the drop table is not null and the table is not empty...
		if (FoundDropTable != null && FoundDropTable.dropItems.Length > 0)
		{
			int dropItemslength = FoundDropTable.dropItems.Length;

			//roll for a card
			int card = DropTableExtensions.GetNextCard( FoundDropTable, dropItemslength );

			Rewards = FoundDropTable.dropItems[card].rewards;
		}
		// Null when the ID is unset or unknown, or when its table has no drop items.
		return Rewards;
	}

}
