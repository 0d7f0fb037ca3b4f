using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.Meta;

public partial class SVProtoSerializer2 : TypeModel
{

	/// <summary>
	/// Fills one ProtoIndustry from the current message. The caller wraps this call in
	/// StartSubItem/EndSubItem. ReadFieldHeader returns 0 at the end of that message, which ends
	/// the loop.
	/// </summary>
	private static ProtoIndustry ReadProtoIndustry(ProtoReader reader)
	{
		ProtoIndustry ProtoIndustry = new ProtoIndustry();
		int num;
		while ((num = reader.ReadFieldHeader()) > 0)
		{
			switch (num)
			{
			// Cases 111, 173 and 108 each read a nested message whose result replaces the whole
			// object. Fields assigned before that header are lost, and only later fields land on
			// the new object. For example, the sequence field 1, field 111, field 21 keeps the
			// nested message's prefab and this message's level.
			case 111:
			{
				// Pass this token back to EndSubItem on the same reader. That call restores the
				// reader's limit and position for the outer message; without it, the outer loop
				// would read past or short of its own end.
				SubItemToken rootToken = ProtoReader.StartSubItem(reader);
				ProtoIndustry = SVProtoSerializer2.ReadProtoCraft(reader);
				ProtoReader.EndSubItem(rootToken, reader);
				// Every handled case uses continue rather than break. A break would fall through
				// to SkipField and skip a field that was never read.
				continue;
			}
			case 173:
			{
				SubItemToken rootToken2 = ProtoReader.StartSubItem(reader);
				ProtoIndustry = SVProtoSerializer2.ReadProtoAttraction(reader);
				ProtoReader.EndSubItem(rootToken2, reader);
				continue;
			}
			case 108:
			{
				SubItemToken rootToken3 = ProtoReader.StartSubItem(reader);
				ProtoIndustry = SVProtoSerializer2.ReadProtoIndustry(reader);
				ProtoReader.EndSubItem(rootToken3, reader);
				continue;
			}
			// Scalar fields are assigned on each occurrence, so if a number repeats, the last
			// value wins.
			case 1:
				ProtoIndustry.prefab = reader.ReadString();
				continue;
			case 2:
			{
				SubItemToken rootToken4 = ProtoReader.StartSubItem(reader);
				ProtoIndustry.investmentData = SVProtoSerializer2.ReadProtoInvestment(reader);
				ProtoReader.EndSubItem(rootToken4, reader);
				continue;
			}
			case 6:
				ProtoIndustry.marketCategoryId = reader.ReadString();
				continue;
			case 7:
				ProtoIndustry.marketPriority = reader.ReadInt32();
				continue;
			case 8:
			{
				// This is a repeated field. Its first header is already consumed, so the loop is
				// do/while. FieldNumber is captured first because TryReadFieldHeader keeps reading
				// only while the next header carries that same number. If the number appears again
				// after a different field, a fresh list replaces the array and the earlier
				// elements are lost.
				List<ProtoPlusCapPreReq> list = new List<ProtoPlusCapPreReq>();
				int fieldNumber = reader.FieldNumber;
				do
				{
					SubItemToken rootToken5 = ProtoReader.StartSubItem(reader);
					list.Add(SVProtoSerializer2.ReadProtoPlusCapPreReq(reader));
					ProtoReader.EndSubItem(rootToken5, reader);
				}
				while (reader.TryReadFieldHeader(fieldNumber));
				// When field 8 never appears, capPreReqs is not assigned here and keeps the value
				// it had after construction.
				ProtoIndustry.capPreReqs = list.ToArray();
				continue;
			}
			case 10:
				ProtoIndustry.peepSpawnCount = reader.ReadInt32();
				continue;
			case 11:
				ProtoIndustry.storable = reader.ReadBoolean();
				continue;
			case 12:
				ProtoIndustry.marketBuildingIconYOffset = SVProtoSerializer2.ReadFloat(reader);
				continue;
			case 13:
				ProtoIndustry.cardDetailsIcon = reader.ReadString();
				continue;
			case 14:
			{
				List<string> list2 = new List<string>();
				int fieldNumber2 = reader.FieldNumber;
				do
				{
					list2.Add(reader.ReadString());
				}
				while (reader.TryReadFieldHeader(fieldNumber2));
				ProtoIndustry.tags = list2.ToArray();
				continue;
			}
			case 15:
				ProtoIndustry.helpDialog = reader.ReadString();
				continue;
			case 16:
				ProtoIndustry.useBuildingLevelForLocId = reader.ReadBoolean();
				continue;
			case 21:
				ProtoIndustry.level = reader.ReadInt32();
				continue;
			case 22:
				ProtoIndustry.nextLevelId = reader.ReadString();
				continue;
			case 23:
				ProtoIndustry.upgradeSound = reader.ReadString();
				continue;
			case 31:
				ProtoIndustry.uiOpenSound = reader.ReadString();
				continue;
			case 33:
			{
				List<string> list3 = new List<string>();
				int fieldNumber3 = reader.FieldNumber;
				do
				{
					list3.Add(reader.ReadString());
				}
				while (reader.TryReadFieldHeader(fieldNumber3));
				ProtoIndustry.productionOrderOptionIds = list3.ToArray();
				continue;
			}
			case 34:
			{
				List<ProtoItemAmount> list4 = new List<ProtoItemAmount>();
				int fieldNumber4 = reader.FieldNumber;
				do
				{
					SubItemToken rootToken6 = ProtoReader.StartSubItem(reader);
					list4.Add(SVProtoSerializer2.ReadProtoItemAmount(reader));
					ProtoReader.EndSubItem(rootToken6, reader);
				}
				while (reader.TryReadFieldHeader(fieldNumber4));
				// grantedResources (34) and grantedResourcesMax (35) are read independently.
				// Nothing here checks that their lengths or entry order match.
				ProtoIndustry.grantedResources = list4.ToArray();
				continue;
			}
			case 35:
			{
				List<ProtoItemAmount> list5 = new List<ProtoItemAmount>();
				int fieldNumber5 = reader.FieldNumber;
				do
				{
					SubItemToken rootToken7 = ProtoReader.StartSubItem(reader);
					list5.Add(SVProtoSerializer2.ReadProtoItemAmount(reader));
					ProtoReader.EndSubItem(rootToken7, reader);
				}
				while (reader.TryReadFieldHeader(fieldNumber5));
				ProtoIndustry.grantedResourcesMax = list5.ToArray();
				continue;
			}
			case 36:
				ProtoIndustry.AdditionalSlots = reader.ReadInt32();
				continue;
			case 37:
			{
				List<int> list6 = new List<int>();
				int fieldNumber6 = reader.FieldNumber;
				do
				{
					// InitialSlots is read one int per header. Each element arrives under its own
					// field-37 header, not as one length-prefixed block.
					list6.Add(reader.ReadInt32());
				}
				while (reader.TryReadFieldHeader(fieldNumber6));
				ProtoIndustry.InitialSlots = list6.ToArray();
				continue;
			}
			}
			// Unknown field numbers are skipped by wire type, so data carrying extra fields still
			// loads. Reaching this line with an unread known field would desync the reader.
			reader.SkipField();
		}
		return ProtoIndustry;
	}

