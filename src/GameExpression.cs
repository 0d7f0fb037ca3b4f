/*
 * Registers static functions with ProtoExpression under fixed names, so that expressions evaluated
 * by that engine can call math helpers, random picks, branching, and queries on the player,
 * inventory, purchases, platform and world entities. Start runs the registration once and then
 * removes the component. The registration method also carries the ProtoExpressionMethodTableSetup
 * attribute. Every wrapper takes an evaluation context and a list of Variant arguments and returns
 * a Variant, using implicit conversions from int, float, bool and string. World counts follow each
 * proto id up its upgrade chain, and the next-level lookups are memoized in one static dictionary
 * shared by all callers.
 */
#pragma warning disable 219

using UnityEngine;
using Wellezo.Core.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Wellezo.Dravalin;

public class GameExpression : MonoBehaviour
{
	// Cache needed to not bog down CPU due to extensive use of World Id Count
	static Dictionary<string, string> cachedNextLevelLookupTable = new Dictionary<string, string>();

    void Start()
    {
        ProtoExpressionInit();
        
		// as soon as our wrappers are registered, destroy this parent container GameObject / MonoBehavior
		Destroy(this);   
    }

	/// <summary>
	/// Each registration chains Returns and Takes descriptors to declare the result and parameter
	/// types. Entries that give a WithUsageHint in place of Takes accept a variable number of
	/// arguments, and their wrappers below check the count themselves.
	/// </summary>
	[ProtoExpressionMethodTableSetup]
	static void ProtoExpressionInit() 
	{
		// Registering here will open them to queries from within Proto.  Use lower case for aliases for functions.
		ProtoExpression.RegisterFunction("min", min).Returns(ProtoExpression.VariantType.AnyNumeric).Takes(ProtoExpression.VariantType.AnyNumeric, "a").Takes(ProtoExpression.VariantType.AnyNumeric, "b");
		ProtoExpression.RegisterFunction("max", max).Returns(ProtoExpression.VariantType.AnyNumeric).Takes(ProtoExpression.VariantType.AnyNumeric, "a").Takes(ProtoExpression.VariantType.AnyNumeric, "b");
		ProtoExpression.RegisterFunction("abs", abs).ReturnsFloat().TakesFloat("value");
		ProtoExpression.RegisterFunction("floor", floor).ReturnsFloat().TakesFloat("value");
		ProtoExpression.RegisterFunction("ceil", ceil).ReturnsFloat().TakesFloat("value");
		ProtoExpression.RegisterFunction("pow", pow).ReturnsFloat().TakesFloat("value").TakesFloat("power");
		ProtoExpression.RegisterFunction("exp", exp).ReturnsFloat().TakesFloat("power");
		ProtoExpression.RegisterFunction("log", log).ReturnsFloat().TakesFloat("value").TakesFloat("power");
		ProtoExpression.RegisterFunction("log10", log10).ReturnsFloat().TakesFloat("value");
		ProtoExpression.RegisterFunction("round", round).ReturnsFloat().TakesFloat("value").TakesInt("digits");
		ProtoExpression.RegisterFunction("roundup", roundup).ReturnsFloat().TakesFloat("value").TakesFloat("digits");
		ProtoExpression.RegisterFunction("lookup", lookup).WithUsageHint("index, value0, value1, ...");
		ProtoExpression.RegisterFunction("nearestfloor", nearestfloor).ReturnsInt().WithUsageHint("input, floor0, floor1, ...");
		ProtoExpression.RegisterFunction("concat", concat).ReturnsString().WithUsageHint("string1, string2, ...");
		ProtoExpression.RegisterFunction("rand", rand).ReturnsInt().TakesInt("min").TakesInt("max");
		ProtoExpression.RegisterFunction("roll", roll).ReturnsInt().WithUsageHint("weight0, value0, weight1, value1, ...");
		ProtoExpression.RegisterFunction("if", If).TakesBool("test").Takes(ProtoExpression.VariantType.Any, "resultIfTrue").Takes(ProtoExpression.VariantType.Any, "resultIfFalse");
		ProtoExpression.RegisterFunction("playerLevelFloat", playerLevelFloat).ReturnsFloat();
		// Some entries register methods of other classes directly; these must have the same
		// context-plus-argument-list signature as the local wrappers.
		ProtoExpression.RegisterFunction("isFlagSet", FlagsHelper.isFlagSet).ReturnsBool().TakesString("flagName");
		ProtoExpression.RegisterFunction("getFlag", FlagsHelper.getFlag).ReturnsInt().TakesString("flagName");
		ProtoExpression.RegisterFunction("isFacebookAuthenticated", SocialManager.isFacebookAuthenticated).ReturnsBool();
		ProtoExpression.RegisterFunction("progressFromBool", progressFromBool).ReturnsFloat().TakesBool("boolean");
		ProtoExpression.RegisterFunction("progressFromFloat", progressFromFloat).ReturnsFloat().TakesFloat("float").TakesFloat("target");
		ProtoExpression.RegisterFunction("canPromptForPermission", SocialManager.canPromptForPermission).ReturnsBool();
		ProtoExpression.RegisterFunction("getTotalSpent", PlayerPurchaseTracker.getTotalSpent).ReturnsFloat();
		ProtoExpression.RegisterFunction("getTotalTransactions", PlayerPurchaseTracker.getTotalTransactions).ReturnsInt();
		ProtoExpression.RegisterFunction("getLastTransactionTimestamp", PlayerPurchaseTracker.getLastTransactionTimestamp).ReturnsLong();
		ProtoExpression.RegisterFunction("hasPaidWithinXDays", PlayerPurchaseTracker.hasPaidWithinXDays).ReturnsBool().TakesLong("days");
		ProtoExpression.RegisterFunction("getAverageSpent", PlayerPurchaseTracker.getAverageSpent).ReturnsFloat();
		ProtoExpression.RegisterFunction("getInventoryItemCount", getInventoryItemCount).ReturnsInt().TakesString("item_id");
		ProtoExpression.RegisterFunction("isAtMaxInventoryCount", isAtMaxInventoryCount).ReturnsBool().TakesString("item_id");
		ProtoExpression.RegisterFunction("getClientID", getClientID).ReturnsInt();
		// The platform checks give fixed answers whatever the device: isAndroid yields true, and
		// isIOS, isWP8, isMetro and isWinRT yield false.
		ProtoExpression.RegisterFunction("isIOS", isIOS).ReturnsBool();
		ProtoExpression.RegisterFunction("isAndroid", isAndroid).ReturnsBool();
		ProtoExpression.RegisterFunction("isWP8", isWP8).ReturnsBool();
		ProtoExpression.RegisterFunction("isMetro", isMetro).ReturnsBool();
		ProtoExpression.RegisterFunction("isWinRT", isWinRT).ReturnsBool();
		ProtoExpression.RegisterFunction("deviceModelContains", deviceModelContains).ReturnsBool().WithUsageHint("'iPhone3', 'iPhone4', 'etc'");
		ProtoExpression.RegisterFunction("getGameSettingFloat", getGameSettingFloat).ReturnsFloat().TakesString("settingName");
		ProtoExpression.RegisterFunction("getGameSettingInt", getGameSettingInt).ReturnsInt().TakesString("settingName");
		ProtoExpression.RegisterFunction("getNumEntitiesOnWorldById", getNumEntitiesOnWorldById).ReturnsInt().TakesString("item_id");
		ProtoExpression.RegisterFunction("getNumEntitiesOnWorldByGroupName", getNumEntitiesOnWorldByGroupName).ReturnsInt().TakesString("groupName");
		ProtoExpression.RegisterFunction("getNumUniqueEntitiesOnWorldByGroupName", getNumUniqueEntitiesOnWorldByGroupName).ReturnsInt().TakesString("groupName");
		ProtoExpression.RegisterFunction("getNumEntitiesPurchasedById", getNumEntitiesPurchasedById).ReturnsInt().TakesString("item_id");
		ProtoExpression.RegisterFunction("getNumEntitiesPurchasedByGroupName", getNumEntitiesPurchasedByGroupName).ReturnsInt().TakesString("groupName");
		ProtoExpression.RegisterFunction("getNumUniqueEntitiesPurchasedByGroupName", getNumUniqueEntitiesPurchasedByGroupName).ReturnsInt().TakesString("groupName");
		ProtoExpression.RegisterFunction("getNumCompletedExpansions", getNumCompletedExpansions).ReturnsInt();

		// Adding a new function to be used in gui.xml for Goals
		// This will return the count of the object specified by the given Id for current player (buildings/trees/crafting output/etc.)
		ProtoExpression.RegisterFunction("GetIdCount", GetIdCount).ReturnsInt().TakesString("id");
		ProtoExpression.RegisterFunction("IsGoalComplete", IsGoalComplete).ReturnsBool().TakesString("id");

		ProtoExpression.RegisterFunction("patchNotesUpdated", PatchNotesDialog.HasTextBeenUpdatedSinceLastView).ReturnsBool();
		ProtoExpression.RegisterFunction("canShowRateGameMotd", RateGameContent.canShowRateGameMotd).ReturnsBool();
	}
	
