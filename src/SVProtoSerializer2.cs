/*
 * Hand-written protobuf-net readers that build ProtoIndustry, ProtoBusiness, ProtoDecoration,
 * franchise, character, debris, level, craft and festival-state objects from a ProtoReader
 * positioned at the start of a message's fields. Every method follows the same shape: create a
 * default instance, pull field headers until the reader reports the end of the current message,
 * and dispatch on the field number. Nested messages are handed to other Read methods of this
 * partial class, each bracketed by StartSubItem and EndSubItem. Runs of a repeated field are
 * gathered into a List and stored as an array, and unmatched field numbers are skipped. Some high
 * field numbers carry a whole nested message that replaces the object being built, so the order in
 * which fields arrive decides which object later fields land on.
 */
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.Meta;

public partial class SVProtoSerializer2 : TypeModel
{

	/// <summary>
	/// Reads one ProtoIndustry message. Cases 111 and 173 can return a ProtoCraft or
	/// ProtoAttraction through the ProtoIndustry return type. Case 108 reads a nested ProtoIndustry
	/// instead.
	/// </summary>
	private static ProtoIndustry ReadProtoIndustry(ProtoReader reader)
	{
		// Any field absent from the stream keeps whatever value the constructor gives it.
		ProtoIndustry result = new ProtoIndustry();
		int fieldNumber;
		// ReadFieldHeader returns 0 at the end of the current sub-item or stream, which ends the
		// loop. Inside a nested message this is how the method stops at that message's length
		// rather than reading into the parent's fields.
		while ((fieldNumber = reader.ReadFieldHeader()) > 0)
		{
			switch (fieldNumber)
			{
			// The nested message's object replaces result outright, so fields read before this
			// header are lost. Example: fields 1 then 111 produce a ProtoCraft without the earlier
			// prefab, while 111 then 1 set prefab on the ProtoCraft.
			case 111:
			{
				// StartSubItem limits the reader to this length-delimited field. EndSubItem must
				// receive this same token after the nested read, or the outer message's position
				// and limit are not restored.
				SubItemToken token = ProtoReader.StartSubItem(reader);
				result = SVProtoSerializer2.ReadProtoCraft(reader);
				ProtoReader.EndSubItem(token, reader);
				continue;
			}
			// Same replacement as case 111, but the nested bytes are decoded as a ProtoAttraction.
			case 173:
			{
				SubItemToken token = ProtoReader.StartSubItem(reader);
				result = SVProtoSerializer2.ReadProtoAttraction(reader);
				ProtoReader.EndSubItem(token, reader);
				continue;
			}
			// Recurses into this same method for a nested ProtoIndustry, which again replaces
			// everything read so far at this level.
			case 108:
			{
				SubItemToken token = ProtoReader.StartSubItem(reader);
				result = SVProtoSerializer2.ReadProtoIndustry(reader);
				ProtoReader.EndSubItem(token, reader);
				continue;
			}
			case 1:
				result.prefab = reader.ReadString();
				continue;
			case 2:
			{
				SubItemToken token = ProtoReader.StartSubItem(reader);
				// A second field 2 builds a fresh ProtoInvestment and overwrites the first. The
				// two are not merged.
				result.investmentData = SVProtoSerializer2.ReadProtoInvestment(reader);
				ProtoReader.EndSubItem(token, reader);
				continue;
			}
			case 6:
				result.marketCategoryId = reader.ReadString();
				continue;
			case 7:
				result.marketPriority = reader.ReadInt32();
				continue;
			case 8:
			{
				List<ProtoPlusCapPreReq> items = new List<ProtoPlusCapPreReq>();
				// The current field number is captured so the loop below continues only while the
				// following headers carry this same number.
				int expectedField = reader.FieldNumber;
				// A do-while is needed because the first element's header was already consumed by
				// the outer loop. The body reads that element before looking at the next header.
				do
				{
					SubItemToken subToken = ProtoReader.StartSubItem(reader);
					items.Add(SVProtoSerializer2.ReadProtoPlusCapPreReq(reader));
					ProtoReader.EndSubItem(subToken, reader);
				}
				while (reader.TryReadFieldHeader(expectedField));
				// Each run of consecutive headers becomes a new array that replaces the field. If
				// the same number appears again after other fields, only that later run is kept.
				result.capPreReqs = items.ToArray();
				continue;
			}
			case 10:
				result.peepSpawnCount = reader.ReadInt32();
				continue;
			case 11:
				result.storable = reader.ReadBoolean();
				continue;
			case 12:
				result.marketBuildingIconYOffset = SVProtoSerializer2.ReadFloat(reader);
				continue;
			case 13:
				result.cardDetailsIcon = reader.ReadString();
				continue;
			case 14:
			{
				// Example: three headers numbered 14 carrying "a", "b", "c" give tags = ["a", "b",
				// "c"]. A following field-15 header fails TryReadFieldHeader and is left for the
				// outer loop, which then matches case 15.
				List<string> items = new List<string>();
				int expectedField = reader.FieldNumber;
				do
				{
					items.Add(reader.ReadString());
				}
				while (reader.TryReadFieldHeader(expectedField));
				result.tags = items.ToArray();
				continue;
			}
			case 15:
				result.helpDialog = reader.ReadString();
				continue;
			case 16:
				result.useBuildingLevelForLocId = reader.ReadBoolean();
				continue;
			case 21:
				result.level = reader.ReadInt32();
				continue;
			case 22:
				result.nextLevelId = reader.ReadString();
				continue;
			case 23:
				result.upgradeSound = reader.ReadString();
				continue;
			case 31:
				result.uiOpenSound = reader.ReadString();
				continue;
			case 33:
			{
				List<string> items = new List<string>();
				int expectedField = reader.FieldNumber;
				do
				{
					items.Add(reader.ReadString());
				}
				while (reader.TryReadFieldHeader(expectedField));
				result.productionOrderOptionIds = items.ToArray();
				continue;
			}
			case 34:
			{
				List<ProtoItemAmount> items = new List<ProtoItemAmount>();
				int expectedField = reader.FieldNumber;
				do
				{
					SubItemToken subToken = ProtoReader.StartSubItem(reader);
					items.Add(SVProtoSerializer2.ReadProtoItemAmount(reader));
					ProtoReader.EndSubItem(subToken, reader);
				}
				while (reader.TryReadFieldHeader(expectedField));
				result.grantedResources = items.ToArray();
				continue;
			}
			case 35:
			{
				List<ProtoItemAmount> items = new List<ProtoItemAmount>();
				int expectedField = reader.FieldNumber;
				do
				{
					SubItemToken subToken = ProtoReader.StartSubItem(reader);
					items.Add(SVProtoSerializer2.ReadProtoItemAmount(reader));
					ProtoReader.EndSubItem(subToken, reader);
				}
				while (reader.TryReadFieldHeader(expectedField));
				result.grantedResourcesMax = items.ToArray();
				continue;
			}
			case 36:
				result.AdditionalSlots = reader.ReadInt32();
				continue;
			case 37:
			{
				// Each int is read under its own header. Only consecutive headers numbered 37 are
				// gathered into this array.
				List<int> items = new List<int>();
				int expectedField = reader.FieldNumber;
				do
				{
					items.Add(reader.ReadInt32());
				}
				while (reader.TryReadFieldHeader(expectedField));
				result.InitialSlots = items.ToArray();
				continue;
			}
			}
			// Only unmatched field numbers reach this line, because every case ends with continue.
			// A case ending in break would fall through and skip the field after the one it had
			// just read.
			reader.SkipField();
		}
		// The returned object may be a derived instance created by one of the replacement cases
		// above.
		return result;
	}

