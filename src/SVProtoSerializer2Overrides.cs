public static partial class SVProtoSerializer2Overrides
{
    /// <summary>
    /// Sets one member of a ProtoBusiness, chosen by the path in field. SplitField yields an int
    /// for the leading part of the path, which is matched against the Fields.ProtoBusiness
    /// constants, and puts the rest of the path in nextField. That rest either names a member of a
    /// nested object or, for collection members, is split again to get an element position. Scalar
    /// members receive val through System.Convert, so a boxed value of another type or a numeric
    /// string is converted first. An id that matches no case leaves pd unchanged, because the
    /// switch has no default branch.
    /// </summary>
    public static void OverrideValue(this ProtoBusiness pd, string field, object val)
    {
        string nextField;
        // The int returned here serves as a case label. In the collection cases below, the int
        // from a second split serves as an element position. nextField is reassigned at each
        // split, so after every split it holds the part of the path that has not yet been
        // consumed.
        int currentField = SplitField(field, out nextField);
		switch (currentField)
		{
		case Fields.ProtoBusiness.prefab :
			// Convert.ToString turns a null val into an empty string rather than null. Other
			// objects go through their ToString, so a boxed number is stored as its text.
			pd.prefab = System.Convert.ToString(val);
			break;
		case Fields.ProtoBusiness.investmentData :
			// The remaining path goes unchanged to investmentData's own OverrideValue, which
			// handles it with its own switch. Nothing here checks whether investmentData is null.
			pd.investmentData.OverrideValue(nextField, val);
			break;
		case Fields.ProtoBusiness.marketCategoryId :
			pd.marketCategoryId = System.Convert.ToString(val);
			break;
		case Fields.ProtoBusiness.marketPriority :
			// Convert.ToInt32 rounds a double or float val to the nearest whole number, with ties
			// going to the even neighbour: 2.5 becomes 2 and 3.5 becomes 4. A numeric string such
			// as "12" is parsed. A non-numeric string throws FormatException, a value outside the
			// int range throws OverflowException, and null gives 0.
			pd.marketPriority = System.Convert.ToInt32(val);
			break;
		case Fields.ProtoBusiness.capPreReqs :
			// A collection member takes two steps of the path. This second split yields the
			// element position, and whatever is left is passed to that element's OverrideValue. So
			// a capPreReqs path carries the member id, then an index, then the element's own path.
			// No range check is made here; the collection's indexer decides what an invalid
			// position does.
			currentField = SplitField(nextField, out nextField);
			pd.capPreReqs[currentField].OverrideValue(nextField, val);
			break;
		case Fields.ProtoBusiness.peepSpawnCount :
			pd.peepSpawnCount = System.Convert.ToInt32(val);
			break;
		case Fields.ProtoBusiness.storable :
			// Convert.ToBoolean accepts a bool or a number, where any nonzero number is true. It
			// also accepts the strings "true" and "false" in any letter case. Any other string
			// throws FormatException, and null gives false.
			pd.storable = System.Convert.ToBoolean(val);
			break;
		case Fields.ProtoBusiness.marketBuildingIconYOffset :
			// Convert.ToSingle narrows a double val to float, keeping about seven significant
			// digits, so 1.23456789 is stored as roughly 1.234568. Null gives 0.
			pd.marketBuildingIconYOffset = System.Convert.ToSingle(val);
			break;
		case Fields.ProtoBusiness.cardDetailsIcon :
			pd.cardDetailsIcon = System.Convert.ToString(val);
			break;
		case Fields.ProtoBusiness.tags :
			currentField = SplitField(nextField, out nextField);
			// tags elements are plain strings. After the index split, any further path left in
			// nextField is ignored, and the element at that position is replaced outright.
			pd.tags[currentField] = System.Convert.ToString(val);
			break;
		case Fields.ProtoBusiness.helpDialog :
			pd.helpDialog = System.Convert.ToString(val);
			break;
		case Fields.ProtoBusiness.useBuildingLevelForLocId :
			pd.useBuildingLevelForLocId = System.Convert.ToBoolean(val);
			break;
		case Fields.ProtoBusiness.level :
			pd.level = System.Convert.ToInt32(val);
			break;
		case Fields.ProtoBusiness.nextLevelId :
			pd.nextLevelId = System.Convert.ToString(val);
			break;
		case Fields.ProtoBusiness.upgradeSound :
			pd.upgradeSound = System.Convert.ToString(val);
			break;
		case Fields.ProtoBusiness.fundingItemName :
			pd.fundingItemName = System.Convert.ToString(val);
			break;
		case Fields.ProtoBusiness.fundingItemAmount :
			pd.fundingItemAmount = System.Convert.ToInt32(val);
			break;
		case Fields.ProtoBusiness.franchiseDefId :
			pd.franchiseDefId = System.Convert.ToString(val);
			break;
		case Fields.ProtoBusiness.dropTableModId :
			pd.dropTableModId = System.Convert.ToString(val);
			break;
		case Fields.ProtoBusiness.minChargeAmount :
			pd.minChargeAmount = System.Convert.ToSingle(val);
			break;
		case Fields.ProtoBusiness.maxChargeAmount :
			pd.maxChargeAmount = System.Convert.ToSingle(val);
			break;
		case Fields.ProtoBusiness.fundSoundName :
			pd.fundSoundName = System.Convert.ToString(val);
			break;
		case Fields.ProtoBusiness.chargeBonusProtoIDs :
			currentField = SplitField(nextField, out nextField);
			pd.chargeBonusProtoIDs[currentField] = System.Convert.ToString(val);
			break;
		case Fields.ProtoBusiness.areaOfEffect :
			// Like investmentData, areaOfEffect is a single nested object. It gets the tail of the
			// path without an index split.
			pd.areaOfEffect.OverrideValue(nextField, val);
			break;
		case Fields.ProtoBusiness.harvestLoot :
			currentField = SplitField(nextField, out nextField);
			// harvestLoot elements are objects that take a further path. harvestLootMax, just
			// below, uses the same index split but stores an int directly into the element.
			pd.harvestLoot[currentField].OverrideValue(nextField, val);
			break;
		case Fields.ProtoBusiness.harvestLootMax :
			currentField = SplitField(nextField, out nextField);
			pd.harvestLootMax[currentField] = System.Convert.ToInt32(val);
			break;
		case Fields.ProtoBusiness.timeBetweenHarvests :
			pd.timeBetweenHarvests = System.Convert.ToInt32(val);
			break;
		case Fields.ProtoBusiness.startHarvestable :
			pd.startHarvestable = System.Convert.ToBoolean(val);
			break;
		case Fields.ProtoBusiness.ambientAnimationChances :
			currentField = SplitField(nextField, out nextField);
			// ambientAnimationChances holds floats and ambientAnimationDurations holds ints, so
			// the same val lands differently. A val of 1.5 is kept as 1.5f here, but becomes 2
			// through ToInt32 in the durations case.
			pd.ambientAnimationChances[currentField] = System.Convert.ToSingle(val);
			break;
		case Fields.ProtoBusiness.ambientAnimationDurations :
			currentField = SplitField(nextField, out nextField);
			// Nothing here keeps ambientAnimationDurations, ambientAnimationChances and
			// ambientAnimations the same length. Each is written on its own at the position given
			// in the path.
			pd.ambientAnimationDurations[currentField] = System.Convert.ToInt32(val);
			break;
		case Fields.ProtoBusiness.ambientAnimationInterval :
			pd.ambientAnimationInterval = System.Convert.ToInt32(val);
			break;
		case Fields.ProtoBusiness.ambientAnimations :
			currentField = SplitField(nextField, out nextField);
			pd.ambientAnimations[currentField] = System.Convert.ToString(val);
			break;
		}
    }
    /// <summary>
    /// Reads the ProtoBusiness member named by the path. It walks the path the same way as the
    /// ProtoBusiness OverrideValue above, and has a case for every id that method handles.
    /// Value-type members come back boxed, so a caller must unbox to the exact stored type:
    /// marketPriority unboxes only as int, and marketBuildingIconYOffset only as float. An
    /// unmatched id returns null, which a caller cannot tell apart from a string member whose value
    /// is null.
    /// </summary>
    public static object GetValue(this ProtoBusiness pd, string field)
    {
        string nextField;
        int currentField = SplitField(field, out nextField);
		switch (currentField)
		{
		case Fields.ProtoBusiness.prefab :
			return pd.prefab;
		case Fields.ProtoBusiness.investmentData :
			// A nested read returns whatever investmentData's GetValue returns for the rest of the
			// path, including its own result for an id it does not match.
			return pd.investmentData.GetValue(nextField);
		case Fields.ProtoBusiness.marketCategoryId :
			return pd.marketCategoryId;
		case Fields.ProtoBusiness.marketPriority :
			return pd.marketPriority;
		case Fields.ProtoBusiness.capPreReqs :
			currentField = SplitField(nextField, out nextField);
			// Every case returns either a scalar member, an element of a collection of simple
			// values, or a value read through a nested GetValue. No case returns the whole
			// collection or the element object itself.
			return pd.capPreReqs[currentField].GetValue(nextField);
		case Fields.ProtoBusiness.peepSpawnCount :
			return pd.peepSpawnCount;
		case Fields.ProtoBusiness.storable :
			return pd.storable;
		case Fields.ProtoBusiness.marketBuildingIconYOffset :
			return pd.marketBuildingIconYOffset;
		case Fields.ProtoBusiness.cardDetailsIcon :
			return pd.cardDetailsIcon;
		case Fields.ProtoBusiness.tags :
			currentField = SplitField(nextField, out nextField);
			// A string element is returned as stored. Any path left after the index is not
			// consulted.
			return pd.tags[currentField];
		case Fields.ProtoBusiness.helpDialog :
			return pd.helpDialog;
		case Fields.ProtoBusiness.useBuildingLevelForLocId :
			return pd.useBuildingLevelForLocId;
		case Fields.ProtoBusiness.level :
			return pd.level;
		case Fields.ProtoBusiness.nextLevelId :
			return pd.nextLevelId;
		case Fields.ProtoBusiness.upgradeSound :
			return pd.upgradeSound;
		case Fields.ProtoBusiness.fundingItemName :
			return pd.fundingItemName;
		case Fields.ProtoBusiness.fundingItemAmount :
			return pd.fundingItemAmount;
		case Fields.ProtoBusiness.franchiseDefId :
			return pd.franchiseDefId;
		case Fields.ProtoBusiness.dropTableModId :
			return pd.dropTableModId;
		case Fields.ProtoBusiness.minChargeAmount :
			return pd.minChargeAmount;
		case Fields.ProtoBusiness.maxChargeAmount :
			return pd.maxChargeAmount;
		case Fields.ProtoBusiness.fundSoundName :
			return pd.fundSoundName;
		case Fields.ProtoBusiness.chargeBonusProtoIDs :
			currentField = SplitField(nextField, out nextField);
			return pd.chargeBonusProtoIDs[currentField];
		case Fields.ProtoBusiness.areaOfEffect :
			return pd.areaOfEffect.GetValue(nextField);
		case Fields.ProtoBusiness.harvestLoot :
			currentField = SplitField(nextField, out nextField);
			// Reads go through the harvestLoot element's own GetValue, mirroring the two-step path
			// used when writing to this member.
			return pd.harvestLoot[currentField].GetValue(nextField);
		case Fields.ProtoBusiness.harvestLootMax :
			currentField = SplitField(nextField, out nextField);
			// harvestLootMax elements come back as boxed ints, so casting the result to float or
			// long throws InvalidCastException. An unbox has to be to int first.
			return pd.harvestLootMax[currentField];
		case Fields.ProtoBusiness.timeBetweenHarvests :
			return pd.timeBetweenHarvests;
		case Fields.ProtoBusiness.startHarvestable :
			return pd.startHarvestable;
		case Fields.ProtoBusiness.ambientAnimationChances :
			currentField = SplitField(nextField, out nextField);
			// The chance comes back as a boxed float, while the durations read just below returns
			// a boxed int.
			return pd.ambientAnimationChances[currentField];
		case Fields.ProtoBusiness.ambientAnimationDurations :
			currentField = SplitField(nextField, out nextField);
			return pd.ambientAnimationDurations[currentField];
		case Fields.ProtoBusiness.ambientAnimationInterval :
			return pd.ambientAnimationInterval;
		case Fields.ProtoBusiness.ambientAnimations :
			currentField = SplitField(nextField, out nextField);
			return pd.ambientAnimations[currentField];
		default:
			// Only an unmatched leading id reaches this branch. Indexed and nested reads return
			// from their own cases whatever their target holds.
			return null;
		}
    }
    /// <summary>
    /// Sets one member of a ProtoDecoration. It has the same leading twelve members as
    /// ProtoBusiness, from prefab to useBuildingLevelForLocId, matched against the
    /// Fields.ProtoDecoration constants. It adds usesBuilder, placementSound, and three collections
    /// of objects: costIncrease, grantedResources and grantedResourcesMax. An extra leading id
    /// hands the whole remaining path to the ProtoLandmark overload. As with the other setters, an
    /// unknown id is silently ignored.
    /// </summary>
    public static void OverrideValue(this ProtoDecoration pd, string field, object val)
    {
        string nextField;
        int currentField = SplitField(field, out nextField);
		switch (currentField)
		{
		// The ProtoLandmark id selects the ProtoLandmark overload at compile time through the
		// cast. The rest of the path is then resolved against that type's ids, not
		// ProtoDecoration's. If pd is not actually a ProtoLandmark, the explicit cast throws
		// InvalidCastException, so paths starting with this id work only on landmark instances.
		case Fields.ProtoDecoration.ProtoLandmark :
			((ProtoLandmark)pd).OverrideValue(nextField, val);
			break;
		case Fields.ProtoDecoration.prefab :
			pd.prefab = System.Convert.ToString(val);
			break;
		case Fields.ProtoDecoration.investmentData :
			pd.investmentData.OverrideValue(nextField, val);
			break;
		case Fields.ProtoDecoration.marketCategoryId :
			pd.marketCategoryId = System.Convert.ToString(val);
			break;
		case Fields.ProtoDecoration.marketPriority :
			pd.marketPriority = System.Convert.ToInt32(val);
			break;
		case Fields.ProtoDecoration.capPreReqs :
			currentField = SplitField(nextField, out nextField);
			pd.capPreReqs[currentField].OverrideValue(nextField, val);
			break;
		case Fields.ProtoDecoration.peepSpawnCount :
			pd.peepSpawnCount = System.Convert.ToInt32(val);
			break;
		case Fields.ProtoDecoration.storable :
			pd.storable = System.Convert.ToBoolean(val);
			break;
		case Fields.ProtoDecoration.marketBuildingIconYOffset :
			pd.marketBuildingIconYOffset = System.Convert.ToSingle(val);
			break;
		case Fields.ProtoDecoration.cardDetailsIcon :
			pd.cardDetailsIcon = System.Convert.ToString(val);
			break;
		case Fields.ProtoDecoration.tags :
			currentField = SplitField(nextField, out nextField);
			pd.tags[currentField] = System.Convert.ToString(val);
			break;
		case Fields.ProtoDecoration.helpDialog :
			pd.helpDialog = System.Convert.ToString(val);
			break;
		case Fields.ProtoDecoration.useBuildingLevelForLocId :
			pd.useBuildingLevelForLocId = System.Convert.ToBoolean(val);
			break;
		case Fields.ProtoDecoration.usesBuilder :
			// usesBuilder goes through the same Convert.ToBoolean rules as storable. A string such
			// as "yes" or "1" throws instead of setting the flag.
			pd.usesBuilder = System.Convert.ToBoolean(val);
			break;
		case Fields.ProtoDecoration.areaOfEffect :
			pd.areaOfEffect.OverrideValue(nextField, val);
			break;
		case Fields.ProtoDecoration.costIncrease :
			currentField = SplitField(nextField, out nextField);
			// costIncrease, grantedResources and grantedResourcesMax all forward the path after
			// the index to an element object. Here, unlike ProtoBusiness's harvestLootMax, the max
			// collection holds objects rather than ints.
			pd.costIncrease[currentField].OverrideValue(nextField, val);
			break;
		case Fields.ProtoDecoration.grantedResources :
			currentField = SplitField(nextField, out nextField);
			pd.grantedResources[currentField].OverrideValue(nextField, val);
			break;
		case Fields.ProtoDecoration.grantedResourcesMax :
			currentField = SplitField(nextField, out nextField);
			pd.grantedResourcesMax[currentField].OverrideValue(nextField, val);
			break;
		case Fields.ProtoDecoration.placementSound :
			pd.placementSound = System.Convert.ToString(val);
			break;
		case Fields.ProtoDecoration.ambientAnimations :
			currentField = SplitField(nextField, out nextField);
			// ambientAnimations is written before the chances and durations in this switch. Order
			// in the switch has no effect, since exactly one case runs per call.
			pd.ambientAnimations[currentField] = System.Convert.ToString(val);
			break;
		case Fields.ProtoDecoration.ambientAnimationChances :
			currentField = SplitField(nextField, out nextField);
			pd.ambientAnimationChances[currentField] = System.Convert.ToSingle(val);
			break;
		case Fields.ProtoDecoration.ambientAnimationDurations :
			currentField = SplitField(nextField, out nextField);
			pd.ambientAnimationDurations[currentField] = System.Convert.ToInt32(val);
			break;
		case Fields.ProtoDecoration.ambientAnimationInterval :
			pd.ambientAnimationInterval = System.Convert.ToInt32(val);
			break;
		}
    }
    /// <summary>
    /// Reads a ProtoDecoration member by path, with the same cases as the ProtoDecoration
    /// OverrideValue above, and returns the value boxed as object. Unknown ids give null.
    /// </summary>
    public static object GetValue(this ProtoDecoration pd, string field)
    {
        string nextField;
        int currentField = SplitField(field, out nextField);
		switch (currentField)
		{
		case Fields.ProtoDecoration.ProtoLandmark :
			// Landmark paths are read through the ProtoLandmark overload after the same explicit
			// cast. The read fails with InvalidCastException on any decoration that is not a
			// landmark.
			return ((ProtoLandmark)pd).GetValue(nextField);
		case Fields.ProtoDecoration.prefab :
			return pd.prefab;
		case Fields.ProtoDecoration.investmentData :
			return pd.investmentData.GetValue(nextField);
		case Fields.ProtoDecoration.marketCategoryId :
			return pd.marketCategoryId;
		case Fields.ProtoDecoration.marketPriority :
			return pd.marketPriority;
		case Fields.ProtoDecoration.capPreReqs :
			currentField = SplitField(nextField, out nextField);
			return pd.capPreReqs[currentField].GetValue(nextField);
		case Fields.ProtoDecoration.peepSpawnCount :
			return pd.peepSpawnCount;
		case Fields.ProtoDecoration.storable :
			return pd.storable;
		case Fields.ProtoDecoration.marketBuildingIconYOffset :
			return pd.marketBuildingIconYOffset;
		case Fields.ProtoDecoration.cardDetailsIcon :
			return pd.cardDetailsIcon;
		case Fields.ProtoDecoration.tags :
			currentField = SplitField(nextField, out nextField);
			return pd.tags[currentField];
		case Fields.ProtoDecoration.helpDialog :
			return pd.helpDialog;
		case Fields.ProtoDecoration.useBuildingLevelForLocId :
			return pd.useBuildingLevelForLocId;
		case Fields.ProtoDecoration.usesBuilder :
			return pd.usesBuilder;
		case Fields.ProtoDecoration.areaOfEffect :
			return pd.areaOfEffect.GetValue(nextField);
		case Fields.ProtoDecoration.costIncrease :
			currentField = SplitField(nextField, out nextField);
			// A costIncrease read, like a grantedResources or grantedResourcesMax read, returns a
			// single leaf of one element. The element is found by the index split and read through
			// its own GetValue.
			return pd.costIncrease[currentField].GetValue(nextField);
		case Fields.ProtoDecoration.grantedResources :
			currentField = SplitField(nextField, out nextField);
			return pd.grantedResources[currentField].GetValue(nextField);
		case Fields.ProtoDecoration.grantedResourcesMax :
			currentField = SplitField(nextField, out nextField);
			return pd.grantedResourcesMax[currentField].GetValue(nextField);
		case Fields.ProtoDecoration.placementSound :
			return pd.placementSound;
		case Fields.ProtoDecoration.ambientAnimations :
			currentField = SplitField(nextField, out nextField);
			return pd.ambientAnimations[currentField];
		case Fields.ProtoDecoration.ambientAnimationChances :
			currentField = SplitField(nextField, out nextField);
			return pd.ambientAnimationChances[currentField];
		case Fields.ProtoDecoration.ambientAnimationDurations :
			currentField = SplitField(nextField, out nextField);
			return pd.ambientAnimationDurations[currentField];
		case Fields.ProtoDecoration.ambientAnimationInterval :
			return pd.ambientAnimationInterval;
		default:
			return null;
		}
    }
    /// <summary>
    /// Sets one ProtoFranchiseBuilding member: the shared twelve plus usesBuilder. Its only nested
    /// targets are investmentData and the capPreReqs elements. There is no areaOfEffect, animation
    /// or cost member here, so ids for those are ignored.
    /// </summary>
    public static void OverrideValue(this ProtoFranchiseBuilding pd, string field, object val)
    {
        string nextField;
        int currentField = SplitField(field, out nextField);
		switch (currentField)
		{
		case Fields.ProtoFranchiseBuilding.prefab :
			pd.prefab = System.Convert.ToString(val);
			break;
		case Fields.ProtoFranchiseBuilding.investmentData :
			pd.investmentData.OverrideValue(nextField, val);
			break;
		case Fields.ProtoFranchiseBuilding.marketCategoryId :
			pd.marketCategoryId = System.Convert.ToString(val);
			break;
		case Fields.ProtoFranchiseBuilding.marketPriority :
			pd.marketPriority = System.Convert.ToInt32(val);
			break;
		case Fields.ProtoFranchiseBuilding.capPreReqs :
			currentField = SplitField(nextField, out nextField);
			// The capPreReqs element is found by the second split and given the rest of the path.
			// There is no bounds check before the indexer.
			pd.capPreReqs[currentField].OverrideValue(nextField, val);
			break;
		case Fields.ProtoFranchiseBuilding.peepSpawnCount :
			pd.peepSpawnCount = System.Convert.ToInt32(val);
			break;
		case Fields.ProtoFranchiseBuilding.storable :
			pd.storable = System.Convert.ToBoolean(val);
			break;
		case Fields.ProtoFranchiseBuilding.marketBuildingIconYOffset :
			pd.marketBuildingIconYOffset = System.Convert.ToSingle(val);
			break;
		case Fields.ProtoFranchiseBuilding.cardDetailsIcon :
			pd.cardDetailsIcon = System.Convert.ToString(val);
			break;
		case Fields.ProtoFranchiseBuilding.tags :
			currentField = SplitField(nextField, out nextField);
			pd.tags[currentField] = System.Convert.ToString(val);
			break;
		case Fields.ProtoFranchiseBuilding.helpDialog :
			pd.helpDialog = System.Convert.ToString(val);
			break;
		case Fields.ProtoFranchiseBuilding.useBuildingLevelForLocId :
			pd.useBuildingLevelForLocId = System.Convert.ToBoolean(val);
			break;
		case Fields.ProtoFranchiseBuilding.usesBuilder :
			pd.usesBuilder = System.Convert.ToBoolean(val);
			break;
		}
    }
    /// <summary>
    /// Reads one ProtoFranchiseBuilding member by path, using the same cases as the
    /// ProtoFranchiseBuilding OverrideValue above. A bool member such as usesBuilder comes back as
    /// a boxed bool.
    /// </summary>
    public static object GetValue(this ProtoFranchiseBuilding pd, string field)
    {
        string nextField;
        int currentField = SplitField(field, out nextField);
		switch (currentField)
		{
		case Fields.ProtoFranchiseBuilding.prefab :
			return pd.prefab;
		case Fields.ProtoFranchiseBuilding.investmentData :
			return pd.investmentData.GetValue(nextField);
		case Fields.ProtoFranchiseBuilding.marketCategoryId :
			return pd.marketCategoryId;
		case Fields.ProtoFranchiseBuilding.marketPriority :
			return pd.marketPriority;
		case Fields.ProtoFranchiseBuilding.capPreReqs :
			currentField = SplitField(nextField, out nextField);
			return pd.capPreReqs[currentField].GetValue(nextField);
		case Fields.ProtoFranchiseBuilding.peepSpawnCount :
			return pd.peepSpawnCount;
		case Fields.ProtoFranchiseBuilding.storable :
			return pd.storable;
		case Fields.ProtoFranchiseBuilding.marketBuildingIconYOffset :
			return pd.marketBuildingIconYOffset;
		case Fields.ProtoFranchiseBuilding.cardDetailsIcon :
			return pd.cardDetailsIcon;
		case Fields.ProtoFranchiseBuilding.tags :
			currentField = SplitField(nextField, out nextField);
			return pd.tags[currentField];
		case Fields.ProtoFranchiseBuilding.helpDialog :
			return pd.helpDialog;
		case Fields.ProtoFranchiseBuilding.useBuildingLevelForLocId :
			return pd.useBuildingLevelForLocId;
		case Fields.ProtoFranchiseBuilding.usesBuilder :
			return pd.usesBuilder;
		default:
			return null;
		}
    }
    /// <summary>
    /// Sets one ProtoFranchiseEmptyLot member. It covers exactly the shared twelve members and,
    /// unlike ProtoFranchiseBuilding, has no usesBuilder case.
    /// </summary>
    public static void OverrideValue(this ProtoFranchiseEmptyLot pd, string field, object val)
    {
        string nextField;
        int currentField = SplitField(field, out nextField);
		switch (currentField)
		{
		case Fields.ProtoFranchiseEmptyLot.prefab :
			pd.prefab = System.Convert.ToString(val);
			break;
		case Fields.ProtoFranchiseEmptyLot.investmentData :
			pd.investmentData.OverrideValue(nextField, val);
			break;
		case Fields.ProtoFranchiseEmptyLot.marketCategoryId :
			pd.marketCategoryId = System.Convert.ToString(val);
			break;
		case Fields.ProtoFranchiseEmptyLot.marketPriority :
			pd.marketPriority = System.Convert.ToInt32(val);
			break;
		case Fields.ProtoFranchiseEmptyLot.capPreReqs :
			currentField = SplitField(nextField, out nextField);
			pd.capPreReqs[currentField].OverrideValue(nextField, val);
			break;
		case Fields.ProtoFranchiseEmptyLot.peepSpawnCount :
			pd.peepSpawnCount = System.Convert.ToInt32(val);
			break;
		case Fields.ProtoFranchiseEmptyLot.storable :
			pd.storable = System.Convert.ToBoolean(val);
			break;
		case Fields.ProtoFranchiseEmptyLot.marketBuildingIconYOffset :
			pd.marketBuildingIconYOffset = System.Convert.ToSingle(val);
			break;
		case Fields.ProtoFranchiseEmptyLot.cardDetailsIcon :
			pd.cardDetailsIcon = System.Convert.ToString(val);
			break;
		case Fields.ProtoFranchiseEmptyLot.tags :
			currentField = SplitField(nextField, out nextField);
			// Each tags write replaces a single string element in place. There is no case here
			// that adds or removes elements.
			pd.tags[currentField] = System.Convert.ToString(val);
			break;
		case Fields.ProtoFranchiseEmptyLot.helpDialog :
			pd.helpDialog = System.Convert.ToString(val);
			break;
		case Fields.ProtoFranchiseEmptyLot.useBuildingLevelForLocId :
			pd.useBuildingLevelForLocId = System.Convert.ToBoolean(val);
			break;
		}
    }
    /// <summary>
    /// Reads a ProtoFranchiseEmptyLot member by path. Any id outside the shared twelve falls to the
    /// default and yields null.
    /// </summary>
    public static object GetValue(this ProtoFranchiseEmptyLot pd, string field)
    {
        string nextField;
        int currentField = SplitField(field, out nextField);
		switch (currentField)
		{
		case Fields.ProtoFranchiseEmptyLot.prefab :
			return pd.prefab;
		case Fields.ProtoFranchiseEmptyLot.investmentData :
			return pd.investmentData.GetValue(nextField);
		case Fields.ProtoFranchiseEmptyLot.marketCategoryId :
			return pd.marketCategoryId;
		case Fields.ProtoFranchiseEmptyLot.marketPriority :
			return pd.marketPriority;
		case Fields.ProtoFranchiseEmptyLot.capPreReqs :
			currentField = SplitField(nextField, out nextField);
			return pd.capPreReqs[currentField].GetValue(nextField);
		case Fields.ProtoFranchiseEmptyLot.peepSpawnCount :
			return pd.peepSpawnCount;
		case Fields.ProtoFranchiseEmptyLot.storable :
			return pd.storable;
		case Fields.ProtoFranchiseEmptyLot.marketBuildingIconYOffset :
			return pd.marketBuildingIconYOffset;
		case Fields.ProtoFranchiseEmptyLot.cardDetailsIcon :
			return pd.cardDetailsIcon;
		case Fields.ProtoFranchiseEmptyLot.tags :
			currentField = SplitField(nextField, out nextField);
			return pd.tags[currentField];
		case Fields.ProtoFranchiseEmptyLot.helpDialog :
			return pd.helpDialog;
		case Fields.ProtoFranchiseEmptyLot.useBuildingLevelForLocId :
			return pd.useBuildingLevelForLocId;
		default:
			return null;
		}
    }
    /// <summary>
    /// Sets one of five string members of a ProtoGameCharacter. None of them is nested or indexed,
    /// so nextField is computed but never read. Any tail after the member id is ignored.
    /// </summary>
    public static void OverrideValue(this ProtoGameCharacter pd, string field, object val)
    {
        string nextField;
        int currentField = SplitField(field, out nextField);
		switch (currentField)
		{
		case Fields.ProtoGameCharacter.name :
			// Convert.ToString applies here too: a null val leaves name as an empty string, not
			// null.
			pd.name = System.Convert.ToString(val);
			break;
		case Fields.ProtoGameCharacter.icon :
			pd.icon = System.Convert.ToString(val);
			break;
		case Fields.ProtoGameCharacter.defaultQuestIntroAnimation :
			pd.defaultQuestIntroAnimation = System.Convert.ToString(val);
			break;
		case Fields.ProtoGameCharacter.defaultQuestProgressAnimation :
			pd.defaultQuestProgressAnimation = System.Convert.ToString(val);
			break;
		case Fields.ProtoGameCharacter.defaultQuestCompletionAnimation :
			pd.defaultQuestCompletionAnimation = System.Convert.ToString(val);
			break;
		}
    }
    /// <summary>
    /// Reads one of the five string members by id. An unmatched id and a member holding null both
    /// come back as null.
    /// </summary>
    public static object GetValue(this ProtoGameCharacter pd, string field)
    {
        string nextField;
        int currentField = SplitField(field, out nextField);
		switch (currentField)
		{
		case Fields.ProtoGameCharacter.name :
			return pd.name;
		case Fields.ProtoGameCharacter.icon :
			return pd.icon;
		case Fields.ProtoGameCharacter.defaultQuestIntroAnimation :
			return pd.defaultQuestIntroAnimation;
		case Fields.ProtoGameCharacter.defaultQuestProgressAnimation :
			return pd.defaultQuestProgressAnimation;
		case Fields.ProtoGameCharacter.defaultQuestCompletionAnimation :
			return pd.defaultQuestCompletionAnimation;
		default:
			return null;
		}
    }
    /// <summary>
    /// Sets one element of the xcoords or ycoords int collection of a ProtoMapDebris. The two are
    /// written independently, so a path that changes one coordinate leaves the matching element of
    /// the other unchanged.
    /// </summary>
    public static void OverrideValue(this ProtoMapDebris pd, string field, object val)
    {
        string nextField;
        int currentField = SplitField(field, out nextField);
		switch (currentField)
		{
		case Fields.ProtoMapDebris.xcoords :
			currentField = SplitField(nextField, out nextField);
			// Worked example: a path with the xcoords id and index 2, with val "7", parses "7"
			// through ToInt32 and stores 7 in the third element. A val of 7.5 would store 8, since
			// ties round to the even neighbour.
			pd.xcoords[currentField] = System.Convert.ToInt32(val);
			break;
		case Fields.ProtoMapDebris.ycoords :
			currentField = SplitField(nextField, out nextField);
			pd.ycoords[currentField] = System.Convert.ToInt32(val);
			break;
		}
    }
    /// <summary>
    /// Reads one coordinate element as a boxed int. A path that names only xcoords or ycoords,
    /// without an index, still goes through the second split before indexing.
    /// </summary>
    public static object GetValue(this ProtoMapDebris pd, string field)
    {
        string nextField;
        int currentField = SplitField(field, out nextField);
		switch (currentField)
		{
		case Fields.ProtoMapDebris.xcoords :
			currentField = SplitField(nextField, out nextField);
			return pd.xcoords[currentField];
		case Fields.ProtoMapDebris.ycoords :
			currentField = SplitField(nextField, out nextField);
			return pd.ycoords[currentField];
		default:
			return null;
		}
    }
    /// <summary>
    /// Sets level, xpRequirement, or a member of one rewardLoot element of a GameProtoLevel.
    /// rewardLoot is the only case that takes an index and then forwards a further path.
    /// </summary>
    public static void OverrideValue(this GameProtoLevel pd, string field, object val)
    {
        string nextField;
        int currentField = SplitField(field, out nextField);
		switch (currentField)
		{
		case Fields.GameProtoLevel.level :
			// Both scalar members here are ints and follow the ToInt32 rounding and parsing rules.
			// Nothing relates level to xpRequirement, so each can be set to any int.
			pd.level = System.Convert.ToInt32(val);
			break;
		case Fields.GameProtoLevel.xpRequirement :
			pd.xpRequirement = System.Convert.ToInt32(val);
			break;
		case Fields.GameProtoLevel.rewardLoot :
			currentField = SplitField(nextField, out nextField);
			pd.rewardLoot[currentField].OverrideValue(nextField, val);
			break;
		}
    }
    /// <summary>
    /// Reads a GameProtoLevel member by path. A rewardLoot read returns one leaf of one element,
    /// reached through that element's GetValue.
    /// </summary>
    public static object GetValue(this GameProtoLevel pd, string field)
    {
        string nextField;
        int currentField = SplitField(field, out nextField);
		switch (currentField)
		{
		case Fields.GameProtoLevel.level :
			return pd.level;
		case Fields.GameProtoLevel.xpRequirement :
			return pd.xpRequirement;
		case Fields.GameProtoLevel.rewardLoot :
			currentField = SplitField(nextField, out nextField);
			return pd.rewardLoot[currentField].GetValue(nextField);
		default:
			return null;
		}
    }
    /// <summary>
    /// Sets one ProtoCraft member. It covers the shared twelve, the level and upgrade members also
    /// found on ProtoBusiness, and the craft-side costIncrease, productionOrderOptionIds,
    /// grantedResources, grantedResourcesMax, AdditionalSlots and InitialSlots. String and int
    /// collections store val directly at an index. Object collections pass the rest of the path to
    /// the element.
    /// </summary>
    public static void OverrideValue(this ProtoCraft pd, string field, object val)
    {
        string nextField;
        int currentField = SplitField(field, out nextField);
		switch (currentField)
		{
		case Fields.ProtoCraft.prefab :
			pd.prefab = System.Convert.ToString(val);
			break;
		case Fields.ProtoCraft.investmentData :
			pd.investmentData.OverrideValue(nextField, val);
			break;
		case Fields.ProtoCraft.marketCategoryId :
			pd.marketCategoryId = System.Convert.ToString(val);
			break;
		case Fields.ProtoCraft.marketPriority :
			pd.marketPriority = System.Convert.ToInt32(val);
			break;
		case Fields.ProtoCraft.capPreReqs :
			currentField = SplitField(nextField, out nextField);
			pd.capPreReqs[currentField].OverrideValue(nextField, val);
			break;
		case Fields.ProtoCraft.peepSpawnCount :
			pd.peepSpawnCount = System.Convert.ToInt32(val);
			break;
		case Fields.ProtoCraft.storable :
			pd.storable = System.Convert.ToBoolean(val);
			break;
		case Fields.ProtoCraft.marketBuildingIconYOffset :
			pd.marketBuildingIconYOffset = System.Convert.ToSingle(val);
			break;
		case Fields.ProtoCraft.cardDetailsIcon :
			pd.cardDetailsIcon = System.Convert.ToString(val);
			break;
		case Fields.ProtoCraft.tags :
			currentField = SplitField(nextField, out nextField);
			pd.tags[currentField] = System.Convert.ToString(val);
			break;
		case Fields.ProtoCraft.helpDialog :
			pd.helpDialog = System.Convert.ToString(val);
			break;
		case Fields.ProtoCraft.useBuildingLevelForLocId :
			pd.useBuildingLevelForLocId = System.Convert.ToBoolean(val);
			break;
		case Fields.ProtoCraft.level :
			pd.level = System.Convert.ToInt32(val);
			break;
		case Fields.ProtoCraft.nextLevelId :
			pd.nextLevelId = System.Convert.ToString(val);
			break;
		case Fields.ProtoCraft.upgradeSound :
			pd.upgradeSound = System.Convert.ToString(val);
			break;
		case Fields.ProtoCraft.costIncrease :
			currentField = SplitField(nextField, out nextField);
			pd.costIncrease[currentField].OverrideValue(nextField, val);
			break;
		case Fields.ProtoCraft.uiOpenSound :
			pd.uiOpenSound = System.Convert.ToString(val);
			break;
		case Fields.ProtoCraft.productionOrderOptionIds :
			currentField = SplitField(nextField, out nextField);
			// productionOrderOptionIds holds strings, so only the index is taken from the path. A
			// tail after it has no effect.
			pd.productionOrderOptionIds[currentField] = System.Convert.ToString(val);
			break;
		case Fields.ProtoCraft.grantedResources :
			currentField = SplitField(nextField, out nextField);
			pd.grantedResources[currentField].OverrideValue(nextField, val);
			break;
		case Fields.ProtoCraft.grantedResourcesMax :
			currentField = SplitField(nextField, out nextField);
			pd.grantedResourcesMax[currentField].OverrideValue(nextField, val);
			break;
		case Fields.ProtoCraft.AdditionalSlots :
			// AdditionalSlots is a single int. InitialSlots, below it, is an int collection that
			// needs an index in the path. The two are not kept in step with each other here.
			pd.AdditionalSlots = System.Convert.ToInt32(val);
			break;
		case Fields.ProtoCraft.InitialSlots :
			currentField = SplitField(nextField, out nextField);
			pd.InitialSlots[currentField] = System.Convert.ToInt32(val);
			break;
		}
    }
    /// <summary>
    /// Reads a ProtoCraft member by path, with the same cases as the ProtoCraft OverrideValue
    /// above. Ints, floats and bools come back boxed, and collection reads return one element or
    /// one element's leaf.
    /// </summary>
    public static object GetValue(this ProtoCraft pd, string field)
    {
        string nextField;
        int currentField = SplitField(field, out nextField);
		switch (currentField)
		{
		case Fields.ProtoCraft.prefab :
			return pd.prefab;
		case Fields.ProtoCraft.investmentData :
			return pd.investmentData.GetValue(nextField);
		case Fields.ProtoCraft.marketCategoryId :
			return pd.marketCategoryId;
		case Fields.ProtoCraft.marketPriority :
			return pd.marketPriority;
		case Fields.ProtoCraft.capPreReqs :
			currentField = SplitField(nextField, out nextField);
			return pd.capPreReqs[currentField].GetValue(nextField);
		case Fields.ProtoCraft.peepSpawnCount :
			return pd.peepSpawnCount;
		case Fields.ProtoCraft.storable :
			return pd.storable;
		case Fields.ProtoCraft.marketBuildingIconYOffset :
			return pd.marketBuildingIconYOffset;
		case Fields.ProtoCraft.cardDetailsIcon :
			return pd.cardDetailsIcon;
		case Fields.ProtoCraft.tags :
			currentField = SplitField(nextField, out nextField);
			return pd.tags[currentField];
		case Fields.ProtoCraft.helpDialog :
			return pd.helpDialog;
		case Fields.ProtoCraft.useBuildingLevelForLocId :
			return pd.useBuildingLevelForLocId;
		case Fields.ProtoCraft.level :
			return pd.level;
		case Fields.ProtoCraft.nextLevelId :
			return pd.nextLevelId;
		case Fields.ProtoCraft.upgradeSound :
			return pd.upgradeSound;
		case Fields.ProtoCraft.costIncrease :
			currentField = SplitField(nextField, out nextField);
			return pd.costIncrease[currentField].GetValue(nextField);
		case Fields.ProtoCraft.uiOpenSound :
			return pd.uiOpenSound;
		case Fields.ProtoCraft.productionOrderOptionIds :
			currentField = SplitField(nextField, out nextField);
			return pd.productionOrderOptionIds[currentField];
		case Fields.ProtoCraft.grantedResources :
			currentField = SplitField(nextField, out nextField);
			return pd.grantedResources[currentField].GetValue(nextField);
		case Fields.ProtoCraft.grantedResourcesMax :
			currentField = SplitField(nextField, out nextField);
			return pd.grantedResourcesMax[currentField].GetValue(nextField);
		case Fields.ProtoCraft.AdditionalSlots :
			return pd.AdditionalSlots;
		case Fields.ProtoCraft.InitialSlots :
			currentField = SplitField(nextField, out nextField);
			// An InitialSlots read returns the element at the parsed index as a boxed int.
			return pd.InitialSlots[currentField];
		default:
			return null;
		}
    }
    /// <summary>
    /// Sets one ProtoFestivalState member. These are four string members and three parallel
    /// animation collections, with no nested objects, so no case forwards a path. The collections
    /// hold strings, floats and ints respectively, and each is written at its own index.
    /// </summary>
    public static void OverrideValue(this ProtoFestivalState pd, string field, object val)
    {
        string nextField;
        int currentField = SplitField(field, out nextField);
		switch (currentField)
		{
		case Fields.ProtoFestivalState.prefabName :
			pd.prefabName = System.Convert.ToString(val);
			break;
		case Fields.ProtoFestivalState.actorPrefabName :
			pd.actorPrefabName = System.Convert.ToString(val);
			break;
		case Fields.ProtoFestivalState.ambientAnimationChances :
			currentField = SplitField(nextField, out nextField);
			// A float val such as 0.25 is stored as 0.25f. A string such as "0.25" is parsed
			// according to the current culture's number format by Convert.ToSingle.
			pd.ambientAnimationChances[currentField] = System.Convert.ToSingle(val);
			break;
		case Fields.ProtoFestivalState.ambientAnimationDurations :
			currentField = SplitField(nextField, out nextField);
			pd.ambientAnimationDurations[currentField] = System.Convert.ToInt32(val);
			break;
		case Fields.ProtoFestivalState.ambientAnimationInterval :
			pd.ambientAnimationInterval = System.Convert.ToInt32(val);
			break;
		case Fields.ProtoFestivalState.ambientAnimations :
			currentField = SplitField(nextField, out nextField);
			pd.ambientAnimations[currentField] = System.Convert.ToString(val);
			break;
		case Fields.ProtoFestivalState.setpieceAnimation :
			pd.setpieceAnimation = System.Convert.ToString(val);
			break;
		case Fields.ProtoFestivalState.actorAnimation :
			pd.actorAnimation = System.Convert.ToString(val);
			break;
		}
    }
    /// <summary>
    /// Reads one ProtoFestivalState member by path. Collection reads return a single boxed element,
    /// and unknown ids return null.
    /// </summary>
    public static object GetValue(this ProtoFestivalState pd, string field)
    {
        string nextField;
        int currentField = SplitField(field, out nextField);
		switch (currentField)
		{
		case Fields.ProtoFestivalState.prefabName :
			return pd.prefabName;
		case Fields.ProtoFestivalState.actorPrefabName :
			return pd.actorPrefabName;
		case Fields.ProtoFestivalState.ambientAnimationChances :
			currentField = SplitField(nextField, out nextField);
			return pd.ambientAnimationChances[currentField];
		case Fields.ProtoFestivalState.ambientAnimationDurations :
			currentField = SplitField(nextField, out nextField);
			return pd.ambientAnimationDurations[currentField];
		case Fields.ProtoFestivalState.ambientAnimationInterval :
			return pd.ambientAnimationInterval;
		case Fields.ProtoFestivalState.ambientAnimations :
			currentField = SplitField(nextField, out nextField);
			return pd.ambientAnimations[currentField];
		case Fields.ProtoFestivalState.setpieceAnimation :
			return pd.setpieceAnimation;
		case Fields.ProtoFestivalState.actorAnimation :
			return pd.actorAnimation;
		default:
			return null;
		}
    }
    /// <summary>
    /// Sets one ProtoFestival member. It covers the shared twelve, three int timing and pricing
    /// members, uiOpenSound, and five state members that each take the rest of the path.
    /// </summary>
    public static void OverrideValue(this ProtoFestival pd, string field, object val)
    {
        string nextField;
        int currentField = SplitField(field, out nextField);
		switch (currentField)
		{
		case Fields.ProtoFestival.prefab :
			pd.prefab = System.Convert.ToString(val);
			break;
		case Fields.ProtoFestival.investmentData :
			pd.investmentData.OverrideValue(nextField, val);
			break;
		case Fields.ProtoFestival.marketCategoryId :
			pd.marketCategoryId = System.Convert.ToString(val);
			break;
		case Fields.ProtoFestival.marketPriority :
			pd.marketPriority = System.Convert.ToInt32(val);
			break;
		case Fields.ProtoFestival.capPreReqs :
			currentField = SplitField(nextField, out nextField);
			pd.capPreReqs[currentField].OverrideValue(nextField, val);
			break;
		case Fields.ProtoFestival.peepSpawnCount :
			pd.peepSpawnCount = System.Convert.ToInt32(val);
			break;
		case Fields.ProtoFestival.storable :
			pd.storable = System.Convert.ToBoolean(val);
			break;
		case Fields.ProtoFestival.marketBuildingIconYOffset :
			pd.marketBuildingIconYOffset = System.Convert.ToSingle(val);
			break;
		case Fields.ProtoFestival.cardDetailsIcon :
			pd.cardDetailsIcon = System.Convert.ToString(val);
			break;
		case Fields.ProtoFestival.tags :
			currentField = SplitField(nextField, out nextField);
			pd.tags[currentField] = System.Convert.ToString(val);
			break;
		case Fields.ProtoFestival.helpDialog :
			pd.helpDialog = System.Convert.ToString(val);
			break;
		case Fields.ProtoFestival.useBuildingLevelForLocId :
			pd.useBuildingLevelForLocId = System.Convert.ToBoolean(val);
			break;
		case Fields.ProtoFestival.festivalDurationInSeconds :
			// festivalDurationInSeconds, festivalCooldownInSeconds and festivalCooldownPricing are
			// all ints. A fractional val such as 90.5 is rounded to 90, because the tie goes to
			// the even neighbour.
			pd.festivalDurationInSeconds = System.Convert.ToInt32(val);
			break;
		case Fields.ProtoFestival.festivalCooldownInSeconds :
			pd.festivalCooldownInSeconds = System.Convert.ToInt32(val);
			break;
		case Fields.ProtoFestival.festivalCooldownPricing :
			pd.festivalCooldownPricing = System.Convert.ToInt32(val);
			break;
		case Fields.ProtoFestival.ruinedState :
			// Each of the five state members receives the remaining path without an index split.
			// So a path begins with the state id, followed directly by the state's own member
			// path.
			pd.ruinedState.OverrideValue(nextField, val);
			break;
		case Fields.ProtoFestival.rebuildingState :
			pd.rebuildingState.OverrideValue(nextField, val);
			break;
		case Fields.ProtoFestival.activeState :
			pd.activeState.OverrideValue(nextField, val);
			break;
		case Fields.ProtoFestival.cooldownState :
			pd.cooldownState.OverrideValue(nextField, val);
			break;
		case Fields.ProtoFestival.waitingState :
			pd.waitingState.OverrideValue(nextField, val);
			break;
		case Fields.ProtoFestival.uiOpenSound :
			pd.uiOpenSound = System.Convert.ToString(val);
			break;
		}
    }
    /// <summary>
    /// Reads a ProtoFestival member by path. State paths are forwarded to the matching state's
    /// GetValue, so the result comes from that object's switch.
    /// </summary>
    public static object GetValue(this ProtoFestival pd, string field)
    {
        string nextField;
        int currentField = SplitField(field, out nextField);
		switch (currentField)
		{
		case Fields.ProtoFestival.prefab :
			return pd.prefab;
		case Fields.ProtoFestival.investmentData :
			return pd.investmentData.GetValue(nextField);
		case Fields.ProtoFestival.marketCategoryId :
			return pd.marketCategoryId;
		case Fields.ProtoFestival.marketPriority :
			return pd.marketPriority;
		case Fields.ProtoFestival.capPreReqs :
			currentField = SplitField(nextField, out nextField);
			return pd.capPreReqs[currentField].GetValue(nextField);
		case Fields.ProtoFestival.peepSpawnCount :
			return pd.peepSpawnCount;
		case Fields.ProtoFestival.storable :
			return pd.storable;
		case Fields.ProtoFestival.marketBuildingIconYOffset :
			return pd.marketBuildingIconYOffset;
		case Fields.ProtoFestival.cardDetailsIcon :
			return pd.cardDetailsIcon;
		case Fields.ProtoFestival.tags :
			currentField = SplitField(nextField, out nextField);
			return pd.tags[currentField];
		case Fields.ProtoFestival.helpDialog :
			return pd.helpDialog;
		case Fields.ProtoFestival.useBuildingLevelForLocId :
			return pd.useBuildingLevelForLocId;
		case Fields.ProtoFestival.festivalDurationInSeconds :
			return pd.festivalDurationInSeconds;
		case Fields.ProtoFestival.festivalCooldownInSeconds :
			return pd.festivalCooldownInSeconds;
		case Fields.ProtoFestival.festivalCooldownPricing :
			return pd.festivalCooldownPricing;
		case Fields.ProtoFestival.ruinedState :
			// As with writes, the state id consumes only one step of the path here; the state
			// object resolves the rest.
			return pd.ruinedState.GetValue(nextField);
		case Fields.ProtoFestival.rebuildingState :
			return pd.rebuildingState.GetValue(nextField);
		case Fields.ProtoFestival.activeState :
			return pd.activeState.GetValue(nextField);
		case Fields.ProtoFestival.cooldownState :
			return pd.cooldownState.GetValue(nextField);
		case Fields.ProtoFestival.waitingState :
			return pd.waitingState.GetValue(nextField);
		case Fields.ProtoFestival.uiOpenSound :
			return pd.uiOpenSound;
		default:
			return null;
		}
    }
    /// <summary>
    /// Sets a member of one element of levels on a ProtoBuffBonusManager. That is the only case, so
    /// every other leading id is ignored.
    /// </summary>
    public static void OverrideValue(this ProtoBuffBonusManager pd, string field, object val)
    {
        string nextField;
        int currentField = SplitField(field, out nextField);
		switch (currentField)
		{
		case Fields.ProtoBuffBonusManager.levels :
			currentField = SplitField(nextField, out nextField);
			// The element is chosen by the index split, and the rest of the path is resolved by
			// that element's OverrideValue.
			pd.levels[currentField].OverrideValue(nextField, val);
			break;
		}
    }
    /// <summary>
    /// Reads a leaf of one levels element. Any id other than levels returns null.
    /// </summary>
    public static object GetValue(this ProtoBuffBonusManager pd, string field)
    {
        string nextField;
        int currentField = SplitField(field, out nextField);
		switch (currentField)
		{
		case Fields.ProtoBuffBonusManager.levels :
			currentField = SplitField(nextField, out nextField);
			return pd.levels[currentField].GetValue(nextField);
		default:
			return null;
		}
    }
    /// <summary>
    /// Sets one of two ProtoBuffBonusLevel scalars: a float modifier or an int points threshold.
    /// Nothing here orders levels by requiredBuffBonusPoints or checks it for a negative value.
    /// </summary>
    public static void OverrideValue(this ProtoBuffBonusLevel pd, string field, object val)
    {
        string nextField;
        int currentField = SplitField(field, out nextField);
		switch (currentField)
		{
		case Fields.ProtoBuffBonusLevel.businessBonusModifier :
			// businessBonusModifier is a float, so a val of 1.1 is stored with float precision as
			// about 1.1f.
			pd.businessBonusModifier = System.Convert.ToSingle(val);
			break;
		case Fields.ProtoBuffBonusLevel.requiredBuffBonusPoints :
			pd.requiredBuffBonusPoints = System.Convert.ToInt32(val);
			break;
		}
    }
    /// <summary>
    /// Reads the modifier as a boxed float or the points as a boxed int. Callers have to unbox each
    /// to its own type.
    /// </summary>
    public static object GetValue(this ProtoBuffBonusLevel pd, string field)
    {
        string nextField;
        int currentField = SplitField(field, out nextField);
		switch (currentField)
		{
		case Fields.ProtoBuffBonusLevel.businessBonusModifier :
			return pd.businessBonusModifier;
		case Fields.ProtoBuffBonusLevel.requiredBuffBonusPoints :
			return pd.requiredBuffBonusPoints;
		default:
			return null;
		}
    }
    /// <summary>
    /// Sets the type string, maxCap, or one element of capArray on a ProtoMarketCap.
    /// </summary>
    public static void OverrideValue(this ProtoMarketCap pd, string field, object val)
    {
        string nextField;
        int currentField = SplitField(field, out nextField);
		switch (currentField)
		{
		case Fields.ProtoMarketCap.type :
			pd.type = System.Convert.ToString(val);
			break;
		case Fields.ProtoMarketCap.capArray :
			currentField = SplitField(nextField, out nextField);
			// capArray elements are written at the given index with no comparison against maxCap.
			// A value above maxCap is stored as given.
			pd.capArray[currentField] = System.Convert.ToInt32(val);
			break;
		case Fields.ProtoMarketCap.maxCap :
			pd.maxCap = System.Convert.ToInt32(val);
			break;
		}
    }
    /// <summary>
    /// Reads type, maxCap, or one capArray element. Numeric results are boxed ints.
    /// </summary>
    public static object GetValue(this ProtoMarketCap pd, string field)
    {
        string nextField;
        int currentField = SplitField(field, out nextField);
		switch (currentField)
		{
		case Fields.ProtoMarketCap.type :
			return pd.type;
		case Fields.ProtoMarketCap.capArray :
			currentField = SplitField(nextField, out nextField);
			return pd.capArray[currentField];
		case Fields.ProtoMarketCap.maxCap :
			return pd.maxCap;
		default:
			return null;
		}
    }
    /// <summary>
    /// Sets one ProtoObstacles member. costAmount is an int, removeDurationSeconds is a float, and
    /// name and costType are strings. A val of 2.5 therefore becomes 2 in costAmount, but stays 2.5
    /// in removeDurationSeconds.
    /// </summary>
    public static void OverrideValue(this ProtoObstacles pd, string field, object val)
    {
        string nextField;
        int currentField = SplitField(field, out nextField);
		switch (currentField)
		{
		case Fields.ProtoObstacles.name :
			pd.name = System.Convert.ToString(val);
			break;
		case Fields.ProtoObstacles.costAmount :
			pd.costAmount = System.Convert.ToInt32(val);
			break;
		case Fields.ProtoObstacles.costType :
			pd.costType = System.Convert.ToString(val);
			break;
		case Fields.ProtoObstacles.removeDurationSeconds :
			pd.removeDurationSeconds = System.Convert.ToSingle(val);
			break;
		}
    }
    /// <summary>
    /// Reads one ProtoObstacles member. removeDurationSeconds comes back as a boxed float, and
    /// costAmount as a boxed int.
    /// </summary>
    public static object GetValue(this ProtoObstacles pd, string field)
    {
        string nextField;
        int currentField = SplitField(field, out nextField);
		switch (currentField)
		{
		case Fields.ProtoObstacles.name :
			return pd.name;
		case Fields.ProtoObstacles.costAmount :
			return pd.costAmount;
		case Fields.ProtoObstacles.costType :
			return pd.costType;
		case Fields.ProtoObstacles.removeDurationSeconds :
			return pd.removeDurationSeconds;
		default:
			return null;
		}
    }
    /// <summary>
    /// Sets one string element of recipes on a ProtoRecipeSet. The element is replaced at the index
    /// taken from the path.
    /// </summary>
    public static void OverrideValue(this ProtoRecipeSet pd, string field, object val)
    {
        string nextField;
        int currentField = SplitField(field, out nextField);
		switch (currentField)
		{
		case Fields.ProtoRecipeSet.recipes :
			currentField = SplitField(nextField, out nextField);
			pd.recipes[currentField] = System.Convert.ToString(val);
			break;
		}
    }
    /// <summary>
    /// Reads one recipes element by index. Paths with any other leading id return null.
    /// </summary>
    public static object GetValue(this ProtoRecipeSet pd, string field)
    {
        string nextField;
        int currentField = SplitField(field, out nextField);
		switch (currentField)
		{
		case Fields.ProtoRecipeSet.recipes :
			currentField = SplitField(nextField, out nextField);
			return pd.recipes[currentField];
		default:
			return null;
		}
    }
    /// <summary>
    /// Sets one ProtoRecipe member. Scalars are converted as elsewhere. ingredients and
    /// recipeWeights hold string-to-int KeyValuePairs, which are immutable, so a write builds a new
    /// pair that keeps one half and replaces the other. The path after the index chooses which
    /// half.
    /// </summary>
    public static void OverrideValue(this ProtoRecipe pd, string field, object val)
    {
        string nextField;
        int currentField = SplitField(field, out nextField);
		switch (currentField)
		{
		case Fields.ProtoRecipe.rewardItem :
			pd.rewardItem = System.Convert.ToString(val);
			break;
		case Fields.ProtoRecipe.craftTime :
			pd.craftTime = System.Convert.ToInt32(val);
			break;
		case Fields.ProtoRecipe.levelLock :
			pd.levelLock = System.Convert.ToInt32(val);
			break;
		case Fields.ProtoRecipe.ingredients :
			currentField = SplitField(nextField, out nextField);
			// A remainder of exactly "0" after the index selects the Key, and any other remainder
			// selects the Value. The Key is set by a direct (string) cast, not Convert, so a
			// non-string val throws InvalidCastException and null stores a null key. Example: the
			// pair ("a", 3) with a Value path and val "5" becomes ("a", 5) through ToInt32.
			if(nextField == "0")
			pd.ingredients[currentField] = new System.Collections.Generic.KeyValuePair<string, int>((string)val, pd.ingredients[currentField].Value);
			else
			pd.ingredients[currentField] = new System.Collections.Generic.KeyValuePair<string, int>(pd.ingredients[currentField].Key, System.Convert.ToInt32(val));
			break;
		case Fields.ProtoRecipe.recipeWeights :
			currentField = SplitField(nextField, out nextField);
			// recipeWeights follows the same key-or-value rule as ingredients. A remainder of "0"
			// replaces the string key, and anything else replaces the int weight, with the other
			// half carried over unchanged.
			if(nextField == "0")
			pd.recipeWeights[currentField] = new System.Collections.Generic.KeyValuePair<string, int>((string)val, pd.recipeWeights[currentField].Value);
			else
			pd.recipeWeights[currentField] = new System.Collections.Generic.KeyValuePair<string, int>(pd.recipeWeights[currentField].Key, System.Convert.ToInt32(val));
			break;
		case Fields.ProtoRecipe.costDifficulty :
			pd.costDifficulty = System.Convert.ToInt32(val);
			break;
		}
    }
    /// <summary>
    /// Reads one ProtoRecipe member by path. Pair collections return one half of the pair selected
    /// by the remainder, not the pair itself.
    /// </summary>
    public static object GetValue(this ProtoRecipe pd, string field)
    {
        string nextField;
        int currentField = SplitField(field, out nextField);
		switch (currentField)
		{
		case Fields.ProtoRecipe.rewardItem :
			return pd.rewardItem;
		case Fields.ProtoRecipe.craftTime :
			return pd.craftTime;
		case Fields.ProtoRecipe.levelLock :
			return pd.levelLock;
		case Fields.ProtoRecipe.ingredients :
			currentField = SplitField(nextField, out nextField);
			// A remainder of "0" returns the Key string, and any other remainder returns the Value
			// as a boxed int. This matches the rule used when writing ingredients.
			if(nextField == "0")
			return pd.ingredients[currentField].Key;
			else
			return pd.ingredients[currentField].Value;
		case Fields.ProtoRecipe.recipeWeights :
			currentField = SplitField(nextField, out nextField);
			// The same half-selection applies to recipeWeights: "0" returns the key, and anything
			// else returns the boxed int weight.
			if(nextField == "0")
			return pd.recipeWeights[currentField].Key;
			else
			return pd.recipeWeights[currentField].Value;
		case Fields.ProtoRecipe.costDifficulty :
			return pd.costDifficulty;
		default:
			// Unmatched ids return null here, as in every GetValue above.
			return null;
		}
    }

}
