public static partial class SVProtoSerializer2Overrides
{
  /// <summary>
  /// Writes val into the timed city project member that field addresses. The first number
  /// SplitField returns picks the member. For list members, a second SplitField call on the
  /// remainder picks the element index, and whatever path is left goes to the nested object's own
  /// OverrideValue, so one path can reach several levels down. A number with no case leaves the
  /// project unchanged.
  /// </summary>
  public static void OverrideValue(this ProtoTimedCityProject pd, string field, object val)
  {
    string newField;
    switch (SplitField(field, out newField))
    {
      case 2:
        // Convert.ToString turns a null val into an empty string rather than null, and turns
        // numbers into their text form.
        pd.iconName = System.Convert.ToString(val);
        break;
      case 4:
        pd.inProgressPrefab = System.Convert.ToString(val);
        break;
      case 5:
        int index5 = SplitField(newField, out newField);
        // This replaces an existing slot only; indexer assignment does not grow the collection, so
        // the index must already be inside it.
        pd.targetBuildingIds[index5] = System.Convert.ToString(val);
        break;
      case 6:
        int index6 = SplitField(newField, out newField);
        pd.targetBuildingGroups[index6] = System.Convert.ToString(val);
        break;
      case 7:
        int index7 = SplitField(newField, out newField);
        // The element itself is not replaced: the remaining path and val are passed to the
        // element's OverrideValue.
        pd.projectDefiniteCosts[index7].OverrideValue(newField, val);
        break;
      case 8:
        int index8 = SplitField(newField, out newField);
        // Variable costs take the same route as definite costs at number 7.
        pd.projectVariableCosts[index8].OverrideValue(newField, val);
        break;
      case 9:
        int index9 = SplitField(newField, out newField);
        pd.rewardItems[index9] = System.Convert.ToString(val);
        break;
      case 10:
        // Convert.ToInt32 parses strings and converts other numeric types. A double halfway
        // between two integers is rounded to the even one, so 2.5 stores 2 and 3.5 stores 4.
        pd.timeInSeconds = System.Convert.ToInt32(val);
        break;
      case 11:
        pd.numberOfStreetTilesNeeded = System.Convert.ToInt32(val);
        break;
      case 12:
        // This is a single nested object, so no index is read and the whole remainder goes
        // straight to its OverrideValue.
        pd.unlockPreReqs.OverrideValue(newField, val);
        break;
      case 13:
        int index13 = SplitField(newField, out newField);
        pd.exclusiveTags[index13] = System.Convert.ToString(val);
        break;
      case 14:
        int index14 = SplitField(newField, out newField);
        pd.cooldownTags[index14] = System.Convert.ToString(val);
        break;
      case 15:
        pd.cooldownTimeSeconds = System.Convert.ToInt32(val);
        break;
      case 16:
        pd.pickStyle = System.Convert.ToString(val);
        break;
      case 17:
        int index17 = SplitField(newField, out newField);
        // Setpiece animations are nested objects, so they take the index-then-forward route like
        // the cost lists.
        pd.setpieceAnimations[index17].OverrideValue(newField, val);
        break;
      case 18:
        int index18 = SplitField(newField, out newField);
        pd.targetBuildingTags[index18] = System.Convert.ToString(val);
        break;
      case 19:
        // Unlike the other cases this unboxes directly, so val must be a boxed int; a long, double
        // or string throws InvalidCastException instead of being converted.
        pd.category = (CityProjectCategory)(int)val;
        break;
    }
  }
  /// <summary>
  /// Reads the member that the same path addresses in OverrideValue, using the identical set of
  /// case numbers and index steps. Value members come back boxed. Any number without a case returns
  /// null, which a caller cannot tell apart from a null string member.
  /// </summary>
  public static object GetValue(this ProtoTimedCityProject pd, string field)
  {
    string newField;
    switch (SplitField(field, out newField))
    {
      case 2:
        return pd.iconName;
      case 4:
        return pd.inProgressPrefab;
      case 5:
        // For plain string lists the index is read and used in one expression, and any path left
        // after it is ignored.
        return pd.targetBuildingIds[SplitField(newField, out newField)];
      case 6:
        return pd.targetBuildingGroups[SplitField(newField, out newField)];
      case 7:
        // For lists of objects, the index is read first and the remaining path is passed to the
        // element's GetValue.
        return pd.projectDefiniteCosts[SplitField(newField, out newField)].GetValue(newField);
      case 8:
        return pd.projectVariableCosts[SplitField(newField, out newField)].GetValue(newField);
      case 9:
        return pd.rewardItems[SplitField(newField, out newField)];
      case 10:
        return pd.timeInSeconds;
      case 11:
        return pd.numberOfStreetTilesNeeded;
      case 12:
        return pd.unlockPreReqs.GetValue(newField);
      case 13:
        return pd.exclusiveTags[SplitField(newField, out newField)];
      case 14:
        return pd.cooldownTags[SplitField(newField, out newField)];
      case 15:
        return pd.cooldownTimeSeconds;
      case 16:
        return pd.pickStyle;
      case 17:
        return pd.setpieceAnimations[SplitField(newField, out newField)].GetValue(newField);
      case 18:
        return pd.targetBuildingTags[SplitField(newField, out newField)];
      case 19:
        // The enum comes back boxed as CityProjectCategory, not as the int that OverrideValue
        // expects.
        return pd.category;
    }
    return null;
  }
  /// <summary>
  /// Uses the same case numbers and conversions as the ProtoTimedCityProject overload, so one path
  /// string addresses the same member on either project type.
  /// </summary>
  public static void OverrideValue(this ProtoDrainerCityProject pd, string field, object val)
  {
    string newField;
    switch (SplitField(field, out newField))
    {
      case 2:
        pd.iconName = System.Convert.ToString(val);
        break;
      case 4:
        pd.inProgressPrefab = System.Convert.ToString(val);
        break;
      case 5:
        int index5 = SplitField(newField, out newField);
        pd.targetBuildingIds[index5] = System.Convert.ToString(val);
        break;
      case 6:
        int index6 = SplitField(newField, out newField);
        pd.targetBuildingGroups[index6] = System.Convert.ToString(val);
        break;
      case 7:
        int index7 = SplitField(newField, out newField);
        pd.projectDefiniteCosts[index7].OverrideValue(newField, val);
        break;
      case 8:
        int index8 = SplitField(newField, out newField);
        pd.projectVariableCosts[index8].OverrideValue(newField, val);
        break;
      case 9:
        int index9 = SplitField(newField, out newField);
        pd.rewardItems[index9] = System.Convert.ToString(val);
        break;
      case 10:
        pd.timeInSeconds = System.Convert.ToInt32(val);
        break;
      case 11:
        pd.numberOfStreetTilesNeeded = System.Convert.ToInt32(val);
        break;
      case 12:
        pd.unlockPreReqs.OverrideValue(newField, val);
        break;
      case 13:
        int index13 = SplitField(newField, out newField);
        pd.exclusiveTags[index13] = System.Convert.ToString(val);
        break;
      case 14:
        int index14 = SplitField(newField, out newField);
        pd.cooldownTags[index14] = System.Convert.ToString(val);
        break;
      case 15:
        pd.cooldownTimeSeconds = System.Convert.ToInt32(val);
        break;
      case 16:
        pd.pickStyle = System.Convert.ToString(val);
        break;
      case 17:
        int index17 = SplitField(newField, out newField);
        pd.setpieceAnimations[index17].OverrideValue(newField, val);
        break;
      case 18:
        int index18 = SplitField(newField, out newField);
        pd.targetBuildingTags[index18] = System.Convert.ToString(val);
        break;
      case 19:
        // As in the timed version, val must already be a boxed int here.
        pd.category = (CityProjectCategory)(int)val;
        break;
    }
  }
  /// <summary>
  /// Mirrors the timed project GetValue case for case; unmatched numbers return null.
  /// </summary>
  public static object GetValue(this ProtoDrainerCityProject pd, string field)
  {
    string newField;
    switch (SplitField(field, out newField))
    {
      case 2:
        return pd.iconName;
      case 4:
        return pd.inProgressPrefab;
      case 5:
        return pd.targetBuildingIds[SplitField(newField, out newField)];
      case 6:
        return pd.targetBuildingGroups[SplitField(newField, out newField)];
      case 7:
        return pd.projectDefiniteCosts[SplitField(newField, out newField)].GetValue(newField);
      case 8:
        return pd.projectVariableCosts[SplitField(newField, out newField)].GetValue(newField);
      case 9:
        return pd.rewardItems[SplitField(newField, out newField)];
      case 10:
        return pd.timeInSeconds;
      case 11:
        return pd.numberOfStreetTilesNeeded;
      case 12:
        return pd.unlockPreReqs.GetValue(newField);
      case 13:
        return pd.exclusiveTags[SplitField(newField, out newField)];
      case 14:
        return pd.cooldownTags[SplitField(newField, out newField)];
      case 15:
        return pd.cooldownTimeSeconds;
      case 16:
        return pd.pickStyle;
      case 17:
        return pd.setpieceAnimations[SplitField(newField, out newField)].GetValue(newField);
      case 18:
        return pd.targetBuildingTags[SplitField(newField, out newField)];
      case 19:
        return pd.category;
    }
    return null;
  }
  /// <summary>
  /// Every table row member is a plain int, so newField is never used. Any val that Convert.ToInt32
  /// can handle is accepted, and a null val stores 0.
  /// </summary>
  public static void OverrideValue(this ProtoCityProjectDataTableRow pd, string field, object val)
  {
    string newField;
    switch (SplitField(field, out newField))
    {
      case 1:
        // A string val such as "12" is parsed to 12; a non-numeric string throws FormatException.
        pd.level = System.Convert.ToInt32(val);
        break;
      case 2:
        pd.allowedNormalEvents = System.Convert.ToInt32(val);
        break;
      case 3:
        pd.allowedPushbackEvents = System.Convert.ToInt32(val);
        break;
      case 4:
        pd.allowedDrainerEvents = System.Convert.ToInt32(val);
        break;
      case 5:
        pd.allowedTimedEvents = System.Convert.ToInt32(val);
        break;
      case 6:
        pd.proStackCap = System.Convert.ToInt32(val);
        break;
    }
  }
  /// <summary>
  /// Returns each row member boxed as int; only numbers 1 to 6 have a case.
  /// </summary>
  public static object GetValue(this ProtoCityProjectDataTableRow pd, string field)
  {
    string newField;
    switch (SplitField(field, out newField))
    {
      case 1:
        return pd.level;
      case 2:
        return pd.allowedNormalEvents;
      case 3:
        return pd.allowedPushbackEvents;
      case 4:
        return pd.allowedDrainerEvents;
      case 5:
        return pd.allowedTimedEvents;
      case 6:
        return pd.proStackCap;
    }
    return null;
  }
  /// <summary>
  /// The landmark case numbers skip several values (3 to 5, 9, 17 to 20 and 31 to 39). Any of
  /// those, like any other unmatched number, leaves the landmark unchanged.
  /// </summary>
  public static void OverrideValue(this ProtoLandmark pd, string field, object val)
  {
    string newField;
    switch (SplitField(field, out newField))
    {
      case 1:
        pd.prefab = System.Convert.ToString(val);
        break;
      case 2:
        // investmentData is a single nested object, so the remainder goes to it without an index
        // step.
        pd.investmentData.OverrideValue(newField, val);
        break;
      case 6:
        pd.marketCategoryId = System.Convert.ToString(val);
        break;
      case 7:
        pd.marketPriority = System.Convert.ToInt32(val);
        break;
      case 8:
        int index8 = SplitField(newField, out newField);
        pd.capPreReqs[index8].OverrideValue(newField, val);
        break;
      case 10:
        pd.peepSpawnCount = System.Convert.ToInt32(val);
        break;
      case 11:
        // Convert.ToBoolean parses the strings True and False without regard to case, and treats
        // any nonzero number as true.
        pd.storable = System.Convert.ToBoolean(val);
        break;
      case 12:
        // Convert.ToSingle narrows a double to float, so precision beyond float is lost.
        pd.marketBuildingIconYOffset = System.Convert.ToSingle(val);
        break;
      case 13:
        pd.cardDetailsIcon = System.Convert.ToString(val);
        break;
      case 14:
        int index14 = SplitField(newField, out newField);
        pd.tags[index14] = System.Convert.ToString(val);
        break;
      case 15:
        pd.helpDialog = System.Convert.ToString(val);
        break;
      case 16:
        pd.useBuildingLevelForLocId = System.Convert.ToBoolean(val);
        break;
      case 21:
        pd.usesBuilder = System.Convert.ToBoolean(val);
        break;
      case 22:
        pd.areaOfEffect.OverrideValue(newField, val);
        break;
      case 23:
        int index23 = SplitField(newField, out newField);
        pd.costIncrease[index23].OverrideValue(newField, val);
        break;
      case 24:
        int index24 = SplitField(newField, out newField);
        pd.grantedResources[index24].OverrideValue(newField, val);
        break;
      case 25:
        int index25 = SplitField(newField, out newField);
        pd.grantedResourcesMax[index25].OverrideValue(newField, val);
        break;
      case 26:
        pd.placementSound = System.Convert.ToString(val);
        break;
      case 27:
        int index27 = SplitField(newField, out newField);
        pd.ambientAnimations[index27] = System.Convert.ToString(val);
        break;
      case 28:
        int index28 = SplitField(newField, out newField);
        // The three ambient animation lists are written independently; overriding an entry in one
        // leaves the matching entries in the others as they were.
        pd.ambientAnimationChances[index28] = System.Convert.ToSingle(val);
        break;
      case 29:
        int index29 = SplitField(newField, out newField);
        // Durations are stored as ints, so a fractional value is rounded by Convert.ToInt32, while
        // chances keep their fraction as floats.
        pd.ambientAnimationDurations[index29] = System.Convert.ToInt32(val);
        break;
      case 30:
        pd.ambientAnimationInterval = System.Convert.ToInt32(val);
        break;
      case 40:
        // boostCost is a single nested object, so it is reached without an index step.
        pd.boostCost.OverrideValue(newField, val);
        break;
      case 41:
        pd.boostDuration = System.Convert.ToInt32(val);
        break;
      case 42:
        pd.boostEffectiveness = System.Convert.ToSingle(val);
        break;
    }
  }
  /// <summary>
  /// Reads the member addressed by the same numbers that OverrideValue handles. Nested objects and
  /// list elements pass the remainder to their own GetValue.
  /// </summary>
  public static object GetValue(this ProtoLandmark pd, string field)
  {
    string newField;
    switch (SplitField(field, out newField))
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
        return pd.capPreReqs[SplitField(newField, out newField)].GetValue(newField);
      case 10:
        return pd.peepSpawnCount;
      case 11:
        return pd.storable;
      case 12:
        return pd.marketBuildingIconYOffset;
      case 13:
        return pd.cardDetailsIcon;
      case 14:
        return pd.tags[SplitField(newField, out newField)];
      case 15:
        return pd.helpDialog;
      case 16:
        return pd.useBuildingLevelForLocId;
      case 21:
        return pd.usesBuilder;
      case 22:
        return pd.areaOfEffect.GetValue(newField);
      case 23:
        return pd.costIncrease[SplitField(newField, out newField)].GetValue(newField);
      case 24:
        return pd.grantedResources[SplitField(newField, out newField)].GetValue(newField);
      case 25:
        return pd.grantedResourcesMax[SplitField(newField, out newField)].GetValue(newField);
      case 26:
        return pd.placementSound;
      case 27:
        return pd.ambientAnimations[SplitField(newField, out newField)];
      case 28:
        return pd.ambientAnimationChances[SplitField(newField, out newField)];
      case 29:
        return pd.ambientAnimationDurations[SplitField(newField, out newField)];
      case 30:
        return pd.ambientAnimationInterval;
      case 40:
        return pd.boostCost.GetValue(newField);
      case 41:
        return pd.boostDuration;
      case 42:
        return pd.boostEffectiveness;
    }
    return null;
  }
  /// <summary>
  /// Shares the common building numbers up to 16, with the same conversions, with the landmark and
  /// bus stop overloads, so a path for one of those members means the same on a job board. Here
  /// number 40 sets boardPrefab, a different member from the landmark's number 40.
  /// </summary>
  public static void OverrideValue(this ProtoJobBoard pd, string field, object val)
  {
    string newField;
    switch (SplitField(field, out newField))
    {
      case 1:
        pd.prefab = System.Convert.ToString(val);
        break;
      case 2:
        pd.investmentData.OverrideValue(newField, val);
        break;
      case 6:
        pd.marketCategoryId = System.Convert.ToString(val);
        break;
      case 7:
        pd.marketPriority = System.Convert.ToInt32(val);
        break;
      case 8:
        int index8 = SplitField(newField, out newField);
        pd.capPreReqs[index8].OverrideValue(newField, val);
        break;
      case 10:
        pd.peepSpawnCount = System.Convert.ToInt32(val);
        break;
      case 11:
        pd.storable = System.Convert.ToBoolean(val);
        break;
      case 12:
        pd.marketBuildingIconYOffset = System.Convert.ToSingle(val);
        break;
      case 13:
        pd.cardDetailsIcon = System.Convert.ToString(val);
        break;
      case 14:
        int index14 = SplitField(newField, out newField);
        pd.tags[index14] = System.Convert.ToString(val);
        break;
      case 15:
        pd.helpDialog = System.Convert.ToString(val);
        break;
      case 16:
        pd.useBuildingLevelForLocId = System.Convert.ToBoolean(val);
        break;
      case 40:
        // This is the only job-board-specific member in the switch.
        pd.boardPrefab = System.Convert.ToString(val);
        break;
    }
  }
  /// <summary>
  /// Number 40 returns boardPrefab here, not a boost cost as it does on a landmark.
  /// </summary>
  public static object GetValue(this ProtoJobBoard pd, string field)
  {
    string newField;
    switch (SplitField(field, out newField))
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
        return pd.capPreReqs[SplitField(newField, out newField)].GetValue(newField);
      case 10:
        return pd.peepSpawnCount;
      case 11:
        return pd.storable;
      case 12:
        return pd.marketBuildingIconYOffset;
      case 13:
        return pd.cardDetailsIcon;
      case 14:
        return pd.tags[SplitField(newField, out newField)];
      case 15:
        return pd.helpDialog;
      case 16:
        return pd.useBuildingLevelForLocId;
      case 40:
        return pd.boardPrefab;
    }
    return null;
  }
  /// <summary>
  /// Handles only the common building numbers that landmarks and job boards also use. There is no
  /// case above 16, so such paths change nothing.
  /// </summary>
  public static void OverrideValue(this ProtoBusStop pd, string field, object val)
  {
    string newField;
    switch (SplitField(field, out newField))
    {
      case 1:
        pd.prefab = System.Convert.ToString(val);
        break;
      case 2:
        pd.investmentData.OverrideValue(newField, val);
        break;
      case 6:
        pd.marketCategoryId = System.Convert.ToString(val);
        break;
      case 7:
        pd.marketPriority = System.Convert.ToInt32(val);
        break;
      case 8:
        int index8 = SplitField(newField, out newField);
        pd.capPreReqs[index8].OverrideValue(newField, val);
        break;
      case 10:
        pd.peepSpawnCount = System.Convert.ToInt32(val);
        break;
      case 11:
        pd.storable = System.Convert.ToBoolean(val);
        break;
      case 12:
        pd.marketBuildingIconYOffset = System.Convert.ToSingle(val);
        break;
      case 13:
        pd.cardDetailsIcon = System.Convert.ToString(val);
        break;
      case 14:
        int index14 = SplitField(newField, out newField);
        pd.tags[index14] = System.Convert.ToString(val);
        break;
      case 15:
        pd.helpDialog = System.Convert.ToString(val);
        break;
      case 16:
        pd.useBuildingLevelForLocId = System.Convert.ToBoolean(val);
        break;
    }
  }
  /// <summary>
  /// Returns null for every number outside the common set, including 40.
  /// </summary>
  public static object GetValue(this ProtoBusStop pd, string field)
  {
    string newField;
    switch (SplitField(field, out newField))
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
        return pd.capPreReqs[SplitField(newField, out newField)].GetValue(newField);
      case 10:
        return pd.peepSpawnCount;
      case 11:
        return pd.storable;
      case 12:
        return pd.marketBuildingIconYOffset;
      case 13:
        return pd.cardDetailsIcon;
      case 14:
        return pd.tags[SplitField(newField, out newField)];
      case 15:
        return pd.helpDialog;
      case 16:
        return pd.useBuildingLevelForLocId;
    }
    return null;
  }
  /// <summary>
  /// The only member is a string list, so a path needs the member number followed by an element
  /// index, and that index must already exist in TargetBuildingIDs.
  /// </summary>
  public static void OverrideValue(this ProtoBuildingRefund pd, string field, object val)
  {
    string newField;
    switch (SplitField(field, out newField))
    {
      case 1:
        int index1 = SplitField(newField, out newField);
        pd.TargetBuildingIDs[index1] = System.Convert.ToString(val);
        break;
    }
  }
  /// <summary>
  /// Any first number other than 1 returns null.
  /// </summary>
  public static object GetValue(this ProtoBuildingRefund pd, string field)
  {
    string newField;
    switch (SplitField(field, out newField))
    {
      case 1:
        return pd.TargetBuildingIDs[SplitField(newField, out newField)];
    }
    return null;
  }
  /// <summary>
  /// Only flat members are handled here, so newField is produced but never read.
  /// </summary>
  public static void OverrideValue(this ProtoDorvadorAd pd, string field, object val)
  {
    string newField;
    switch (SplitField(field, out newField))
    {
      case 1:
        pd.IsEnabled = System.Convert.ToBoolean(val);
        break;
      case 2:
        // The value Convert.ToInt32 yields is stored without a range check, so zero or negative
        // cooldowns are kept.
        pd.CooldownInMinutes = System.Convert.ToInt32(val);
        break;
      case 3:
        pd.MaxNumberOfImpressionsPerDay = System.Convert.ToInt32(val);
        break;
    }
  }
  /// <summary>
  /// Returns IsEnabled boxed as bool and the two counts boxed as int.
  /// </summary>
  public static object GetValue(this ProtoDorvadorAd pd, string field)
  {
    string newField;
    switch (SplitField(field, out newField))
    {
      case 1:
        return pd.IsEnabled;
      case 2:
        return pd.CooldownInMinutes;
      case 3:
        return pd.MaxNumberOfImpressionsPerDay;
    }
    return null;
  }
  /// <summary>
  /// Only numbers 2 and 9 can be overridden; every other member of the purchase keeps its value.
  /// </summary>
  public static void OverrideValue(this ProtoInAppPurchase pd, string field, object val)
  {
    string newField;
    switch (SplitField(field, out newField))
    {
      case 2:
        pd.itemCode = System.Convert.ToString(val);
        break;
      case 9:
        pd.icon = System.Convert.ToString(val);
        break;
    }
  }
  /// <summary>
  /// Reads the same two members; any other number gives null.
  /// </summary>
  public static object GetValue(this ProtoInAppPurchase pd, string field)
  {
    string newField;
    switch (SplitField(field, out newField))
    {
      case 2:
        return pd.itemCode;
      case 9:
        return pd.icon;
    }
    return null;
  }
}