	/// <summary>
	/// Reads one ProtoBusiness. Fields 1 to 23 use the same numbers and readers as ProtoIndustry.
	/// From 25 onward the numbers carry business-specific fields, so the same number means a
	/// different field here than in the other readers.
	/// </summary>
	private static ProtoBusiness ReadProtoBusiness(ProtoReader reader)
	{
		ProtoBusiness result = new ProtoBusiness();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0)
		{
			switch (fieldNumber)
			{
			// Case 109 is the only replacement case here: a nested ProtoBusiness is decoded
			// recursively and discards anything read before it.
			case 109:
			{
				SubItemToken token = ProtoReader.StartSubItem(reader);
				result = SVProtoSerializer2.ReadProtoBusiness(reader);
				ProtoReader.EndSubItem(token, reader);
				continue;
			}
			case 1:
				result.prefab = reader.ReadString();
				continue;
			case 2:
			{
				SubItemToken token = ProtoReader.StartSubItem(reader);
				result.investmentData = SVProtoSerializer2.ReadProtoInvestment(reader);
				ProtoReader.EndSubItem(token, reader);
				continue;
			}
			case 6:
				result.marketCategoryId = reader.ReadString();
				continue;
			case 7:
				result.marketPriority = reader.ReadInt32();
				continue;
			case 8:
			{
				List<ProtoPlusCapPreReq> items = new List<ProtoPlusCapPreReq>();
				int expectedField = reader.FieldNumber;
				do
				{
					SubItemToken subToken = ProtoReader.StartSubItem(reader);
					items.Add(SVProtoSerializer2.ReadProtoPlusCapPreReq(reader));
					ProtoReader.EndSubItem(subToken, reader);
				}
				while (reader.TryReadFieldHeader(expectedField));
				result.capPreReqs = items.ToArray();
				continue;
			}
			case 10:
				result.peepSpawnCount = reader.ReadInt32();
				continue;
			case 11:
				result.storable = reader.ReadBoolean();
				continue;
			case 12:
				result.marketBuildingIconYOffset = SVProtoSerializer2.ReadFloat(reader);
				continue;
			case 13:
				result.cardDetailsIcon = reader.ReadString();
				continue;
			case 14:
			{
				List<string> items = new List<string>();
				int expectedField = reader.FieldNumber;
				do
				{
					items.Add(reader.ReadString());
				}
				while (reader.TryReadFieldHeader(expectedField));
				result.tags = items.ToArray();
				continue;
			}
			case 15:
				result.helpDialog = reader.ReadString();
				continue;
			case 16:
				result.useBuildingLevelForLocId = reader.ReadBoolean();
				continue;
			case 21:
				result.level = reader.ReadInt32();
				continue;
			case 22:
				result.nextLevelId = reader.ReadString();
				continue;
			case 23:
				result.upgradeSound = reader.ReadString();
				continue;
			case 25:
				result.fundingItemName = reader.ReadString();
				continue;
			case 26:
				result.fundingItemAmount = reader.ReadInt32();
				continue;
			case 27:
				result.franchiseDefId = reader.ReadString();
				continue;
			case 29:
				result.dropTableModId = reader.ReadString();
				continue;
			case 30:
				// Both charge amounts go through the class's ReadFloat helper rather than a
				// ProtoReader method, like every float field in this file.
				result.minChargeAmount = SVProtoSerializer2.ReadFloat(reader);
				continue;
			case 31:
				result.maxChargeAmount = SVProtoSerializer2.ReadFloat(reader);
				continue;
			case 32:
				result.fundSoundName = reader.ReadString();
				continue;
			case 33:
			{
				List<string> items = new List<string>();
				int expectedField = reader.FieldNumber;
				do
				{
					items.Add(reader.ReadString());
				}
				while (reader.TryReadFieldHeader(expectedField));
				// Repeated strings are collected one per header, the same way as tags.
				result.chargeBonusProtoIDs = items.ToArray();
				continue;
			}
			case 34:
			{
				SubItemToken token = ProtoReader.StartSubItem(reader);
				// A nested area-of-effect message. A repeat of field 34 overwrites the earlier
				// value.
				result.areaOfEffect = SVProtoSerializer2.ReadProtoAreaOfEffect(reader);
				ProtoReader.EndSubItem(token, reader);
				continue;
			}
			case 35:
			{
				List<ProtoItemAmount> items = new List<ProtoItemAmount>();
				int expectedField = reader.FieldNumber;
				do
				{
					SubItemToken subToken = ProtoReader.StartSubItem(reader);
					items.Add(SVProtoSerializer2.ReadProtoItemAmount(reader));
					ProtoReader.EndSubItem(subToken, reader);
				}
				while (reader.TryReadFieldHeader(expectedField));
				// harvestLoot holds item amounts, while harvestLootMax below is a separate int
				// array. Nothing here checks that their lengths match.
				result.harvestLoot = items.ToArray();
				continue;
			}
			case 36:
			{
				List<int> items = new List<int>();
				int expectedField = reader.FieldNumber;
				do
				{
					items.Add(reader.ReadInt32());
				}
				while (reader.TryReadFieldHeader(expectedField));
				result.harvestLootMax = items.ToArray();
				continue;
			}
			case 37:
				result.timeBetweenHarvests = reader.ReadInt32();
				continue;
			case 38:
				result.startHarvestable = reader.ReadBoolean();
				continue;
			case 39:
			{
				List<float> items = new List<float>();
				int expectedField = reader.FieldNumber;
				do
				{
					items.Add(SVProtoSerializer2.ReadFloat(reader));
				}
				while (reader.TryReadFieldHeader(expectedField));
				// The ambient animation chances, durations and names arrive as three independent
				// repeated fields. Nothing here pairs them up or checks that they have equal
				// lengths.
				result.ambientAnimationChances = items.ToArray();
				continue;
			}
			case 40:
			{
				List<int> items = new List<int>();
				int expectedField = reader.FieldNumber;
				do
				{
					items.Add(reader.ReadInt32());
				}
				while (reader.TryReadFieldHeader(expectedField));
				result.ambientAnimationDurations = items.ToArray();
				continue;
			}
			case 41:
				result.ambientAnimationInterval = reader.ReadInt32();
				continue;
			case 42:
			{
				List<string> items = new List<string>();
				int expectedField = reader.FieldNumber;
				do
				{
					items.Add(reader.ReadString());
				}
				while (reader.TryReadFieldHeader(expectedField));
				// Field 42 is the highest number this method matches. Anything above it, other
				// than 109, is skipped.
				result.ambientAnimations = items.ToArray();
				continue;
			}
			}
			reader.SkipField();
		}
		return result;
	}

	/// <summary>
	/// Reads one ProtoDecoration. Case 197 replaces the result with a ProtoLandmark and case 110
	/// with a recursively read ProtoDecoration. Numbers 21 to 30 here mean different fields than in
	/// the industry and business readers.
	/// </summary>
	private static ProtoDecoration ReadProtoDecoration(ProtoReader reader)
	{
		ProtoDecoration result = new ProtoDecoration();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0)
		{
			switch (fieldNumber)
			{
			case 197:
			{
				SubItemToken token = ProtoReader.StartSubItem(reader);
				// Assigning a ProtoLandmark to result requires it to be usable as a
				// ProtoDecoration. Any decoration fields read before this header are dropped.
				result = SVProtoSerializer2.ReadProtoLandmark(reader);
				ProtoReader.EndSubItem(token, reader);
				continue;
			}
			case 110:
			{
				SubItemToken token = ProtoReader.StartSubItem(reader);
				result = SVProtoSerializer2.ReadProtoDecoration(reader);
				ProtoReader.EndSubItem(token, reader);
				continue;
			}
			case 1:
				result.prefab = reader.ReadString();
				continue;
			case 2:
			{
				SubItemToken token = ProtoReader.StartSubItem(reader);
				result.investmentData = SVProtoSerializer2.ReadProtoInvestment(reader);
				ProtoReader.EndSubItem(token, reader);
				continue;
			}
			case 6:
				result.marketCategoryId = reader.ReadString();
				continue;
			case 7:
				result.marketPriority = reader.ReadInt32();
				continue;
			case 8:
			{
				List<ProtoPlusCapPreReq> items = new List<ProtoPlusCapPreReq>();
				int expectedField = reader.FieldNumber;
				do
				{
					SubItemToken subToken = ProtoReader.StartSubItem(reader);
					items.Add(SVProtoSerializer2.ReadProtoPlusCapPreReq(reader));
					ProtoReader.EndSubItem(subToken, reader);
				}
				while (reader.TryReadFieldHeader(expectedField));
				result.capPreReqs = items.ToArray();
				continue;
			}
			case 10:
				result.peepSpawnCount = reader.ReadInt32();
				continue;
			case 11:
				result.storable = reader.ReadBoolean();
				continue;
			case 12:
				result.marketBuildingIconYOffset = SVProtoSerializer2.ReadFloat(reader);
				continue;
			case 13:
				result.cardDetailsIcon = reader.ReadString();
				continue;
			case 14:
			{
				List<string> items = new List<string>();
				int expectedField = reader.FieldNumber;
				do
				{
					items.Add(reader.ReadString());
				}
				while (reader.TryReadFieldHeader(expectedField));
				result.tags = items.ToArray();
				continue;
			}
			case 15:
				result.helpDialog = reader.ReadString();
				continue;
			case 16:
				result.useBuildingLevelForLocId = reader.ReadBoolean();
				continue;
			case 21:
				// Field 21 is read as a boolean here, whereas ReadProtoIndustry reads it as the
				// int level. Wire data for one type cannot be fed to another type's reader.
				result.usesBuilder = reader.ReadBoolean();
				continue;
			case 22:
			{
				SubItemToken token = ProtoReader.StartSubItem(reader);
				result.areaOfEffect = SVProtoSerializer2.ReadProtoAreaOfEffect(reader);
				ProtoReader.EndSubItem(token, reader);
				continue;
			}
			case 23:
			{
				List<ProtoItemAmount> items = new List<ProtoItemAmount>();
				int expectedField = reader.FieldNumber;
				do
				{
					SubItemToken subToken = ProtoReader.StartSubItem(reader);
					items.Add(SVProtoSerializer2.ReadProtoItemAmount(reader));
					ProtoReader.EndSubItem(subToken, reader);
				}
				while (reader.TryReadFieldHeader(expectedField));
				// costIncrease uses the same item-amount layout as grantedResources. Each element
				// is its own sub-message with its own token.
				result.costIncrease = items.ToArray();
				continue;
			}
			case 24:
			{
				List<ProtoItemAmount> items = new List<ProtoItemAmount>();
				int expectedField = reader.FieldNumber;
				do
				{
					SubItemToken subToken = ProtoReader.StartSubItem(reader);
					items.Add(SVProtoSerializer2.ReadProtoItemAmount(reader));
					ProtoReader.EndSubItem(subToken, reader);
				}
				while (reader.TryReadFieldHeader(expectedField));
				result.grantedResources = items.ToArray();
				continue;
			}
			case 25:
			{
				List<ProtoItemAmount> items = new List<ProtoItemAmount>();
				int expectedField = reader.FieldNumber;
				do
				{
					SubItemToken subToken = ProtoReader.StartSubItem(reader);
					items.Add(SVProtoSerializer2.ReadProtoItemAmount(reader));
					ProtoReader.EndSubItem(subToken, reader);
				}
				while (reader.TryReadFieldHeader(expectedField));
				result.grantedResourcesMax = items.ToArray();
				continue;
			}
			case 26:
				result.placementSound = reader.ReadString();
				continue;
			case 27:
			{
				List<string> items = new List<string>();
				int expectedField = reader.FieldNumber;
				do
				{
					items.Add(reader.ReadString());
				}
				while (reader.TryReadFieldHeader(expectedField));
				// In this reader the animation names come before chances, durations and interval
				// (27 to 30). In ReadProtoBusiness the names are field 42 instead.
				result.ambientAnimations = items.ToArray();
				continue;
			}
			case 28:
			{
				List<float> items = new List<float>();
				int expectedField = reader.FieldNumber;
				do
				{
					items.Add(SVProtoSerializer2.ReadFloat(reader));
				}
				while (reader.TryReadFieldHeader(expectedField));
				result.ambientAnimationChances = items.ToArray();
				continue;
			}
			case 29:
			{
				List<int> items = new List<int>();
				int expectedField = reader.FieldNumber;
				do
				{
					items.Add(reader.ReadInt32());
				}
				while (reader.TryReadFieldHeader(expectedField));
				result.ambientAnimationDurations = items.ToArray();
				continue;
			}
			case 30:
				result.ambientAnimationInterval = reader.ReadInt32();
				continue;
			}
			reader.SkipField();
		}
		return result;
	}

	/// <summary>
	/// Reads one ProtoFranchiseBuilding. It matches only the shared fields 1 to 16 plus usesBuilder
	/// at 21. Case 113 replaces the object with a recursively read ProtoFranchiseBuilding.
	/// </summary>
	private static ProtoFranchiseBuilding ReadProtoFranchiseBuilding(ProtoReader reader)
	{
		ProtoFranchiseBuilding result = new ProtoFranchiseBuilding();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0)
		{
			switch (fieldNumber)
			{
			case 113:
			{
				SubItemToken token = ProtoReader.StartSubItem(reader);
				// Recursion depth grows with each nested 113 field in the input, one stack frame
				// per level.
				result = SVProtoSerializer2.ReadProtoFranchiseBuilding(reader);
				ProtoReader.EndSubItem(token, reader);
				continue;
			}
			case 1:
				result.prefab = reader.ReadString();
				continue;
			case 2:
			{
				SubItemToken token = ProtoReader.StartSubItem(reader);
				result.investmentData = SVProtoSerializer2.ReadProtoInvestment(reader);
				ProtoReader.EndSubItem(token, reader);
				continue;
			}
			case 6:
				result.marketCategoryId = reader.ReadString();
				continue;
			case 7:
				result.marketPriority = reader.ReadInt32();
				continue;
			case 8:
			{
				List<ProtoPlusCapPreReq> items = new List<ProtoPlusCapPreReq>();
				int expectedField = reader.FieldNumber;
				do
				{
					SubItemToken subToken = ProtoReader.StartSubItem(reader);
					items.Add(SVProtoSerializer2.ReadProtoPlusCapPreReq(reader));
					ProtoReader.EndSubItem(subToken, reader);
				}
				while (reader.TryReadFieldHeader(expectedField));
				result.capPreReqs = items.ToArray();
				continue;
			}
			case 10:
				result.peepSpawnCount = reader.ReadInt32();
				continue;
			case 11:
				result.storable = reader.ReadBoolean();
				continue;
			case 12:
				result.marketBuildingIconYOffset = SVProtoSerializer2.ReadFloat(reader);
				continue;
			case 13:
				result.cardDetailsIcon = reader.ReadString();
				continue;
			case 14:
			{
				List<string> items = new List<string>();
				int expectedField = reader.FieldNumber;
				do
				{
					items.Add(reader.ReadString());
				}
				while (reader.TryReadFieldHeader(expectedField));
				result.tags = items.ToArray();
				continue;
			}
			case 15:
				result.helpDialog = reader.ReadString();
				continue;
			case 16:
				result.useBuildingLevelForLocId = reader.ReadBoolean();
				continue;
			case 21:
				result.usesBuilder = reader.ReadBoolean();
				continue;
			}
			// Fields 22 and up, which other building readers use, are skipped here.
			reader.SkipField();
		}
		return result;
	}

	/// <summary>
	/// Reads one ProtoFranchiseEmptyLot with only the shared fields 1 to 16. Case 114 replaces the
	/// object with a nested one of the same type.
	/// </summary>
	private static ProtoFranchiseEmptyLot ReadProtoFranchiseEmptyLot(ProtoReader reader)
	{
		ProtoFranchiseEmptyLot result = new ProtoFranchiseEmptyLot();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0)
		{
			switch (fieldNumber)
			{
			case 114:
			{
				SubItemToken token = ProtoReader.StartSubItem(reader);
				result = SVProtoSerializer2.ReadProtoFranchiseEmptyLot(reader);
				ProtoReader.EndSubItem(token, reader);
				continue;
			}
			case 1:
				result.prefab = reader.ReadString();
				continue;
			case 2:
			{
				SubItemToken token = ProtoReader.StartSubItem(reader);
				result.investmentData = SVProtoSerializer2.ReadProtoInvestment(reader);
				ProtoReader.EndSubItem(token, reader);
				continue;
			}
			case 6:
				result.marketCategoryId = reader.ReadString();
				continue;
			case 7:
				result.marketPriority = reader.ReadInt32();
				continue;
			case 8:
			{
				List<ProtoPlusCapPreReq> items = new List<ProtoPlusCapPreReq>();
				int expectedField = reader.FieldNumber;
				do
				{
					SubItemToken subToken = ProtoReader.StartSubItem(reader);
					items.Add(SVProtoSerializer2.ReadProtoPlusCapPreReq(reader));
					ProtoReader.EndSubItem(subToken, reader);
				}
				while (reader.TryReadFieldHeader(expectedField));
				result.capPreReqs = items.ToArray();
				continue;
			}
			case 10:
				result.peepSpawnCount = reader.ReadInt32();
				continue;
			case 11:
				result.storable = reader.ReadBoolean();
				continue;
			case 12:
				result.marketBuildingIconYOffset = SVProtoSerializer2.ReadFloat(reader);
				continue;
			case 13:
				result.cardDetailsIcon = reader.ReadString();
				continue;
			case 14:
			{
				List<string> items = new List<string>();
				int expectedField = reader.FieldNumber;
				do
				{
					items.Add(reader.ReadString());
				}
				while (reader.TryReadFieldHeader(expectedField));
				result.tags = items.ToArray();
				continue;
			}
			case 15:
				result.helpDialog = reader.ReadString();
				continue;
			case 16:
				result.useBuildingLevelForLocId = reader.ReadBoolean();
				// Unlike ReadProtoFranchiseBuilding, field 21 is not matched here and is skipped.
				continue;
			}
			reader.SkipField();
		}
		return result;
	}

	/// <summary>
	/// Reads one ProtoGameCharacter from string fields 2 to 6. Case 115 replaces it with a nested
	/// character. Field 1 is not matched and is skipped.
	/// </summary>
	private static ProtoGameCharacter ReadProtoGameCharacter(ProtoReader reader)
	{
		ProtoGameCharacter result = new ProtoGameCharacter();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0)
		{
			switch (fieldNumber)
			{
			case 115:
			{
				SubItemToken token = ProtoReader.StartSubItem(reader);
				result = SVProtoSerializer2.ReadProtoGameCharacter(reader);
				ProtoReader.EndSubItem(token, reader);
				continue;
			}
			case 2:
				// A repeated field 2 overwrites name, so the last occurrence wins. This holds for
				// every scalar case in this file.
				result.name = reader.ReadString();
				continue;
			case 3:
				result.icon = reader.ReadString();
				continue;
			case 4:
				result.defaultQuestIntroAnimation = reader.ReadString();
				continue;
			case 5:
				result.defaultQuestProgressAnimation = reader.ReadString();
				continue;
			case 6:
				result.defaultQuestCompletionAnimation = reader.ReadString();
				continue;
			}
			reader.SkipField();
		}
		return result;
	}

	/// <summary>
	/// Reads one ProtoMapDebris as two int arrays. Case 116 replaces it with a nested debris
	/// object.
	/// </summary>
	private static ProtoMapDebris ReadProtoMapDebris(ProtoReader reader)
	{
		ProtoMapDebris result = new ProtoMapDebris();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0)
		{
			switch (fieldNumber)
			{
			case 116:
			{
				SubItemToken token = ProtoReader.StartSubItem(reader);
				result = SVProtoSerializer2.ReadProtoMapDebris(reader);
				ProtoReader.EndSubItem(token, reader);
				continue;
			}
			case 2:
			{
				List<int> items = new List<int>();
				int expectedField = reader.FieldNumber;
				do
				{
					items.Add(reader.ReadInt32());
				}
				while (reader.TryReadFieldHeader(expectedField));
				// xcoords and ycoords are filled independently. Nothing here checks that they have
				// the same count or pairs them by index.
				result.xcoords = items.ToArray();
				continue;
			}
			case 3:
			{
				List<int> items = new List<int>();
				int expectedField = reader.FieldNumber;
				do
				{
					items.Add(reader.ReadInt32());
				}
				while (reader.TryReadFieldHeader(expectedField));
				result.ycoords = items.ToArray();
				continue;
			}
			}
			reader.SkipField();
		}
		return result;
	}

	/// <summary>
	/// Reads one GameProtoLevel: level number, XP requirement and a repeated rewardLoot list. Case
	/// 119 replaces it with a nested level.
	/// </summary>
	private static GameProtoLevel ReadGameProtoLevel(ProtoReader reader)
	{
		GameProtoLevel result = new GameProtoLevel();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0)
		{
			switch (fieldNumber)
			{
			case 119:
			{
				SubItemToken token = ProtoReader.StartSubItem(reader);
				result = SVProtoSerializer2.ReadGameProtoLevel(reader);
				ProtoReader.EndSubItem(token, reader);
				continue;
			}
			case 2:
				result.level = reader.ReadInt32();
				continue;
			case 3:
				result.xpRequirement = reader.ReadInt32();
				continue;
			case 4:
			{
				List<ProtoItemAmount> items = new List<ProtoItemAmount>();
				int expectedField = reader.FieldNumber;
				do
				{
					SubItemToken subToken = ProtoReader.StartSubItem(reader);
					items.Add(SVProtoSerializer2.ReadProtoItemAmount(reader));
					ProtoReader.EndSubItem(subToken, reader);
				}
				while (reader.TryReadFieldHeader(expectedField));
				// An empty run cannot occur, since the do-while runs only after a field-4 header.
				// If field 4 never appears, rewardLoot keeps its constructor value.
				result.rewardLoot = items.ToArray();
				continue;
			}
			}
			reader.SkipField();
		}
		return result;
	}

	/// <summary>
	/// Reads one ProtoCraft. ReadProtoIndustry also reaches this method through its case 111. The
	/// layout matches ProtoIndustry plus costIncrease at 24.
	/// </summary>
	private static ProtoCraft ReadProtoCraft(ProtoReader reader)
	{
		ProtoCraft result = new ProtoCraft();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0)
		{
			switch (fieldNumber)
			{
			case 111:
			{
				SubItemToken token = ProtoReader.StartSubItem(reader);
				// Recursion on 111 means a chain of nested 111 fields returns only the innermost
				// ProtoCraft, topped up with fields that follow at each outer level.
				result = SVProtoSerializer2.ReadProtoCraft(reader);
				ProtoReader.EndSubItem(token, reader);
				continue;
			}
			case 1:
				result.prefab = reader.ReadString();
				continue;
			case 2:
			{
				SubItemToken token = ProtoReader.StartSubItem(reader);
				result.investmentData = SVProtoSerializer2.ReadProtoInvestment(reader);
				ProtoReader.EndSubItem(token, reader);
				continue;
			}
			case 6:
				result.marketCategoryId = reader.ReadString();
				continue;
			case 7:
				result.marketPriority = reader.ReadInt32();
				continue;
			case 8:
			{
				List<ProtoPlusCapPreReq> items = new List<ProtoPlusCapPreReq>();
				int expectedField = reader.FieldNumber;
				do
				{
					SubItemToken subToken = ProtoReader.StartSubItem(reader);
					items.Add(SVProtoSerializer2.ReadProtoPlusCapPreReq(reader));
					ProtoReader.EndSubItem(subToken, reader);
				}
				while (reader.TryReadFieldHeader(expectedField));
				result.capPreReqs = items.ToArray();
				continue;
			}
			case 10:
				result.peepSpawnCount = reader.ReadInt32();
				continue;
			case 11:
				result.storable = reader.ReadBoolean();
				continue;
			case 12:
				result.marketBuildingIconYOffset = SVProtoSerializer2.ReadFloat(reader);
				continue;
			case 13:
				result.cardDetailsIcon = reader.ReadString();
				continue;
			case 14:
			{
				List<string> items = new List<string>();
				int expectedField = reader.FieldNumber;
				do
				{
					items.Add(reader.ReadString());
				}
				while (reader.TryReadFieldHeader(expectedField));
				result.tags = items.ToArray();
				continue;
			}
			case 15:
				result.helpDialog = reader.ReadString();
				continue;
			case 16:
				result.useBuildingLevelForLocId = reader.ReadBoolean();
				continue;
			case 21:
				result.level = reader.ReadInt32();
				continue;
			case 22:
				result.nextLevelId = reader.ReadString();
				continue;
			case 23:
				result.upgradeSound = reader.ReadString();
				continue;
			case 24:
			{
				List<ProtoItemAmount> items = new List<ProtoItemAmount>();
				int expectedField = reader.FieldNumber;
				do
				{
					SubItemToken subToken = ProtoReader.StartSubItem(reader);
					items.Add(SVProtoSerializer2.ReadProtoItemAmount(reader));
					ProtoReader.EndSubItem(subToken, reader);
				}
				while (reader.TryReadFieldHeader(expectedField));
				result.costIncrease = items.ToArray();
				continue;
			}
			case 31:
				result.uiOpenSound = reader.ReadString();
				continue;
			case 33:
			{
				List<string> items = new List<string>();
				int expectedField = reader.FieldNumber;
				do
				{
					items.Add(reader.ReadString());
				}
				while (reader.TryReadFieldHeader(expectedField));
				result.productionOrderOptionIds = items.ToArray();
				continue;
			}
			case 34:
			{
				List<ProtoItemAmount> items = new List<ProtoItemAmount>();
				int expectedField = reader.FieldNumber;
				do
				{
					SubItemToken subToken = ProtoReader.StartSubItem(reader);
					items.Add(SVProtoSerializer2.ReadProtoItemAmount(reader));
					ProtoReader.EndSubItem(subToken, reader);
				}
				while (reader.TryReadFieldHeader(expectedField));
				result.grantedResources = items.ToArray();
				continue;
			}
			case 35:
			{
				List<ProtoItemAmount> items = new List<ProtoItemAmount>();
				int expectedField = reader.FieldNumber;
				do
				{
					SubItemToken subToken = ProtoReader.StartSubItem(reader);
					items.Add(SVProtoSerializer2.ReadProtoItemAmount(reader));
					ProtoReader.EndSubItem(subToken, reader);
				}
				while (reader.TryReadFieldHeader(expectedField));
				result.grantedResourcesMax = items.ToArray();
				continue;
			}
			case 36:
				// The AdditionalSlots int and InitialSlots array are separate fields, and nothing
				// here relates one to the other.
				result.AdditionalSlots = reader.ReadInt32();
				continue;
			case 37:
			{
				List<int> items = new List<int>();
				int expectedField = reader.FieldNumber;
				do
				{
					items.Add(reader.ReadInt32());
				}
				while (reader.TryReadFieldHeader(expectedField));
				result.InitialSlots = items.ToArray();
				continue;
			}
			}
			reader.SkipField();
		}
		return result;
	}

	/// <summary>
	/// Reads one ProtoFestivalState. It is the only reader in this file with no replacement case,
	/// so result stays the instance created at its start.
	/// </summary>
	private static ProtoFestivalState ReadProtoFestivalState(ProtoReader reader)
	{
		ProtoFestivalState result = new ProtoFestivalState();
		int fieldNumber;
		while ((fieldNumber = reader.ReadFieldHeader()) > 0)
		{
			switch (fieldNumber)
			{
			case 1:
				result.prefabName = reader.ReadString();
				continue;
			case 2:
				result.actorPrefabName = reader.ReadString();
				continue;
			case 3:
			{
				List<float> items = new List<float>();
				int expectedField = reader.FieldNumber;
				do
				{
					items.Add(SVProtoSerializer2.ReadFloat(reader));
				}
				while (reader.TryReadFieldHeader(expectedField));
				// As in the other readers, chances, durations and animation names are parallel
				// only by convention. Their lengths are not compared.
				result.ambientAnimationChances = items.ToArray();
				continue;
			}
			case 4:
			{
				List<int> items = new List<int>();
				int expectedField = reader.FieldNumber;
				do
				{
					items.Add(reader.ReadInt32());
				}
				while (reader.TryReadFieldHeader(expectedField));
				result.ambientAnimationDurations = items.ToArray();
				continue;
			}
			case 5:
				result.ambientAnimationInterval = reader.ReadInt32();
				continue;
			case 6:
			{
				List<string> items = new List<string>();
				int expectedField = reader.FieldNumber;
				do
				{
					items.Add(reader.ReadString());
				}
				while (reader.TryReadFieldHeader(expectedField));
				result.ambientAnimations = items.ToArray();
				continue;
			}
			case 7:
				result.setpieceAnimation = reader.ReadString();
				continue;
			case 8:
				result.actorAnimation = reader.ReadString();
				continue;
			}
			// Any field number other than 1 to 8 is skipped, so newer fields in the data do not
			// stop the read.
			reader.SkipField();
		}
		return result;
	}
}