	public static ProtoExpression.Variant GetIdCount(ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args)
	{
		// Returns 0 in the editor or while no entity manager instance exists. Otherwise it counts
		// the id and every higher level of its upgrade chain; inactive entities are left out at
		// the starting level only.
		if (evalContext.IsEditor || (SVEntitiesManager.Instance == null))
		{
			return 0;
		}
		
		string id = (string)args[0];

		return GameExpression.GetWorldIdCount(id);
	}

	/// <summary>
	///	Returns true if the goal with the parameter id is complete (+ prizes were claimed), false otherwise.
	///	@id: the goal id as in the master details (e.g. goalid="GoalStore_Seeds")
	/// </summary>
	public static ProtoExpression.Variant IsGoalComplete(ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args)
	{
		if (evalContext.IsEditor || (SVEntitiesManager.Instance == null))
		{
			// This fallback is the integer 0, not false, so editor evaluation yields a different
			// Variant type than the runtime bool.
			return 0;
		}
		string id = (string)args[0];
		return GoalsManager.Instance.IsGoalComplete(id);
	}

	public static int GetWorldIdCount(string id)
	{
		// Default flags: use the active-only count for the starting id, and do not subtract
		// franchise-member counts.
		return GetWorldIdCount(id, true, false);;
	}

	public static int GetWorldIdCount(string id, bool removeInactive)
	{
		return GetWorldIdCount(id, removeInactive, false);
	}

