/*
 * Tuning tables for city projects: level-to-value mappings for magnetism, rewards and drainer
 * coins, per-tier dictionaries of multipliers and chances, experiment settings, and a list of
 * per-level rows. Both lookups scan dataTableRows in array order and fall back to the last row
 * when no rule picks one. Both throw on an empty or null array.
 */
using ProtoBuf;
using System.Collections.Generic;
[ProtoDerivedFromData(189,typeof(ProtoData))]
[ProtoContract()]

public class ProtoCityProjectDataTables: ProtoData
{ [ProtoMember(1, IsRequired = false)] 
		public  ProtoLevelToValueMapping inventoryMagnetismTable;
 [ProtoMember(2, IsRequired = false)] 
		public  ProtoLevelToValueMapping eventHeartRewardTable;
 [ProtoMember(3, IsRequired = false)] 
		public  ProtoLevelToValueMapping eventXPRewardTable;
 [ProtoMember(4, IsRequired = false)] 
		public  KeyValuePair<float, float>[] rewardTiltingChart;
 [ProtoMember(5, IsRequired = false)] 
		public  Dictionary<ProtoItemTier, float> itemTierMultipliersTable;
 [ProtoMember(9, IsRequired = false)] 
		public  Dictionary<ProtoItemTier, float> gimmeChanceTable;
 [ProtoMember(10, IsRequired = false)] 
		public  Dictionary<ProtoItemTier, float> gimmeChanceTableTimed;
 [ProtoMember(11, IsRequired = false)] 
		public  ProtoLevelToValueMapping drainerCoinRewardTable;
 [SpreadsheetSubtable()]
[ProtoMember(12, IsRequired = false)] 
		public  ProtoCityProjectDataTableRow[] dataTableRows;
 [ProtoMember(13, IsRequired = false)] 
		public  Dictionary<ProtoItemTier, float> proTiersBaseLoad;
 [ProtoMember(14, IsRequired = false)] 
		public  float experimentEventsDifficulty;
 [ProtoMember(15, IsRequired = false)] 
		public  float experimentEventsPushbackFrequency;
 [ProtoMember(16, IsRequired = false)] 
		public  float experimentEventsTimedTime;
 [ProtoMember(17, IsRequired = false)] 
		public  float experimentEventsDaysBetweenNotif;
 [ProtoMember(18, IsRequired = false)] 
		public  Dictionary<ProtoItemTier, float> proTiersStackModifiers;
 [ProtoMember(19, IsRequired = false)] 
		public  bool experimentEventsUseCooldown;
public ProtoCityProjectDataTables()
{
}

	/// <summary>
	/// Returns the first row whose level is at or above the given level, or the last row if there
	/// is none. With levels 5, 10 and 20, level 7 gives row 10 and level 25 gives row 20.
	/// </summary>
	public ProtoCityProjectDataTableRow GetRowForLevelEqualAndBelow(int level){
		for(int i = 0; i < this.dataTableRows.Length; i++){
			if(this.dataTableRows[i].level >= level){
				return this.dataTableRows[i];
			}
		}
		return this.dataTableRows[this.dataTableRows.Length-1];
	}
	/// <summary>
	/// Remembers the latest row at or below the given level and returns it once a later row goes
	/// above that level. With levels 5, 10 and 20, level 12 gives row 10, while level 3 matches
	/// nothing and gives the last row.
	/// </summary>
	public ProtoCityProjectDataTableRow GetRowForLevelEqualAndAbove(int level){
		bool matchFound = false;
		ProtoCityProjectDataTableRow matchingValue = null;
		
		for(int i = 0; i < this.dataTableRows.Length; i++){
			if(this.dataTableRows[i].level <= level){
				matchingValue = this.dataTableRows[i];
				matchFound = true;
			} else if (this.dataTableRows[i].level > level) {
				if(matchFound){
					return matchingValue;
				}
			}
		}
		return this.dataTableRows[this.dataTableRows.Length-1];
	}
}