	/// <summary>
	/// Fills one ProtoBusiness. Field numbers are local to each type. Here 31 is maxChargeAmount,
	/// while in ProtoIndustry it is uiOpenSound. Here 34 is areaOfEffect, not grantedResources.
	/// </summary>
	private static ProtoBusiness ReadProtoBusiness(ProtoReader reader)
	{
		ProtoBusiness ProtoBusiness = new ProtoBusiness();
		int num;
		while ((num = reader.ReadFieldHeader()) > 0)
		{
			switch (num)
			{
			// This is the only nested-message case. Its result replaces the object built so far,
			// so fields read before it are dropped.
			case 109:
			{
				SubItemToken rootToken = ProtoReader.StartSubItem(reader);
				ProtoBusiness = SVProtoSerializer2.ReadProtoBusiness(reader);
				ProtoReader.EndSubItem(rootToken, reader);
				continue;
			}
			case 1:
				ProtoBusiness.prefab = reader.ReadString();
				continue;
			case 2:
			{
				SubItemToken rootToken2 = ProtoReader.StartSubItem(reader);
				ProtoBusiness.investmentData = SVProtoSerializer2.ReadProtoInvestment(reader);
				ProtoReader.EndSubItem(rootToken2, reader);
				continue;
			}
			case 6:
				ProtoBusiness.marketCategoryId = reader.ReadString();
				continue;
			case 7:
				ProtoBusiness.marketPriority = reader.ReadInt32();
				continue;
			case 8:
			{
				List<ProtoPlusCapPreReq> list = new List<ProtoPlusCapPreReq>();
				int fieldNumber = reader.FieldNumber;
				do
				{
					SubItemToken rootToken3 = ProtoReader.StartSubItem(reader);
					list.Add(SVProtoSerializer2.ReadProtoPlusCapPreReq(reader));
					ProtoReader.EndSubItem(rootToken3, reader);
				}
				while (reader.TryReadFieldHeader(fieldNumber));
				ProtoBusiness.capPreReqs = list.ToArray();
				continue;
			}
			case 10:
				ProtoBusiness.peepSpawnCount = reader.ReadInt32();
				continue;
			case 11:
				ProtoBusiness.storable = reader.ReadBoolean();
				continue;
			case 12:
				ProtoBusiness.marketBuildingIconYOffset = SVProtoSerializer2.ReadFloat(reader);
				continue;
			case 13:
				ProtoBusiness.cardDetailsIcon = reader.ReadString();
				continue;
			case 14:
			{
				List<string> list2 = new List<string>();
				int fieldNumber2 = reader.FieldNumber;
				do
				{
					list2.Add(reader.ReadString());
				}
				while (reader.TryReadFieldHeader(fieldNumber2));
				ProtoBusiness.tags = list2.ToArray();
				continue;
			}
			case 15:
				ProtoBusiness.helpDialog = reader.ReadString();
				continue;
			case 16:
				ProtoBusiness.useBuildingLevelForLocId = reader.ReadBoolean();
				continue;
			case 21:
				ProtoBusiness.level = reader.ReadInt32();
				continue;
			case 22:
				ProtoBusiness.nextLevelId = reader.ReadString();
				continue;
			case 23:
				ProtoBusiness.upgradeSound = reader.ReadString();
				continue;
			case 25:
				ProtoBusiness.fundingItemName = reader.ReadString();
				continue;
			case 26:
				ProtoBusiness.fundingItemAmount = reader.ReadInt32();
				continue;
			case 27:
				ProtoBusiness.franchiseDefId = reader.ReadString();
				continue;
			case 29:
				ProtoBusiness.dropTableModId = reader.ReadString();
				continue;
			case 30:
				// minChargeAmount and maxChargeAmount are separate fields. Nothing here checks
				// that min does not exceed max.
				ProtoBusiness.minChargeAmount = SVProtoSerializer2.ReadFloat(reader);
				continue;
			case 31:
				ProtoBusiness.maxChargeAmount = SVProtoSerializer2.ReadFloat(reader);
				continue;
			case 32:
				ProtoBusiness.fundSoundName = reader.ReadString();
				continue;
			case 33:
			{
				List<string> list3 = new List<string>();
				int fieldNumber3 = reader.FieldNumber;
				do
				{
					list3.Add(reader.ReadString());
				}
				while (reader.TryReadFieldHeader(fieldNumber3));
				ProtoBusiness.chargeBonusProtoIDs = list3.ToArray();
				continue;
			}
			case 34:
			{
				SubItemToken rootToken4 = ProtoReader.StartSubItem(reader);
				// areaOfEffect is a single nested message, not repeated. A second field 34
				// replaces the first.
				ProtoBusiness.areaOfEffect = SVProtoSerializer2.ReadProtoAreaOfEffect(reader);
				ProtoReader.EndSubItem(rootToken4, reader);
				continue;
			}
			case 35:
			{
				List<ProtoItemAmount> list4 = new List<ProtoItemAmount>();
				int fieldNumber4 = reader.FieldNumber;
				do
				{
					SubItemToken rootToken5 = ProtoReader.StartSubItem(reader);
					list4.Add(SVProtoSerializer2.ReadProtoItemAmount(reader));
					ProtoReader.EndSubItem(rootToken5, reader);
				}
				while (reader.TryReadFieldHeader(fieldNumber4));
				// harvestLoot holds ProtoItemAmount entries, but harvestLootMax (36) holds bare
				// ints. The two are read separately with no length check.
				ProtoBusiness.harvestLoot = list4.ToArray();
				continue;
			}
			case 36:
			{
				List<int> list5 = new List<int>();
				int fieldNumber5 = reader.FieldNumber;
				do
				{
					list5.Add(reader.ReadInt32());
				}
				while (reader.TryReadFieldHeader(fieldNumber5));
				ProtoBusiness.harvestLootMax = list5.ToArray();
				continue;
			}
			case 37:
				// timeBetweenHarvests is taken as a raw int with no range check, so zero or
				// negative values pass through.
				ProtoBusiness.timeBetweenHarvests = reader.ReadInt32();
				continue;
			case 38:
				ProtoBusiness.startHarvestable = reader.ReadBoolean();
				continue;
			case 39:
			{
				List<float> list6 = new List<float>();
				int fieldNumber6 = reader.FieldNumber;
				do
				{
					list6.Add(SVProtoSerializer2.ReadFloat(reader));
				}
				while (reader.TryReadFieldHeader(fieldNumber6));
				// ambientAnimationChances (39), ambientAnimationDurations (40) and
				// ambientAnimations (42) are separate arrays. Nothing here aligns their lengths;
				// three names with two chances load exactly as given.
				ProtoBusiness.ambientAnimationChances = list6.ToArray();
				continue;
			}
			case 40:
			{
				List<int> list7 = new List<int>();
				int fieldNumber7 = reader.FieldNumber;
				do
				{
					list7.Add(reader.ReadInt32());
				}
				while (reader.TryReadFieldHeader(fieldNumber7));
				ProtoBusiness.ambientAnimationDurations = list7.ToArray();
				continue;
			}
			case 41:
				ProtoBusiness.ambientAnimationInterval = reader.ReadInt32();
				continue;
			case 42:
			{
				List<string> list8 = new List<string>();
				int fieldNumber8 = reader.FieldNumber;
				do
				{
					list8.Add(reader.ReadString());
				}
				while (reader.TryReadFieldHeader(fieldNumber8));
				ProtoBusiness.ambientAnimations = list8.ToArray();
				continue;
			}
			}
			reader.SkipField();
		}
		return ProtoBusiness;
	}