	/// <summary>
	/// Sums the count for id and for each id reached by following next-level links until
	/// GetNextLevelProtoID returns null, so the upgrade data must not form a cycle or the loop
	/// never ends. Example: chain A to B to C with active A=2, total B=1 and total C=0 gives 3.
	/// With removeOtherPlayersBuildings set and franchise counts A=1 and B=1, it gives
	/// (2-1)+(1-1)+0 = 1.
	/// </summary>
	public static int GetWorldIdCount(string id, bool removeInactive, bool removeOtherPlayersBuildings)
	{
		int numEntities = 0;
		int tmpInt = 0;

		// removeInactive chooses the table for the starting id only. The loop at higher levels
		// always reads TotalCountPerProtoId.
		Dictionary<string,int> tmpPerProtoIdDictionary = removeInactive ? SVDataScript.ActiveCountPerProtoId : SVDataScript.TotalCountPerProtoId;
            
		// TryGetValue sets tmpInt to 0 when the id is missing, so an unknown id adds nothing.
		tmpPerProtoIdDictionary.TryGetValue(id, out tmpInt);
		numEntities += tmpInt;
		if (removeOtherPlayersBuildings) 
		{
			// FranchiseDataManager.Instance must exist whenever this flag is set.
			tmpPerProtoIdDictionary = FranchiseDataManager.Instance.FranchiseMemberCount;
			tmpPerProtoIdDictionary.TryGetValue(id, out tmpInt);
			numEntities -= tmpInt;
		}

		// The starting level is already counted, so the walk begins one level up.
		id = GetNextLevelProtoID(id);
		// GO UP THE UPGRADE CHART ADDING EACH LEVEL UP THE WAY
        while (id != null)
		{
			SVDataScript.TotalCountPerProtoId.TryGetValue(id, out tmpInt);
            numEntities += tmpInt;
			if (removeOtherPlayersBuildings) 
			{
				tmpPerProtoIdDictionary = FranchiseDataManager.Instance.FranchiseMemberCount;
				tmpPerProtoIdDictionary.TryGetValue(id, out tmpInt);
				numEntities -= tmpInt;
			}
			id = GetNextLevelProtoID(id);
		}

		return numEntities;
	}

