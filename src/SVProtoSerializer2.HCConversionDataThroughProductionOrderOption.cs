using ProtoTypes;
using ProtoBuf;
using ProtoBuf.Meta;
using System.Collections.Generic;

public partial class SVProtoSerializer2 : ProtoBuf.Meta.TypeModel {
	/// <summary>
	/// Builds a ProtoHCConversionData from the current message. Unknown field numbers go to
	/// SkipField, so data carrying extra fields still loads. Fields that never appear keep their
	/// constructor values.
	/// </summary>
	private static ProtoHCConversionData ReadProtoHCConversionData(ProtoBuf.ProtoReader reader) {
		var __type = new ProtoHCConversionData();
		int num;
		// ReadFieldHeader returns 0 at the end of the current message or sub-item, which ends the
		// loop.
		while ((num = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken __token;
			switch(num) {
				default:
				reader.SkipField();
				break;
				// Field 148 holds a nested message of this same type. The nested result replaces
				// __type outright, so fields read before it are dropped and fields after it are
				// written onto the nested object.
				case 148:
				// StartSubItem limits the reader to the nested message's length. EndSubItem must
				// follow to restore the outer limit before the next header is read.
				__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				__type = (ProtoHCConversionData)ReadProtoHCConversionData(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				break;
				case 1:
				var __list150 = new List<ProtoHCConversionTier>();
				// The field number is captured before the first element because TryReadFieldHeader
				// compares the next header against it after each element.
				int __fieldNumber151 = reader.FieldNumber;
				// The do/while consumes the element whose header was just read, then continues
				// while the next header has the same field number. A later, separate run of field
				// 1 starts a new list and replaces this array, so only the last run survives. Two
				// consecutive tiers followed by another field give an array of length 2.
				do {
					__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					__list150.Add((ProtoHCConversionTier)ReadProtoHCConversionTier(reader));
					global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				} while(reader.TryReadFieldHeader(__fieldNumber151));
				// ToArray keeps wire order. The do/while always reads at least one element, so
				// data can never produce an empty array here. An absent field leaves tiers as the
				// constructor set it.
				__type.tiers = __list150.ToArray();
				break;
			}
		}
		return __type;
	}

	/// <summary>
	/// Only the self-nesting field 149 is read for this type. Every other field is skipped.
	/// </summary>
	private static ProtoHudTooltip ReadProtoHudTooltip(ProtoBuf.ProtoReader reader) {
		var __type = new ProtoHudTooltip();
		int num;
		while ((num = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken __token;
			switch(num) {
				default:
				reader.SkipField();
				break;
				case 149:
				__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				__type = (ProtoHudTooltip)ReadProtoHudTooltip(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				break;
			}
		}
		return __type;
	}

	private static ProtoLandExpansionManagerData ReadProtoLandExpansionManagerData(ProtoBuf.ProtoReader reader) {
		var __type = new ProtoLandExpansionManagerData();
		int num;
		while ((num = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken __token;
			switch(num) {
				default:
				reader.SkipField();
				break;
				// Same replacement rule as the other self-nesting fields. expansionData or
				// unlockInvestments read before field 151 are lost.
				case 151:
				__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				__type = (ProtoLandExpansionManagerData)ReadProtoLandExpansionManagerData(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				break;
				case 1:
				var __list155 = new List<ProtoLandExpansion>();
				int __fieldNumber156 = reader.FieldNumber;
				do {
					__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					__list155.Add((ProtoLandExpansion)ReadProtoLandExpansion(reader));
					global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				} while(reader.TryReadFieldHeader(__fieldNumber156));
				__type.expansionData = __list155.ToArray();
				break;
				case 2:
				var __list157 = new List<ProtoInvestment>();
				int __fieldNumber158 = reader.FieldNumber;
				do {
					__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					__list157.Add((ProtoInvestment)ReadProtoInvestment(reader));
					global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				} while(reader.TryReadFieldHeader(__fieldNumber158));
				__type.unlockInvestments = __list157.ToArray();
				break;
			}
		}
		return __type;
	}

	/// <summary>
	/// This type has no self-nesting field, so every known field sets a member directly.
	/// </summary>
	private static ProtoLandExpansion ReadProtoLandExpansion(ProtoBuf.ProtoReader reader) {
		var __type = new ProtoLandExpansion();
		int num;
		while ((num = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken __token;
			switch(num) {
				default:
				reader.SkipField();
				break;
				case 1:
				__type.expansionType = ReadLandExpansionType(reader);
				break;
				case 2:
				// Nested messages need the sub-item bracket. The scalars and strings below are
				// read straight from the reader.
				__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				__type.zonePreReq = (ProtoPreReqInfo)ReadProtoPreReqInfo(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				break;
				case 3:
				__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				__type.unlockInvestment = (ProtoInvestment)ReadProtoInvestment(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				break;
				case 4:
				__type.x = reader.ReadInt32();
				break;
				case 5:
				__type.y = reader.ReadInt32();
				break;
				case 6:
				__type.checkForAdjacentExpansion = reader.ReadBoolean();
				break;
			}
		}
		return __type;
	}
	
	private static ProtoDropTable ReadProtoDropTable(ProtoBuf.ProtoReader reader) {
		var __type = new ProtoDropTable();
		int num;
		while ((num = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken __token;
			switch(num) {
				default:
				reader.SkipField();
				break;
				case 152:
				__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				__type = (ProtoDropTable)ReadProtoDropTable(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				break;
				case 1:
				var __list160 = new List<ProtoDropItem>();
				int __fieldNumber161 = reader.FieldNumber;
				do {
					__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					__list160.Add((ProtoDropItem)ReadProtoDropItem(reader));
					global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				} while(reader.TryReadFieldHeader(__fieldNumber161));
				__type.dropItems = __list160.ToArray();
				break;
			}
		}
		return __type;
	}
	
	private static ProtoDropItem ReadProtoDropItem(ProtoBuf.ProtoReader reader) {
		var __type = new ProtoDropItem();
		int num;
		while ((num = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken __token;
			switch(num) {
				default:
				reader.SkipField();
				break;
				case 153:
				__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				__type = (ProtoDropItem)ReadProtoDropItem(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				break;
				case 1:
				// ReadFloat is a helper of this class. Its result is cast to float for storage.
				__type.dropRate = (float)ReadFloat(reader);
				break;
				case 2:
				var __list162 = new List<ProtoItemAmount>();
				int __fieldNumber163 = reader.FieldNumber;
				do {
					__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					__list162.Add((ProtoItemAmount)ReadProtoItemAmount(reader));
					global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				} while(reader.TryReadFieldHeader(__fieldNumber163));
				// If a drop item carries no field 2, rewards keeps its constructor value.
				__type.rewards = __list162.ToArray();
				break;
			}
		}
		return __type;
	}
	
	/// <summary>
	/// No field 1 is read for this type. If present, it is skipped like any unknown field.
	/// </summary>
	private static ProtoMatch ReadProtoMatch(ProtoBuf.ProtoReader reader) {
		var __type = new ProtoMatch();
		int num;
		while ((num = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken __token;
			switch(num) {
				default:
				reader.SkipField();
				break;
				case 154:
				__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				__type = (ProtoMatch)ReadProtoMatch(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				break;
				case 2:
				// Repeated strings need no sub-item bracket, since each string carries its own
				// length prefix.
				var __list166 = new List<string>();
				int __fieldNumber167 = reader.FieldNumber;
				do {
					__list166.Add(reader.ReadString());
					} while(reader.TryReadFieldHeader(__fieldNumber167));
				// The same last-run rule applies: a separate later run of field 2 replaces this
				// array.
				__type.matchRequirementProtoIds = __list166.ToArray();
				break;
				case 3:
				__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				__type.combineInvestment = (ProtoInvestment)ReadProtoInvestment(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				break;
				case 4:
				__type.resultBuildingProtoId = reader.ReadString();
				break;
			}
		}
		return __type;
	}

	/// <summary>
	/// Only scalar fields, with no self-nesting case, so no token is declared.
	/// </summary>
	private static ProtoAreaOfEffect ReadProtoAreaOfEffect(ProtoBuf.ProtoReader reader) {
		var __type = new ProtoAreaOfEffect();
		int num;
		while ((num = reader.ReadFieldHeader()) > 0) {
			switch (num) {
				default:
				reader.SkipField();
				break;
				case 1:
				__type.aoeType = ReadAreaOfEffectType(reader);
				break;
				case 2:
				__type.aoeActivationType = ReadAreaOfEffectActivationType(reader);
				break;
				case 3:
				__type.rangeX = reader.ReadInt32();
				break;
				case 4:
				__type.rangeZ = reader.ReadInt32();
				break;
				case 5:
				__type.effectiveness = (float)ReadFloat(reader);
				break;
				case 6:
				__type.effectivenessMax = (float)ReadFloat(reader);
				break;
			}
		}
		return __type;
	}
	
	/// <summary>
	/// itemCosts and itemRewards share an element type and are kept apart only by field numbers 1
	/// and 3.
	/// </summary>
	private static ProtoItemCollection ReadProtoItemCollection(ProtoBuf.ProtoReader reader) {
		var __type = new ProtoItemCollection();
		int num;
		while ((num = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken __token;
			switch(num) {
				default:
				reader.SkipField();
				break;
				case 156:
				__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				__type = (ProtoItemCollection)ReadProtoItemCollection(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				break;
				case 1:
				var __list176 = new List<ProtoItemAmount>();
				int __fieldNumber177 = reader.FieldNumber;
				do {
					__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					__list176.Add((ProtoItemAmount)ReadProtoItemAmount(reader));
					global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				} while(reader.TryReadFieldHeader(__fieldNumber177));
				__type.itemCosts = __list176.ToArray();
				break;
				case 2:
				__type.buildingRewardId = reader.ReadString();
				break;
				case 3:
				var __list178 = new List<ProtoItemAmount>();
				int __fieldNumber179 = reader.FieldNumber;
				do {
					__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					__list178.Add((ProtoItemAmount)ReadProtoItemAmount(reader));
					global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				} while(reader.TryReadFieldHeader(__fieldNumber179));
				__type.itemRewards = __list178.ToArray();
				break;
			}
		}
		return __type;
	}
	
	private static ProtoVehicle ReadProtoVehicle(ProtoBuf.ProtoReader reader) {
		var __type = new ProtoVehicle();
		int num;
		while ((num = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken __token;
			switch(num) {
				default:
				reader.SkipField();
				break;
				case 157:
				__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				__type = (ProtoVehicle)ReadProtoVehicle(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				break;
				case 1:
				__type.name = reader.ReadString();
				break;
				case 2:
				__type.prefab = reader.ReadString();
				break;
				case 3:
				__type.speed = (float)ReadFloat(reader);
				break;
				case 4:
				__type.acceleration = (float)ReadFloat(reader);
				break;
				case 5:
				__type.rotationSpeed = (float)ReadFloat(reader);
				break;
				case 6:
				__type.weight = (float)ReadFloat(reader);
				break;
				case 7:
				__type.levelLock = reader.ReadInt32();
				break;
				case 8:
				__type.vehicleType = ReadeVehicleType(reader);
				break;
				case 9:
				__type.spawnBuildingID = reader.ReadString();
				break;
			}
		}
		return __type;
	}
	
	/// <summary>
	/// The road-to-car mapping is kept as an array of pairs rather than a dictionary. Wire order is
	/// preserved and duplicate keys are not merged.
	/// </summary>
	private static ProtoVehicleCount ReadProtoVehicleCount(ProtoBuf.ProtoReader reader) {
		var __type = new ProtoVehicleCount();
		int num;
		while ((num = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken __token;
			switch(num) {
				default:
				reader.SkipField();
				break;
				case 158:
				__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				__type = (ProtoVehicleCount)ReadProtoVehicleCount(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				break;
				case 1:
				var __list182 = new List<KeyValuePair<int, int>>();
				int __fieldNumber183 = reader.FieldNumber;
				do {
					__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					// Each pair is its own nested message, so it gets a sub-item bracket like any
					// other message.
					__list182.Add((KeyValuePair<int, int>)ReadKeyValuePair_Int32_Int32_(reader));
					global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				} while(reader.TryReadFieldHeader(__fieldNumber183));
				__type.roadCountToCarCount = __list182.ToArray();
				break;
			}
		}
		return __type;
	}
	
	private static ProtoDefconValues ReadProtoDefconValues(ProtoBuf.ProtoReader reader) {
		var __type = new ProtoDefconValues();
		int num;
		while ((num = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken __token;
			switch(num) {
				default:
				reader.SkipField();
				break;
				case 160:
				__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				__type = (ProtoDefconValues)ReadProtoDefconValues(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				break;
				case 1:
				__type.numPeeps = reader.ReadInt32();
				break;
				case 2:
				__type.numCars = reader.ReadInt32();
				break;
				case 3:
				__type.numTrees = reader.ReadInt32();
				break;
				case 4:
				__type.showVignette = reader.ReadBoolean();
				break;
				case 5:
				__type.showFog = reader.ReadBoolean();
				break;
				case 6:
				__type.showClouds = reader.ReadBoolean();
				break;
				case 7:
				__type.showEffects = reader.ReadBoolean();
				break;
				case 8:
				__type.showDOF = reader.ReadBoolean();
				break;
				case 9:
				__type.shaderLOD = reader.ReadInt32();
				break;
				case 10:
				__type.qualitySetting = reader.ReadInt32();
				break;
				case 11:
				__type.zoomLimitFactor = (float)ReadFloat(reader);
				break;
				case 12:
				__type.fovFactor = (float)ReadFloat(reader);
				break;
				case 13:
				__type.cameraRotateLimitFactor = (float)ReadFloat(reader);
				break;
				case 14:
				__type.meshMergeEnabled = reader.ReadBoolean();
				break;
				case 15:
				__type.targetFrameRate = reader.ReadInt32();
				break;
			}
		}
		return __type;
	}
	
	/// <summary>
	/// targetFrameRate is also read into ProtoDefconValues. The two values are read independently.
	/// </summary>
	private static ProtoDefconDevice ReadProtoDefconDevice(ProtoBuf.ProtoReader reader) {
		var __type = new ProtoDefconDevice();
		int num;
		while ((num = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken __token;
			switch(num) {
				default:
				reader.SkipField();
				break;
				case 161:
				__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				__type = (ProtoDefconDevice)ReadProtoDefconDevice(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				break;
				case 1:
				__type.defconLevel = reader.ReadInt32();
				break;
				case 2:
				__type.description = reader.ReadString();
				break;
				case 3:
				__type.targetFrameRate = reader.ReadInt32();
				break;
			}
		}
		return __type;
	}
	
	private static ProtoGoal ReadProtoGoal(ProtoBuf.ProtoReader reader) {
		var __type = new ProtoGoal();
		int num;
		while ((num = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken __token;
			switch(num) {
				default:
				reader.SkipField();
				break;
				case 162:
				__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				__type = (ProtoGoal)ReadProtoGoal(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				break;
				case 1:
				__type.autoStart = reader.ReadBoolean();
				break;
				case 2:
				__type.goalType = ReadGoalType(reader);
				break;
				case 3:
				// requirements is a single nested message. A repeated field 3 replaces the earlier
				// value rather than merging with it.
				__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				__type.requirements = (ProtoMultiPreReqInfo)ReadProtoMultiPreReqInfo(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				break;
				case 4:
				var __list186 = new List<ProtoItemAmount>();
				int __fieldNumber187 = reader.FieldNumber;
				do {
					__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					__list186.Add((ProtoItemAmount)ReadProtoItemAmount(reader));
					global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				} while(reader.TryReadFieldHeader(__fieldNumber187));
				__type.rewards = __list186.ToArray();
				break;
				case 5:
				var __list188 = new List<ProtoRewardTable>();
				int __fieldNumber189 = reader.FieldNumber;
				do {
					__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					__list188.Add((ProtoRewardTable)ReadProtoRewardTable(reader));
					global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				} while(reader.TryReadFieldHeader(__fieldNumber189));
				__type.rewardTable = __list188.ToArray();
				break;
				case 6:
				var __list190 = new List<ProtoGoalTask>();
				int __fieldNumber191 = reader.FieldNumber;
				do {
					__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					__list190.Add((ProtoGoalTask)ReadProtoGoalTask(reader));
					global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				} while(reader.TryReadFieldHeader(__fieldNumber191));
				__type.tasks = __list190.ToArray();
				break;
				case 7:
				__type.peepID = reader.ReadString();
				break;
				case 8:
				__type.showFTUEArrows = reader.ReadBoolean();
				break;
				case 9:
				__type.isDismissable = reader.ReadBoolean();
				break;
				case 10:
				__type.isChallenge = reader.ReadBoolean();
				break;
				case 11:
				__type.introPeepID = reader.ReadString();
				break;
			}
		}
		return __type;
	}
	
	private static ProtoGoalTask ReadProtoGoalTask(ProtoBuf.ProtoReader reader) {
		var __type = new ProtoGoalTask();
		int num;
		while ((num = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken __token;
			switch(num) {
				default:
				reader.SkipField();
				break;
				case 1:
				__type.taskType = ReadGoalTaskType(reader);
				break;
				case 2:
				__type.target = reader.ReadString();
				break;
				case 3:
				__type.targetModifier = reader.ReadString();
				break;
				case 4:
				__type.count = reader.ReadInt32();
				break;
				case 5:
				// countTable entries keep wire order. No sorting by playerLevel happens here.
				var __list202 = new List<ProtoCountTable>();
				int __fieldNumber203 = reader.FieldNumber;
				do {
					__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					__list202.Add((ProtoCountTable)ReadProtoCountTable(reader));
					global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				} while(reader.TryReadFieldHeader(__fieldNumber203));
				__type.countTable = __list202.ToArray();
				break;
				case 6:
				__type.icon = reader.ReadString();
				break;
				case 7:
				__type.history = reader.ReadBoolean();
				break;
			}
		}
		return __type;
	}
	
	/// <summary>
	/// The token is declared inside the repeated-field loop because no other field here needs it.
	/// </summary>
	private static ProtoRewardTable ReadProtoRewardTable(ProtoBuf.ProtoReader reader) {
		var __type = new ProtoRewardTable();
		int num;
		while ((num = reader.ReadFieldHeader()) > 0) {
			switch(num) {
				default:
				reader.SkipField();
				break;
				case 1:
				__type.playerLevel = reader.ReadInt32();
				break;
				case 2:
				var __list204 = new List<ProtoItemAmountCoeff>();
				int __fieldNumber205 = reader.FieldNumber;
				do {
					global::ProtoBuf.SubItemToken __token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					__list204.Add((ProtoItemAmountCoeff)ReadProtoItemAmountCoeff(reader));
					global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				} while(reader.TryReadFieldHeader(__fieldNumber205));
				__type.rewards = __list204.ToArray();
				break;
			}
		}
		return __type;
	}
	
	private static ProtoItemAmountCoeff ReadProtoItemAmountCoeff(ProtoBuf.ProtoReader reader) {
		var __type = new ProtoItemAmountCoeff();
		int num;
		while ((num = reader.ReadFieldHeader()) > 0) {
			switch(num) {
				default:
				reader.SkipField();
				break;
				case 1:
				__type.item = reader.ReadString();
				break;
				case 2:
				__type.amountCoeff = (float)ReadFloat(reader);
				break;
			}
		}
		return __type;
	}
	
	private static ProtoCountTable ReadProtoCountTable(ProtoBuf.ProtoReader reader) {
		var __type = new ProtoCountTable();
		int num;
		while ((num = reader.ReadFieldHeader()) > 0) {
			switch(num) {
				default:
				reader.SkipField();
				break;
				case 1:
				__type.playerLevel = reader.ReadInt32();
				break;
				case 2:
				__type.minCount = reader.ReadInt32();
				break;
				case 3:
				// minCount and maxCount are stored as read. No ordering check between them is made
				// here.
				__type.maxCount = reader.ReadInt32();
				break;
			}
		}
		return __type;
	}
	
	/// <summary>
	/// Both cost lists use ProtoItemAmount and are kept apart only by field numbers 1 and 2.
	/// </summary>
	private static ProtoFranchiseDef ReadProtoFranchiseDef(ProtoBuf.ProtoReader reader) {
		var __type = new ProtoFranchiseDef();
		int num;
		while ((num = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken __token;
			switch(num) {
				default:
				reader.SkipField();
				break;
				case 163:
				__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				__type = (ProtoFranchiseDef)ReadProtoFranchiseDef(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				break;
				case 1:
				var __list194 = new List<ProtoItemAmount>();
				int __fieldNumber195 = reader.FieldNumber;
				do {
					__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					__list194.Add((ProtoItemAmount)ReadProtoItemAmount(reader));
					global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				} while(reader.TryReadFieldHeader(__fieldNumber195));
				__type.initialPurchaseCosts = __list194.ToArray();
				break;
				case 2:
				var __list196 = new List<ProtoItemAmount>();
				int __fieldNumber197 = reader.FieldNumber;
				do {
					__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					__list196.Add((ProtoItemAmount)ReadProtoItemAmount(reader));
					global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				} while(reader.TryReadFieldHeader(__fieldNumber197));
				__type.newMemberCostPerLevel = __list196.ToArray();
				break;
			}
		}
		return __type;
	}
	
	/// <summary>
	/// The strategy and placement styles are stored as raw strings, with no validation here.
	/// </summary>
	private static ProtoCitySimulationTest ReadProtoCitySimulationTest(ProtoBuf.ProtoReader reader) {
		var __type = new ProtoCitySimulationTest();
		int num;
		while ((num = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken __token;
			switch(num) {
				default:
				reader.SkipField();
				break;
				case 164:
				__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				__type = (ProtoCitySimulationTest)ReadProtoCitySimulationTest(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				break;
				case 1:
				__type.numRuns = reader.ReadInt32();
				break;
				case 2:
				__type.stopAtLevel = reader.ReadInt32();
				break;
				case 3:
				__type.stopAfterDay = reader.ReadInt32();
				break;
				case 4:
				__type.sessionTimeMinutes = (float)ReadFloat(reader);
				break;
				case 5:
				__type.sessionsPerDay = (float)ReadFloat(reader);
				break;
				case 6:
				__type.curStrategyType = reader.ReadString();
				break;
				case 7:
				__type.decoPlacementStyle = reader.ReadString();
				break;
				case 8:
				__type.housePlacementStyle = reader.ReadString();
				break;
				case 9:
				__type.businessPlacementStyle = reader.ReadString();
				break;
			}
		}
		return __type;
	}
	
	private static ProtoDropTableModData ReadProtoDropTableModData(ProtoBuf.ProtoReader reader) {
		var __type = new ProtoDropTableModData();
		int num;
		while ((num = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken __token;
			switch(num) {
				default:
				reader.SkipField();
				break;
				case 165:
				__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				__type = (ProtoDropTableModData)ReadProtoDropTableModData(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				break;
				case 1:
				__type.dropItem = reader.ReadString();
				break;
				case 2:
				// rateAdd and rateMult are stored as given. This reader does not combine them.
				__type.rateAdd = (float)ReadFloat(reader);
				break;
				case 3:
				__type.rateMult = (float)ReadFloat(reader);
				break;
			}
		}
		return __type;
	}
	
	private static ProtoDropTableMod ReadProtoDropTableMod(ProtoBuf.ProtoReader reader) {
		var __type = new ProtoDropTableMod();
		int num;
		while ((num = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken __token;
			switch(num) {
				default:
				reader.SkipField();
				break;
				case 166:
				__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				__type = (ProtoDropTableMod)ReadProtoDropTableMod(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				break;
				case 1:
				var __list198 = new List<ProtoDropTableModData>();
				int __fieldNumber199 = reader.FieldNumber;
				do {
					__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
					__list198.Add((ProtoDropTableModData)ReadProtoDropTableModData(reader));
					global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				} while(reader.TryReadFieldHeader(__fieldNumber199));
				__type.modData = __list198.ToArray();
				break;
			}
		}
		return __type;
	}
	
	/// <summary>
	/// No field 1 is read for this type. If present, it is skipped like any unknown field.
	/// </summary>
	private static ProtoProductionOrderOption ReadProtoProductionOrderOption(ProtoBuf.ProtoReader reader) {
		var __type = new ProtoProductionOrderOption();
		int num;
		while ((num = reader.ReadFieldHeader()) > 0) {
			global::ProtoBuf.SubItemToken __token;
			switch(num) {
				default:
				reader.SkipField();
				break;
				case 167:
				__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				__type = (ProtoProductionOrderOption)ReadProtoProductionOrderOption(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				break;
				case 2:
				__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				// investment and unlockPrereq are single nested messages. A repeated occurrence
				// replaces the earlier value.
				__type.investment = (ProtoInvestment)ReadProtoInvestment(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				break;
				case 3:
				__type.fictionIcon = reader.ReadString();
				break;
				case 4:
				__type.fictionName = reader.ReadString();
				break;
				case 5:
				__token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
				__type.unlockPrereq = (ProtoPreReqInfo)ReadProtoPreReqInfo(reader);
				global::ProtoBuf.ProtoReader.EndSubItem(__token, reader);
				break;
				case 6:
				__type.fictionPrefab = reader.ReadString();
				break;
				case 7:
				__type.experimentTimeMultiplier = (float)ReadFloat(reader);
				break;
				case 8:
				__type.experimentGoodsMultiplier = (float)ReadFloat(reader);
				break;
			}
		}
		return __type;
	}

}