	/// <summary>
	/// Fills one ProtoDecoration. Both 197 and 110 replace the object mid-read. Field 21 here is
	/// usesBuilder, whereas in the building types that carry a level, 21 is level.
	/// </summary>
	private static ProtoDecoration ReadProtoDecoration(ProtoReader reader)
	{
		ProtoDecoration ProtoDecoration = new ProtoDecoration();
		int num;
		while ((num = reader.ReadFieldHeader()) > 0)
		{
			switch (num)
			{
			// Case 197 assigns the result of ReadProtoLandmark to the decoration variable. Fields
			// read earlier in this message are discarded.
			case 197:
			{
				SubItemToken rootToken = ProtoReader.StartSubItem(reader);
				ProtoDecoration = SVProtoSerializer2.ReadProtoLandmark(reader);
				ProtoReader.EndSubItem(rootToken, reader);
				continue;
			}
			case 110:
			{
				SubItemToken rootToken2 = ProtoReader.StartSubItem(reader);
				ProtoDecoration = SVProtoSerializer2.ReadProtoDecoration(reader);
				ProtoReader.EndSubItem(rootToken2, reader);
				continue;
			}
			case 1:
				ProtoDecoration.prefab = reader.ReadString();
				continue;
			case 2:
			{
				SubItemToken rootToken3 = ProtoReader.StartSubItem(reader);
				ProtoDecoration.investmentData = SVProtoSerializer2.ReadProtoInvestment(reader);
				ProtoReader.EndSubItem(rootToken3, reader);
				continue;
			}
			case 6:
				ProtoDecoration.marketCategoryId = reader.ReadString();
				continue;
			case 7:
				ProtoDecoration.marketPriority = reader.ReadInt32();
				continue;
			case 8:
			{
				List<ProtoPlusCapPreReq> list = new List<ProtoPlusCapPreReq>();
				int fieldNumber = reader.FieldNumber;
				do
				{
					SubItemToken rootToken4 = ProtoReader.StartSubItem(reader);
					list.Add(SVProtoSerializer2.ReadProtoPlusCapPreReq(reader));
					ProtoReader.EndSubItem(rootToken4, reader);
				}
				while (reader.TryReadFieldHeader(fieldNumber));
				ProtoDecoration.capPreReqs = list.ToArray();
				continue;
			}
			case 10:
				ProtoDecoration.peepSpawnCount = reader.ReadInt32();
				continue;
			case 11:
				ProtoDecoration.storable = reader.ReadBoolean();
				continue;
			case 12:
				ProtoDecoration.marketBuildingIconYOffset = SVProtoSerializer2.ReadFloat(reader);
				continue;
			case 13:
				ProtoDecoration.cardDetailsIcon = reader.ReadString();
				continue;
			case 14:
			{
				List<string> list2 = new List<string>();
				int fieldNumber2 = reader.FieldNumber;
				do
				{
					list2.Add(reader.ReadString());
				}
				while (reader.TryReadFieldHeader(fieldNumber2));
				ProtoDecoration.tags = list2.ToArray();
				continue;
			}
			case 15:
				ProtoDecoration.helpDialog = reader.ReadString();
				continue;
			case 16:
				ProtoDecoration.useBuildingLevelForLocId = reader.ReadBoolean();
				continue;
			case 21:
				ProtoDecoration.usesBuilder = reader.ReadBoolean();
				continue;
			case 22:
			{
				SubItemToken rootToken5 = ProtoReader.StartSubItem(reader);
				ProtoDecoration.areaOfEffect = SVProtoSerializer2.ReadProtoAreaOfEffect(reader);
				ProtoReader.EndSubItem(rootToken5, reader);
				continue;
			}
			case 23:
			{
				List<ProtoItemAmount> list3 = new List<ProtoItemAmount>();
				int fieldNumber3 = reader.FieldNumber;
				do
				{
					SubItemToken rootToken6 = ProtoReader.StartSubItem(reader);
					list3.Add(SVProtoSerializer2.ReadProtoItemAmount(reader));
					ProtoReader.EndSubItem(rootToken6, reader);
				}
				while (reader.TryReadFieldHeader(fieldNumber3));
				// costIncrease (23), grantedResources (24) and grantedResourcesMax (25) are three
				// independent repeated fields. Each keeps its own order and length.
				ProtoDecoration.costIncrease = list3.ToArray();
				continue;
			}
			case 24:
			{
				List<ProtoItemAmount> list4 = new List<ProtoItemAmount>();
				int fieldNumber4 = reader.FieldNumber;
				do
				{
					SubItemToken rootToken7 = ProtoReader.StartSubItem(reader);
					list4.Add(SVProtoSerializer2.ReadProtoItemAmount(reader));
					ProtoReader.EndSubItem(rootToken7, reader);
				}
				while (reader.TryReadFieldHeader(fieldNumber4));
				ProtoDecoration.grantedResources = list4.ToArray();
				continue;
			}
			case 25:
			{
				List<ProtoItemAmount> list5 = new List<ProtoItemAmount>();
				int fieldNumber5 = reader.FieldNumber;
				do
				{
					SubItemToken rootToken8 = ProtoReader.StartSubItem(reader);
					list5.Add(SVProtoSerializer2.ReadProtoItemAmount(reader));
					ProtoReader.EndSubItem(rootToken8, reader);
				}
				while (reader.TryReadFieldHeader(fieldNumber5));
				ProtoDecoration.grantedResourcesMax = list5.ToArray();
				continue;
			}
			case 26:
				ProtoDecoration.placementSound = reader.ReadString();
				continue;
			case 27:
			{
				List<string> list6 = new List<string>();
				int fieldNumber6 = reader.FieldNumber;
				do
				{
					list6.Add(reader.ReadString());
				}
				while (reader.TryReadFieldHeader(fieldNumber6));
				// The ambient animation fields use 27 to 30 here, not the 39 to 42 used by
				// ProtoBusiness. The same values cannot be copied across types by number.
				ProtoDecoration.ambientAnimations = list6.ToArray();
				continue;
			}
			case 28:
			{
				List<float> list7 = new List<float>();
				int fieldNumber7 = reader.FieldNumber;
				do
				{
					list7.Add(SVProtoSerializer2.ReadFloat(reader));
				}
				while (reader.TryReadFieldHeader(fieldNumber7));
				ProtoDecoration.ambientAnimationChances = list7.ToArray();
				continue;
			}
			case 29:
			{
				List<int> list8 = new List<int>();
				int fieldNumber8 = reader.FieldNumber;
				do
				{
					list8.Add(reader.ReadInt32());
				}
				while (reader.TryReadFieldHeader(fieldNumber8));
				ProtoDecoration.ambientAnimationDurations = list8.ToArray();
				continue;
			}
			case 30:
				ProtoDecoration.ambientAnimationInterval = reader.ReadInt32();
				continue;
			}
			reader.SkipField();
		}
		return ProtoDecoration;
	}