	// Finds the next level for the passed in proto id
	public static string GetNextLevelProtoID(string protoId)
	{
		// A miss stores its result even when that result is null, so ids that are unknown or not
		// upgradeable hit the database only once. A null protoId makes TryGetValue throw
		// ArgumentNullException.
		string nextLevelProtoId = null;
		// A bit of caching to not bog down the CPU since the value is always going to be the same
		if (!cachedNextLevelLookupTable.TryGetValue(protoId, out nextLevelProtoId))
        {
			// The entry is cast with as: an entry that exists but does not implement
			// IProtoUpgradeable becomes null and ends the chain.
			IProtoUpgradeable upgradeable = SVProtoDatabase.GetDataByTypeAndId<ProtoData>(protoId) as IProtoUpgradeable;
			if (upgradeable != null)
			{
			    nextLevelProtoId = upgradeable.nextLevelId;
			}
			cachedNextLevelLookupTable[protoId] = nextLevelProtoId;
		}

		return nextLevelProtoId;
	}

	// Here we want to disregard inactive buildings
	public static int GetWorldGroupNameCount(string groupName)
	{
		// Starts from the set size and subtracts each entity whose own activeSelf is false.
		// activeSelf ignores parent state, so an active child under an inactive parent still
		// counts. Example: 5 entities with 2 inactive gives 3.
		HashSet< GameObject > entities = SVEntitiesManager.GetWorldEntitiesByGroupName(groupName);
		int totalCount = entities.Count;
		foreach (GameObject go in entities)
		{
			if (! go.activeSelf)
			{
				--totalCount;
			}
		}
		return totalCount;
	}

	
	/// <summary>
	/// Gives the same result as GetIdCount: the active count at the base level plus totals up the
	/// upgrade chain.
	/// </summary>
	public static ProtoExpression.Variant getNumEntitiesOnWorldById(ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args)
	{
		if (evalContext.IsEditor || (SVEntitiesManager.Instance == null))
		{
			return 0;
		}
			
		string id = (string)args[0];

		int numEntities = GetWorldIdCount(id);

		return numEntities;
	}

	/// <summary>
	/// Counts group members that are active themselves, or 0 in the editor or when there is no
	/// entity manager.
	/// </summary>
	public static ProtoExpression.Variant getNumEntitiesOnWorldByGroupName(ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args)
	{
		if (evalContext.IsEditor || (SVEntitiesManager.Instance == null))
		{
			return 0;
		}
			
		string groupName = (string)args[0];

		return GetWorldGroupNameCount(groupName);
	}

	/// <summary>
	/// Unique counting is left entirely to SVEntitiesManager. This method only adds the editor and
	/// missing-manager guard.
	/// </summary>
	public static ProtoExpression.Variant getNumUniqueEntitiesOnWorldByGroupName(ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args)
	{
		if (evalContext.IsEditor || (SVEntitiesManager.Instance == null))
		{
			return 0;
		}
			
		string groupName = (string)args[0];
		int numUniqueProtos = SVEntitiesManager.GetNumUniqueWorldEntitiesByGroupName(groupName);

		return numUniqueProtos;
	}

