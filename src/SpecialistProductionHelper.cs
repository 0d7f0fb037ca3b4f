/*
 * Estimates how many of each item a simulated town drops per second at a given player level, and
 * writes the results across a range of levels to CSV. For one level,
 * BuildDictionaryOfOwnedBuildings unlocks buildings until nothing new qualifies, and
 * BuildDictionaryOfBuildingCounts sets how many copies of each may be built. The generator methods
 * then work in a fixed order: goods produced, goods consumed, business charge, then house,
 * industry and attraction drops. Each step feeds the next: charge depends on goods, house drops
 * depend on charge, and industries and attractions draw on the rates already gathered as their
 * inputs.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System;
using System.IO;

public class SpecialistProductionHelper : MonoBehaviour {
	const string TOWN_HALL_KEY = "Community_1_L1";

	/// <summary>
	/// When true, each rate is replaced by the largest rate divided by that rate; otherwise rates
	/// are scaled by _productionRateMultiplier.
	/// </summary>
	public bool _ChangeProductionRateToRarityRate = false;
	/// <summary>
	/// Multiplied by each business's area-of-effect rangeX to give the number of houses one harvest
	/// charges.
	/// </summary>
	public float _housesChargedPerAOERadius = 2;
	/// <summary>
	/// Inclusive bounds. Per-level arrays are sized maxLevel+1 so the level itself serves as the
	/// index.
	/// </summary>
	public int _minLevelToGenerate = 1;
	public int _maxLevelToGenerate = 60;
	/// <summary>
	/// Per-second rates are multiplied by this and truncated to int. Zero skips the scaling and
	/// leaves the raw fractional rates.
	/// </summary>
	public float _productionRateMultiplier = 100000;


	#region Save Info to CSV
	public void SaveStatsCSV(string path){
		// The minimum must be at least 1 and no greater than the maximum; otherwise nothing is
		// written.
		if(_minLevelToGenerate > _maxLevelToGenerate || _minLevelToGenerate <= 0){
			Debug.LogError("Invalid Level Range");
			return;
		}

		// One dictionary per level, in level order; each becomes one column of the CSV.
		List<Dictionary<string,float>> allWeeklyAttractionDropsPerSecond = new List<Dictionary<string, float>>();
		float[] allMaxGoodsProduced = new float[_maxLevelToGenerate+1];
		float[] allMaxGoodsConsumed = new float[_maxLevelToGenerate+1];
		float[] allChargeProducedPerSecond = new float[_maxLevelToGenerate+1];

		// Collects every item name seen at any level, giving one row per item. Only its keys are
		// read below.
		Dictionary<string,float> drops = new Dictionary<string, float>();

		string headers = string.Empty;
		float[] totals = new float[_maxLevelToGenerate+1];
		for(int playerLevel = _minLevelToGenerate; playerLevel <= _maxLevelToGenerate; playerLevel++){
			// The label for the first column is written only at the first level. Example: min 1,
			// max 3 gives "DropItem,Level 1,Level 2,Level 3".
			headers += (playerLevel <= _minLevelToGenerate ? "DropItem," : ",") + "Level " + playerLevel;
			float goodsProducedPerSecond;
			float maxGoodsConsumedPerSecond;
			float chargeProducedPerSecond;
			Dictionary<string,float> specialistsDropped = GenerateSpecialistProductionRatesPerSecond (playerLevel, out goodsProducedPerSecond, out maxGoodsConsumedPerSecond, out chargeProducedPerSecond);
			allWeeklyAttractionDropsPerSecond.Add (specialistsDropped);

			allMaxGoodsProduced [playerLevel] = goodsProducedPerSecond;
			allMaxGoodsConsumed [playerLevel] = maxGoodsConsumedPerSecond;
			allChargeProducedPerSecond [playerLevel] = chargeProducedPerSecond;

			foreach(string name in specialistsDropped.Keys){
				if(!drops.ContainsKey(name)){
					drops.Add(name, specialistsDropped[name]);
				}
				// Sums the rates after the multiplier or the rarity conversion has been applied,
				// not the raw per-second values.
				totals[playerLevel] += specialistsDropped[name];
			}
		}


		StringBuilder builder = new StringBuilder ();
		builder.AppendLine (headers);

		string line = string.Empty;
		bool firstLine = true;
		foreach(string name in drops.Keys){
			line = string.Empty;
			firstLine = true;
			foreach(Dictionary<string,float> attractionDrops in allWeeklyAttractionDropsPerSecond){
				// An item with no entry at a level prints "-" rather than 0, so absence stays
				// distinct from a zero rate.
				line += (firstLine ? name + "," : ",") + (!attractionDrops.ContainsKey(name) ? "-" : attractionDrops[name].ToString());
				firstLine = false;
			}
			builder.AppendLine(line);
		}

		line = string.Empty; 
		for (int k = _minLevelToGenerate; k <= _maxLevelToGenerate; k++)
		{
			line += (k == _minLevelToGenerate ? "Totals," : ",") + totals[k];
		}
		builder.AppendLine(line);

		// A blank line separates the item table from the summary rows.
		builder.AppendLine (string.Empty);

		line = string.Empty; 
		for (int k = _minLevelToGenerate; k <= _maxLevelToGenerate; k++)
		{
			line += (k == _minLevelToGenerate ? "MaxGoodsProducedPerSecond," : ",") + allMaxGoodsProduced[k];
		}
		builder.AppendLine(line);

		line = string.Empty; 
		for (int k = _minLevelToGenerate; k <= _maxLevelToGenerate; k++)
		{
			line += (k == _minLevelToGenerate ? "MaxGoodsConsumedPerSecond," : ",") + allMaxGoodsConsumed[k];
		}
		builder.AppendLine(line);

		line = string.Empty; 
		for (int k = _minLevelToGenerate; k <= _maxLevelToGenerate; k++)
		{
			line += (k == _minLevelToGenerate ? "ChargeProducedPerSecond," : ",") + allChargeProducedPerSecond[k];
		}
		builder.AppendLine(line);


		// Records the tuning inputs in the file so the numbers can be matched to the settings that
		// produced them.
		builder.AppendLine("Production Rate Multiplier: " + _productionRateMultiplier);
		builder.AppendLine("Houses Charged Per AOE Radius: " + _housesChargedPerAOERadius);

		File.WriteAllText (path, builder.ToString());
	}


	/// <summary>
	/// Uses the same row and column layout as SaveStatsCSV, but each cell holds a building count.
	/// Owned buildings are keyed by their highest unlocked level's id, so an upgradeable building
	/// can show up under different row ids at different levels, with "-" where that id isn't owned.
	/// </summary>
	public void SaveBuildingCountCSV(string path){
		if(_minLevelToGenerate > _maxLevelToGenerate || _minLevelToGenerate <= 0){
			Debug.LogError("Invalid Level Range");
			return;
		}
		
		List<Dictionary<string,int>> allBuildingCounts = new List<Dictionary<string, int>>();
		Dictionary<string,int> drops = new Dictionary<string, int>();
		
		string headers = string.Empty;
		for(int playerLevel = _minLevelToGenerate; playerLevel <= _maxLevelToGenerate; playerLevel++){
			headers += (playerLevel <= _minLevelToGenerate ? "BuildingID," : ",") + "Level " + playerLevel;
			Dictionary<string, ProtoBuilding> ownedBuildings = BuildDictionaryOfOwnedBuildings(playerLevel);
			Dictionary<string, int> buildingCount = BuildDictionaryOfBuildingCounts(playerLevel, ownedBuildings);
			allBuildingCounts.Add (buildingCount);
			foreach(string name in buildingCount.Keys){
				if(!drops.ContainsKey(name)){
					drops.Add(name, buildingCount[name]);
				}
			}
		}
		
		StringBuilder builder = new StringBuilder ();
		builder.AppendLine (headers);
		
		foreach(string name in drops.Keys){
			string line = string.Empty;
			bool firstLine = true;
			foreach(Dictionary<string,int> attractionDrops in allBuildingCounts){
				line += (firstLine ? name + "," : ",") + (!attractionDrops.ContainsKey(name) ? "-" : attractionDrops[name].ToString());
				firstLine = false;
			}
			builder.AppendLine(line);
		}
		File.WriteAllText (path, builder.ToString());
	}
	#endregion Save Info to CSV


	#region Building Generator Functions
	public Dictionary<string,float> GenerateSpecialistProductionRatesPerSecond(int playerLevel, out float goodsProducedPerSecond, out float maxGoodsConsumedPerSecond, out float chargeProducedPerSecond){
		Dictionary<string, ProtoBuilding> ownedBuildings = BuildDictionaryOfOwnedBuildings(playerLevel);
		Dictionary<string, int> buildingCount = BuildDictionaryOfBuildingCounts(playerLevel, ownedBuildings);
		
		goodsProducedPerSecond = GetGoodsProducedPerSecond(ownedBuildings, buildingCount);
		maxGoodsConsumedPerSecond = GetMaxGoodsConsumedPerSecond(ownedBuildings, buildingCount);
		chargeProducedPerSecond = GetChargeProducedPerSecond(ownedBuildings, buildingCount, goodsProducedPerSecond, maxGoodsConsumedPerSecond);
		
		Dictionary<string, float> specialistsDroppedPerSecond = new Dictionary<string, float>();
		GenerateSpecialistsDroppedFromBuildings(ownedBuildings, buildingCount, ref specialistsDroppedPerSecond, chargeProducedPerSecond);
		
		// Rarity mode: rates of 0.5 and 0.1 become (int)(0.5/0.5)=1 and (int)(0.5/0.1)=5, so rarer
		// items get larger numbers.
		if(_ChangeProductionRateToRarityRate){
			float greatestMOM = float.MinValue;
			foreach(string key in specialistsDroppedPerSecond.Keys){
				if(specialistsDroppedPerSecond[key] > greatestMOM){
					greatestMOM = specialistsDroppedPerSecond[key];
				}
			}
			List<string> keys = new List<string>(specialistsDroppedPerSecond.Keys);
			foreach(string key in keys){
				specialistsDroppedPerSecond[key] = (int)(greatestMOM / specialistsDroppedPerSecond[key]);
			}
		}
		else if(_productionRateMultiplier != 0) {
			List<string> keys = new List<string> (specialistsDroppedPerSecond.Keys);
			foreach(string key in keys) {
				specialistsDroppedPerSecond[key] = (int)((specialistsDroppedPerSecond[key]) * _productionRateMultiplier);
			}
		}
		return specialistsDroppedPerSecond;
	}
	
	/// <summary>
	/// The three passes run in order and add into the same dictionary. House drops come first, so
	/// the industry and attraction passes can treat those items as inputs that are already being
	/// produced.
	/// </summary>
	void GenerateSpecialistsDroppedFromBuildings(Dictionary<string, ProtoBuilding> ownedBuildings, Dictionary<string, int> buildingCounts, ref Dictionary<string, float> specialistsDroppedPerSecond, float chargeProducedPerSecond){
		// Counts built copies, so charge is split evenly across every house built.
		float houseCount = 0;
		foreach(string key in ownedBuildings.Keys){
			if(ownedBuildings[key] is ProtoHouse){
				houseCount += buildingCounts[key];
			}
		}

		foreach(string key in ownedBuildings.Keys) {
			ProtoHouse protoHouse = ownedBuildings [key] as ProtoHouse;
			if(protoHouse != null){
				// The fraction of one full charge a house of this type receives each second.
				// Example: 12 charge/s, capacity 60, 2 houses gives 0.1.
				float percentCharged = (chargeProducedPerSecond / protoHouse.chargeCapacity / houseCount);
				// Each drop item's share is its dropRate over the table's total. Example: reward
				// amount 2, dropRate 25 of 100, percentCharged 0.1, 3 houses gives 2*0.25*0.1*3 =
				// 0.15 per second.
				float totalChance = protoHouse.harvestDropTable.GetTotalDropRate();
				foreach(ProtoDropItem item in protoHouse.harvestDropTable.dropItems) {
					if(item.dropRate != 0 && item.rewards != null) {
						foreach(ProtoItemAmount reward in item.rewards) {
							// Xp is left out of the drop rates.
							if(reward.item.Equals("Xp")){
								continue;
							}
							if(!specialistsDroppedPerSecond.ContainsKey(reward.item)) {
								specialistsDroppedPerSecond[reward.item] = 0;
							}
							specialistsDroppedPerSecond[reward.item] += (reward.amount * (item.dropRate / totalChance) * percentCharged * buildingCounts[key]);
						}
					}
				}
			}
		}
		

		// Getting attraction drops, sans lootTables
		foreach(string key in ownedBuildings.Keys){
			// Industries other than attractions. Rewards added here count as available inputs for
			// any industry handled later in this loop.
			if(ownedBuildings[key] is ProtoIndustry && !(ownedBuildings[key] is ProtoAttraction)){
				ProtoIndustry attraction = ownedBuildings[key] as ProtoIndustry;
				foreach(string orderOption in attraction.productionOrderOptionIds){
					ProtoProductionOrderOption productionOption = SVProtoDatabase.GetDataByTypeAndId<ProtoProductionOrderOption>(orderOption);
					if(productionOption != null && productionOption.investment.rewards != null && productionOption.investment.costs != null){
						// Becomes the longest time needed to gather any single cost at current
						// rates. Example: 10 of A at 0.5/s and 4 of B at 1/s gives 20s and 4s, so
						// 20s. If any cost item has no rate yet, it resets to 0 and the option is
						// skipped.
						float minimumTime = 0;
						foreach(ProtoItemAmount costItem in productionOption.investment.costs){
							if(specialistsDroppedPerSecond.ContainsKey(costItem.item)){
								float foundTime = (costItem.amount/specialistsDroppedPerSecond[costItem.item]);
								if(minimumTime < foundTime){
									minimumTime = foundTime;
								}
							}else{
								minimumTime = 0;
								break;
							}
						}
						
						if(minimumTime != 0){
							// An order finishes at the slower of its own duration and its
							// input-gathering time. Example: 30s versus 20s gives 1/30 orders per
							// second per building.
							float orderOptionPerSecond = 1f/Math.Max(productionOption.investment.timeInSeconds, minimumTime);
							foreach(ProtoItemAmount rewardAmount in productionOption.investment.rewards){
								if(rewardAmount.item.Equals("Xp")){
									continue;
								}
								// Goods are kept out of the drop rates; they enter only through
								// the charge calculation.
								if(rewardAmount.item.Equals(InventoryHelper.GOODS_ITEM_NAME)){
									continue;
								}
								if(!specialistsDroppedPerSecond.ContainsKey(rewardAmount.item)){
									specialistsDroppedPerSecond[rewardAmount.item] = 0;
								}
								specialistsDroppedPerSecond[rewardAmount.item] += (rewardAmount.amount * orderOptionPerSecond * buildingCounts[key]);
							}
						}
					}else{
						Debug.LogError("Invalid OrderOption: " + orderOption);
					}
				}
			}
		}
		
		// Getting drops from finished attractions, i.e. mastery
		foreach(string key in ownedBuildings.Keys){
			ProtoAttraction attraction = ownedBuildings[key] as ProtoAttraction;
			if(attraction != null){
				float minimumTime = 0;
				// Only the attraction's first order option is used, and only for its costs. The
				// duration comes from the attraction's own investmentData.
				ProtoProductionOrderOption productionOption = SVProtoDatabase.GetDataByTypeAndId<ProtoProductionOrderOption>(attraction.productionOrderOptionIds[0]);
				foreach(ProtoItemAmount costItem in productionOption.investment.costs){
					if(specialistsDroppedPerSecond.ContainsKey(costItem.item)){
						float foundTime = (costItem.amount/specialistsDroppedPerSecond[costItem.item]);
						if(minimumTime < foundTime){
							minimumTime = foundTime;
						}
					}else{
						minimumTime = 0;
						break;
					}
				}
				
				if(minimumTime != 0){
					float orderOptionPerSecond = 1f/Math.Max(attraction.investmentData.timeInSeconds, minimumTime);
					
					ProtoMastery protoMastery = SVProtoDatabase.GetDataByTypeAndId<ProtoMastery>(attraction.protoMasteryTableID);
					// The drop table is the one named by the last mastery bucket.
					ProtoDropTable dropTable = SVProtoDatabase.GetDataByTypeAndId<ProtoDropTable>(protoMastery.buckets[protoMastery.buckets.Length-1].stringValue);
					
					float totalChance = dropTable.GetTotalDropRate();
					foreach(ProtoDropItem item in dropTable.dropItems) {
						if(item.dropRate != 0 && item.rewards != null) {
							foreach(ProtoItemAmount reward in item.rewards) {
								if(reward.item.Equals("Xp")){
									continue;
								}
								
								if(!specialistsDroppedPerSecond.ContainsKey(reward.item)) {
									specialistsDroppedPerSecond[reward.item] = 0;
								}
								// Weighted like house drops, but by the rate of completed orders
								// instead of the charge fraction.
								specialistsDroppedPerSecond[reward.item] += (reward.amount * (item.dropRate / totalChance) * orderOptionPerSecond * buildingCounts[key]);
							}
						}
					}
				}
			}
		}
	}
	
	float GetChargeProducedPerSecond(Dictionary<string, ProtoBuilding> ownedBuildings, Dictionary<string, int> buildingCounts, float goodsProducedPerSecond, float maxGoodsConsumedPerSecond){
		// The share of goods demand that is met, capped at 1. Example: 3 produced against 6
		// consumed gives 0.5.
		float goodsPercent = Math.Min(1f, goodsProducedPerSecond / maxGoodsConsumedPerSecond);
		float chargeProducedPerSecond = 0;
		foreach(string key in ownedBuildings.Keys){
			ProtoBusiness business = ownedBuildings[key] as ProtoBusiness;
			if(business != null){
				// Example: minChargeAmount 10, goodsPercent 0.5, 2 copies, rangeX 3, 2 houses per
				// radius gives 60 per harvest; with 30s between harvests that adds 2 per second.
				float chargePerHarvest = business.minChargeAmount * goodsPercent * buildingCounts[key] * business.areaOfEffect.rangeX * _housesChargedPerAOERadius;
				chargeProducedPerSecond += chargePerHarvest / business.timeBetweenHarvests;
			}
		}
		return chargeProducedPerSecond;
	}
	
	/// <summary>
	/// Counts only businesses funded with goods and assumes each harvests without pause. The
	/// funding amount is truncated to int before dividing.
	/// </summary>
	float GetMaxGoodsConsumedPerSecond(Dictionary<string, ProtoBuilding> ownedBuildings, Dictionary<string, int> buildingCounts){
		float goodsConsumedPerSecond = 0;
		foreach(string key in ownedBuildings.Keys){
			ProtoBusiness business = ownedBuildings[key] as ProtoBusiness;
			if(business != null && business.fundingItemName.Equals(InventoryHelper.GOODS_ITEM_NAME)){
				goodsConsumedPerSecond += ((int)business.fundingItemAmount/(float)business.timeBetweenHarvests) * buildingCounts[key];
			}
		}
		return goodsConsumedPerSecond;
	}
	
	/// <summary>
	/// For each non-attraction industry, only the order option with the most goods per second
	/// counts, times its copies. Example: 10 goods in 60s (0.167/s) beats 25 in 300s (0.083/s). An
	/// industry with no option that yields goods adds nothing.
	/// </summary>
	float GetGoodsProducedPerSecond(Dictionary<string, ProtoBuilding> ownedBuildings, Dictionary<string, int> buildingCounts){
		float goodsProducedPerSecond = 0;
		foreach(string key in ownedBuildings.Keys){
			ProtoIndustry industry = ownedBuildings[key] as ProtoIndustry;
			if(industry != null && !(industry is ProtoAttraction)) {
				float bestGoodsPerSecond = 0f;
				ProtoProductionOrderOption bestOrder = null;
				foreach(string orderOption in industry.productionOrderOptionIds){
					ProtoProductionOrderOption productionOption = SVProtoDatabase.GetDataByTypeAndId<ProtoProductionOrderOption>(orderOption);
					if(productionOption != null && productionOption.investment.rewards != null){
						foreach(ProtoItemAmount rewardAmount in productionOption.investment.rewards){
							if(rewardAmount.item.Equals(InventoryHelper.GOODS_ITEM_NAME)){
								float goodsPerSecond = (int)rewardAmount.amount/(float)productionOption.investment.timeInSeconds;
								if(goodsPerSecond > bestGoodsPerSecond){
									bestGoodsPerSecond = goodsPerSecond;
									bestOrder = productionOption;
								}
							}
						}
					}else{
						Debug.LogError("Invalid OrderOption: " + orderOption);
					}
				}
				
				if(bestOrder != null){
					goodsProducedPerSecond += bestGoodsPerSecond * buildingCounts[key];
				}
			}
		}
		return goodsProducedPerSecond;
	}
	#endregion Building Generator Functions
	
	#region Building Unlock Functions
	/// <summary>
	/// Every owned building starts at one copy, and each cap prerequisite it meets adds
	/// plusCapAmount more. Population is estimated once, from the whole owned set.
	/// </summary>
	Dictionary<string, int> BuildDictionaryOfBuildingCounts(int playerLevel, Dictionary<string, ProtoBuilding> ownedBuildings){
		int population = EstimatePopulation(ownedBuildings);
		
		Dictionary<string, int> buildingCount = new Dictionary<string, int>();
		
		foreach(string key in ownedBuildings.Keys){
			buildingCount[key] = 1;
			ProtoPlusCapPreReq[] preReqs = ownedBuildings[key].capPreReqs;
			ProtoUpgradeableBuilding upgradeable = ownedBuildings[key] as ProtoUpgradeableBuilding;
			if(upgradeable != null && upgradeable.level != 1){
				// An upgraded building uses the cap prerequisites of its level-1 version, found by
				// replacing the last occurrence of its level number and everything after it with
				// "1": "Shop_L12" at level 12 becomes "Shop_L1". When the number isn't found, the
				// count stays at 1.
				int indexOfVersionNumber = upgradeable.id.LastIndexOf(upgradeable.level.ToString());
				if(indexOfVersionNumber < 0){
					Debug.LogError("Bad level - building " + upgradeable.id + " claims to be level "+ upgradeable.level);
					continue;
				}
				string baseBuildingId = upgradeable.id.Substring(0, indexOfVersionNumber) + "1";
				upgradeable = SVProtoDatabase.GetDataByTypeAndId<ProtoUpgradeableBuilding>(baseBuildingId);
				preReqs = upgradeable.capPreReqs;
			}
			
			if(preReqs != null){
				foreach(ProtoPlusCapPreReq plusCapInfo in preReqs) {
					if(MeetsPreReqInfo(plusCapInfo.plusCapPreReq, playerLevel, population, ownedBuildings)){
						buildingCount[key] += plusCapInfo.plusCapAmount;
					}
				}
			}
		}
		
		return buildingCount;
	}
	
	Dictionary<string, ProtoBuilding> BuildDictionaryOfOwnedBuildings(int playerLevel){
		Dictionary<string, ProtoBuilding> ownedBuildingsDictionary = new Dictionary<string, ProtoBuilding>();
		
		//Needs to be atomic/repeat because unlocking ProtoStorage enables more ProtoHouses to unlock, etc
		int population = 0;
		// Storage and houses are checked against the population from the previous pass (0 at
		// first). Businesses and industries see the population after this pass's houses. The loop
		// ends once a whole pass adds nothing.
		while(true){
			bool addedBuilding = false;
			addedBuilding |= FindBuildingOfTypeAndAddThemToOwned<ProtoStorage>(playerLevel, population, ref ownedBuildingsDictionary);
			addedBuilding |= FindBuildingOfTypeAndAddThemToOwned<ProtoHouse>(playerLevel, population, ref ownedBuildingsDictionary);
			population = EstimatePopulation(ownedBuildingsDictionary);
			addedBuilding |= FindBuildingOfTypeAndAddThemToOwned<ProtoBusiness>(playerLevel, population, ref ownedBuildingsDictionary);
			addedBuilding |= FindBuildingOfTypeAndAddThemToOwned<ProtoIndustry>(playerLevel, population, ref ownedBuildingsDictionary);
			if(!addedBuilding)
				break;
		}
		return ownedBuildingsDictionary;
	}
	
	/// <summary>
	/// Copies the database dictionary so entries can be removed without touching it. For
	/// upgradeable types, only level-1 entries are kept as chain starts, and each is climbed as
	/// high as it can be owned. Other types are added as they stand if not already owned and
	/// ownable.
	/// </summary>
	private bool FindBuildingOfTypeAndAddThemToOwned<T>(int playerLevel, int population, ref Dictionary<string, ProtoBuilding> ownedBuildings) where T : class {
		bool addedBuilding = false;
		Dictionary<string, T> protoBuildings = new Dictionary<string, T>(SVProtoDatabase.GetDataByType<T>(true));
		
		if(typeof(T).IsSubclassOf(typeof(ProtoUpgradeableBuilding))) {
			ProtoUpgradeableBuilding protoBuilding;
			List<string> keysToRemove = new List<string>();
			foreach(string buildingKey in protoBuildings.Keys) {
				protoBuilding = protoBuildings[buildingKey] as ProtoUpgradeableBuilding;
				if(protoBuilding.level != 1) {
					keysToRemove.Add(buildingKey);
				}
			}
			foreach(string key in keysToRemove) {
				protoBuildings.Remove(key);
			}
			
			// The town hall is handled before the other chains so that, within this same pass,
			// buildings requiring it can already find it.
			if(!ownedBuildings.ContainsKey(TOWN_HALL_KEY) && protoBuildings.ContainsKey(TOWN_HALL_KEY)) {
				protoBuilding = protoBuildings[TOWN_HALL_KEY] as ProtoUpgradeableBuilding;
				addedBuilding |= UpgradeBuildingAndAddToOwned(playerLevel, population, protoBuilding, ref ownedBuildings);
				protoBuildings.Remove(TOWN_HALL_KEY);
			}
			
			foreach(string buildingKey in protoBuildings.Keys) {
				protoBuilding = protoBuildings[buildingKey] as ProtoUpgradeableBuilding;
				addedBuilding |= UpgradeBuildingAndAddToOwned(playerLevel, population, protoBuilding, ref ownedBuildings);
			}
		}
		else {
			foreach(string buildingKey in protoBuildings.Keys) {
				ProtoBuilding protoBuilding = (protoBuildings[buildingKey] as ProtoBuilding);
				if(!ownedBuildings.ContainsKey(buildingKey) && CanOwnBuilding(protoBuilding, playerLevel, population, ownedBuildings)) {
					ownedBuildings.Add(buildingKey, protoBuilding);
					addedBuilding = true;
				}
			}
		}
		return addedBuilding;
	}
	
	
	/// <summary>
	/// Walks the nextLevelId chain from the given level while each level can be owned, and keeps
	/// the last one that could. It returns true only when that level's id is newly added, which is
	/// what lets the loop in BuildDictionaryOfOwnedBuildings end. If even the first level fails,
	/// nothing changes.
	/// </summary>
	private bool UpgradeBuildingAndAddToOwned(int playerLevel, int population, ProtoUpgradeableBuilding protoBuilding, ref Dictionary<string, ProtoBuilding> ownedBuildings){
		string startingBuildingId = protoBuilding.id;
		ProtoUpgradeableBuilding lastBuildingSeen = null;
		while(protoBuilding != null){
			if(CanOwnBuilding(protoBuilding, playerLevel, population, ownedBuildings)){
				lastBuildingSeen = protoBuilding;
			}else{
				break;
			}
			if(protoBuilding.nextLevelId == null)
				break;
			protoBuilding = SVProtoDatabase.GetDataByTypeAndId<ProtoUpgradeableBuilding>(protoBuilding.nextLevelId);
		}
		
		if(lastBuildingSeen != null && !ownedBuildings.ContainsKey(lastBuildingSeen.id)) {
			if(ownedBuildings.ContainsKey(startingBuildingId)){
				ownedBuildings.Remove(startingBuildingId);
			}
			// Any intermediate level of the chain already owned is replaced as well.
			ProtoUpgradeableBuilding chainBuilding = SVProtoDatabase.GetDataByTypeAndId<ProtoUpgradeableBuilding>(startingBuildingId);
			while(chainBuilding != null && chainBuilding.id != lastBuildingSeen.id){
				ownedBuildings.Remove(chainBuilding.id);
				if(chainBuilding.nextLevelId == null)
					break;
				chainBuilding = SVProtoDatabase.GetDataByTypeAndId<ProtoUpgradeableBuilding>(chainBuilding.nextLevelId);
			}
			ownedBuildings.Add(lastBuildingSeen.id, lastBuildingSeen as ProtoBuilding);
			return true;
		}
		return false;
	}
	
	private bool CanOwnBuilding(ProtoBuilding building, int playerLevel, int population, Dictionary<string, ProtoBuilding> ownedBuildings){
		// A building hidden from the market is rejected unless it is upgradeable above level 1, so
		// higher levels can stay off the market yet still be reached through upgrades.
		if(!building.ShowInMarket()) {
			ProtoUpgradeableBuilding upgradeableBuilding = building as ProtoUpgradeableBuilding;
			if(upgradeableBuilding == null || upgradeableBuilding.level == 1) {
				return false;
			}
		}
		
		
		if(building.investmentData.unlockPreReq != null) {
			// Every unlock prerequisite must pass; the first failure rejects the building.
			foreach(ProtoPreReqInfo info in building.investmentData.unlockPreReq.infos) {
				if(!MeetsPreReqInfo(info, playerLevel, population, ownedBuildings)) {
					return false;
				}
			}
		}
		return true;
	}
	
	/// <summary>
	/// Only player-level, building and population kinds can fail; any other kind passes.
	/// </summary>
	private bool MeetsPreReqInfo(ProtoPreReqInfo preReq, int playerLevel, int population, Dictionary<string, ProtoBuilding> ownedBuildings){
		if(preReq.Kind == PreReqKind.PlayerLevel && preReq.Count > playerLevel) {
			return false;
		}
		if(preReq.Kind == PreReqKind.Building && !ContainsBuildingOrLowerLevel(preReq.Id, ownedBuildings)) {
			return false;
		}
		if(preReq.Kind == PreReqKind.Population && preReq.Count > population) {
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Checks the given id and then each later level along nextLevelId, so owning an upgraded
	/// version meets a requirement on an earlier level. An id not found in the database logs an
	/// error and fails.
	/// </summary>
	private bool ContainsBuildingOrLowerLevel(string buildingKey, Dictionary<string, ProtoBuilding> ownedBuildings){
		ProtoBuilding startingBuilding = SVProtoDatabase.GetDataByTypeAndId<ProtoBuilding>(buildingKey);
		if(startingBuilding != null) {
			while(startingBuilding != null) {
				if(ownedBuildings.ContainsKey(startingBuilding.id)) {
					return true;
				}
				ProtoUpgradeableBuilding asUpgradeableBuilding = startingBuilding as ProtoUpgradeableBuilding;
				if(asUpgradeableBuilding != null) {
					if(asUpgradeableBuilding.nextLevelId == null) {
						break;
					}
					startingBuilding = SVProtoDatabase.GetDataByTypeAndId<ProtoBuilding>(asUpgradeableBuilding.nextLevelId);
				}
				else {
					break;
				}
			}
		}
		else {
			Debug.LogError("Invalid Building!");
			return false;
		}
		return false;
	}
	
	/// <summary>
	/// Adds GetMaxPopulation once per owned house type, without multiplying by building counts.
	/// </summary>
	private int EstimatePopulation(Dictionary<string, ProtoBuilding> ownedBuildings){
		int population = 0;
		foreach(string key in ownedBuildings.Keys){
			ProtoHouse house = ownedBuildings[key] as ProtoHouse;
			if(house != null){
				population += house.GetMaxPopulation();
			}
		}
		return population;
	}
	#endregion Building Unlock Functions
}