	/// <summary>
	/// Fills one ProtoFranchiseBuilding. It knows the shared fields 1 to 16 plus 21. Any other
	/// number, including ones meaningful to other building types, is skipped.
	/// </summary>
	private static ProtoFranchiseBuilding ReadProtoFranchiseBuilding(ProtoReader reader)
	{
		ProtoFranchiseBuilding ProtoFranchiseBuilding = new ProtoFranchiseBuilding();
		int num;
		while ((num = reader.ReadFieldHeader()) > 0)
		{
			switch (num)
			{
			// Case 113 reads another ProtoFranchiseBuilding and replaces this one. Fields read
			// earlier are dropped.
			case 113:
			{
				SubItemToken rootToken = ProtoReader.StartSubItem(reader);
				ProtoFranchiseBuilding = SVProtoSerializer2.ReadProtoFranchiseBuilding(reader);
				ProtoReader.EndSubItem(rootToken, reader);
				continue;
			}
			case 1:
				ProtoFranchiseBuilding.prefab = reader.ReadString();
				continue;
			case 2:
			{
				SubItemToken rootToken2 = ProtoReader.StartSubItem(reader);
				ProtoFranchiseBuilding.investmentData = SVProtoSerializer2.ReadProtoInvestment(reader);
				ProtoReader.EndSubItem(rootToken2, reader);
				continue;
			}
			case 6:
				ProtoFranchiseBuilding.marketCategoryId = reader.ReadString();
				continue;
			case 7:
				ProtoFranchiseBuilding.marketPriority = reader.ReadInt32();
				continue;
			case 8:
			{
				List<ProtoPlusCapPreReq> list = new List<ProtoPlusCapPreReq>();
				int fieldNumber = reader.FieldNumber;
				do
				{
					SubItemToken rootToken3 = ProtoReader.StartSubItem(reader);
					list.Add(SVProtoSerializer2.ReadProtoPlusCapPreReq(reader));
					ProtoReader.EndSubItem(rootToken3, reader);
				}
				while (reader.TryReadFieldHeader(fieldNumber));
				ProtoFranchiseBuilding.capPreReqs = list.ToArray();
				continue;
			}
			case 10:
				ProtoFranchiseBuilding.peepSpawnCount = reader.ReadInt32();
				continue;
			case 11:
				ProtoFranchiseBuilding.storable = reader.ReadBoolean();
				continue;
			case 12:
				ProtoFranchiseBuilding.marketBuildingIconYOffset = SVProtoSerializer2.ReadFloat(reader);
				continue;
			case 13:
				ProtoFranchiseBuilding.cardDetailsIcon = reader.ReadString();
				continue;
			case 14:
			{
				List<string> list2 = new List<string>();
				int fieldNumber2 = reader.FieldNumber;
				do
				{
					list2.Add(reader.ReadString());
				}
				while (reader.TryReadFieldHeader(fieldNumber2));
				ProtoFranchiseBuilding.tags = list2.ToArray();
				continue;
			}
			case 15:
				ProtoFranchiseBuilding.helpDialog = reader.ReadString();
				continue;
			case 16:
				ProtoFranchiseBuilding.useBuildingLevelForLocId = reader.ReadBoolean();
				continue;
			case 21:
				ProtoFranchiseBuilding.usesBuilder = reader.ReadBoolean();
				continue;
			}
			reader.SkipField();
		}
		return ProtoFranchiseBuilding;
	}

