/*
 * Reads and overwrites fields of setpiece animation, train station, gateway, guild, city project,
 * notification and link proto objects through numeric field paths. Each GetValue/OverrideValue
 * pair calls SplitField to take the leading number off the path and then switches on it. Depending
 * on the member, it touches a scalar directly, takes a further number as an index into a
 * collection, or hands the remaining path to the nested object's own pair, so one path can descend
 * through several levels. Reads box value types into object and return null for numbers with no
 * case. Writes convert val with System.Convert or an unboxing cast and ignore numbers with no
 * case, raising no error. Neither side creates elements, so every index in a path must already
 * exist in its collection.
 */
using System;
using System.Collections.Generic;
using Wellezo.Core.Util;
using Wellezo.Zoma.AssetBundleSystem;
using Wellezo.Zoma.Proto;

public static partial class SVProtoSerializer2Overrides
{
	/// <summary>
	/// Resolves a read path on a setpiece animation. The leading number picks the member. For the
	/// list members 2, 3 and 14, a second number picks the element, and the rest of the path goes
	/// to that element's own GetValue. Example: numbers 3, 0, 2 read
	/// propAnimations[0].propAnimationName. Numbers with no case, including 1, give null rather
	/// than throwing.
	/// </summary>
	public static object GetValue(this ProtoSetpieceAnimation pd, string field)
	{
		string newField;
		// SplitField returns the leading field number and hands back the unconsumed remainder
		// through newField. Every later step works only on that remainder.
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		int index;
		switch (fieldNumber)
		{
		case 2:
			// The second SplitField consumes the element index and replaces newField with what
			// follows it, so the element sees a path that starts at its own field number. An index
			// outside the list throws instead of returning null.
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			return pd.peepAnimations[index].GetValue(newField);
		case 3:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			return pd.propAnimations[index].GetValue(newField);
		case 4:
			// No index here, because vehicleAnimation is a single nested object and the remainder
			// goes straight to it.
			return pd.vehicleAnimation.GetValue(newField);
		case 5:
			// Scalar members are returned boxed, and any path left after the number is not looked
			// at.
			return pd.inProgressAnimation;
		case 6:
			return pd.idleAnimation;
		case 7:
			return pd.willTriggerSpawnAndAttractPeeps;
		case 8:
			return pd.soundName;
		case 9:
			return pd.fadeInSeconds;
		case 10:
			return pd.fadeOutSeconds;
		case 11:
			return pd.endCondition;
		case 12:
			return pd.duration;
		case 13:
			return pd.vfxPrefabName;
		case 14:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			return pd.peepSeqAnimations[index].GetValue(newField);
		default:
			return null;
		}
	}

