/*
 * Decodes protobuf-net wire data into ProtoTypes objects by hand, with one static reader per
 * message type inside a TypeModel subclass. Each reader creates an empty result and loops on
 * ReadFieldHeader until it returns 0 at the end of the current message. It dispatches on the field
 * number and skips any number it does not know. Nested messages are bracketed by StartSubItem and
 * EndSubItem, and the readers call one another down the type tree, for example drop table to drop
 * item to item amount. Repeated fields are gathered into a List from consecutive headers with the
 * same number and stored as an array, and most readers also accept a high-numbered field that
 * carries a nested copy of their own type and becomes the result.
 */
using ProtoTypes;
using ProtoBuf;
using ProtoBuf.Meta;
using System.Collections.Generic;

public partial class SVProtoSerializer2 : ProtoBuf.Meta.TypeModel {
	/// <summary>
	/// Reads one message up to the current limit. At top level that limit is the end of the stream;
	/// inside a caller's StartSubItem it is the end of that sub-message. With no fields at all, the
	/// loop exits on the first header and a freshly constructed object is returned.
	/// </summary>
	private static ProtoHCConversionData ReadProtoHCConversionData(ProtoBuf.ProtoReader reader) {
		var result = new ProtoHCConversionData();
		int fieldNumber;
		// ReadFieldHeader yields 0 once the limit is reached, which ends the loop. Any positive
		// value is a field number to dispatch on, and its wire type is kept by the reader for the
		// read that follows.
		while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken token;
			switch(fieldNumber) {
				default:
				// Unknown field numbers are consumed according to their wire type and dropped, so
				// data carrying extra fields still decodes and the loop stays aligned on the next
				// header.
				reader.SkipField();
				break;
				// Field 148 holds a nested message of this same type. The nested result replaces
				// result outright, so fields read before it are dropped and fields after it are
				// written onto the nested object.
				case 148:
				token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				result = (ProtoHCConversionData)ReadProtoHCConversionData(reader);
				// EndSubItem must receive the same token that StartSubItem returned. It restores
				// the enclosing message's limit so the outer loop resumes right after the nested
				// bytes. The inner reader stops at that limit, so the sub-message has been fully
				// consumed by this point.
				global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				break;
				case 1:
				// Field 1 is repeated, and each element is its own length-delimited tier message,
				// so every pass of the loop opens and closes one sub-item.
				var tiers = new List<ProtoHCConversionTier>();
				// The current field number is remembered so the loop continues only while the next
				// header carries that same number.
				int tiersField = reader.FieldNumber;
				do {
					token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					tiers.Add((ProtoHCConversionTier)ReadProtoHCConversionTier(reader));
					global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				} while(reader.TryReadFieldHeader(tiersField));
				// TryReadFieldHeader consumes the next header only when it matches, and leaves any
				// other header for the outer while loop. Only the last contiguous run is kept: if
				// field 1 appears again after other fields, a new list is built and this array is
				// replaced by it.
				result.tiers = tiers.ToArray();
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// A tooltip has no fields of its own here. Apart from the nested copy under 149, every field
	/// is skipped, so the result is either a constructed tooltip or the innermost nested one.
	/// </summary>
	private static ProtoHudTooltip ReadProtoHudTooltip(ProtoBuf.ProtoReader reader) {
		var result = new ProtoHudTooltip();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken token;
			switch(fieldNumber) {
				default:
				reader.SkipField();
				break;
				// Each level of nesting recurses once, so stack depth grows with the nesting depth
				// in the data. With three tooltips nested inside each other, every level returns
				// the deepest object.
				case 149:
				token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				result = (ProtoHudTooltip)ReadProtoHudTooltip(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Builds the manager data from two independent repeated message fields: expansions under field
	/// 1 and unlock investments under field 2, each decoded by its own helper.
	/// </summary>
	private static ProtoLandExpansionManagerData ReadProtoLandExpansionManagerData(ProtoBuf.ProtoReader reader) {
		var result = new ProtoLandExpansionManagerData();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken token;
			switch(fieldNumber) {
				default:
				reader.SkipField();
				break;
				// Field 151 replaces the whole object, so arrays already filled from fields 1 or 2
				// are lost unless those fields occur again after it.
				case 151:
				token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				result = (ProtoLandExpansionManagerData)ReadProtoLandExpansionManagerData(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				break;
				case 1:
				var expansionData = new List<ProtoLandExpansion>();
				int expansionDataField = reader.FieldNumber;
				do {
					token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					expansionData.Add((ProtoLandExpansion)ReadProtoLandExpansion(reader));
					global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				} while(reader.TryReadFieldHeader(expansionDataField));
				// If field 1 never appears, expansionData keeps whatever the constructor gave it.
				// It is not set to an empty array.
				result.expansionData = expansionData.ToArray();
				break;
				case 2:
				var unlockInvestments = new List<ProtoInvestment>();
				// This loop runs on the same pattern but is bounded by field 2, so an expansion
				// header arriving next ends the run and goes back to the outer switch.
				int unlockInvestmentsField = reader.FieldNumber;
				do {
					token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					unlockInvestments.Add((ProtoInvestment)ReadProtoInvestment(reader));
					global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				} while(reader.TryReadFieldHeader(unlockInvestmentsField));
				result.unlockInvestments = unlockInvestments.ToArray();
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Reads a single expansion entry. This type has no self-nesting field, and its expansion type
	/// is read by a separate helper rather than as a raw integer.
	/// </summary>
	private static ProtoLandExpansion ReadProtoLandExpansion(ProtoBuf.ProtoReader reader) {
		var result = new ProtoLandExpansion();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken token;
			switch(fieldNumber) {
				default:
				reader.SkipField();
				break;
				case 1:
				result.expansionType = ReadLandExpansionType(reader);
				break;
				case 2:
				// zonePreReq and unlockInvestment (field 3) are singular sub-messages, so each
				// gets one StartSubItem/EndSubItem pair and no loop. If such a field repeats, the
				// later value overwrites the earlier one.
				token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				result.zonePreReq = (ProtoPreReqInfo)ReadProtoPreReqInfo(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				break;
				case 3:
				token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				result.unlockInvestment = (ProtoInvestment)ReadProtoInvestment(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				break;
				case 4:
				// x and y are int32 values read in place. A coordinate missing from the data keeps
				// its constructed value.
				result.x = reader.ReadInt32();
				break;
				case 5:
				result.y = reader.ReadInt32();
				break;
				case 6:
				result.checkForAdjacentExpansion = reader.ReadBoolean();
				break;
			}
		}
		return result;
	}
	
	/// <summary>
	/// A drop table is a list of drop items, each decoded by ReadProtoDropItem below, which in turn
	/// decodes its own rewards.
	/// </summary>
	private static ProtoDropTable ReadProtoDropTable(ProtoBuf.ProtoReader reader) {
		var result = new ProtoDropTable();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken token;
			switch(fieldNumber) {
				default:
				reader.SkipField();
				break;
				case 152:
				token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				// Field 152 follows the same replacement rule as the other self-nesting fields:
				// drop items read before it are discarded along with the old object.
				result = (ProtoDropTable)ReadProtoDropTable(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				break;
				case 1:
				var dropItems = new List<ProtoDropItem>();
				int dropItemsField = reader.FieldNumber;
				do {
					token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					dropItems.Add((ProtoDropItem)ReadProtoDropItem(reader));
					global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				} while(reader.TryReadFieldHeader(dropItemsField));
				result.dropItems = dropItems.ToArray();
				break;
			}
		}
		return result;
	}
	
	/// <summary>
	/// Reads one drop item: a rate plus a list of item amounts, with field 153 as its self-nesting
	/// field.
	/// </summary>
	private static ProtoDropItem ReadProtoDropItem(ProtoBuf.ProtoReader reader) {
		var result = new ProtoDropItem();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken token;
			switch(fieldNumber) {
				default:
				reader.SkipField();
				break;
				case 153:
				token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				result = (ProtoDropItem)ReadProtoDropItem(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				break;
				case 1:
				// The value returned by ReadFloat is cast to float before it is stored in
				// dropRate.
				result.dropRate = (float)ReadFloat(reader);
				break;
				case 2:
				var rewards = new List<ProtoItemAmount>();
				int rewardsField = reader.FieldNumber;
				do {
					token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					// Each reward is an item amount sub-message. The run stops at the first header
					// whose number is not 2.
					rewards.Add((ProtoItemAmount)ReadProtoItemAmount(reader));
					global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				} while(reader.TryReadFieldHeader(rewardsField));
				result.rewards = rewards.ToArray();
				break;
			}
		}
		return result;
	}
	
	/// <summary>
	/// Reads a match: required ids, a combine investment and a result building id. Field number 1
	/// has no case and falls to the default skip.
	/// </summary>
	private static ProtoMatch ReadProtoMatch(ProtoBuf.ProtoReader reader) {
		var result = new ProtoMatch();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken token;
			switch(fieldNumber) {
				default:
				reader.SkipField();
				break;
				case 154:
				token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				result = (ProtoMatch)ReadProtoMatch(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				break;
				case 2:
				// Field 2 is a repeated string. Strings are length-delimited on the wire
				// themselves, so unlike the message lists no sub-item token is opened around each
				// element.
				var matchRequirementProtoIds = new List<string>();
				int matchRequirementProtoIdsField = reader.FieldNumber;
				do {
					matchRequirementProtoIds.Add(reader.ReadString());
					} while(reader.TryReadFieldHeader(matchRequirementProtoIdsField));
				result.matchRequirementProtoIds = matchRequirementProtoIds.ToArray();
				break;
				case 3:
				token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				// combineInvestment is a singular nested message. A second occurrence of field 3
				// replaces the first.
				result.combineInvestment = (ProtoInvestment)ReadProtoInvestment(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				break;
				case 4:
				result.resultBuildingProtoId = reader.ReadString();
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// A flat message with no nested types, so no SubItemToken is declared. Its two enums come from
	/// helpers, and the remaining fields are numbers read in place.
	/// </summary>
	private static ProtoAreaOfEffect ReadProtoAreaOfEffect(ProtoBuf.ProtoReader reader) {
		var result = new ProtoAreaOfEffect();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
			switch (fieldNumber) {
				default:
				reader.SkipField();
				break;
				case 1:
				result.aoeType = ReadAreaOfEffectType(reader);
				break;
				case 2:
				result.aoeActivationType = ReadAreaOfEffectActivationType(reader);
				break;
				case 3:
				// rangeX and rangeZ are stored as read. Nothing here constrains their sign or
				// size.
				result.rangeX = reader.ReadInt32();
				break;
				case 4:
				result.rangeZ = reader.ReadInt32();
				break;
				case 5:
				// effectiveness and effectivenessMax are read independently, and no relation
				// between them is enforced while decoding.
				result.effectiveness = (float)ReadFloat(reader);
				break;
				case 6:
				result.effectivenessMax = (float)ReadFloat(reader);
				break;
			}
		}
		return result;
	}
	
	/// <summary>
	/// Costs (field 1) and rewards (field 3) are two lists of the same element type that differ
	/// only in field number. Swapping the case numbers would swap costs and rewards without any
	/// error.
	/// </summary>
	private static ProtoItemCollection ReadProtoItemCollection(ProtoBuf.ProtoReader reader) {
		var result = new ProtoItemCollection();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken token;
			switch(fieldNumber) {
				default:
				reader.SkipField();
				break;
				case 156:
				token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				result = (ProtoItemCollection)ReadProtoItemCollection(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				break;
				case 1:
				var itemCosts = new List<ProtoItemAmount>();
				int itemCostsField = reader.FieldNumber;
				do {
					token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					itemCosts.Add((ProtoItemAmount)ReadProtoItemAmount(reader));
					global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				} while(reader.TryReadFieldHeader(itemCostsField));
				result.itemCosts = itemCosts.ToArray();
				break;
				case 2:
				// buildingRewardId sits between the two lists on the wire. Because each list loop
				// only continues on its own number, a field 2 header arriving mid-list ends that
				// run.
				result.buildingRewardId = reader.ReadString();
				break;
				case 3:
				var itemRewards = new List<ProtoItemAmount>();
				int itemRewardsField = reader.FieldNumber;
				do {
					token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					itemRewards.Add((ProtoItemAmount)ReadProtoItemAmount(reader));
					global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				} while(reader.TryReadFieldHeader(itemRewardsField));
				result.itemRewards = itemRewards.ToArray();
				break;
			}
		}
		return result;
	}
	
	/// <summary>
	/// Maps a vehicle's scalar fields one to one: strings, floats, an int32 level lock and an enum
	/// read through ReadeVehicleType. Field 157 carries a nested vehicle that replaces the result.
	/// </summary>
	private static ProtoVehicle ReadProtoVehicle(ProtoBuf.ProtoReader reader) {
		var result = new ProtoVehicle();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken token;
			switch(fieldNumber) {
				default:
				reader.SkipField();
				break;
				case 157:
				token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				result = (ProtoVehicle)ReadProtoVehicle(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				break;
				case 1:
				result.name = reader.ReadString();
				break;
				case 2:
				result.prefab = reader.ReadString();
				break;
				case 3:
				result.speed = (float)ReadFloat(reader);
				break;
				case 4:
				result.acceleration = (float)ReadFloat(reader);
				break;
				case 5:
				result.rotationSpeed = (float)ReadFloat(reader);
				break;
				case 6:
				result.weight = (float)ReadFloat(reader);
				break;
				case 7:
				// levelLock is a plain int32, so a missing field leaves the constructed value.
				result.levelLock = reader.ReadInt32();
				break;
				case 8:
				result.vehicleType = ReadeVehicleType(reader);
				break;
				case 9:
				result.spawnBuildingID = reader.ReadString();
				break;
			}
		}
		return result;
	}
	
	/// <summary>
	/// Reads the table that maps road counts to car counts, with field 158 as its self-nesting
	/// field.
	/// </summary>
	private static ProtoVehicleCount ReadProtoVehicleCount(ProtoBuf.ProtoReader reader) {
		var result = new ProtoVehicleCount();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken token;
			switch(fieldNumber) {
				default:
				reader.SkipField();
				break;
				case 158:
				token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				result = (ProtoVehicleCount)ReadProtoVehicleCount(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				break;
				case 1:
				var roadCountToCarCount = new List<KeyValuePair<int, int>>();
				int roadCountToCarCountField = reader.FieldNumber;
				do {
					token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					// Each entry is an int-to-int pair encoded as its own sub-message and decoded
					// by ReadKeyValuePair_Int32_Int32_. Because the result is an array and not a
					// dictionary, pairs keep their wire order and duplicate keys stay as separate
					// entries. For example, keys 3, 3, 5 give three elements.
					roadCountToCarCount.Add((KeyValuePair<int, int>)ReadKeyValuePair_Int32_Int32_(reader));
					global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				} while(reader.TryReadFieldHeader(roadCountToCarCountField));
				result.roadCountToCarCount = roadCountToCarCount.ToArray();
				break;
			}
		}
		return result;
	}
	
	/// <summary>
	/// Reads fifteen settings, each a scalar: booleans, int32 values and floats read via ReadFloat.
	/// Any setting absent from the data keeps its constructed value.
	/// </summary>
	private static ProtoDefconValues ReadProtoDefconValues(ProtoBuf.ProtoReader reader) {
		var result = new ProtoDefconValues();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken token;
			switch(fieldNumber) {
				default:
				reader.SkipField();
				break;
				case 160:
				token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				// Because field 160 resets the object, settings that arrive before it do not
				// survive.
				result = (ProtoDefconValues)ReadProtoDefconValues(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				break;
				case 1:
				result.numPeeps = reader.ReadInt32();
				break;
				case 2:
				result.numCars = reader.ReadInt32();
				break;
				case 3:
				result.numTrees = reader.ReadInt32();
				break;
				case 4:
				result.showVignette = reader.ReadBoolean();
				break;
				case 5:
				result.showFog = reader.ReadBoolean();
				break;
				case 6:
				result.showClouds = reader.ReadBoolean();
				break;
				case 7:
				result.showEffects = reader.ReadBoolean();
				break;
				case 8:
				result.showDOF = reader.ReadBoolean();
				break;
				case 9:
				result.shaderLOD = reader.ReadInt32();
				break;
				case 10:
				result.qualitySetting = reader.ReadInt32();
				break;
				case 11:
				// The three float factors are each cast from ReadFloat's result, and no range is
				// applied to them.
				result.zoomLimitFactor = (float)ReadFloat(reader);
				break;
				case 12:
				result.fovFactor = (float)ReadFloat(reader);
				break;
				case 13:
				result.cameraRotateLimitFactor = (float)ReadFloat(reader);
				break;
				case 14:
				result.meshMergeEnabled = reader.ReadBoolean();
				break;
				case 15:
				result.targetFrameRate = reader.ReadInt32();
				break;
			}
		}
		return result;
	}
	
	/// <summary>
	/// Reads a device entry with a defcon level, a description and a target frame rate, with field
	/// 161 as its self-nesting field.
	/// </summary>
	private static ProtoDefconDevice ReadProtoDefconDevice(ProtoBuf.ProtoReader reader) {
		var result = new ProtoDefconDevice();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken token;
			switch(fieldNumber) {
				default:
				reader.SkipField();
				break;
				case 161:
				token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				result = (ProtoDefconDevice)ReadProtoDefconDevice(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				break;
				case 1:
				result.defconLevel = reader.ReadInt32();
				break;
				case 2:
				result.description = reader.ReadString();
				break;
				case 3:
				result.targetFrameRate = reader.ReadInt32();
				break;
			}
		}
		return result;
	}
	
	/// <summary>
	/// The largest reader in this class. It handles scalars, one singular sub-message for
	/// requirements, and three repeated message lists (rewards, reward tables and tasks) that hand
	/// off to ReadProtoItemAmount, ReadProtoRewardTable and ReadProtoGoalTask.
	/// </summary>
	private static ProtoGoal ReadProtoGoal(ProtoBuf.ProtoReader reader) {
		var result = new ProtoGoal();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken token;
			switch(fieldNumber) {
				default:
				reader.SkipField();
				break;
				case 162:
				token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				// A nested goal under 162 replaces the result. Lists gathered before it, such as
				// tasks, are discarded with the old object.
				result = (ProtoGoal)ReadProtoGoal(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				break;
				case 1:
				result.autoStart = reader.ReadBoolean();
				break;
				case 2:
				result.goalType = ReadGoalType(reader);
				break;
				case 3:
				token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				// requirements is read as one ProtoMultiPreReqInfo sub-message. A repeated field 3
				// keeps only the last one.
				result.requirements = (ProtoMultiPreReqInfo)ReadProtoMultiPreReqInfo(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				break;
				case 4:
				var rewards = new List<ProtoItemAmount>();
				int rewardsField = reader.FieldNumber;
				do {
					token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					rewards.Add((ProtoItemAmount)ReadProtoItemAmount(reader));
					global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				} while(reader.TryReadFieldHeader(rewardsField));
				result.rewards = rewards.ToArray();
				break;
				case 5:
				// Each reward table element is bounded by its own sub-item, so a malformed table
				// cannot read past its length into the next goal field.
				var rewardTable = new List<ProtoRewardTable>();
				int rewardTableField = reader.FieldNumber;
				do {
					token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					rewardTable.Add((ProtoRewardTable)ReadProtoRewardTable(reader));
					global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				} while(reader.TryReadFieldHeader(rewardTableField));
				result.rewardTable = rewardTable.ToArray();
				break;
				case 6:
				// Tasks keep wire order in the array, which is the only ordering this reader gives
				// them.
				var tasks = new List<ProtoGoalTask>();
				int tasksField = reader.FieldNumber;
				do {
					token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					tasks.Add((ProtoGoalTask)ReadProtoGoalTask(reader));
					global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				} while(reader.TryReadFieldHeader(tasksField));
				result.tasks = tasks.ToArray();
				break;
				case 7:
				result.peepID = reader.ReadString();
				break;
				case 8:
				result.showFTUEArrows = reader.ReadBoolean();
				break;
				case 9:
				result.isDismissable = reader.ReadBoolean();
				break;
				case 10:
				result.isChallenge = reader.ReadBoolean();
				break;
				case 11:
				result.introPeepID = reader.ReadString();
				break;
			}
		}
		return result;
	}
	
	/// <summary>
	/// Reads a goal task. It has no self-nesting field, and its only nested data is the repeated
	/// count table under field 5.
	/// </summary>
	private static ProtoGoalTask ReadProtoGoalTask(ProtoBuf.ProtoReader reader) {
		var result = new ProtoGoalTask();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken token;
			switch(fieldNumber) {
				default:
				reader.SkipField();
				break;
				case 1:
				// The task type is decoded by the ReadGoalTaskType helper, while target and
				// targetModifier are kept as raw strings.
				result.taskType = ReadGoalTaskType(reader);
				break;
				case 2:
				result.target = reader.ReadString();
				break;
				case 3:
				result.targetModifier = reader.ReadString();
				break;
				case 4:
				result.count = reader.ReadInt32();
				break;
				case 5:
				var countTable = new List<ProtoCountTable>();
				int countTableField = reader.FieldNumber;
				do {
					token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					// Each count table entry is decoded by ReadProtoCountTable, which reads a
					// level and a min/max pair.
					countTable.Add((ProtoCountTable)ReadProtoCountTable(reader));
					global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				} while(reader.TryReadFieldHeader(countTableField));
				result.countTable = countTable.ToArray();
				break;
				case 6:
				result.icon = reader.ReadString();
				break;
				case 7:
				result.history = reader.ReadBoolean();
				break;
			}
		}
		return result;
	}
	
	/// <summary>
	/// Reads a reward table: a player level plus a list of coefficient entries. It has no
	/// self-nesting field.
	/// </summary>
	private static ProtoRewardTable ReadProtoRewardTable(ProtoBuf.ProtoReader reader) {
		var result = new ProtoRewardTable();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
			switch(fieldNumber) {
				default:
				reader.SkipField();
				break;
				case 1:
				result.playerLevel = reader.ReadInt32();
				break;
				case 2:
				var rewards = new List<ProtoItemAmountCoeff>();
				int rewardsField = reader.FieldNumber;
				do {
					// The token is declared inside the loop because the rewards list is the only
					// place this method opens a sub-item.
					global::ProtoBuf.SubItemToken token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					rewards.Add((ProtoItemAmountCoeff)ReadProtoItemAmountCoeff(reader));
					global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				} while(reader.TryReadFieldHeader(rewardsField));
				result.rewards = rewards.ToArray();
				break;
			}
		}
		return result;
	}
	
	/// <summary>
	/// Reads a flat pair of item id and float coefficient. No sub-items are involved, so no token
	/// is declared.
	/// </summary>
	private static ProtoItemAmountCoeff ReadProtoItemAmountCoeff(ProtoBuf.ProtoReader reader) {
		var result = new ProtoItemAmountCoeff();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
			switch(fieldNumber) {
				default:
				reader.SkipField();
				break;
				case 1:
				result.item = reader.ReadString();
				break;
				case 2:
				result.amountCoeff = (float)ReadFloat(reader);
				break;
			}
		}
		return result;
	}
	
	/// <summary>
	/// Reads playerLevel, minCount and maxCount as separate int32 fields. The values are stored as
	/// read, with no ordering enforced between min and max.
	/// </summary>
	private static ProtoCountTable ReadProtoCountTable(ProtoBuf.ProtoReader reader) {
		var result = new ProtoCountTable();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
			switch(fieldNumber) {
				default:
				reader.SkipField();
				break;
				case 1:
				result.playerLevel = reader.ReadInt32();
				break;
				case 2:
				result.minCount = reader.ReadInt32();
				break;
				case 3:
				result.maxCount = reader.ReadInt32();
				break;
			}
		}
		return result;
	}
	
	/// <summary>
	/// Reads a franchise definition: two lists of item amounts, for the initial purchase and the
	/// per-level new member cost, with 163 as its self-nesting field.
	/// </summary>
	private static ProtoFranchiseDef ReadProtoFranchiseDef(ProtoBuf.ProtoReader reader) {
		var result = new ProtoFranchiseDef();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken token;
			switch(fieldNumber) {
				default:
				reader.SkipField();
				break;
				case 163:
				token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				result = (ProtoFranchiseDef)ReadProtoFranchiseDef(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				break;
				case 1:
				var initialPurchaseCosts = new List<ProtoItemAmount>();
				int initialPurchaseCostsField = reader.FieldNumber;
				do {
					token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					initialPurchaseCosts.Add((ProtoItemAmount)ReadProtoItemAmount(reader));
					global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				} while(reader.TryReadFieldHeader(initialPurchaseCostsField));
				result.initialPurchaseCosts = initialPurchaseCosts.ToArray();
				break;
				case 2:
				var newMemberCostPerLevel = new List<ProtoItemAmount>();
				int newMemberCostPerLevelField = reader.FieldNumber;
				do {
					token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					// newMemberCostPerLevel keeps wire order, so element positions in the array
					// follow the order in which the entries appear in the data.
					newMemberCostPerLevel.Add((ProtoItemAmount)ReadProtoItemAmount(reader));
					global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				} while(reader.TryReadFieldHeader(newMemberCostPerLevelField));
				result.newMemberCostPerLevel = newMemberCostPerLevel.ToArray();
				break;
			}
		}
		return result;
	}
	
	/// <summary>
	/// Reads settings for a city simulation test: run and stop limits as int32 values, session
	/// timing as floats and three placement styles as strings.
	/// </summary>
	private static ProtoCitySimulationTest ReadProtoCitySimulationTest(ProtoBuf.ProtoReader reader) {
		var result = new ProtoCitySimulationTest();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken token;
			switch(fieldNumber) {
				default:
				reader.SkipField();
				break;
				case 164:
				token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				result = (ProtoCitySimulationTest)ReadProtoCitySimulationTest(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				break;
				case 1:
				result.numRuns = reader.ReadInt32();
				break;
				case 2:
				result.stopAtLevel = reader.ReadInt32();
				break;
				case 3:
				result.stopAfterDay = reader.ReadInt32();
				break;
				case 4:
				// sessionTimeMinutes and sessionsPerDay are floats cast from ReadFloat, and
				// neither is checked for zero or a negative value here.
				result.sessionTimeMinutes = (float)ReadFloat(reader);
				break;
				case 5:
				result.sessionsPerDay = (float)ReadFloat(reader);
				break;
				case 6:
				result.curStrategyType = reader.ReadString();
				break;
				case 7:
				result.decoPlacementStyle = reader.ReadString();
				break;
				case 8:
				result.housePlacementStyle = reader.ReadString();
				break;
				case 9:
				result.businessPlacementStyle = reader.ReadString();
				break;
			}
		}
		return result;
	}
	
	/// <summary>
	/// Reads one modifier entry: a drop item id with an additive and a multiplicative rate, with
	/// 165 as its self-nesting field.
	/// </summary>
	private static ProtoDropTableModData ReadProtoDropTableModData(ProtoBuf.ProtoReader reader) {
		var result = new ProtoDropTableModData();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken token;
			switch(fieldNumber) {
				default:
				reader.SkipField();
				break;
				case 165:
				token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				result = (ProtoDropTableModData)ReadProtoDropTableModData(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				break;
				case 1:
				result.dropItem = reader.ReadString();
				break;
				case 2:
				result.rateAdd = (float)ReadFloat(reader);
				break;
				case 3:
				result.rateMult = (float)ReadFloat(reader);
				break;
			}
		}
		return result;
	}
	
	/// <summary>
	/// Reads a list of modifier entries, each decoded by ReadProtoDropTableModData above, with 166
	/// as its self-nesting field.
	/// </summary>
	private static ProtoDropTableMod ReadProtoDropTableMod(ProtoBuf.ProtoReader reader) {
		var result = new ProtoDropTableMod();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken token;
			switch(fieldNumber) {
				default:
				reader.SkipField();
				break;
				case 166:
				token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				result = (ProtoDropTableMod)ReadProtoDropTableMod(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				break;
				case 1:
				var modData = new List<ProtoDropTableModData>();
				int modDataField = reader.FieldNumber;
				do {
					token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					// Each modifier entry is a sub-message, so its own field 165 nesting is
					// resolved inside that call, not here.
					modData.Add((ProtoDropTableModData)ReadProtoDropTableModData(reader));
					global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				} while(reader.TryReadFieldHeader(modDataField));
				result.modData = modData.ToArray();
				break;
			}
		}
		return result;
	}
	
	/// <summary>
	/// Reads one production order option. Field 1 has no case and is skipped, and 167 is its
	/// self-nesting field.
	/// </summary>
	private static ProtoProductionOrderOption ReadProtoProductionOrderOption(ProtoBuf.ProtoReader reader) {
		var result = new ProtoProductionOrderOption();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken token;
			switch(fieldNumber) {
				default:
				reader.SkipField();
				break;
				case 167:
				token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				result = (ProtoProductionOrderOption)ReadProtoProductionOrderOption(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				break;
				case 2:
				token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				// investment and unlockPrereq are singular nested messages, each read through one
				// token pair and overwritten if the field repeats.
				result.investment = (ProtoInvestment)ReadProtoInvestment(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				break;
				case 3:
				result.fictionIcon = reader.ReadString();
				break;
				case 4:
				result.fictionName = reader.ReadString();
				break;
				case 5:
				token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				result.unlockPrereq = (ProtoPreReqInfo)ReadProtoPreReqInfo(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
				break;
				case 6:
				result.fictionPrefab = reader.ReadString();
				break;
				case 7:
				// The two experiment multipliers are floats cast from ReadFloat. An absent
				// multiplier keeps its constructed value, which this reader does not set.
				result.experimentTimeMultiplier = (float)ReadFloat(reader);
				break;
				case 8:
				result.experimentGoodsMultiplier = (float)ReadFloat(reader);
				break;
			}
		}
		return result;
	}

}