	/// <summary>
	/// Fills one ProtoFranchiseEmptyLot. It handles only the shared fields 1 to 16 and the 114
	/// replacement case; everything else is skipped.
	/// </summary>
	private static ProtoFranchiseEmptyLot ReadProtoFranchiseEmptyLot(ProtoReader reader)
	{
		ProtoFranchiseEmptyLot ProtoFranchiseEmptyLot = new ProtoFranchiseEmptyLot();
		int num;
		while ((num = reader.ReadFieldHeader()) > 0)
		{
			switch (num)
			{
			// Case 114 replaces the lot with a freshly read one. Fields read before it are
			// dropped.
			case 114:
			{
				SubItemToken rootToken = ProtoReader.StartSubItem(reader);
				ProtoFranchiseEmptyLot = SVProtoSerializer2.ReadProtoFranchiseEmptyLot(reader);
				ProtoReader.EndSubItem(rootToken, reader);
				continue;
			}
			case 1:
				ProtoFranchiseEmptyLot.prefab = reader.ReadString();
				continue;
			case 2:
			{
				SubItemToken rootToken2 = ProtoReader.StartSubItem(reader);
				ProtoFranchiseEmptyLot.investmentData = SVProtoSerializer2.ReadProtoInvestment(reader);
				ProtoReader.EndSubItem(rootToken2, reader);
				continue;
			}
			case 6:
				ProtoFranchiseEmptyLot.marketCategoryId = reader.ReadString();
				continue;
			case 7:
				ProtoFranchiseEmptyLot.marketPriority = reader.ReadInt32();
				continue;
			case 8:
			{
				List<ProtoPlusCapPreReq> list = new List<ProtoPlusCapPreReq>();
				int fieldNumber = reader.FieldNumber;
				do
				{
					SubItemToken rootToken3 = ProtoReader.StartSubItem(reader);
					list.Add(SVProtoSerializer2.ReadProtoPlusCapPreReq(reader));
					ProtoReader.EndSubItem(rootToken3, reader);
				}
				while (reader.TryReadFieldHeader(fieldNumber));
				ProtoFranchiseEmptyLot.capPreReqs = list.ToArray();
				continue;
			}
			case 10:
				ProtoFranchiseEmptyLot.peepSpawnCount = reader.ReadInt32();
				continue;
			case 11:
				ProtoFranchiseEmptyLot.storable = reader.ReadBoolean();
				continue;
			case 12:
				ProtoFranchiseEmptyLot.marketBuildingIconYOffset = SVProtoSerializer2.ReadFloat(reader);
				continue;
			case 13:
				ProtoFranchiseEmptyLot.cardDetailsIcon = reader.ReadString();
				continue;
			case 14:
			{
				List<string> list2 = new List<string>();
				int fieldNumber2 = reader.FieldNumber;
				do
				{
					list2.Add(reader.ReadString());
				}
				while (reader.TryReadFieldHeader(fieldNumber2));
				ProtoFranchiseEmptyLot.tags = list2.ToArray();
				continue;
			}
			case 15:
				ProtoFranchiseEmptyLot.helpDialog = reader.ReadString();
				continue;
			case 16:
				ProtoFranchiseEmptyLot.useBuildingLevelForLocId = reader.ReadBoolean();
				continue;
			}
			reader.SkipField();
		}
		return ProtoFranchiseEmptyLot;
	}