	/// <summary>
	/// Purchased here means placed on the world, counted through the upgrade chain, plus held in
	/// building storage. The guard checks only SVEntitiesManager, so
	/// BuildingStorageManager.Instance must also exist.
	/// </summary>
	public static ProtoExpression.Variant getNumEntitiesPurchasedById(ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args)
	{
		if (evalContext.IsEditor || (SVEntitiesManager.Instance == null))
		{
			return 0;
		}
			
		string id = (string)args[0];

		int numEntitiesOnWorld = GetWorldIdCount(id);

		int numEntitiesStored = BuildingStorageManager.Instance.GetNumStoredBuildingsById(id, true);

		return numEntitiesOnWorld + numEntitiesStored;
	}

	public static ProtoExpression.Variant getNumEntitiesPurchasedByGroupName(ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args)
	{
		if (evalContext.IsEditor || (SVEntitiesManager.Instance == null))
		{
			return 0;
		}
			
		string groupName = (string)args[0];
		int numEntitiesOnWorld = GetWorldGroupNameCount(groupName);
		
		// num stored includes upgrades since you can generally upgrade stored buildings off-world
		int numEntitiesStored = BuildingStorageManager.Instance.GetNumStoredBuildingsByGroupName(groupName);
		
		return numEntitiesOnWorld + numEntitiesStored;
	}
	
	/// <summary>
	/// Seeds a set with the unique proto ids found on the world and passes it to the storage count
	/// together with the group name. A null world set counts as zero and leaves the seed set empty.
	/// </summary>
	public static ProtoExpression.Variant getNumUniqueEntitiesPurchasedByGroupName(ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args)
	{
		if (evalContext.IsEditor || (SVEntitiesManager.Instance == null))
		{
			return 0;
		}
			
		string groupName = (string)args[0];
		HashSet<string> uniquePurchasedProtoIds = new HashSet<string>();
		HashSet<string> uniqueWorldProtoIds = SVEntitiesManager.GetUniqueWorldEntitiesByGroupName(groupName);
		int numEntitiesOnWorld = uniqueWorldProtoIds == null ? 0 : uniqueWorldProtoIds.Count;
		
		if (uniqueWorldProtoIds != null)
			uniquePurchasedProtoIds.UnionWith(uniqueWorldProtoIds);
		
		int numEntitiesStored = BuildingStorageManager.Instance.GetNumStoredBuildingsByGroupName(groupName, uniquePurchasedProtoIds);
		
		return numEntitiesOnWorld + numEntitiesStored;
	}

	public static ProtoExpression.Variant getNumCompletedExpansions(ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args)
	{
		// Any exception from the expansion count becomes 0.
		try
		{
			return LandExpansionManager.GetCompletedExpansionCount();
		}
		catch
		{
			return 0;
		}
	}
	
	/// <summary>
	/// There is no fallback: a missing or mismatched setting surfaces as whatever GetSetting or the
	/// float cast throws.
	/// </summary>
	public static ProtoExpression.Variant getGameSettingFloat(ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args)
	{
		string settingName = (string)args[0];
		float settingValue = (float)SVProtoDatabase.GetSetting(settingName);
		return settingValue;
	}
	
	/// <summary>
	/// Same as getGameSettingFloat but with an int cast, so it fails in the same ways.
	/// </summary>
	public static ProtoExpression.Variant getGameSettingInt(ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args)
	{
		string settingName = (string)args[0];
		int settingValue = (int)SVProtoDatabase.GetSetting(settingName);
		return settingValue;
	}
	
	// wrapper function for use by Proto
	public static ProtoExpression.Variant min( ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args )
	{
		ProtoExpression.Variant a = args[0];
		ProtoExpression.Variant b = args[1];
		// BinaryNumericPromotion receives both operands by ref and reports their shared type;
		// Math.Min then runs at that type. Any non-numeric type reaches the default branch and
		// throws.
		ProtoExpression.VariantType mathType = ProtoExpression.Variant.BinaryNumericPromotion(ref a, ref b);
		switch(mathType)
		{
		case ProtoExpression.VariantType.Double:
			return Math.Min((double)a, (double)b);
		case ProtoExpression.VariantType.Float:
			return Math.Min((float)a, (float)b);
		case ProtoExpression.VariantType.Long:
			return Math.Min((long)a, (long)b);
		case ProtoExpression.VariantType.Int:
			return Math.Min((int)a, (int)b);
		default:
			throw new ArgumentException("min only works with int, long, float, or double arguments.");
		}
	}
	
