/// <summary>
/// Root of the runtime override helpers. A field path is a chain of numbers joined by '.', read
/// left to right: a field number of the record (its protobuf field number, or a subtype tag that
/// hands the rest of the path to the subtype), then an element index for a list, then the field
/// numbers inside the element or nested record. For example "6.2.4" on a goal is tasks[2].count.
/// </summary>
public static partial class SVProtoSerializer2Overrides
{
	/// <summary>
	/// Sits between the numbers of a path. SplitField cuts only at the first occurrence and leaves
	/// the rest for the next level.
	/// </summary>
	public const char PATH_SEPARATOR = '.';

	/// <summary>
	/// Field numbers by type, for the overloads that name them. Each constant is the field's
	/// protobuf field number (or subtype tag), the same number a path uses.
	/// </summary>
	public static class Fields
	{
		/// <summary>
		/// Constants are listed by name, not by number, so the numbers may appear out of order, as
		/// 4 comes before 3 here.
		/// </summary>
		public static class GameProtoLevel
		{
			public const int level = 2;
			public const int rewardLoot = 4;
			public const int xpRequirement = 3;
		}

		public static class ProtoBuffBonusLevel
		{
			public const int businessBonusModifier = 1;
			public const int requiredBuffBonusPoints = 2;
		}

		public static class ProtoBuffBonusManager
		{
			public const int levels = 1;
		}

		/// <summary>
		/// The numbers 1 to 16 here, such as prefab, investmentData and capPreReqs, recur with the
		/// same values in every building-type class below. The higher numbers differ from type to
		/// type. For example, 21 is level here but festivalDurationInSeconds in ProtoFestival, so a
		/// path means something only together with its record type.
		/// </summary>
		public static class ProtoBusiness
		{
			public const int ambientAnimationChances = 39;
			public const int ambientAnimationDurations = 40;
			public const int ambientAnimationInterval = 41;
			public const int ambientAnimations = 42;
			public const int areaOfEffect = 34;
			public const int capPreReqs = 8;
			public const int cardDetailsIcon = 13;
			public const int chargeBonusProtoIDs = 33;
			public const int dropTableModId = 29;
			public const int franchiseDefId = 27;
			public const int fundSoundName = 32;
			public const int fundingItemAmount = 26;
			public const int fundingItemName = 25;
			public const int harvestLoot = 35;
			public const int harvestLootMax = 36;
			public const int helpDialog = 15;
			public const int investmentData = 2;
			public const int level = 21;
			public const int marketBuildingIconYOffset = 12;
			public const int marketCategoryId = 6;
			public const int marketPriority = 7;
			public const int maxChargeAmount = 31;
			public const int minChargeAmount = 30;
			public const int nextLevelId = 22;
			public const int peepSpawnCount = 10;
			public const int prefab = 1;
			public const int startHarvestable = 38;
			public const int storable = 11;
			public const int tags = 14;
			public const int timeBetweenHarvests = 37;
			public const int upgradeSound = 23;
			public const int useBuildingLevelForLocId = 16;
		}

		public static class ProtoCraft
		{
			public const int AdditionalSlots = 36;
			public const int InitialSlots = 37;
			public const int capPreReqs = 8;
			public const int cardDetailsIcon = 13;
			public const int costIncrease = 24;
			public const int grantedResources = 34;
			public const int grantedResourcesMax = 35;
			public const int helpDialog = 15;
			public const int investmentData = 2;
			public const int level = 21;
			public const int marketBuildingIconYOffset = 12;
			public const int marketCategoryId = 6;
			public const int marketPriority = 7;
			public const int nextLevelId = 22;
			public const int peepSpawnCount = 10;
			public const int prefab = 1;
			public const int productionOrderOptionIds = 33;
			public const int storable = 11;
			public const int tags = 14;
			public const int uiOpenSound = 31;
			public const int upgradeSound = 23;
			public const int useBuildingLevelForLocId = 16;
		}

		public static class ProtoDecoration
		{
			/// <summary>
			/// Names a type rather than a field, so it is a subtype tag rather than a field of
			/// ProtoDecoration itself.
			/// </summary>
			public const int ProtoLandmark = 197;
			public const int ambientAnimationChances = 28;
			public const int ambientAnimationDurations = 29;
			public const int ambientAnimationInterval = 30;
			public const int ambientAnimations = 27;
			public const int areaOfEffect = 22;
			public const int capPreReqs = 8;
			public const int cardDetailsIcon = 13;
			public const int costIncrease = 23;
			public const int grantedResources = 24;
			public const int grantedResourcesMax = 25;
			public const int helpDialog = 15;
			public const int investmentData = 2;
			public const int marketBuildingIconYOffset = 12;
			public const int marketCategoryId = 6;
			public const int marketPriority = 7;
			public const int peepSpawnCount = 10;
			public const int placementSound = 26;
			public const int prefab = 1;
			public const int storable = 11;
			public const int tags = 14;
			public const int useBuildingLevelForLocId = 16;
			public const int usesBuilder = 21;
		}