	/// <summary>
	/// Fills one ProtoGameCharacter. Field numbering starts at 2, so a field 1, if present, falls
	/// to SkipField.
	/// </summary>
	private static ProtoGameCharacter ReadProtoGameCharacter(ProtoReader reader)
	{
		ProtoGameCharacter ProtoGameCharacter = new ProtoGameCharacter();
		int num;
		while ((num = reader.ReadFieldHeader()) > 0)
		{
			switch (num)
			{
			// Case 115 replaces the character with a nested one. Fields read before it are
			// dropped.
			case 115:
			{
				SubItemToken rootToken = ProtoReader.StartSubItem(reader);
				ProtoGameCharacter = SVProtoSerializer2.ReadProtoGameCharacter(reader);
				ProtoReader.EndSubItem(rootToken, reader);
				continue;
			}
			case 2:
				ProtoGameCharacter.name = reader.ReadString();
				continue;
			case 3:
				ProtoGameCharacter.icon = reader.ReadString();
				continue;
			case 4:
				ProtoGameCharacter.defaultQuestIntroAnimation = reader.ReadString();
				continue;
			case 5:
				ProtoGameCharacter.defaultQuestProgressAnimation = reader.ReadString();
				continue;
			case 6:
				ProtoGameCharacter.defaultQuestCompletionAnimation = reader.ReadString();
				continue;
			}
			reader.SkipField();
		}
		return ProtoGameCharacter;
	}

	/// <summary>
	/// Fills one ProtoMapDebris. xcoords and ycoords arrive as two separate repeated fields.
	/// Nothing here pairs them or checks equal counts, so three x values with two y values load as
	/// they are.
	/// </summary>
	private static ProtoMapDebris ReadProtoMapDebris(ProtoReader reader)
	{
		ProtoMapDebris ProtoMapDebris = new ProtoMapDebris();
		int num;
		while ((num = reader.ReadFieldHeader()) > 0)
		{
			switch (num)
			{
			// Case 116 replaces the debris object with a nested one. Coordinates read before it
			// are dropped.
			case 116:
			{
				SubItemToken rootToken = ProtoReader.StartSubItem(reader);
				ProtoMapDebris = SVProtoSerializer2.ReadProtoMapDebris(reader);
				ProtoReader.EndSubItem(rootToken, reader);
				continue;
			}
			case 2:
			{
				List<int> list = new List<int>();
				int fieldNumber = reader.FieldNumber;
				do
				{
					list.Add(reader.ReadInt32());
				}
				while (reader.TryReadFieldHeader(fieldNumber));
				ProtoMapDebris.xcoords = list.ToArray();
				continue;
			}
			case 3:
			{
				List<int> list2 = new List<int>();
				int fieldNumber2 = reader.FieldNumber;
				do
				{
					list2.Add(reader.ReadInt32());
				}
				while (reader.TryReadFieldHeader(fieldNumber2));
				ProtoMapDebris.ycoords = list2.ToArray();
				continue;
			}
			}
			reader.SkipField();
		}
		return ProtoMapDebris;
	}