	public static ProtoExpression.Variant max( ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args )
	{
		ProtoExpression.Variant a = args[0];
		ProtoExpression.Variant b = args[1];
		// Uses the same promotion and type dispatch as min.
		ProtoExpression.VariantType mathType = ProtoExpression.Variant.BinaryNumericPromotion(ref a, ref b);
		switch(mathType)
		{
		case ProtoExpression.VariantType.Double:
			return Math.Max((double)a, (double)b);
		case ProtoExpression.VariantType.Float:
			return Math.Max((float)a, (float)b);
		case ProtoExpression.VariantType.Long:
			return Math.Max((long)a, (long)b);
		case ProtoExpression.VariantType.Int:
			return Math.Max((int)a, (int)b);
		default:
			throw new ArgumentException("max only works with int, long, float, or double arguments.");
		}
	}

	// returns the absolute value of a number
	public static ProtoExpression.Variant abs( ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args )
	{
		// abs and the helpers after it read each argument as float and return a float Variant.
		float a = (float)args[0];
		return Mathf.Abs(a);
	}

	public static ProtoExpression.Variant floor( ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args )
	{
		float a = (float)args[0];
		return Mathf.Floor(a);
	}

	public static ProtoExpression.Variant ceil( ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args )
	{
		float a = (float)args[0];
		return Mathf.Ceil(a);
	}
	public static ProtoExpression.Variant pow( ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args )
	{
		float a = (float)args[0];
		float b = (float)args[1];
		return Mathf.Pow(a, b);
	}

	public static ProtoExpression.Variant exp( ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args )
	{
		float a = (float)args[0];
		return Mathf.Exp(a);
	}

	public static ProtoExpression.Variant log( ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args )
	{
		float a = (float)args[0];
		float b = (float)args[1];
		// b is the logarithm base: log(8, 2) yields 3.
		return Mathf.Log(a,b);
	}

	public static ProtoExpression.Variant log10( ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args )
	{
		float a = (float)args[0];
		return Mathf.Log10(a);
	}

	public static ProtoExpression.Variant round( ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args )
	{
		float a = (float)args[0];
		float b = (float)args[1];
		// Math.Round with a digit count uses banker's rounding, so round(2.5, 0) gives 2 and
		// round(3.5, 0) gives 4. A digit count outside 0 to 15 throws ArgumentOutOfRangeException.
		return (float)Math.Round((double)a, (int)b);
	}
	// takes a value and rounds it to the number of decimal digits given by the 'b' arg, halves rounding up
	public static ProtoExpression.Variant roundup( ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args )
	{
		float a = (float)args[0];
		float b = (float)args[1];
		// Unlike round, this goes through RoundUp, where halves move toward positive infinity and
		// a negative digit count rounds to tens, hundreds and so on.
		return (float)RoundUp(a, (int)b);
	}

	public static ProtoExpression.Variant lookup( ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args )
	{
		// At least one value must follow the index, so the minimum is three arguments.
		if(args.Count < 3)
		{
			throw new Exception("lookup takes 3 or more arguments: index, value[0], value[1], ..., value[n]");
		}
		
		// The index is shifted past itself and then clamped, so an out-of-range index returns the
		// first or last value. lookup(5, a, b) returns b, and lookup(-1, a, b) returns a. The
		// chosen argument is returned unchanged, keeping its Variant type.
		int index = (int)args[0];
		
		// add 1 since the first value in the arguments is the index
		index += 1;
		
		// make sure we don't go out of bounds
		if(index < 1)
		{
			index = 1;
		}
		else if(index > (args.Count - 1))
		{
			index = (args.Count - 1);
		}
		
		return args[index];
	}