		public static class ProtoFestival
		{
			public const int activeState = 26;
			public const int capPreReqs = 8;
			public const int cardDetailsIcon = 13;
			public const int cooldownState = 27;
			public const int festivalCooldownInSeconds = 22;
			public const int festivalCooldownPricing = 23;
			public const int festivalDurationInSeconds = 21;
			public const int helpDialog = 15;
			public const int investmentData = 2;
			public const int marketBuildingIconYOffset = 12;
			public const int marketCategoryId = 6;
			public const int marketPriority = 7;
			public const int peepSpawnCount = 10;
			public const int prefab = 1;
			public const int rebuildingState = 25;
			public const int ruinedState = 24;
			public const int storable = 11;
			public const int tags = 14;
			public const int uiOpenSound = 29;
			public const int useBuildingLevelForLocId = 16;
			public const int waitingState = 28;
		}

		public static class ProtoFestivalState
		{
			public const int actorAnimation = 8;
			public const int actorPrefabName = 2;
			public const int ambientAnimationChances = 3;
			public const int ambientAnimationDurations = 4;
			public const int ambientAnimationInterval = 5;
			public const int ambientAnimations = 6;
			public const int prefabName = 1;
			public const int setpieceAnimation = 7;
		}

		/// <summary>
		/// Only usesBuilder, number 21, is declared by the ProtoFranchiseBuilding class itself,
		/// matching its ProtoMember attribute. The other numbers belong to fields it inherits.
		/// </summary>
		public static class ProtoFranchiseBuilding
		{
			public const int capPreReqs = 8;
			public const int cardDetailsIcon = 13;
			public const int helpDialog = 15;
			public const int investmentData = 2;
			public const int marketBuildingIconYOffset = 12;
			public const int marketCategoryId = 6;
			public const int marketPriority = 7;
			public const int peepSpawnCount = 10;
			public const int prefab = 1;
			public const int storable = 11;
			public const int tags = 14;
			public const int useBuildingLevelForLocId = 16;
			public const int usesBuilder = 21;
		}

		/// <summary>
		/// The same list as ProtoFranchiseBuilding above, without usesBuilder.
		/// </summary>
		public static class ProtoFranchiseEmptyLot
		{
			public const int capPreReqs = 8;
			public const int cardDetailsIcon = 13;
			public const int helpDialog = 15;
			public const int investmentData = 2;
			public const int marketBuildingIconYOffset = 12;
			public const int marketCategoryId = 6;
			public const int marketPriority = 7;
			public const int peepSpawnCount = 10;
			public const int prefab = 1;
			public const int storable = 11;
			public const int tags = 14;
			public const int useBuildingLevelForLocId = 16;
		}

		public static class ProtoGameCharacter
		{
			public const int defaultQuestCompletionAnimation = 6;
			public const int defaultQuestIntroAnimation = 4;
			public const int defaultQuestProgressAnimation = 5;
			public const int icon = 3;
			public const int name = 2;
		}

		public static class ProtoMapDebris
		{
			public const int xcoords = 2;
			public const int ycoords = 3;
		}

		public static class ProtoMarketCap
		{
			public const int capArray = 2;
			public const int maxCap = 3;
			public const int type = 1;
		}

		public static class ProtoObstacles
		{
			public const int costAmount = 2;
			public const int costType = 3;
			public const int name = 1;
			public const int removeDurationSeconds = 4;
		}

		public static class ProtoRecipe
		{
			public const int costDifficulty = 6;
			public const int craftTime = 2;
			public const int ingredients = 4;
			public const int levelLock = 3;
			public const int recipeWeights = 5;
			public const int rewardItem = 1;
		}

		public static class ProtoRecipeSet
		{
			public const int recipes = 1;
		}
	}

	/// <summary>
	/// Takes the first number off a path: "6.2.4" returns 6 with next "2.4"; "4" returns 4 with next
	/// "". An empty or null path returns -1, which matches no field.
	/// </summary>
	public static int SplitField(string path, out string next)
	{
		// This case also covers a path that has run out, such as the rest after the last number,
		// so a nested overload reached with nothing left sees -1 and matches no field.
		if (string.IsNullOrEmpty(path))
		{
			next = string.Empty;
			return -1;
		}
		// Only the first separator counts: for '12.3.4', first is '12' and next is '3.4'.
		int separator = path.IndexOf(PATH_SEPARATOR);
		string first;
		if (separator < 0)
		{
			// With no separator, the whole path is the number and nothing is left.
			first = path;
			next = string.Empty;
		}
		else
		{
			first = path.Substring(0, separator);
			next = path.Substring(separator + 1);
		}
		// Trim allows spaces around a number, so ' 3 .1' gives 3. NumberStyles.Integer also
		// accepts a sign, so '-1' gives -1, which matches no field. A segment that is not a whole
		// number throws FormatException, and so does the empty segment before a leading '.'.
		return int.Parse(first.Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture);
	}
}