	/// <summary>
	/// Fills one GameProtoLevel. Field 1 is not handled and is skipped. level and xpRequirement are
	/// taken as raw ints with no range or ordering check.
	/// </summary>
	private static GameProtoLevel ReadGameProtoLevel(ProtoReader reader)
	{
		GameProtoLevel gameProtoLevel = new GameProtoLevel();
		int num;
		while ((num = reader.ReadFieldHeader()) > 0)
		{
			switch (num)
			{
			// Case 119 replaces the level with a nested one. Fields read earlier are dropped.
			case 119:
			{
				SubItemToken rootToken = ProtoReader.StartSubItem(reader);
				gameProtoLevel = SVProtoSerializer2.ReadGameProtoLevel(reader);
				ProtoReader.EndSubItem(rootToken, reader);
				continue;
			}
			case 2:
				gameProtoLevel.level = reader.ReadInt32();
				continue;
			case 3:
				gameProtoLevel.xpRequirement = reader.ReadInt32();
				continue;
			case 4:
			{
				List<ProtoItemAmount> list = new List<ProtoItemAmount>();
				int fieldNumber = reader.FieldNumber;
				do
				{
					SubItemToken rootToken2 = ProtoReader.StartSubItem(reader);
					list.Add(SVProtoSerializer2.ReadProtoItemAmount(reader));
					ProtoReader.EndSubItem(rootToken2, reader);
				}
				while (reader.TryReadFieldHeader(fieldNumber));
				gameProtoLevel.rewardLoot = list.ToArray();
				continue;
			}
			}
			reader.SkipField();
		}
		return gameProtoLevel;
	}

	/// <summary>
	/// Fills one ProtoCraft. It mirrors ProtoIndustry's numbering and adds costIncrease at 24. Case
	/// 111 is the same number ProtoIndustry uses to hand off to this method.
	/// </summary>
	private static ProtoCraft ReadProtoCraft(ProtoReader reader)
	{
		ProtoCraft protoCraft = new ProtoCraft();
		int num;
		while ((num = reader.ReadFieldHeader()) > 0)
		{
			switch (num)
			{
			// Here 111 reads another ProtoCraft and replaces the current one. Fields read before
			// this header are lost.
			case 111:
			{
				SubItemToken rootToken = ProtoReader.StartSubItem(reader);
				protoCraft = SVProtoSerializer2.ReadProtoCraft(reader);
				ProtoReader.EndSubItem(rootToken, reader);
				continue;
			}
			case 1:
				protoCraft.prefab = reader.ReadString();
				continue;
			case 2:
			{
				SubItemToken rootToken2 = ProtoReader.StartSubItem(reader);
				protoCraft.investmentData = SVProtoSerializer2.ReadProtoInvestment(reader);
				ProtoReader.EndSubItem(rootToken2, reader);
				continue;
			}
			case 6:
				protoCraft.marketCategoryId = reader.ReadString();
				continue;
			case 7:
				protoCraft.marketPriority = reader.ReadInt32();
				continue;
			case 8:
			{
				List<ProtoPlusCapPreReq> list = new List<ProtoPlusCapPreReq>();
				int fieldNumber = reader.FieldNumber;
				do
				{
					SubItemToken rootToken3 = ProtoReader.StartSubItem(reader);
					list.Add(SVProtoSerializer2.ReadProtoPlusCapPreReq(reader));
					ProtoReader.EndSubItem(rootToken3, reader);
				}
				while (reader.TryReadFieldHeader(fieldNumber));
				protoCraft.capPreReqs = list.ToArray();
				continue;
			}
			case 10:
				protoCraft.peepSpawnCount = reader.ReadInt32();
				continue;
			case 11:
				protoCraft.storable = reader.ReadBoolean();
				continue;
			case 12:
				protoCraft.marketBuildingIconYOffset = SVProtoSerializer2.ReadFloat(reader);
				continue;
			case 13:
				protoCraft.cardDetailsIcon = reader.ReadString();
				continue;
			case 14:
			{
				List<string> list2 = new List<string>();
				int fieldNumber2 = reader.FieldNumber;
				do
				{
					list2.Add(reader.ReadString());
				}
				while (reader.TryReadFieldHeader(fieldNumber2));
				protoCraft.tags = list2.ToArray();
				continue;
			}
			case 15:
				protoCraft.helpDialog = reader.ReadString();
				continue;
			case 16:
				protoCraft.useBuildingLevelForLocId = reader.ReadBoolean();
				continue;
			case 21:
				protoCraft.level = reader.ReadInt32();
				continue;
			case 22:
				protoCraft.nextLevelId = reader.ReadString();
				continue;
			case 23:
				protoCraft.upgradeSound = reader.ReadString();
				continue;
			case 24:
			{
				List<ProtoItemAmount> list3 = new List<ProtoItemAmount>();
				int fieldNumber3 = reader.FieldNumber;
				do
				{
					SubItemToken rootToken4 = ProtoReader.StartSubItem(reader);
					list3.Add(SVProtoSerializer2.ReadProtoItemAmount(reader));
					ProtoReader.EndSubItem(rootToken4, reader);
				}
				while (reader.TryReadFieldHeader(fieldNumber3));
				protoCraft.costIncrease = list3.ToArray();
				continue;
			}
			case 31:
				protoCraft.uiOpenSound = reader.ReadString();
				continue;
			case 33:
			{
				List<string> list4 = new List<string>();
				int fieldNumber4 = reader.FieldNumber;
				do
				{
					list4.Add(reader.ReadString());
				}
				while (reader.TryReadFieldHeader(fieldNumber4));
				protoCraft.productionOrderOptionIds = list4.ToArray();
				continue;
			}
			case 34:
			{
				List<ProtoItemAmount> list5 = new List<ProtoItemAmount>();
				int fieldNumber5 = reader.FieldNumber;
				do
				{
					SubItemToken rootToken5 = ProtoReader.StartSubItem(reader);
					list5.Add(SVProtoSerializer2.ReadProtoItemAmount(reader));
					ProtoReader.EndSubItem(rootToken5, reader);
				}
				while (reader.TryReadFieldHeader(fieldNumber5));
				protoCraft.grantedResources = list5.ToArray();
				continue;
			}
			case 35:
			{
				List<ProtoItemAmount> list6 = new List<ProtoItemAmount>();
				int fieldNumber6 = reader.FieldNumber;
				do
				{
					SubItemToken rootToken6 = ProtoReader.StartSubItem(reader);
					list6.Add(SVProtoSerializer2.ReadProtoItemAmount(reader));
					ProtoReader.EndSubItem(rootToken6, reader);
				}
				while (reader.TryReadFieldHeader(fieldNumber6));
				protoCraft.grantedResourcesMax = list6.ToArray();
				continue;
			}
			case 36:
				// AdditionalSlots is a single int, while InitialSlots (37) is a list. Nothing here
				// relates the count of one to the other.
				protoCraft.AdditionalSlots = reader.ReadInt32();
				continue;
			case 37:
			{
				List<int> list7 = new List<int>();
				int fieldNumber7 = reader.FieldNumber;
				do
				{
					list7.Add(reader.ReadInt32());
				}
				while (reader.TryReadFieldHeader(fieldNumber7));
				protoCraft.InitialSlots = list7.ToArray();
				continue;
			}
			}
			reader.SkipField();
		}
		return protoCraft;
	}