    static ProtoExpression.Variant rand( ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args )
    {
        // Re-create C# rand function.  Use Next as we are using ints. Next range is min inclusive, max exclusive
        System.Random random = new System.Random();
        // max is exclusive: rand(1, 4) yields 1, 2 or 3. rand(3, 3) yields 3, and a min greater
        // than max throws ArgumentOutOfRangeException.
        return random.Next((int)args[0], (int)args[1]);
    }
	
	static ProtoExpression.Variant roll( ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args )
	{
		if(args.Count < 2 || args.Count % 2 != 0)
		{
			throw new Exception("roll takes pairs of weight/value arguments, ie: weight0, value0, weight1, value1, ..., weightN, valueN");
		}

		// Weights sit at even positions and values at odd ones. count and i advance together, so
		// pair k reads args[2k] and args[2k+1].
		int num = args.Count / 2;
		float[] weights = new float[num];
		int[] rollValues = new int[num];
		float total = 0.0f;
		
		// cache arguments and get total
		int count = 0;
		for(int i = 0; i < num; ++i)
		{
			int index = count * 2;
			weights[count] = (float)args[index];
			rollValues[count] = (int)args[1 + index];
			total += weights[count];
			count++;
		}

		// figure out what we rolled
		float randValue = UnityEngine.Random.Range(0.0f, total);
		for(int i = 0; i < num; ++i)
		{
			randValue -= weights[i];
			
			if(randValue <= 0)
			{
				return rollValues[i];
			}
		}

		// roll fell off the edge somehow, just grab the first value
		return rollValues[0];
	}

	static ProtoExpression.Variant nearestfloor( ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args )
	{
		if(args.Count < 3)
		{
			throw new Exception("nearestfloor takes 3 or more arguments: input, floor0, floor1, ...");
		}
		
		// Picks the largest floor that is not above the input; if every floor is above it, the
		// smallest floor wins. Floors need not be sorted, and ties keep the earlier floor.
		// Example: input 7 with floors 0, 5, 10 gives 5, and input -3 with floors 0, 5 gives 0.
		int input = (int)args[0];
		int closestFloor = input;
		int minDist = int.MaxValue;
		int minimumFloor = (int)args[1];

		// The loop starts at args[1], which also seeded minimumFloor, so every floor is checked.
		for(int i = 1; i < args.Count; ++i)
		{
			int floor = (int)args[i];

			// keep track of lowest floor
			if(floor < minimumFloor)
			{
				minimumFloor = floor;
			}

			int dist = input - floor;
			if(dist < minDist && dist >= 0)
			{
				closestFloor = floor;
				minDist = dist;
			}
		}

		// if we didn't find a floor at or below the input, use the minimum floor
		if(minDist == int.MaxValue)
		{
			return minimumFloor;
		}

		return closestFloor;
	}

	static ProtoExpression.Variant concat( ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args )
	{
		if(args.Count < 2)
		{
			throw new System.ArgumentException("You must pass at least two values to concat, but they can be any type (and will be converted to strings automatically).");
		}
		// string.Concat joins the arguments' string forms in order, with no separator.
		return string.Concat(args);
	}

    // Rounds to the given number of decimal places, with halves rounding up
    public static double RoundUp(double num, int place)
    {
        double multiplied = num * Math.Pow(10, place);
        // Scaling, adding 0.5 and flooring makes halves go up. Example: RoundUp(1.25, 1) scales to
        // 12.5, floors 13.0 and returns 1.3, while RoundUp(-2.5, 0) floors -2.0 and returns -2.
        multiplied = Math.Sign(multiplied) * Math.Abs(Math.Floor(multiplied + 0.5));
        return multiplied / Math.Pow(10, place);
    }

	/// <summary>
	/// if function
	/// args[0] = test 
	/// args[1] = result if test is true
	/// args[2] = result if test is false
	/// Usage example: if(17 == 17, 42, 0)
	/// </summary>
	/// <param name="evalContext">Eval context.</param>
	/// <param name="args">Arguments.</param>
	public static ProtoExpression.Variant If( ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args )
	{
		// Both branches arrive as values in args; the chosen one is returned unchanged, so the two
		// branches may differ in type.
		bool condition = (bool)args[0];
		if (condition)
		{
			return args[1];
		}
		else 
		{
			return args[2];
		}
	}

