/*
 * Maps levels to floats through two parallel arrays, where values[i] belongs to levelCutoffs[i].
 * Both lookups fall back to the last entry of values, and they follow the same rules as the row
 * lookups in ProtoCityProjectDataTables.
 */
using ProtoBuf;
using System;
[ProtoDerivedFromData(181,typeof(ProtoData))]
[System.Serializable]
[ProtoContract()]

public class ProtoLevelToValueMapping: ProtoData
{ [ProtoMember(1, IsRequired = true)] 
		public  int[] levelCutoffs;
 [ProtoMember(2, IsRequired = false)] 
		public  float[] values;
public ProtoLevelToValueMapping()
{
}

	/// <summary>
	/// Returns the first value whose cutoff is at or above the given level. With cutoffs 5, 10 and
	/// 20, level 7 returns values[1].
	/// </summary>
	public float GetValueForLevelEqualAndBelow(int level){
		for(int i = 0; i < this.levelCutoffs.Length; i++){
			if(this.levelCutoffs[i] >= level){
				return this.values[i];
			}
		}
		return this.values[this.values.Length-1];
	}
	/// <summary>
	/// Returns the value of the last cutoff at or below the given level, found once a higher cutoff
	/// follows it; if no such cutoff is found, returns the last value.
	/// </summary>
	public float GetValueForLevelEqualAndAbove(int level){
		bool matchFound = false;
		float matchingValue = 0;
		
		for(int i = 0; i < this.levelCutoffs.Length; i++){
			if(this.levelCutoffs[i] <= level){
				matchingValue = this.values[i];
				matchFound = true;
			} else if (this.levelCutoffs[i] > level) {
				if(matchFound){
					return matchingValue;
				}
			}
		}
		return this.values[this.values.Length-1];
	}
}
