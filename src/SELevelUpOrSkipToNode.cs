/*
 * Levels the player up to targetLevel by granting Xp or, if already at or past it, skips the
 * owning sequence to nodeToSkipTo; it finishes right away in both cases.
 */
using UnityEngine;

public class SELevelUpOrSkipToNode : SVSequenceEffect {
	public SVSequenceNodeController nodeToSkipTo;
	public int targetLevel;
	
	protected override void OnStart() {
		int currLevel = SVLevelManager.Instance.Level;
		
		if(currLevel < targetLevel) {
			ProtoLevel proto = SVProtoDatabase.GetProtoLevelForLevel(targetLevel);
			if(proto != null) {
				int currXp = InventoryHelper.GetItemCount("Xp");
				// Grants only the shortfall: a requirement of 500 with 120 held adds 380 Xp.
				ProtoItemAmount itemAmount = new ProtoItemAmount("Xp", proto.xpRequirement - currXp);
				InventoryHelper.AddItem(itemAmount, "FTUE_LevelUp", HudResourceUpdateActionType.Doober, string.Empty, (GameObject)null);
			}
		}
		else {
			Owner.SkipToNode(nodeToSkipTo);
		}
		
		Finish();
	}
}