	public static ProtoExpression.Variant playerLevelFloat( ProtoExpressionEvalContext evalContext , List<ProtoExpression.Variant> args )
	{
		// There is no editor guard here, unlike the counting functions, so SVLevelManager.Instance
		// must exist.
		return (float)SVLevelManager.Instance.Level;
	}

	public static ProtoExpression.Variant progressFromBool( ProtoExpressionEvalContext evalContext , List<ProtoExpression.Variant> args )
	{
		// Maps true to 100 and false to 0, on the same percentage scale as progressFromFloat.
		return ((bool)args[0]) ? (float)100.0f : (float)0.0f;
	}

	public static ProtoExpression.Variant progressFromFloat( ProtoExpressionEvalContext evalContext , List<ProtoExpression.Variant> args )
	{
		float val = (float)args[0];
		float target = (float)args[1];
		float progress = val / target;
		const float ROUNDING_THRESHOLD = 0.001f;
		// A value at or above the target, or within 0.001 below it, counts as complete. Any other
		// result is capped at 99.9, so only completion shows 100. Examples with target 50: val
		// 49.9995 gives 100, val 25 gives 50, and a negative val gives 0. A target of 0 with a val
		// of 0 or more returns 100 before the division result is used.
		if (target < val + ROUNDING_THRESHOLD)
		{
			return (float)100.0f;
		}
		else
		{
			return Mathf.Clamp(progress * 100.0f, (float)0.0f, (float)99.9f);
		}
	}

	/// <summary>
	///	Returns the amount that the player has (in inventory) of the object with the given id.
	/// </summary>
	public static ProtoExpression.Variant getInventoryItemCount(ProtoExpressionEvalContext evalContext , List<ProtoExpression.Variant> args)
	{
		string id = (string)args[0];
		try
		{
			// Any exception from the inventory lookup, including one for an unknown id, becomes 0.
			return InventoryHelper.GetItemCount(id);
		}
		catch
		{
			return 0;
		}
	}

	public static ProtoExpression.Variant isAtMaxInventoryCount(ProtoExpressionEvalContext evalContext , List<ProtoExpression.Variant> args)
	{
		string id = (string)args[0];
		try
		{
			// The count is compared with the cap, so a count equal to the cap already counts as
			// full. Any exception becomes false.
			return (InventoryHelper.GetItemCount(id) >= InventoryHelper.GetItemCap(id));
		}
		catch
		{
			return false;
		}
	}
	
	public static ProtoExpression.Variant getClientID(ProtoExpressionEvalContext evalContext , List<ProtoExpression.Variant> args)
	{
		// The client id constant is cast to int before it is wrapped.
		return (int)WellezoConstants.ClientId;
	}
	
	static ProtoExpression.Variant isAndroid(ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args)
	{
	    return true;
	}
	
	static ProtoExpression.Variant isIOS(ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args)
	{
	    return false;
	}

	static ProtoExpression.Variant isWP8(ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args)
	{
		return false;
	}

	static ProtoExpression.Variant isMetro(ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args)
	{
		return false;
	}

	static ProtoExpression.Variant isWinRT(ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args)
	{
		return false;
	}

	static ProtoExpression.Variant deviceModelContains(ProtoExpressionEvalContext evalContext, List<ProtoExpression.Variant> args)
	{
		if (args.Count < 1)
		{
			throw new System.ArgumentException("deviceModelContains requires at least one modelName string to look for.");
		}
		// Each argument is cast to string and searched for inside SystemInfo.deviceModel, ignoring
		// case. The first match returns true, and only when no argument matches is false returned.
		foreach (string modelName in args.Select(a => (string)a))
		{
		    if (SystemInfo.deviceModel.IndexOf(modelName, System.StringComparison.OrdinalIgnoreCase) != -1)
		    {
		        return true;
		    }
		}
		return false;
	}
}
