/*
 * Reads and writes single fields of proto configuration objects, addressed by paths of numeric
 * field ids, as extension methods on a static partial class. Each OverrideValue and GetValue pair
 * calls SplitField to take the leading id off the path, switches on it, and then either converts
 * the value into the matching field or returns that field boxed as object. When a field holds a
 * nested object or a list, the rest of the path is passed down. A list case first calls SplitField
 * again to get the element index, and the element's own overload reads the remainder, so one path
 * can walk several levels. OverrideValue ignores ids it does not list, and GetValue returns null
 * for them.
 */
using System;

public static partial class SVProtoSerializer2Overrides
{	
	
	#region ProtoDefconValues
	
	/// <summary>
	/// Writes one ProtoDefconValues field chosen by the leading id, from 1 to 15. The value is
	/// converted with System.Convert, so a string such as "30" or a boxed double is accepted for an
	/// int field. Any id outside 1 to 15 falls through the switch, and nothing changes.
	/// </summary>
	public static void OverrideValue(this ProtoDefconValues pd, string field, object val)
	{
		// SplitField returns the leading id and puts the rest of the path back into field. Every
		// case here is a scalar, so that remainder is not used.
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    // Convert.ToInt32 rounds a fractional value to the nearest even integer on a tie. For
		    // example, 2.5 becomes 2 and 3.5 becomes 4. A value outside the int range throws
		    // OverflowException.
		    case 1: pd.numPeeps = Convert.ToInt32(val);
		        break;
		    case 2: pd.numCars = Convert.ToInt32(val);
		        break;
		    case 3: pd.numTrees = Convert.ToInt32(val);
		        break;
		    // Convert.ToBoolean accepts "True" or "false" in any letter case, and it turns any
		    // nonzero number into true. Any other string throws FormatException.
		    case 4: pd.showVignette = Convert.ToBoolean(val);
		        break;
		    case 5: pd.showFog = Convert.ToBoolean(val);
		        break;
		    case 6: pd.showClouds = Convert.ToBoolean(val);
		        break;
		    case 7: pd.showEffects = Convert.ToBoolean(val);
		        break;
		    case 8: pd.showDOF = Convert.ToBoolean(val);
		        break;
		    case 9: pd.shaderLOD = Convert.ToInt32(val);
		        break;
		    case 10: pd.qualitySetting = Convert.ToInt32(val);
		        break;
		    // Convert.ToSingle narrows a double to float, so a value given as a double can lose
		    // precision.
		    case 11: pd.zoomLimitFactor = Convert.ToSingle(val);
		        break;
		    case 12: pd.fovFactor = Convert.ToSingle(val);
		        break;
		    case 13: pd.cameraRotateLimitFactor = Convert.ToSingle(val);
		        break;
		    case 14: pd.meshMergeEnabled = Convert.ToBoolean(val);
		        break;
		    case 15: pd.targetFrameRate = Convert.ToInt32(val);
		        break;
		}
	}

	/// <summary>
	/// Returns the field selected by the leading id, boxed as object. Callers must unbox with the
	/// field's exact type: (int) for numPeeps and (float) for fovFactor. Unboxing a boxed float as
	/// double throws InvalidCastException.
	/// </summary>
	public static object GetValue(this ProtoDefconValues pd, string field)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: return pd.numPeeps;
		    case 2: return pd.numCars;
		    case 3: return pd.numTrees;
		    case 4: return pd.showVignette;
		    case 5: return pd.showFog;
		    case 6: return pd.showClouds;
		    case 7: return pd.showEffects;
		    case 8: return pd.showDOF;
		    case 9: return pd.shaderLOD;
		    case 10: return pd.qualitySetting;
		    case 11: return pd.zoomLimitFactor;
		    case 12: return pd.fovFactor;
		    case 13: return pd.cameraRotateLimitFactor;
		    case 14: return pd.meshMergeEnabled;
		    case 15: return pd.targetFrameRate;
		    default: return null;
		}
	}
	#endregion
	
	#region ProtoDefconDevice
	
	/// <summary>
	/// Writes one ProtoDefconDevice field: id 1 for the level, id 2 for the description, id 3 for
	/// the frame rate. Other ids are ignored.
	/// </summary>
	public static void OverrideValue(this ProtoDefconDevice pd, string field, object val)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: pd.defconLevel = Convert.ToInt32(val);
		        break;
		    // Convert.ToString on a null object returns an empty string, not null, so description
		    // cannot be set to null through this path.
		    case 2: pd.description = Convert.ToString(val);
		        break;
		    case 3: pd.targetFrameRate = Convert.ToInt32(val);
		        break;
		}
	}

	/// <summary>
	/// Reads the same three ids that OverrideValue writes.
	/// </summary>
	public static object GetValue(this ProtoDefconDevice pd, string field)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: return pd.defconLevel;
		    case 2: return pd.description;
		    case 3: return pd.targetFrameRate;
		    // The description can itself be null, so a null result does not on its own show that
		    // the id was unknown.
		    default: return null;
		}
	}
	#endregion
	
	#region ProtoGoal
	
	/// <summary>
	/// Writes one ProtoGoal field. Ids 3 to 6 do not set a value directly; they forward the rest of
	/// the path into nested data. Id 3 goes to the single requirements object, and ids 4 to 6 go to
	/// an element of a list chosen by a second index.
	/// </summary>
	public static void OverrideValue(this ProtoGoal pd, string field, object val)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: pd.autoStart = Convert.ToBoolean(val);
		        break;
		    // This is an unboxing cast, not a conversion. val must be a boxed int, so a boxed
		    // long, short or string throws InvalidCastException. Any int is accepted, even one
		    // that matches no named GoalType member.
		    case 2: pd.goalType = (GoalType)(int)val;
		        break;
		    // No index is taken here. The whole remainder goes to the requirements overload, which
		    // calls SplitField again for its own id.
		    case 3: pd.requirements.OverrideValue(field, val); break;
		    // The second SplitField reads the element index and leaves the rest for the element.
		    // For a path whose ids are 4, then 2, then 1, this case writes field 1 of rewards[2].
		    // The index is used as it is, so it must lie inside the list's current bounds.
		    case 4: { int id = SplitField(field, out field); pd.rewards[id].OverrideValue(field, val); break; }
		    case 5: { int id = SplitField(field, out field); pd.rewardTable[id].OverrideValue(field, val); break; }
		    case 6: { int id = SplitField(field, out field); pd.tasks[id].OverrideValue(field, val); break; }
		    case 7: pd.peepID = Convert.ToString(val);
		        break;
		    case 8: pd.showFTUEArrows = Convert.ToBoolean(val);
		        break;
		    case 9: pd.isDismissable = Convert.ToBoolean(val);
		        break;
		    case 10: pd.isChallenge = Convert.ToBoolean(val);
		        break;
		    case 11: pd.introPeepID = Convert.ToString(val);
		        break;
		}
	}

	/// <summary>
	/// Mirrors OverrideValue with the same ids and the same nesting. A nested read returns whatever
	/// the inner GetValue returns, including null for an id that the inner type does not list.
	/// </summary>
	public static object GetValue(this ProtoGoal pd, string field)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: return pd.autoStart;
		    // Returns goalType as a boxed GoalType, not a boxed int.
		    case 2: return pd.goalType;
		    case 3: return pd.requirements.GetValue(field);
		    // The index is read before the element is asked for the rest of the path, exactly as
		    // in OverrideValue case 4.
		    case 4: { int id = SplitField(field, out field); return pd.rewards[id].GetValue(field); }
		    case 5: { int id = SplitField(field, out field); return pd.rewardTable[id].GetValue(field); }
		    case 6: { int id = SplitField(field, out field); return pd.tasks[id].GetValue(field); }
		    case 7: return pd.peepID;
		    case 8: return pd.showFTUEArrows;
		    case 9: return pd.isDismissable;
		    case 10: return pd.isChallenge;
		    case 11: return pd.introPeepID;
		    default: return null;
		}
	}
	#endregion
	
	#region ProtoGoalTask
	
	/// <summary>
	/// Writes one ProtoGoalTask field. Only id 5 reaches nested data, through an element of
	/// countTable.
	/// </summary>
	public static void OverrideValue(this ProtoGoalTask pd, string field, object val)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    // The unboxing rule is the same as for goalType: val must be a boxed int.
		    case 1: pd.taskType = (GoalTaskType)(int)val;
		        break;
		    case 2: pd.target = Convert.ToString(val);
		        break;
		    case 3: pd.targetModifier = Convert.ToString(val);
		        break;
		    case 4: pd.count = Convert.ToInt32(val);
		        break;
		    // Path layout: id 5, then an index into countTable, then the id that the element's
		    // overload handles.
		    case 5: { int id = SplitField(field, out field); pd.countTable[id].OverrideValue(field, val); break; }
		    case 6: pd.icon = Convert.ToString(val);
		        break;
		    case 7: pd.history = Convert.ToBoolean(val);
		        break;
		}
	}

	/// <summary>
	/// Reads ProtoGoalTask fields with the same ids as OverrideValue. taskType is returned as a
	/// boxed GoalTaskType.
	/// </summary>
	public static object GetValue(this ProtoGoalTask pd, string field)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: return pd.taskType;
		    case 2: return pd.target;
		    case 3: return pd.targetModifier;
		    case 4: return pd.count;
		    case 5: { int id = SplitField(field, out field); return pd.countTable[id].GetValue(field); }
		    case 6: return pd.icon;
		    case 7: return pd.history;
		    default: return null;
		}
	}
	#endregion
	
	#region ProtoRewardTable
	
	/// <summary>
	/// Writes the player level with id 1, or an element of rewards with id 2 followed by an index.
	/// Through ProtoGoal this becomes a three-step walk. For example, the ids 5, 0, 2, 3, and then
	/// a field id write that field on rewards[3] of rewardTable[0].
	/// </summary>
	public static void OverrideValue(this ProtoRewardTable pd, string field, object val)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: pd.playerLevel = Convert.ToInt32(val);
		        break;
		    case 2: { int id = SplitField(field, out field); pd.rewards[id].OverrideValue(field, val); break; }
		}
	}

	/// <summary>
	/// Reads the same two ids. A nested read returns whatever the reward element's GetValue
	/// returns.
	/// </summary>
	public static object GetValue(this ProtoRewardTable pd, string field)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: return pd.playerLevel;
		    case 2: { int id = SplitField(field, out field); return pd.rewards[id].GetValue(field); }
		    default: return null;
		}
	}
	#endregion
	
	#region ProtoItemAmountCoeff
	
	/// <summary>
	/// Writes the item name with id 1 or the float coefficient with id 2.
	/// </summary>
	public static void OverrideValue(this ProtoItemAmountCoeff pd, string field, object val)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: pd.item = Convert.ToString(val);
		        break;
		    case 2: pd.amountCoeff = Convert.ToSingle(val);
		        break;
		}
	}

	/// <summary>
	/// Returns the item as a string or the coefficient as a boxed float.
	/// </summary>
	public static object GetValue(this ProtoItemAmountCoeff pd, string field)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: return pd.item;
		    case 2: return pd.amountCoeff;
		    default: return null;
		}
	}
	#endregion
	
	#region ProtoCountTable
	
	/// <summary>
	/// Writes playerLevel, minCount or maxCount. Each is set on its own, with no check that
	/// minCount stays at or below maxCount.
	/// </summary>
	public static void OverrideValue(this ProtoCountTable pd, string field, object val)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    // Convert.ToInt32 applies to all three counts, with the same rounding and overflow
		    // rules as elsewhere.
		    case 1: pd.playerLevel = Convert.ToInt32(val);
		        break;
		    case 2: pd.minCount = Convert.ToInt32(val);
		        break;
		    case 3: pd.maxCount = Convert.ToInt32(val);
		        break;
		}
	}

	/// <summary>
	/// Reads the three count-table ints by the same ids.
	/// </summary>
	public static object GetValue(this ProtoCountTable pd, string field)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: return pd.playerLevel;
		    case 2: return pd.minCount;
		    case 3: return pd.maxCount;
		    default: return null;
		}
	}
	#endregion
	
	#region ProtoFranchiseDef
	
	/// <summary>
	/// Both ids are list paths. Id 1 addresses initialPurchaseCosts and id 2 addresses
	/// newMemberCostPerLevel, each followed by an element index.
	/// </summary>
	public static void OverrideValue(this ProtoFranchiseDef pd, string field, object val)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: { int id = SplitField(field, out field); pd.initialPurchaseCosts[id].OverrideValue(field, val); break; }
		    case 2: { int id = SplitField(field, out field); pd.newMemberCostPerLevel[id].OverrideValue(field, val); break; }
		}
	}

	/// <summary>
	/// Reads through the same two lists, so an index past the end fails here exactly as it does on
	/// write.
	/// </summary>
	public static object GetValue(this ProtoFranchiseDef pd, string field)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: { int id = SplitField(field, out field); return pd.initialPurchaseCosts[id].GetValue(field); }
		    case 2: { int id = SplitField(field, out field); return pd.newMemberCostPerLevel[id].GetValue(field); }
		    default: return null;
		}
	}
	#endregion
	
	#region ProtoCitySimulationTest
	
	/// <summary>
	/// Writes one ProtoCitySimulationTest setting: run count, stop conditions, session timing as
	/// floats, or placement style names as strings.
	/// </summary>
	public static void OverrideValue(this ProtoCitySimulationTest pd, string field, object val)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: pd.numRuns = Convert.ToInt32(val);
		        break;
		    case 2: pd.stopAtLevel = Convert.ToInt32(val);
		        break;
		    case 3: pd.stopAfterDay = Convert.ToInt32(val);
		        break;
		    // The session length and the sessions per day are floats, so fractional values such as
		    // 1.5 are kept rather than rounded.
		    case 4: pd.sessionTimeMinutes = Convert.ToSingle(val);
		        break;
		    case 5: pd.sessionsPerDay = Convert.ToSingle(val);
		        break;
		    case 6: pd.curStrategyType = Convert.ToString(val);
		        break;
		    case 7: pd.decoPlacementStyle = Convert.ToString(val);
		        break;
		    case 8: pd.housePlacementStyle = Convert.ToString(val);
		        break;
		    case 9: pd.businessPlacementStyle = Convert.ToString(val);
		        break;
		}
	}

	/// <summary>
	/// Reads the simulation settings by the same ids from 1 to 9.
	/// </summary>
	public static object GetValue(this ProtoCitySimulationTest pd, string field)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: return pd.numRuns;
		    case 2: return pd.stopAtLevel;
		    case 3: return pd.stopAfterDay;
		    case 4: return pd.sessionTimeMinutes;
		    case 5: return pd.sessionsPerDay;
		    case 6: return pd.curStrategyType;
		    case 7: return pd.decoPlacementStyle;
		    case 8: return pd.housePlacementStyle;
		    case 9: return pd.businessPlacementStyle;
		    default: return null;
		}
	}
	#endregion
	
	#region ProtoDropTableModData
	
	/// <summary>
	/// Writes a drop-table modifier entry: the item name with id 1, the additive rate with id 2,
	/// and the multiplicative rate with id 3.
	/// </summary>
	public static void OverrideValue(this ProtoDropTableModData pd, string field, object val)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: pd.dropItem = Convert.ToString(val);
		        break;
		    case 2: pd.rateAdd = Convert.ToSingle(val);
		        break;
		    case 3: pd.rateMult = Convert.ToSingle(val);
		        break;
		}
	}

	/// <summary>
	/// The rates come back as boxed floats.
	/// </summary>
	public static object GetValue(this ProtoDropTableModData pd, string field)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: return pd.dropItem;
		    case 2: return pd.rateAdd;
		    case 3: return pd.rateMult;
		    default: return null;
		}
	}
	#endregion
	
	#region ProtoDropTableMod
	
	/// <summary>
	/// Has a single id, 1, which is always followed by an index into modData and then the element's
	/// own field id.
	/// </summary>
	public static void OverrideValue(this ProtoDropTableMod pd, string field, object val)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: { int id = SplitField(field, out field); pd.modData[id].OverrideValue(field, val); break; }
		}
	}

	/// <summary>
	/// Reads through modData the same way. Every other leading id returns null.
	/// </summary>
	public static object GetValue(this ProtoDropTableMod pd, string field)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: { int id = SplitField(field, out field); return pd.modData[id].GetValue(field); }
		    default: return null;
		}
	}
	#endregion
	
	#region ProtoProductionOrderOption
	
	/// <summary>
	/// Handled ids start at 2, so a path whose leading id is 1 changes nothing. Ids 2 and 5 forward
	/// the whole remainder to single nested objects, with no index.
	/// </summary>
	public static void OverrideValue(this ProtoProductionOrderOption pd, string field, object val)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    // investment receives the remainder of the path, and its own overload chooses the
		    // field.
		    case 2: pd.investment.OverrideValue(field, val); break;
		    case 3: pd.fictionIcon = Convert.ToString(val);
		        break;
		    case 4: pd.fictionName = Convert.ToString(val);
		        break;
		    case 5: pd.unlockPrereq.OverrideValue(field, val); break;
		    case 6: pd.fictionPrefab = Convert.ToString(val);
		        break;
		    case 7: pd.experimentTimeMultiplier = Convert.ToSingle(val);
		        break;
		    case 8: pd.experimentGoodsMultiplier = Convert.ToSingle(val);
		        break;
		}
	}

	/// <summary>
	/// Reads with the same ids. A path led by 1 returns null.
	/// </summary>
	public static object GetValue(this ProtoProductionOrderOption pd, string field)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 2: return pd.investment.GetValue(field);
		    case 3: return pd.fictionIcon;
		    case 4: return pd.fictionName;
		    case 5: return pd.unlockPrereq.GetValue(field);
		    case 6: return pd.fictionPrefab;
		    case 7: return pd.experimentTimeMultiplier;
		    case 8: return pd.experimentGoodsMultiplier;
		    default: return null;
		}
	}
	#endregion
	
	#region ProtoCityProject
	
	/// <summary>
	/// Besides its own fields, this type uses ids 192 to 195 to reach subtype data. The object is
	/// cast to the named subtype, and the rest of the path continues in that subtype's overload.
	/// Ids 1 and 3 are not handled and are ignored.
	/// </summary>
	public static void OverrideValue(this ProtoCityProject pd, string field, object val)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    // The cast throws InvalidCastException if pd is not a ProtoNormalCityProject. Because
		    // of the cast, the compiler binds the call to the subtype's extension overload rather
		    // than to this one.
		    case 192: ((ProtoNormalCityProject)pd).OverrideValue(field, val); break;
		    case 193: ((ProtoPushbackCityProject)pd).OverrideValue(field, val); break;
		    case 194: ((ProtoTimedCityProject)pd).OverrideValue(field, val); break;
		    case 195: ((ProtoDrainerCityProject)pd).OverrideValue(field, val); break;
		    case 2: pd.iconName = Convert.ToString(val);
		        break;
		    case 4: pd.inProgressPrefab = Convert.ToString(val);
		        break;
		    // The elements of this list are strings, so the element is replaced outright. Anything
		    // left in the path after the index is not used.
		    case 5: { int id = SplitField(field, out field); pd.targetBuildingIds[id] = Convert.ToString(val); break; }
		    case 6: { int id = SplitField(field, out field); pd.targetBuildingGroups[id] = Convert.ToString(val); break; }
		    // Cost lists hold objects, so the path after the index is passed on to the element's
		    // overload instead of being assigned.
		    case 7: { int id = SplitField(field, out field); pd.projectDefiniteCosts[id].OverrideValue(field, val); break; }
		    case 8: { int id = SplitField(field, out field); pd.projectVariableCosts[id].OverrideValue(field, val); break; }
		    case 9: { int id = SplitField(field, out field); pd.rewardItems[id] = Convert.ToString(val); break; }
		    case 10: pd.timeInSeconds = Convert.ToInt32(val);
		        break;
		    case 11: pd.numberOfStreetTilesNeeded = Convert.ToInt32(val);
		        break;
		    // unlockPreReqs is a single nested object, so no index is read before forwarding.
		    case 12: pd.unlockPreReqs.OverrideValue(field, val); break;
		    case 13: { int id = SplitField(field, out field); pd.exclusiveTags[id] = Convert.ToString(val); break; }
		    case 14: { int id = SplitField(field, out field); pd.cooldownTags[id] = Convert.ToString(val); break; }
		    case 15: pd.cooldownTimeSeconds = Convert.ToInt32(val);
		        break;
		    case 16: pd.pickStyle = Convert.ToString(val);
		        break;
		    case 17: { int id = SplitField(field, out field); pd.setpieceAnimations[id].OverrideValue(field, val); break; }
		    case 18: { int id = SplitField(field, out field); pd.targetBuildingTags[id] = Convert.ToString(val); break; }
		    // Needs a boxed int, like the other enum fields. Any int value is stored, even one
		    // that names no member.
		    case 19: pd.category = (CityProjectCategory)(int)val;
		        break;
		}
	}

	/// <summary>
	/// Same dispatch as OverrideValue. Ids 192 to 195 cast to the subtype and return what its
	/// GetValue reads, and the cast throws if the runtime type does not match.
	/// </summary>
	public static object GetValue(this ProtoCityProject pd, string field)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 192: return ((ProtoNormalCityProject)pd).GetValue(field);
		    case 193: return ((ProtoPushbackCityProject)pd).GetValue(field);
		    case 194: return ((ProtoTimedCityProject)pd).GetValue(field);
		    case 195: return ((ProtoDrainerCityProject)pd).GetValue(field);
		    case 2: return pd.iconName;
		    case 4: return pd.inProgressPrefab;
		    // For string lists the element itself is returned, and the path after the index is not
		    // used.
		    case 5: { int id = SplitField(field, out field); return pd.targetBuildingIds[id]; }
		    case 6: { int id = SplitField(field, out field); return pd.targetBuildingGroups[id]; }
		    case 7: { int id = SplitField(field, out field); return pd.projectDefiniteCosts[id].GetValue(field); }
		    case 8: { int id = SplitField(field, out field); return pd.projectVariableCosts[id].GetValue(field); }
		    case 9: { int id = SplitField(field, out field); return pd.rewardItems[id]; }
		    case 10: return pd.timeInSeconds;
		    case 11: return pd.numberOfStreetTilesNeeded;
		    case 12: return pd.unlockPreReqs.GetValue(field);
		    case 13: { int id = SplitField(field, out field); return pd.exclusiveTags[id]; }
		    case 14: { int id = SplitField(field, out field); return pd.cooldownTags[id]; }
		    case 15: return pd.cooldownTimeSeconds;
		    case 16: return pd.pickStyle;
		    case 17: { int id = SplitField(field, out field); return pd.setpieceAnimations[id].GetValue(field); }
		    case 18: { int id = SplitField(field, out field); return pd.targetBuildingTags[id]; }
		    // category comes back as a boxed CityProjectCategory.
		    case 19: return pd.category;
		    default: return null;
		}
	}
	#endregion
	
	#region ProtoItemGenerator
	
	/// <summary>
	/// Writes the generated item name, the amount per cycle, or the interval in seconds.
	/// </summary>
	public static void OverrideValue(this ProtoItemGenerator pd, string field, object val)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: pd.generatedItem = Convert.ToString(val);
		        break;
		    case 2: pd.amountPerGeneration = Convert.ToInt32(val);
		        break;
		    // The interval is converted with ToInt64, so values above the int range are allowed
		    // here, unlike the int fields.
		    case 3: pd.secondsBetweenGeneration = Convert.ToInt64(val);
		        break;
		}
	}

	/// <summary>
	/// Reads the same three ids. The interval is returned as a boxed long.
	/// </summary>
	public static object GetValue(this ProtoItemGenerator pd, string field)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: return pd.generatedItem;
		    case 2: return pd.amountPerGeneration;
		    case 3: return pd.secondsBetweenGeneration;
		    default: return null;
		}
	}
	#endregion
	
	#region ProtoItemInventory
	
	/// <summary>
	/// Id 171 casts to ProtoCappedItemInventory and forwards the remainder, which throws
	/// InvalidCastException for an inventory without caps. Id 1 writes an element of initialValues.
	/// </summary>
	public static void OverrideValue(this ProtoItemInventory pd, string field, object val)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    // Example: the ids 171 and then 12 reach the capped overload and set initialTotalCap.
		    case 171: ((ProtoCappedItemInventory)pd).OverrideValue(field, val); break;
		    case 1: { int id = SplitField(field, out field); pd.initialValues[id].OverrideValue(field, val); break; }
		}
	}

	/// <summary>
	/// Reads with the same two ids, including the cast for 171.
	/// </summary>
	public static object GetValue(this ProtoItemInventory pd, string field)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 171: return ((ProtoCappedItemInventory)pd).GetValue(field);
		    case 1: { int id = SplitField(field, out field); return pd.initialValues[id].GetValue(field); }
		    default: return null;
		}
	}
	#endregion
	
	#region ProtoCappedItemInventory
	
	/// <summary>
	/// Keeps id 1 for initialValues and adds the cap fields at ids 11 to 13.
	/// </summary>
	public static void OverrideValue(this ProtoCappedItemInventory pd, string field, object val)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: { int id = SplitField(field, out field); pd.initialValues[id].OverrideValue(field, val); break; }
		    case 11: { int id = SplitField(field, out field); pd.initialCaps[id].OverrideValue(field, val); break; }
		    // The two totals are set on their own, with no check that initialTotalCap stays within
		    // maxTotalCap.
		    case 12: pd.initialTotalCap = Convert.ToInt32(val);
		        break;
		    case 13: pd.maxTotalCap = Convert.ToInt32(val);
		        break;
		}
	}

	/// <summary>
	/// Returns cap totals as boxed ints, or the result of a nested GetValue for the list ids 1 and
	/// 11.
	/// </summary>
	public static object GetValue(this ProtoCappedItemInventory pd, string field)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: { int id = SplitField(field, out field); return pd.initialValues[id].GetValue(field); }
		    case 11: { int id = SplitField(field, out field); return pd.initialCaps[id].GetValue(field); }
		    case 12: return pd.initialTotalCap;
		    case 13: return pd.maxTotalCap;
		    default: return null;
		}
	}
	#endregion
	
	#region ProtoInventoryUpgrade
	
	/// <summary>
	/// Writes an upgrade step's scalar fields with ids 1 to 4. Id 5 forwards the remainder to
	/// investmentData.
	/// </summary>
	public static void OverrideValue(this ProtoInventoryUpgrade pd, string field, object val)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: pd.inventoryName = Convert.ToString(val);
		        break;
		    case 2: pd.inventorySizeIncrease = Convert.ToInt32(val);
		        break;
		    case 3: pd.level = Convert.ToInt32(val);
		        break;
		    case 4: pd.nextLevelId = Convert.ToString(val);
		        break;
		    case 5: pd.investmentData.OverrideValue(field, val); break;
		}
	}

	/// <summary>
	/// Reads with the same ids. Id 5 returns what investmentData's GetValue gives.
	/// </summary>
	public static object GetValue(this ProtoInventoryUpgrade pd, string field)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: return pd.inventoryName;
		    case 2: return pd.inventorySizeIncrease;
		    case 3: return pd.level;
		    case 4: return pd.nextLevelId;
		    case 5: return pd.investmentData.GetValue(field);
		    default: return null;
		}
	}
	#endregion
	
	#region ProtoAttraction
	
	/// <summary>
	/// Writes one ProtoAttraction field. The ids are not continuous, so any id not listed, such as
	/// 3 or 20, is ignored. List ids read an index before writing, and ids 2 and 39 forward to
	/// single nested objects.
	/// </summary>
	public static void OverrideValue(this ProtoAttraction pd, string field, object val)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: pd.prefab = Convert.ToString(val);
		        break;
		    case 2: pd.investmentData.OverrideValue(field, val); break;
		    case 6: pd.marketCategoryId = Convert.ToString(val);
		        break;
		    case 7: pd.marketPriority = Convert.ToInt32(val);
		        break;
		    case 8: { int id = SplitField(field, out field); pd.capPreReqs[id].OverrideValue(field, val); break; }
		    case 10: pd.peepSpawnCount = Convert.ToInt32(val);
		        break;
		    case 11: pd.storable = Convert.ToBoolean(val);
		        break;
		    case 12: pd.marketBuildingIconYOffset = Convert.ToSingle(val);
		        // UI offset in world units, converted to a float.
		        break;
		    case 13: pd.cardDetailsIcon = Convert.ToString(val);
		        break;
		    case 14: { int id = SplitField(field, out field); pd.tags[id] = Convert.ToString(val); break; }
		    case 15: pd.helpDialog = Convert.ToString(val);
		        break;
		    case 16: pd.useBuildingLevelForLocId = Convert.ToBoolean(val);
		        break;
		    case 21: pd.level = Convert.ToInt32(val);
		        break;
		    case 22: pd.nextLevelId = Convert.ToString(val);
		        break;
		    case 23: pd.upgradeSound = Convert.ToString(val);
		        break;
		    case 31: pd.uiOpenSound = Convert.ToString(val);
		        break;
		    // The element is a string and is assigned directly. No further path is read after the
		    // index.
		    case 33: { int id = SplitField(field, out field); pd.productionOrderOptionIds[id] = Convert.ToString(val); break; }
		    case 34: { int id = SplitField(field, out field); pd.grantedResources[id].OverrideValue(field, val); break; }
		    case 35: { int id = SplitField(field, out field); pd.grantedResourcesMax[id].OverrideValue(field, val); break; }
		    // AdditionalSlots is a single int, unlike InitialSlots.
		    case 36: pd.AdditionalSlots = Convert.ToInt32(val);
		        break;
		    // Each element of InitialSlots is an int and is written with Convert.ToInt32 at the
		    // given index.
		    case 37: { int id = SplitField(field, out field); pd.InitialSlots[id] = Convert.ToInt32(val); break; }
		    case 38: pd.protoMasteryTableID = Convert.ToString(val);
		        break;
		    // The whole remainder is forwarded, so the path after id 39 must be one that the
		    // nested object's overload understands.
		    case 39: pd.setPieceAnimation.OverrideValue(field, val); break;
		}
	}

	/// <summary>
	/// Reads with the same ids. For ids 14, 33 and 37, the list element itself is returned.
	/// </summary>
	public static object GetValue(this ProtoAttraction pd, string field)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: return pd.prefab;
		    case 2: return pd.investmentData.GetValue(field);
		    case 6: return pd.marketCategoryId;
		    case 7: return pd.marketPriority;
		    case 8: { int id = SplitField(field, out field); return pd.capPreReqs[id].GetValue(field); }
		    case 10: return pd.peepSpawnCount;
		    case 11: return pd.storable;
		    case 12: return pd.marketBuildingIconYOffset;
		    case 13: return pd.cardDetailsIcon;
		    case 14: { int id = SplitField(field, out field); return pd.tags[id]; }
		    case 15: return pd.helpDialog;
		    case 16: return pd.useBuildingLevelForLocId;
		    case 21: return pd.level;
		    case 22: return pd.nextLevelId;
		    case 23: return pd.upgradeSound;
		    case 31: return pd.uiOpenSound;
		    case 33: { int id = SplitField(field, out field); return pd.productionOrderOptionIds[id]; }
		    case 34: { int id = SplitField(field, out field); return pd.grantedResources[id].GetValue(field); }
		    case 35: { int id = SplitField(field, out field); return pd.grantedResourcesMax[id].GetValue(field); }
		    case 36: return pd.AdditionalSlots;
		    case 37: { int id = SplitField(field, out field); return pd.InitialSlots[id]; }
		    case 38: return pd.protoMasteryTableID;
		    case 39: return pd.setPieceAnimation.GetValue(field);
		    default: return null;
		}
	}
	#endregion
	
	#region ProtoMastery
	
	/// <summary>
	/// Only id 1 is handled. It selects an element of buckets by a second index and forwards the
	/// rest of the path.
	/// </summary>
	public static void OverrideValue(this ProtoMastery pd, string field, object val)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: { int id = SplitField(field, out field); pd.buckets[id].OverrideValue(field, val); break; }
		}
	}

	/// <summary>
	/// Reads through the same bucket index. Every other id returns null.
	/// </summary>
	public static object GetValue(this ProtoMastery pd, string field)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: { int id = SplitField(field, out field); return pd.buckets[id].GetValue(field); }
		    default: return null;
		}
	}
	#endregion
	
	#region ProtoMasteryBucket
	
	/// <summary>
	/// Writes one mastery bucket: the int range bounds or the string value. minValue and maxValue
	/// are not checked against each other.
	/// </summary>
	public static void OverrideValue(this ProtoMasteryBucket pd, string field, object val)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: pd.minValue = Convert.ToInt32(val);
		        break;
		    case 2: pd.maxValue = Convert.ToInt32(val);
		        break;
		    case 3: pd.stringValue = Convert.ToString(val);
		        break;
		}
	}

	/// <summary>
	/// The bounds come back as boxed ints and stringValue as a string.
	/// </summary>
	public static object GetValue(this ProtoMasteryBucket pd, string field)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: return pd.minValue;
		    case 2: return pd.maxValue;
		    case 3: return pd.stringValue;
		    default: return null;
		}
	}
	#endregion
	
	#region ProtoGuildBuilding
	
	/// <summary>
	/// Uses the same ids as ProtoAttraction for the fields the two types share, from 1 to 23, and
	/// adds id 100 for goodsRequestLimit. Ids 31 to 39, which ProtoAttraction handles, are ignored
	/// here.
	/// </summary>
	public static void OverrideValue(this ProtoGuildBuilding pd, string field, object val)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: pd.prefab = Convert.ToString(val);
		        break;
		    case 2: pd.investmentData.OverrideValue(field, val); break;
		    case 6: pd.marketCategoryId = Convert.ToString(val);
		        break;
		    case 7: pd.marketPriority = Convert.ToInt32(val);
		        break;
		    case 8: { int id = SplitField(field, out field); pd.capPreReqs[id].OverrideValue(field, val); break; }
		    case 10: pd.peepSpawnCount = Convert.ToInt32(val);
		        break;
		    case 11: pd.storable = Convert.ToBoolean(val);
		        break;
		    case 12: pd.marketBuildingIconYOffset = Convert.ToSingle(val);
		        break;
		    case 13: pd.cardDetailsIcon = Convert.ToString(val);
		        break;
		    case 14: { int id = SplitField(field, out field); pd.tags[id] = Convert.ToString(val); break; }
		    case 15: pd.helpDialog = Convert.ToString(val);
		        break;
		    case 16: pd.useBuildingLevelForLocId = Convert.ToBoolean(val);
		        break;
		    case 21: pd.level = Convert.ToInt32(val);
		        break;
		    case 22: pd.nextLevelId = Convert.ToString(val);
		        break;
		    case 23: pd.upgradeSound = Convert.ToString(val);
		        break;
		    case 100: pd.goodsRequestLimit = Convert.ToInt32(val);
		        break;
		}
	}

	/// <summary>
	/// Reads with the same ids as OverrideValue, including 100.
	/// </summary>
	public static object GetValue(this ProtoGuildBuilding pd, string field)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 1: return pd.prefab;
		    case 2: return pd.investmentData.GetValue(field);
		    case 6: return pd.marketCategoryId;
		    case 7: return pd.marketPriority;
		    case 8: { int id = SplitField(field, out field); return pd.capPreReqs[id].GetValue(field); }
		    case 10: return pd.peepSpawnCount;
		    case 11: return pd.storable;
		    case 12: return pd.marketBuildingIconYOffset;
		    case 13: return pd.cardDetailsIcon;
		    case 14: { int id = SplitField(field, out field); return pd.tags[id]; }
		    case 15: return pd.helpDialog;
		    case 16: return pd.useBuildingLevelForLocId;
		    case 21: return pd.level;
		    case 22: return pd.nextLevelId;
		    case 23: return pd.upgradeSound;
		    case 100: return pd.goodsRequestLimit;
		    default: return null;
		}
	}
	#endregion
	
	#region ProtoSetpieceAnimation
	
	/// <summary>
	/// Writes one ProtoSetpieceAnimation field. Ids start at 2, so id 1 is ignored. Ids 2, 3 and 14
	/// read an index into their animation lists, while id 4 forwards straight to the single
	/// vehicleAnimation object.
	/// </summary>
	public static void OverrideValue(this ProtoSetpieceAnimation pd, string field, object val)
	{
		var fieldID = SplitField(field, out field);
		switch(fieldID)
		{
		    case 2: { int id = SplitField(field, out field); pd.peepAnimations[id].OverrideValue(field, val); break; }
		    case 3: { int id = SplitField(field, out field); pd.propAnimations[id].OverrideValue(field, val); break; }
		    case 4: pd.vehicleAnimation.OverrideValue(field, val); break;
		    case 5: pd.inProgressAnimation = Convert.ToString(val);
		        break;
		    case 6: pd.idleAnimation = Convert.ToString(val);
		        break;
		    case 7: pd.willTriggerSpawnAndAttractPeeps = Convert.ToBoolean(val);
		        break;
		    case 8: pd.soundName = Convert.ToString(val);
		        break;
		    // Fade durations are floats in seconds, so values such as 0.25 are kept.
		    case 9: pd.fadeInSeconds = Convert.ToSingle(val);
		        break;
		    case 10: pd.fadeOutSeconds = Convert.ToSingle(val);
		        break;
		    // Needs a boxed int. The value is not checked against the defined end conditions.
		    case 11: pd.endCondition = (SetpieceAnimationEndCondition)(int)val;
		        break;
		    case 12: pd.duration = Convert.ToSingle(val);
		        break;
		    case 13: pd.vfxPrefabName = Convert.ToString(val);
		        break;
		    // Same index-then-forward pattern as peepAnimations, applied to peepSeqAnimations.
		    case 14: { int id = SplitField(field, out field); pd.peepSeqAnimations[id].OverrideValue(field, val); break; }
		}
	}
	#endregion

}