	/// <summary>
	/// Writes one scalar of a peep animation. All thirteen accepted numbers map to direct fields,
	/// so nothing after the leading number is used. Unknown numbers leave the object unchanged.
	/// </summary>
	public static void OverrideValue(this ProtoSetpiecePeepAnimation pd, string field, object val)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		switch (fieldNumber)
		{
		case 1:
			pd.peepArchetype = Convert.ToString(val);
			break;
		case 2:
			pd.peepPrefabName = Convert.ToString(val);
			break;
		case 3:
			pd.peepAnimationMappingName = Convert.ToString(val);
			break;
		case 4:
			// Convert.ToSingle accepts any IConvertible, so an int, a double or a numeric string
			// all land as a float, and a null val becomes 0.
			pd.peepAnimationDuration = Convert.ToSingle(val);
			break;
		case 5:
			pd.peepSpawnLocatorName = Convert.ToString(val);
			break;
		case 6:
			// Unlike the Convert calls, this is an unboxing cast. val must already be a boxed
			// SetpiecePeepAnimationPeepTarget or its exact underlying integer type, otherwise
			// InvalidCastException is thrown. A string name is not parsed.
			pd.peepTarget = (SetpiecePeepAnimationPeepTarget)val;
			break;
		case 7:
			// Convert.ToBoolean takes "True"/"False" strings and treats any nonzero number as
			// true, so a val of 2 sets fadesIn to true.
			pd.fadesIn = Convert.ToBoolean(val);
			break;
		case 8:
			pd.fadesOut = Convert.ToBoolean(val);
			break;
		case 9:
			pd.peepVfx = Convert.ToString(val);
			break;
		case 10:
			pd.peepVfxAttachPoint = Convert.ToString(val);
			break;
		case 11:
			pd.fromStreet = Convert.ToBoolean(val);
			break;
		case 12:
			pd.toStreet = Convert.ToBoolean(val);
			break;
		case 13:
			pd.waitAnimationName = Convert.ToString(val);
			break;
		}
	}

	/// <summary>
	/// Uses the same numbering as the OverrideValue above, so a path written by one reads back the
	/// same member through the other. Float, bool and enum members come back boxed.
	/// </summary>
	public static object GetValue(this ProtoSetpiecePeepAnimation pd, string field)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		switch (fieldNumber)
		{
		case 1:
			return pd.peepArchetype;
		case 2:
			return pd.peepPrefabName;
		case 3:
			return pd.peepAnimationMappingName;
		case 4:
			return pd.peepAnimationDuration;
		case 5:
			return pd.peepSpawnLocatorName;
		case 6:
			return pd.peepTarget;
		case 7:
			return pd.fadesIn;
		case 8:
			return pd.fadesOut;
		case 9:
			return pd.peepVfx;
		case 10:
			return pd.peepVfxAttachPoint;
		case 11:
			return pd.fromStreet;
		case 12:
			return pd.toStreet;
		case 13:
			return pd.waitAnimationName;
		default:
			return null;
		}
	}

	/// <summary>
	/// Handles a sequenced peep animation, which differs from the single peep animation in two
	/// ways. Members 3, 4 and 5 are collections indexed by a second number. Number 6 has no case,
	/// so writes to it are dropped. Example: numbers 4, 1 with val 2.5 set
	/// peepAnimationDurations[1] to 2.5f.
	/// </summary>
	public static void OverrideValue(this ProtoSetpiecePeepSeqAnimation pd, string field, object val)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		switch (fieldNumber)
		{
		case 1:
			pd.peepArchetype = Convert.ToString(val);
			break;
		case 2:
			pd.peepPrefabName = Convert.ToString(val);
			break;
		case 3:
		{
			// The braces give each case its own index variable. Assigning through the indexer
			// replaces an existing element and never appends one, so the index must already be in
			// range.
			int index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			pd.peepAnimationMappingNames[index] = Convert.ToString(val);
			break;
		}
		case 4:
		{
			int index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			pd.peepAnimationDurations[index] = Convert.ToSingle(val);
			break;
		}
		case 5:
		{
			int index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			pd.peepSpawnLocatorNames[index] = Convert.ToString(val);
			break;
		}
		case 7:
			pd.fadesIn = Convert.ToBoolean(val);
			break;
		case 8:
			pd.fadesOut = Convert.ToBoolean(val);
			break;
		case 9:
			pd.peepVfx = Convert.ToString(val);
			break;
		case 10:
			pd.peepVfxAttachPoint = Convert.ToString(val);
			break;
		case 11:
			pd.fromStreet = Convert.ToBoolean(val);
			break;
		case 12:
			pd.toStreet = Convert.ToBoolean(val);
			break;
		case 13:
			// Number 13 here is peepTransitionAnimation, not waitAnimationName as on the single
			// peep animation. Field numbers are defined per type, not shared across types.
			pd.peepTransitionAnimation = Convert.ToString(val);
			break;
		}
	}

	/// <summary>
	/// Reads back with the same numbering. Number 6 and unknown numbers return null, and element
	/// reads under 4 return a boxed float.
	/// </summary>
	public static object GetValue(this ProtoSetpiecePeepSeqAnimation pd, string field)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		switch (fieldNumber)
		{
		case 1:
			return pd.peepArchetype;
		case 2:
			return pd.peepPrefabName;
		case 3:
		{
			int index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			return pd.peepAnimationMappingNames[index];
		}
		case 4:
		{
			int index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			return pd.peepAnimationDurations[index];
		}
		case 5:
		{
			int index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			return pd.peepSpawnLocatorNames[index];
		}
		case 7:
			return pd.fadesIn;
		case 8:
			return pd.fadesOut;
		case 9:
			return pd.peepVfx;
		case 10:
			return pd.peepVfxAttachPoint;
		case 11:
			return pd.fromStreet;
		case 12:
			return pd.toStreet;
		case 13:
			return pd.peepTransitionAnimation;
		default:
			return null;
		}
	}

	/// <summary>
	/// Prop animations hold only string members, numbered 1 to 5, so every write goes through
	/// Convert.ToString.
	/// </summary>
	public static void OverrideValue(this ProtoSetpiecePropAnimation pd, string field, object val)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		switch (fieldNumber)
		{
		case 1:
			pd.propPrefabName = Convert.ToString(val);
			break;
		case 2:
			pd.propAnimationName = Convert.ToString(val);
			break;
		case 3:
			pd.propSpawnLocatorName = Convert.ToString(val);
			break;
		case 4:
			pd.propVfx = Convert.ToString(val);
			break;
		case 5:
			pd.propVfxAttachPoint = Convert.ToString(val);
			break;
		}
	}

	/// <summary>
	/// Read side for prop animations, reached from ProtoSetpieceAnimation number 3 after the
	/// element index is consumed.
	/// </summary>
	public static object GetValue(this ProtoSetpiecePropAnimation pd, string field)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		switch (fieldNumber)
		{
		case 1:
			return pd.propPrefabName;
		case 2:
			return pd.propAnimationName;
		case 3:
			return pd.propSpawnLocatorName;
		case 4:
			return pd.propVfx;
		case 5:
			return pd.propVfxAttachPoint;
		default:
			return null;
		}
	}

	/// <summary>
	/// Vehicle animation writes. Number 2 is the only numeric member and is converted to float; the
	/// other two are strings.
	/// </summary>
	public static void OverrideValue(this ProtoSetpieceVehicleAnimation pd, string field, object val)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		switch (fieldNumber)
		{
		case 1:
			pd.vehicleId = Convert.ToString(val);
			break;
		case 2:
			pd.vehicleIdleDuration = Convert.ToSingle(val);
			break;
		case 3:
			pd.vehicleDestinationName = Convert.ToString(val);
			break;
		}
	}

	/// <summary>
	/// Reached from ProtoSetpieceAnimation number 4 with the remainder after that number. It has no
	/// index step, because only one vehicle animation is held.
	/// </summary>
	public static object GetValue(this ProtoSetpieceVehicleAnimation pd, string field)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		switch (fieldNumber)
		{
		case 1:
			return pd.vehicleId;
		case 2:
			return pd.vehicleIdleDuration;
		case 3:
			return pd.vehicleDestinationName;
		default:
			return null;
		}
	}

	/// <summary>
	/// Both members are collections, so every accepted path carries an index after the member
	/// number. Number 1 writes an int into levelCutoffs and number 2 writes a float into values.
	/// Example: numbers 2, 3 with val "0.75" store 0.75f at values[3].
	/// </summary>
	public static void OverrideValue(this ProtoLevelToValueMapping pd, string field, object val)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		switch (fieldNumber)
		{
		case 1:
		{
			int index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			// Convert.ToInt32 rounds a fractional val to the nearest integer, with ties going to
			// the even one (2.5 becomes 2, 3.5 becomes 4). It throws OverflowException outside the
			// int range.
			pd.levelCutoffs[index] = Convert.ToInt32(val);
			break;
		}
		case 2:
		{
			int index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			pd.values[index] = Convert.ToSingle(val);
			break;
		}
		}
	}

	/// <summary>
	/// Returns the boxed element at the given index, or null for any member number other than 1 or
	/// 2.
	/// </summary>
	public static object GetValue(this ProtoLevelToValueMapping pd, string field)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		switch (fieldNumber)
		{
		case 1:
		{
			int index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			return pd.levelCutoffs[index];
		}
		case 2:
		{
			int index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			return pd.values[index];
		}
		default:
			return null;
		}
	}

	/// <summary>
	/// Numbers 1 to 16 use the same layout as ProtoGateway below (prefab, investmentData, market
	/// fields, capPreReqs, tags and so on). Numbers 21 to 23 and 102 are specific to train
	/// stations. Unused numbers such as 3 to 5, 9 and 17 to 20 are ignored.
	/// </summary>
	public static void OverrideValue(this ProtoTrainStation pd, string field, object val)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		int index;
		switch (fieldNumber)
		{
		case 1:
			pd.prefab = Convert.ToString(val);
			break;
		case 2:
			// investmentData is a single nested object, so the remainder after number 2 goes to
			// its own OverrideValue without an index.
			pd.investmentData.OverrideValue(newField, val);
			break;
		case 6:
			pd.marketCategoryId = Convert.ToString(val);
			break;
		case 7:
			pd.marketPriority = Convert.ToInt32(val);
			break;
		case 8:
			// capPreReqs holds objects, so after the index the rest of the path names a field
			// inside that element rather than replacing the element.
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			pd.capPreReqs[index].OverrideValue(newField, val);
			break;
		case 10:
			pd.peepSpawnCount = Convert.ToInt32(val);
			break;
		case 11:
			pd.storable = Convert.ToBoolean(val);
			break;
		case 12:
			pd.marketBuildingIconYOffset = Convert.ToSingle(val);
			break;
		case 13:
			pd.cardDetailsIcon = Convert.ToString(val);
			break;
		case 14:
			// tags holds plain strings, so the element itself is replaced and any path left after
			// the index is ignored.
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			pd.tags[index] = Convert.ToString(val);
			break;
		case 15:
			pd.helpDialog = Convert.ToString(val);
			break;
		case 16:
			pd.useBuildingLevelForLocId = Convert.ToBoolean(val);
			break;
		case 21:
			pd.level = Convert.ToInt32(val);
			break;
		case 22:
			pd.nextLevelId = Convert.ToString(val);
			break;
		case 23:
			pd.upgradeSound = Convert.ToString(val);
			break;
		case 102:
			pd.maxVisitActions = Convert.ToInt32(val);
			break;
		}
	}

	/// <summary>
	/// Read side with the same numbering. Nested and element reads return whatever the inner
	/// GetValue or indexer yields, and unknown numbers return null.
	/// </summary>
	public static object GetValue(this ProtoTrainStation pd, string field)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		int index;
		switch (fieldNumber)
		{
		case 1:
			return pd.prefab;
		case 2:
			return pd.investmentData.GetValue(newField);
		case 6:
			return pd.marketCategoryId;
		case 7:
			return pd.marketPriority;
		case 8:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			return pd.capPreReqs[index].GetValue(newField);
		case 10:
			return pd.peepSpawnCount;
		case 11:
			return pd.storable;
		case 12:
			return pd.marketBuildingIconYOffset;
		case 13:
			return pd.cardDetailsIcon;
		case 14:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			return pd.tags[index];
		case 15:
			return pd.helpDialog;
		case 16:
			return pd.useBuildingLevelForLocId;
		case 21:
			return pd.level;
		case 22:
			return pd.nextLevelId;
		case 23:
			return pd.upgradeSound;
		case 102:
			return pd.maxVisitActions;
		default:
			return null;
		}
	}

	/// <summary>
	/// A league has four flat members, and only bonusVisitGoods (number 4) is numeric. It goes
	/// through Convert.ToInt32, with the rounding and overflow rules noted for level cutoffs.
	/// </summary>
	public static void OverrideValue(this ProtoFranchiseLeague pd, string field, object val)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		switch (fieldNumber)
		{
		case 1:
			pd.icon = Convert.ToString(val);
			break;
		case 2:
			pd.previousLeagueId = Convert.ToString(val);
			break;
		case 3:
			pd.nextLeagueId = Convert.ToString(val);
			break;
		case 4:
			pd.bonusVisitGoods = Convert.ToInt32(val);
			break;
		}
	}

	/// <summary>
	/// Read side for leagues, using the same numbers 1 to 4.
	/// </summary>
	public static object GetValue(this ProtoFranchiseLeague pd, string field)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		switch (fieldNumber)
		{
		case 1:
			return pd.icon;
		case 2:
			return pd.previousLeagueId;
		case 3:
			return pd.nextLeagueId;
		case 4:
			return pd.bonusVisitGoods;
		default:
			return null;
		}
	}

	/// <summary>
	/// Shares numbers 1 to 16 with ProtoTrainStation. Number 21 here is the string
	/// aspirationDisplayContainerName, while on a train station 21 is the integer level, so a path
	/// built for one type does not carry over to the other past 16.
	/// </summary>
	public static void OverrideValue(this ProtoGateway pd, string field, object val)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		int index;
		switch (fieldNumber)
		{
		case 1:
			pd.prefab = Convert.ToString(val);
			break;
		case 2:
			pd.investmentData.OverrideValue(newField, val);
			break;
		case 6:
			pd.marketCategoryId = Convert.ToString(val);
			break;
		case 7:
			pd.marketPriority = Convert.ToInt32(val);
			break;
		case 8:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			pd.capPreReqs[index].OverrideValue(newField, val);
			break;
		case 10:
			pd.peepSpawnCount = Convert.ToInt32(val);
			break;
		case 11:
			pd.storable = Convert.ToBoolean(val);
			break;
		case 12:
			pd.marketBuildingIconYOffset = Convert.ToSingle(val);
			break;
		case 13:
			pd.cardDetailsIcon = Convert.ToString(val);
			break;
		case 14:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			pd.tags[index] = Convert.ToString(val);
			break;
		case 15:
			pd.helpDialog = Convert.ToString(val);
			break;
		case 16:
			pd.useBuildingLevelForLocId = Convert.ToBoolean(val);
			break;
		case 21:
			pd.aspirationDisplayContainerName = Convert.ToString(val);
			break;
		}
	}

	/// <summary>
	/// Read side for gateways. Number 21 returns the container name string, and any number outside
	/// the handled set returns null.
	/// </summary>
	public static object GetValue(this ProtoGateway pd, string field)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		int index;
		switch (fieldNumber)
		{
		case 1:
			return pd.prefab;
		case 2:
			return pd.investmentData.GetValue(newField);
		case 6:
			return pd.marketCategoryId;
		case 7:
			return pd.marketPriority;
		case 8:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			return pd.capPreReqs[index].GetValue(newField);
		case 10:
			return pd.peepSpawnCount;
		case 11:
			return pd.storable;
		case 12:
			return pd.marketBuildingIconYOffset;
		case 13:
			return pd.cardDetailsIcon;
		case 14:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			return pd.tags[index];
		case 15:
			return pd.helpDialog;
		case 16:
			return pd.useBuildingLevelForLocId;
		case 21:
			return pd.aspirationDisplayContainerName;
		default:
			return null;
		}
	}

	/// <summary>
	/// Numbers 186 and 188 pass the rest of the path to the subtype handlers by downcasting pd.
	/// Number 187 is accepted and ignored, number 1 sets weight, and anything else is ignored.
	/// Example: numbers 188, 1 with val 5 reach ProtoGuildEventReward.OverrideValue and set its
	/// weight to 5.
	/// </summary>
	public static void OverrideValue(this ProtoGuildWeightedTable pd, string field, object val)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		int index = fieldNumber;
		switch (index)
		{
		// The cast is not checked first, so it throws InvalidCastException when pd is not actually
		// a ProtoGuildEventTask. The path must name the subtype the object really is.
		case 186:
			((ProtoGuildEventTask)pd).OverrideValue(newField, val);
			return;
		case 187:
			return;
		case 188:
			((ProtoGuildEventReward)pd).OverrideValue(newField, val);
			return;
		// The inner switch handles members of the table itself once the subtype numbers are ruled
		// out. Only weight can be set here.
		default:
			switch (index)
			{
			case 1:
				pd.weight = Convert.ToInt32(val);
				return;
			default:
				return;
			}
		}
	}

	/// <summary>
	/// Read side with the same routing. Numbers 187 and unknown give null, and the 186/188 branches
	/// return whatever the subtype GetValue returns, with the same cast rule.
	/// </summary>
	public static object GetValue(this ProtoGuildWeightedTable pd, string field)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		int index = fieldNumber;
		switch (index)
		{
		case 186:
			return ((ProtoGuildEventTask)pd).GetValue(newField);
		case 187:
			return null;
		case 188:
			return ((ProtoGuildEventReward)pd).GetValue(newField);
		default:
			switch (index)
			{
			case 1:
				return pd.weight;
			default:
				return null;
			}
		}
	}

	/// <summary>
	/// Numbers 1 to 3 are int members set through Convert.ToInt32. Number 4 passes the remainder
	/// into goalTask without an index step.
	/// </summary>
	public static void OverrideValue(this ProtoGuildEventTask pd, string field, object val)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		switch (fieldNumber)
		{
		case 1:
			pd.weight = Convert.ToInt32(val);
			break;
		case 2:
			pd.durationSeconds = Convert.ToInt32(val);
			break;
		case 3:
			pd.points = Convert.ToInt32(val);
			break;
		case 4:
			pd.goalTask.OverrideValue(newField, val);
			break;
		}
	}

	/// <summary>
	/// Read side for event tasks. goalTask reads depend on the remainder after number 4.
	/// </summary>
	public static object GetValue(this ProtoGuildEventTask pd, string field)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		switch (fieldNumber)
		{
		case 1:
			return pd.weight;
		case 2:
			return pd.durationSeconds;
		case 3:
			return pd.points;
		case 4:
			return pd.goalTask.GetValue(newField);
		default:
			return null;
		}
	}

	/// <summary>
	/// A tier exposes one member, the rewardThreshold collection, so only number 1 is handled and
	/// it always needs an index. Any other number leaves the tier unchanged.
	/// </summary>
	public static void OverrideValue(this ProtoGuildEventTier pd, string field, object val)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		if (fieldNumber == 1)
		{
			int index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			pd.rewardThreshold[index] = Convert.ToInt32(val);
		}
	}

	/// <summary>
	/// Returns the boxed int at the index for number 1, or null for any other number.
	/// </summary>
	public static object GetValue(this ProtoGuildEventTier pd, string field)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		if (fieldNumber == 1)
		{
			int index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			return pd.rewardThreshold[index];
		}
		return null;
	}

	/// <summary>
	/// Number 1 sets weight. Number 2 passes the remainder to the nested itemAmount object, which
	/// interprets it with its own numbering.
	/// </summary>
	public static void OverrideValue(this ProtoGuildEventReward pd, string field, object val)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		switch (fieldNumber)
		{
		case 1:
			pd.weight = Convert.ToInt32(val);
			break;
		case 2:
			pd.itemAmount.OverrideValue(newField, val);
			break;
		}
	}

	/// <summary>
	/// Read side for rewards, mirroring numbers 1 and 2 above.
	/// </summary>
	public static object GetValue(this ProtoGuildEventReward pd, string field)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		switch (fieldNumber)
		{
		case 1:
			return pd.weight;
		case 2:
			return pd.itemAmount.GetValue(newField);
		default:
			return null;
		}
	}

	/// <summary>
	/// Members 1, 2, 3 and 11 are nested tables reached without an index, and 12 is a collection of
	/// rows reached by index. Member 4 is a chart of float key/value pairs. Members 14 to 19 are
	/// experiment settings, and number 18 has no case, so it is ignored.
	/// </summary>
	public static void OverrideValue(this ProtoCityProjectDataTables pd, string field, object val)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		int index;
		switch (fieldNumber)
		{
		case 1:
			pd.inventoryMagnetismTable.OverrideValue(newField, val);
			break;
		case 2:
			pd.eventHeartRewardTable.OverrideValue(newField, val);
			break;
		case 3:
			pd.eventXPRewardTable.OverrideValue(newField, val);
			break;
		case 4:
			// After the index, the remainder chooses which half of the pair to write. Exactly "0"
			// selects Key, and any other remainder selects Value.
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			if (newField == "0")
			{
				// KeyValuePair is immutable, so the entry is rebuilt with the new key and the old
				// value copied across. Example: entry (1, 0.2) at index 3, with numbers 4, 3 and
				// remainder "0" and val 1.5, becomes (1.5, 0.2).
				pd.rewardTiltingChart[index] = new KeyValuePair<float, float>(Convert.ToSingle(val), pd.rewardTiltingChart[index].Value);
			}
			else
			{
				// Any remainder other than "0", including "1", replaces Value and keeps the
				// existing Key.
				pd.rewardTiltingChart[index] = new KeyValuePair<float, float>(pd.rewardTiltingChart[index].Key, Convert.ToSingle(val));
			}
			break;
		case 11:
			pd.drainerCoinRewardTable.OverrideValue(newField, val);
			break;
		case 12:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			pd.dataTableRows[index].OverrideValue(newField, val);
			break;
		case 14:
			pd.experimentEventsDifficulty = Convert.ToSingle(val);
			break;
		case 15:
			pd.experimentEventsPushbackFrequency = Convert.ToSingle(val);
			break;
		case 16:
			pd.experimentEventsTimedTime = Convert.ToSingle(val);
			break;
		case 17:
			pd.experimentEventsDaysBetweenNotif = Convert.ToSingle(val);
			break;
		case 19:
			// The only bool among the experiment settings; it goes through Convert.ToBoolean like
			// the other flags in this file.
			pd.experimentEventsUseCooldown = Convert.ToBoolean(val);
			break;
		}
	}

	/// <summary>
	/// Read side for the data tables. Nested tables and rows delegate, and the chart uses the same
	/// "0" rule to choose Key or Value.
	/// </summary>
	public static object GetValue(this ProtoCityProjectDataTables pd, string field)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		int index;
		switch (fieldNumber)
		{
		case 1:
			return pd.inventoryMagnetismTable.GetValue(newField);
		case 2:
			return pd.eventHeartRewardTable.GetValue(newField);
		case 3:
			return pd.eventXPRewardTable.GetValue(newField);
		case 4:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			if (newField == "0")
			{
				// Returned as a boxed float, the same type the write side stores.
				return pd.rewardTiltingChart[index].Key;
			}
			return pd.rewardTiltingChart[index].Value;
		case 11:
			return pd.drainerCoinRewardTable.GetValue(newField);
		case 12:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			return pd.dataTableRows[index].GetValue(newField);
		case 14:
			return pd.experimentEventsDifficulty;
		case 15:
			return pd.experimentEventsPushbackFrequency;
		case 16:
			return pd.experimentEventsTimedTime;
		case 17:
			return pd.experimentEventsDaysBetweenNotif;
		case 19:
			return pd.experimentEventsUseCooldown;
		default:
			return null;
		}
	}

	/// <summary>
	/// Number 1 is a string collection and needs an index, number 2 is a bool flag, and number 3 is
	/// a single string.
	/// </summary>
	public static void OverrideValue(this ProtoNotif pd, string field, object val)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		switch (fieldNumber)
		{
		case 1:
		{
			int index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			pd.notifTypes[index] = Convert.ToString(val);
			break;
		}
		case 2:
			pd.isLocal = Convert.ToBoolean(val);
			break;
		case 3:
			pd.locKey = Convert.ToString(val);
			break;
		}
	}

	/// <summary>
	/// Read side for notifications. Element reads need the same index step as writes.
	/// </summary>
	public static object GetValue(this ProtoNotif pd, string field)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		switch (fieldNumber)
		{
		case 1:
		{
			int index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			return pd.notifTypes[index];
		}
		case 2:
			return pd.isLocal;
		case 3:
			return pd.locKey;
		default:
			return null;
		}
	}

	/// <summary>
	/// All twelve link members are strings, so every write goes through Convert.ToString. The
	/// number only selects which member is set.
	/// </summary>
	public static void OverrideValue(this ProtoLink pd, string field, object val)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		switch (fieldNumber)
		{
		case 1:
			pd.type = Convert.ToString(val);
			break;
		case 2:
			pd.package = Convert.ToString(val);
			break;
		case 3:
			pd.appUrl = Convert.ToString(val);
			break;
		case 4:
			pd.webUrl = Convert.ToString(val);
			break;
		case 5:
			pd.zrtPackageKey = Convert.ToString(val);
			break;
		case 6:
			pd.zrtAppUrlKey = Convert.ToString(val);
			break;
		case 7:
			pd.zrtWebUrlKey = Convert.ToString(val);
			break;
		case 8:
			pd.locKey = Convert.ToString(val);
			break;
		case 9:
			pd.icon = Convert.ToString(val);
			break;
		case 10:
			pd.stat = Convert.ToString(val);
			break;
		case 11:
			pd.iconUrl = Convert.ToString(val);
			break;
		case 12:
			pd.locKeySubText = Convert.ToString(val);
			break;
		}
	}

	/// <summary>
	/// Read side for links. Unknown numbers return null, as with every other GetValue here.
	/// </summary>
	public static object GetValue(this ProtoLink pd, string field)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		switch (fieldNumber)
		{
		case 1:
			return pd.type;
		case 2:
			return pd.package;
		case 3:
			return pd.appUrl;
		case 4:
			return pd.webUrl;
		case 5:
			return pd.zrtPackageKey;
		case 6:
			return pd.zrtAppUrlKey;
		case 7:
			return pd.zrtWebUrlKey;
		case 8:
			return pd.locKey;
		case 9:
			return pd.icon;
		case 10:
			return pd.stat;
		case 11:
			return pd.iconUrl;
		case 12:
			return pd.locKeySubText;
		default:
			return null;
		}
	}

	/// <summary>
	/// Numbers 5, 6, 9, 13, 14 and 18 are string collections whose element is replaced. Numbers 7,
	/// 8 and 17 are collections of objects whose element receives the rest of the path. Number 12
	/// is a single nested object, and the rest are scalars. Numbers 1 and 3 have no case.
	/// </summary>
	public static void OverrideValue(this ProtoNormalCityProject pd, string field, object val)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		int index;
		switch (fieldNumber)
		{
		case 2:
			pd.iconName = Convert.ToString(val);
			break;
		case 4:
			pd.inProgressPrefab = Convert.ToString(val);
			break;
		case 5:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			pd.targetBuildingIds[index] = Convert.ToString(val);
			break;
		case 6:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			pd.targetBuildingGroups[index] = Convert.ToString(val);
			break;
		case 7:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			pd.projectDefiniteCosts[index].OverrideValue(newField, val);
			break;
		case 8:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			pd.projectVariableCosts[index].OverrideValue(newField, val);
			break;
		case 9:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			pd.rewardItems[index] = Convert.ToString(val);
			break;
		case 10:
			pd.timeInSeconds = Convert.ToInt32(val);
			break;
		case 11:
			pd.numberOfStreetTilesNeeded = Convert.ToInt32(val);
			break;
		case 12:
			pd.unlockPreReqs.OverrideValue(newField, val);
			break;
		case 13:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			pd.exclusiveTags[index] = Convert.ToString(val);
			break;
		case 14:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			pd.cooldownTags[index] = Convert.ToString(val);
			break;
		case 15:
			pd.cooldownTimeSeconds = Convert.ToInt32(val);
			break;
		case 16:
			pd.pickStyle = Convert.ToString(val);
			break;
		case 17:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			// The element's own OverrideValue interprets the remainder, so the path after the
			// index uses ProtoSetpieceAnimation numbering.
			pd.setpieceAnimations[index].OverrideValue(newField, val);
			break;
		case 18:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			pd.targetBuildingTags[index] = Convert.ToString(val);
			break;
		case 19:
			// An unboxing cast like the peep target: val must already be a boxed
			// CityProjectCategory or its exact underlying type.
			pd.category = (CityProjectCategory)val;
			break;
		}
	}

	/// <summary>
	/// Read side for normal city projects, using the same numbering as the write side.
	/// </summary>
	public static object GetValue(this ProtoNormalCityProject pd, string field)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		int index;
		switch (fieldNumber)
		{
		case 2:
			return pd.iconName;
		case 4:
			return pd.inProgressPrefab;
		case 5:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			return pd.targetBuildingIds[index];
		case 6:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			return pd.targetBuildingGroups[index];
		case 7:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			return pd.projectDefiniteCosts[index].GetValue(newField);
		case 8:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			return pd.projectVariableCosts[index].GetValue(newField);
		case 9:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			return pd.rewardItems[index];
		case 10:
			return pd.timeInSeconds;
		case 11:
			return pd.numberOfStreetTilesNeeded;
		case 12:
			return pd.unlockPreReqs.GetValue(newField);
		case 13:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			return pd.exclusiveTags[index];
		case 14:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			return pd.cooldownTags[index];
		case 15:
			return pd.cooldownTimeSeconds;
		case 16:
			return pd.pickStyle;
		case 17:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			// The element read chains into the setpiece animation GetValue at the top of this
			// file. Numbers 17, 0, 2, 1, 4 return
			// setpieceAnimations[0].peepAnimations[1].peepAnimationDuration as a boxed float.
			return pd.setpieceAnimations[index].GetValue(newField);
		case 18:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			return pd.targetBuildingTags[index];
		case 19:
			return pd.category;
		default:
			return null;
		}
	}

	/// <summary>
	/// Uses the same numbering as ProtoNormalCityProject for 2 to 19, plus number 1 for
	/// pushbackType. A path built for a normal project therefore addresses the same members here.
	/// </summary>
	public static void OverrideValue(this ProtoPushbackCityProject pd, string field, object val)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		int index;
		switch (fieldNumber)
		{
		case 1:
			// An unboxing cast, so val must already be a boxed PushbackType or its exact
			// underlying type. A string name throws InvalidCastException.
			pd.pushbackType = (PushbackType)val;
			break;
		case 2:
			pd.iconName = Convert.ToString(val);
			break;
		case 4:
			pd.inProgressPrefab = Convert.ToString(val);
			break;
		case 5:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			pd.targetBuildingIds[index] = Convert.ToString(val);
			break;
		case 6:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			pd.targetBuildingGroups[index] = Convert.ToString(val);
			break;
		case 7:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			pd.projectDefiniteCosts[index].OverrideValue(newField, val);
			break;
		case 8:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			pd.projectVariableCosts[index].OverrideValue(newField, val);
			break;
		case 9:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			pd.rewardItems[index] = Convert.ToString(val);
			break;
		case 10:
			pd.timeInSeconds = Convert.ToInt32(val);
			break;
		case 11:
			pd.numberOfStreetTilesNeeded = Convert.ToInt32(val);
			break;
		case 12:
			pd.unlockPreReqs.OverrideValue(newField, val);
			break;
		case 13:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			pd.exclusiveTags[index] = Convert.ToString(val);
			break;
		case 14:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			pd.cooldownTags[index] = Convert.ToString(val);
			break;
		case 15:
			pd.cooldownTimeSeconds = Convert.ToInt32(val);
			break;
		case 16:
			pd.pickStyle = Convert.ToString(val);
			break;
		case 17:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			pd.setpieceAnimations[index].OverrideValue(newField, val);
			break;
		case 18:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			pd.targetBuildingTags[index] = Convert.ToString(val);
			break;
		case 19:
			pd.category = (CityProjectCategory)val;
			break;
		}
	}

	/// <summary>
	/// Read side for pushback projects. Number 1 returns a boxed PushbackType, and number 3 and
	/// unknown numbers return null.
	/// </summary>
	public static object GetValue(this ProtoPushbackCityProject pd, string field)
	{
		string newField;
		int fieldNumber = SVProtoSerializer2Overrides.SplitField(field, out newField);
		int index;
		switch (fieldNumber)
		{
		case 1:
			return pd.pushbackType;
		case 2:
			return pd.iconName;
		case 4:
			return pd.inProgressPrefab;
		case 5:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			return pd.targetBuildingIds[index];
		case 6:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			return pd.targetBuildingGroups[index];
		case 7:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			return pd.projectDefiniteCosts[index].GetValue(newField);
		case 8:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			return pd.projectVariableCosts[index].GetValue(newField);
		case 9:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			return pd.rewardItems[index];
		case 10:
			return pd.timeInSeconds;
		case 11:
			return pd.numberOfStreetTilesNeeded;
		case 12:
			return pd.unlockPreReqs.GetValue(newField);
		case 13:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			return pd.exclusiveTags[index];
		case 14:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			return pd.cooldownTags[index];
		case 15:
			return pd.cooldownTimeSeconds;
		case 16:
			return pd.pickStyle;
		case 17:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			return pd.setpieceAnimations[index].GetValue(newField);
		case 18:
			index = SVProtoSerializer2Overrides.SplitField(newField, out newField);
			return pd.targetBuildingTags[index];
		case 19:
			return pd.category;
		default:
			return null;
		}
	}
}