	/// <summary>
	/// Fills one ProtoFestivalState. It has no nested replacement case, so every field read lands
	/// on the same object. Only fields 1 to 8 are recognised.
	/// </summary>
	private static ProtoFestivalState ReadProtoFestivalState(ProtoReader reader)
	{
		ProtoFestivalState ProtoFestivalState = new ProtoFestivalState();
		int num;
		while ((num = reader.ReadFieldHeader()) > 0)
		{
			switch (num)
			{
			case 1:
				ProtoFestivalState.prefabName = reader.ReadString();
				continue;
			case 2:
				ProtoFestivalState.actorPrefabName = reader.ReadString();
				continue;
			case 3:
			{
				List<float> list = new List<float>();
				int fieldNumber = reader.FieldNumber;
				do
				{
					list.Add(SVProtoSerializer2.ReadFloat(reader));
				}
				while (reader.TryReadFieldHeader(fieldNumber));
				// Chances (3), durations (4) and animation names (6) are separate arrays. Nothing
				// here checks that they line up by index.
				ProtoFestivalState.ambientAnimationChances = list.ToArray();
				continue;
			}
			case 4:
			{
				List<int> list2 = new List<int>();
				int fieldNumber2 = reader.FieldNumber;
				do
				{
					list2.Add(reader.ReadInt32());
				}
				while (reader.TryReadFieldHeader(fieldNumber2));
				ProtoFestivalState.ambientAnimationDurations = list2.ToArray();
				continue;
			}
			case 5:
				// ambientAnimationInterval is a raw int with no check, so zero or negative values
				// pass through unchanged.
				ProtoFestivalState.ambientAnimationInterval = reader.ReadInt32();
				continue;
			case 6:
			{
				List<string> list3 = new List<string>();
				int fieldNumber3 = reader.FieldNumber;
				do
				{
					list3.Add(reader.ReadString());
				}
				while (reader.TryReadFieldHeader(fieldNumber3));
				ProtoFestivalState.ambientAnimations = list3.ToArray();
				continue;
			}
			case 7:
				ProtoFestivalState.setpieceAnimation = reader.ReadString();
				continue;
			case 8:
				ProtoFestivalState.actorAnimation = reader.ReadString();
				continue;
			}
			reader.SkipField();
		}
		return ProtoFestivalState;
	}
}
