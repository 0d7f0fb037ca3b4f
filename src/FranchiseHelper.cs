/*
 * Static helpers for the franchise feature. They read runtime flags and proto settings, price and
 * carry out purchases of franchises, member slots and listing refreshes, fund franchise members
 * and collect their coin rewards, track weekly earnings, open the franchise dialogs and send
 * franchise push notifications. The purchase and funding methods share one pattern: check the
 * inventory, and when it falls short, pass the cost to InventoryHelper.OutOfResources with a
 * success delegate that calls the same method again, so every check runs afresh once the resources
 * are obtained. Franchise and member state is read and changed through
 * FranchiseDataManager.Instance, which most methods dereference without a null check. Rewards move
 * in two steps: funding stores a coin reward on the member, and collecting moves it into the
 * inventory as far as capacity allows, leaving any leftover on the member.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Dravalin;
using Wellezo.Dravalin.ZLocalization;

public static class FranchiseHelper
{
	/// <summary>
	/// Runtime config key read by IsListingsAvailable; when the key is absent the property returns
	/// true.
	/// </summary>
	private const string zrtFranchiseListingsEnabled = "FranchiseListingsEnabled";

	/// <summary>
	/// Runtime config key read by FranchiseListingsPollingTimeSeconds; when the key is absent the
	/// property returns 2.
	/// </summary>
	private const string zrtFranchiseListingsPollingTimeSeconds = "FranchiseListingsPollingTimeSeconds";

	/// <summary>
	/// Runtime config key read by IsLeaderboardsAvailable; when the key is absent the property
	/// returns true.
	/// </summary>
	private const string zrtFranchiseLeaderboardsEnabled = "FranchiseLeaderboardsEnabled";

	/// <summary>
	/// Dialog proto ids. The Open methods below pass the same strings as literals, so a rename has
	/// to change both places.
	/// </summary>
	public const string FRANCHISE_PURCHASE_DIALOG_NAME = "FranchisePurchaseDialog";

	public const string FRANCHISE_NAME_DIALOG_NAME = "FranchiseNameDialog";

	public const string FRANCHISE_LISTINGS_DIALOG_NAME = "FranchiseRequestsDialog";

	public const string FRANCHISE_CELEBRATION_DIALOG_NAME = "FranchiseNamingCelebrationDialog";

	public const string FRANCHISE_HQ_DIALOG_NAME = "FranchiseHQDialog";

	/// <summary>
	/// True only when both franchise singletons exist. Most helpers here dereference
	/// FranchiseDataManager.Instance directly and will throw if it is missing.
	/// </summary>
	public static bool IsFeatureAvailable
	{
		get
		{
			return FranchiseDataManager.Instance != null && FranchiseBlobLoadingManager.Instance != null;
		}
	}

	public static bool IsListingsAvailable
	{
		get
		{
			return SVZRuntime.GetOrDefault(zrtFranchiseListingsEnabled, true);
		}
	}

	public static int FranchiseListingsPollingTimeSeconds
	{
		get
		{
			return SVZRuntime.GetOrDefault(zrtFranchiseListingsPollingTimeSeconds, 2);
		}
	}

	public static bool IsLeaderboardsAvailable
	{
		get
		{
			return SVZRuntime.GetOrDefault(zrtFranchiseLeaderboardsEnabled, true);
		}
	}

	/// <summary>
	/// Concatenates the two ids with no separator, so player "P1" and entity "E7" give "P1E7".
	/// PurchaseFranchise builds ids this way from the local player id.
	/// </summary>
	public static string GenerateFranchiseId(string playerId, string entityId)
	{
		return string.Format("{0}{1}", playerId, entityId);
	}

	/// <summary>
	/// A targeted listing id is the franchise id, two underscores and the target player, such as
	/// "F1__P2". With a null or empty target it is the franchise id plus the letter g, such as
	/// "F1g".
	/// </summary>
	public static string GenerateListingId(FranchiseDataModel model, string playerId, string targetPlayerId = null)
	{
		if (!string.IsNullOrEmpty(targetPlayerId))
		{
			return string.Format("{0}__{1}", model.Id, targetPlayerId);
		}
		return string.Format("{0}g", model.Id);
	}

	/// <summary>
	/// Builds the id list shown by the purchase dialog. It gathers world entities for every
	/// business proto, using a HashSet so an entity reached through two protos is counted once. It
	/// then keeps entities that have a FranchiseMember component not already registered with the
	/// data manager, and a ConstructableBuilding whose Active flag is false. Ids with no player
	/// franchise come first and ids with one come after. Within each group the order follows
	/// HashSet enumeration, which is not defined.
	/// </summary>
	public static List<string> GetAllEntityIdsSortedByNotFranchised()
	{
		SODictionary<ProtoBusiness> businesses = SVProtoDatabase.GetSODictionaryByType<ProtoBusiness>(true);
		HashSet<GameObject> entities = new HashSet<GameObject>();
		foreach (string key in businesses.Keys)
		{
			entities.UnionWith(SVEntitiesManager.GetWorldEntitiesByProtoId(key));
		}
		List<string> notFranchised = new List<string>();
		List<string> franchised = new List<string>();
		foreach (GameObject entity in entities)
		{
			FranchiseMember franchiseMember = entity.GetComponent<FranchiseMember>();
			// Skips entities that can't be franchise members and those whose FranchiseMember is
			// already tracked by the data manager.
			if (franchiseMember == null || FranchiseDataManager.Instance.FranchiseMembers.Contains(franchiseMember))
			{
				continue;
			}
			string entityIdByEntity = SVEntitiesManager.Instance.GetEntityIdByEntity(entity);
			ConstructableBuilding constructableBuilding = entity.GetComponent<ConstructableBuilding>();
			// Entities without a ConstructableBuilding, and those whose building is Active, are
			// left out of both lists.
			if (constructableBuilding == null || constructableBuilding.Active)
			{
				continue;
			}
			if (FranchiseDataManager.Instance.GetPlayerFranchiseByEntityId(entityIdByEntity) == null)
			{
				notFranchised.Add(entityIdByEntity);
			}
			else
			{
				franchised.Add(entityIdByEntity);
			}
		}
		// Appending the franchised ids after the unfranchised ones produces the "not franchised
		// first" ordering in a single list.
		notFranchised.AddRange(franchised);
		return notFranchised;
	}

	/// <summary>
	/// Returns the blocked-player list from SocialManager with the local player's id appended, so
	/// matchmaking never offers the player their own listing.
	/// </summary>
	public static List<string> GetPlayerIdsExcludedFromMatchmaking()
	{
		List<string> blockedPlayerIdsAsStrings = SocialManager.Instance.GetBlockedPlayerIdsAsStrings();
		blockedPlayerIdsAsStrings.Add(SVGameManager.PlayerIDString);
		return blockedPlayerIdsAsStrings;
	}

	/// <summary>
	/// Lists the ids of business protos whose investment unlock prerequisite is currently met.
	/// Protos with no investmentData or no unlockPreReq are left out. The enumerator is walked by
	/// hand and disposed in the finally block, even when the return exits the loop.
	/// </summary>
	public static List<string> GetProtoIdsValidToAcceptFranchise()
	{
		SODictionary<ProtoBusiness> businesses = SVProtoDatabase.GetSODictionaryByType<ProtoBusiness>(true);
		List<string> list = new List<string>();
		IEnumerator<KeyValuePair<string, object>> enumerator = businesses.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<string, object> current = enumerator.Current;
				ProtoBusiness protoBusiness = current.Value as ProtoBusiness;
				if (protoBusiness != null && protoBusiness.investmentData != null && protoBusiness.investmentData.unlockPreReq != null && protoBusiness.investmentData.unlockPreReq.Met(true))
				{
					list.Add(protoBusiness.id);
				}
			}
			return list;
		}
		finally
		{
			((IDisposable)enumerator)?.Dispose();
		}
	}

	/// <summary>
	/// Succeeds only when the entity exists, carries an SVDataScript with a non-empty proto
	/// instance name, and that name resolves to a ProtoBusiness. protoId is filled as soon as the
	/// name is found, so it can be non-null even when the method returns false because the proto is
	/// not a business.
	/// </summary>
	public static bool IsEntityIdValidToFranchise(string entityId, out string protoId)
	{
		GameObject entityByEntityId = SVEntitiesManager.Instance.GetEntityByEntityId(entityId);
		if (entityByEntityId == null)
		{
			protoId = null;
			return false;
		}
		SVDataScript component = entityByEntityId.GetComponent<SVDataScript>();
		if (component == null || string.IsNullOrEmpty(component.ProtoInstanceName))
		{
			protoId = null;
			return false;
		}
		protoId = component.ProtoInstanceName;
		return SVProtoDatabase.GetDataByTypeAndId<ProtoBusiness>(protoId) != null;
	}

	/// <summary>
	/// The settings getters below cast the value returned by SVProtoDatabase.GetSetting for the
	/// named key to the stated type.
	/// </summary>
	public static int GetMaxMemberCountForFranchise()
	{
		return (int)SVProtoDatabase.GetSetting("Franchises_MaxMemberCount");
	}

	public static int GetInitialMemberCount()
	{
		return (int)SVProtoDatabase.GetSetting("Franchises_InitialMemberCount");
	}

	public static float GetCoinCostPerMemberMultiplier()
	{
		return (float)SVProtoDatabase.GetSetting("Franchises_CoinCostPerMemberMultiplier");
	}

	public static int GetRecommendedListingsRefreshTimeSeconds()
	{
		return (int)SVProtoDatabase.GetSetting("Franchises_RecommendedListingsRefreshTimeSeconds");
	}

	public static int GetHCCostToRefreshListings()
	{
		return (int)SVProtoDatabase.GetSetting("Franchises_HCCostToRefreshRecommendedListings");
	}

	/// <summary>
	/// Looks up the franchise definition through the business proto's franchiseDefId and returns
	/// its initial purchase costs. Returns null and logs when either proto is missing; the purchase
	/// methods treat null as "do nothing".
	/// </summary>
	public static ProtoItemAmount[] GetPurchaseCostForFranchise(string protoId)
	{
		ProtoBusiness business = SVProtoDatabase.GetDataByTypeAndId<ProtoBusiness>(protoId);
		if (business == null)
		{
			UnityEngine.Debug.LogError("Couldn't buy franchise for proto id " + protoId + " because no ProtoBusiness data could be found with that id!");
			return null;
		}
		ProtoFranchiseDef franchiseDef = SVProtoDatabase.GetDataByTypeAndId<ProtoFranchiseDef>(business.franchiseDefId);
		if (franchiseDef == null)
		{
			UnityEngine.Debug.LogError("Couldn't buy franchise for proto id " + protoId + " because no ProtoFranchiseDef data could be found with the franchise def id " + business.franchiseDefId + " !");
			return null;
		}
		return franchiseDef.initialPurchaseCosts;
	}

	/// <summary>
	/// Only makes sure the player holds the franchise cost; it removes nothing. When the items are
	/// already there, purchaseSuccess runs at once with 0 hard currency. When they are not, the
	/// out-of-resources flow is opened. When the cost can't be resolved, no callback runs at all.
	/// </summary>
	public static void PurchaseResourcesForFranchise(string protoId, OORSuccessHandler purchaseSuccess, OORCancelHandler purchaseReset, OORCancelHandler purchaseCancel = null)
	{
		ProtoItemAmount[] purchaseCostForFranchise = GetPurchaseCostForFranchise(protoId);
		if (purchaseCostForFranchise != null)
		{
			if (!InventoryHelper.CheckItems(purchaseCostForFranchise))
			{
				// Wraps the optional cancel handler so OutOfResources always receives a non-null
				// delegate, even when the caller passed none.
				OORCancelHandler purchaseCancel2 = delegate
				{
					if (purchaseCancel != null)
					{
						purchaseCancel();
					}
				};
				InventoryHelper.OutOfResources(purchaseCostForFranchise, true, false, "Purchase Resources for Franchise of " + protoId, purchaseSuccess, purchaseReset, purchaseCancel2);
			}
			else if (purchaseSuccess != null)
			{
				purchaseSuccess(0, null);
			}
		}
	}

	/// <summary>
	/// Removes the franchise cost, then validates the entity and creates the franchise under an id
	/// built from the local player and entity ids. The entity check overwrites protoId with the
	/// entity's own proto name, so the franchise is created with the entity's proto rather than the
	/// id that was priced. When resources are short, the retry delegate re-enters this method with
	/// the original arguments.
	/// </summary>
	public static void PurchaseFranchise(string protoId, string entityId, string name, OORSuccessHandler purchaseSuccess, OORCancelHandler resetState)
	{
		ProtoItemAmount[] purchaseCostForFranchise = GetPurchaseCostForFranchise(protoId);
		if (purchaseCostForFranchise != null)
		{
			if (InventoryHelper.CheckItems(purchaseCostForFranchise))
			{
				InventoryHelper.RemoveItems(purchaseCostForFranchise, "Purchase Franchise of " + protoId, HudResourceUpdateActionType.Instant, string.Empty, null);
				if (!IsEntityIdValidToFranchise(entityId, out protoId))
				{
					UnityEngine.Debug.LogError("Couldn't buy franchise for entity id " + entityId + " because it is not a valid ProtoBusiness");
				}
				else
				{
					string franchiseID = GenerateFranchiseId(SVGameManager.PlayerIDString, entityId);
					FranchiseDataModel franchiseDataModel = FranchiseDataManager.Instance.CreateFranchise(franchiseID, protoId, name, null, entityId);
					if (franchiseDataModel == null)
					{
						UnityEngine.Debug.LogError("Couldn't create franchise!");
					}
					FranchiseStats.RaiseFranchiseCreated(franchiseDataModel);
					if (purchaseSuccess != null)
					{
						purchaseSuccess(0, null);
					}
				}
			}
			else
			{
				// The delegate ignores hcSpent and missingItems; re-entering PurchaseFranchise
				// repeats the inventory check against the updated inventory.
				OORSuccessHandler purchaseCallback = delegate(int hcSpent, List<ProtoItemAmount> missingItems)
				{
					PurchaseFranchise(protoId, entityId, name, purchaseSuccess, resetState);
				};
				InventoryHelper.OutOfResources(purchaseCostForFranchise, true, false, "Purchase Franchise of " + protoId, purchaseCallback, resetState);
			}
		}
	}

	/// <summary>
	/// Returns the Hearts price of the next member slot, or -1 when the franchise or business proto
	/// is missing. memberAdjust is subtracted only when the member count is larger: count 3 with
	/// adjust 1 prices two members, while count 1 with adjust 1 still uses 1. With 10 initial
	/// Hearts, 5 Hearts per level, 2 members and a multiplier of 1.5, the result is (int)(1.5 * (10
	/// + 10)) = 30.
	/// </summary>
	public static int GetNextMemberCostForFranchise(string franchiseID, int memberAdjust = 0)
	{
		FranchiseDataModel franchise = null;
		if (!FranchiseDataManager.Instance.TryGetFranchiseById(franchiseID, out franchise))
		{
			return -1;
		}
		ProtoBusiness business = SVProtoDatabase.GetDataByTypeAndId<ProtoBusiness>(franchise.ProtoId);
		if (business == null)
		{
			return -1;
		}
		ProtoFranchiseDef franchiseDef = SVProtoDatabase.GetDataByTypeAndId<ProtoFranchiseDef>(business.franchiseDefId);
		if (franchiseDef == null)
		{
			// Without a franchise definition, the price falls back to the Coins entry of the
			// business investment costs.
			return business.investmentData.costs.GetItemCount(InventoryHelper.COINS_ITEM_NAME);
		}
		int memberCount = (franchise.Members.Count > memberAdjust) ? (franchise.Members.Count - memberAdjust) : franchise.Members.Count;
		int initialHearts = franchiseDef.initialPurchaseCosts.GetItemCount("Hearts");
		int membersHearts = franchiseDef.newMemberCostPerLevel.GetItemCount("Hearts") * memberCount;
		return (int)(GetCoinCostPerMemberMultiplier() * (float)(initialHearts + membersHearts));
	}

	/// <summary>
	/// Buys one member slot for Hearts. The slot is created first and the Hearts are removed only
	/// after creation succeeds, so a failed creation leaves the inventory untouched and calls
	/// cancelCallback. Nothing happens, and no callback runs, when the franchise or its business
	/// proto can't be found. purchaseCallback is invoked without a null check.
	/// </summary>
	public static void PurchaseMember(string franchiseID, OORSuccessHandler purchaseCallback, OORCancelHandler resetCallback, OORCancelHandler cancelCallback)
	{
		FranchiseDataModel franchise = null;
		if (FranchiseDataManager.Instance.TryGetFranchiseById(franchiseID, out franchise))
		{
			ProtoBusiness business = SVProtoDatabase.GetDataByTypeAndId<ProtoBusiness>(franchise.ProtoId);
			if (business != null)
			{
				int nextMemberCostForFranchise = GetNextMemberCostForFranchise(franchiseID);
				ProtoItemAmount protoItemAmount = new ProtoItemAmount("Hearts", nextMemberCostForFranchise);
				if (InventoryHelper.CheckItem("Hearts", nextMemberCostForFranchise))
				{
					if (FranchiseDataManager.Instance.CreateFranchiseMember(franchiseID))
					{
						InventoryHelper.RemoveItem(protoItemAmount, "Franchise Purchase Member", HudResourceUpdateActionType.Instant);
						FranchiseStats.RaiseFranchiseMemberCreated(franchise);
						purchaseCallback(0, null);
					}
					else
					{
						LogFranchiseError("Failed to purchase a new member slot despite having available resources!", franchiseID);
						if (cancelCallback != null)
						{
							cancelCallback();
						}
					}
				}
				else
				{
					// After the player obtains the missing Hearts, this retry repeats the whole
					// purchase, including recomputing the price.
					OORSuccessHandler purchaseCallback2 = delegate(int hcSpent, List<ProtoItemAmount> missingResources)
					{
						PurchaseMember(franchiseID, purchaseCallback, resetCallback, cancelCallback);
					};
					InventoryHelper.OutOfResources(protoItemAmount, false, "Franchise Purchase Member", purchaseCallback2, resetCallback, cancelCallback);
				}
			}
		}
	}

	/// <summary>
	/// Charges the configured hard-currency refresh cost through HardCurrencyHelper, which drives
	/// the three handlers.
	/// </summary>
	public static void PurchaseListingRefresh(HCRemoveSuccessHandler onPurchase, HCRemoveCancelHandler onReset, HCRemoveCancelHandler onCancel)
	{
		int hCCostToRefreshListings = GetHCCostToRefreshListings();
		HardCurrencyHelper.TryRemoveHC(hCCostToRefreshListings, "FranchiseListingRefresh", onPurchase, onReset, onCancel);
	}

	/// <summary>
	/// Funds one member. FundFranchiseMember is called before the cost is removed, so a failure
	/// leaves the inventory untouched. On success the cost is taken, the non-coin harvest loot is
	/// granted right away, and the coin reward is stored on the member for a later collect. The
	/// push notification, the funded stat and the hard-currency economy tracking all run only when
	/// sendPushNotif is true and the franchise is found.
	/// </summary>
	public static void Fund(string franchiseID, string pid, OORSuccessHandler purchaseCallback, OORCancelHandler resetCallback, OORCancelHandler cancelCallback, bool sendPushNotif = true, Vector3? textPosition = default(Vector3?), int hardCashSpent = 0)
	{
		ProtoItemAmount[] costToFund = GetCostToFund(franchiseID);
		if (InventoryHelper.CheckItems(costToFund))
		{
			ProtoItemAmount franchiseCoinsReward = GetFranchiseCoinsReward(franchiseID, pid);
			if (FranchiseDataManager.Instance.FundFranchiseMember(franchiseID, pid, SVTime.CurrentTime, franchiseCoinsReward))
			{
				InventoryHelper.RemoveItems(costToFund, "Franchise Supply Member", HudResourceUpdateActionType.Instant, string.Empty, null);
				ProtoItemAmount[] franchiseFundRewards = GetFranchiseFundRewards(franchiseID, pid);
				if (franchiseFundRewards != null)
				{
					InventoryHelper.AddItems(franchiseFundRewards, "Franchise Supply Member Reward");
				}
				if (textPosition.HasValue)
				{
					// The fly-off text shows only the Goods part of the funding cost.
					int itemCount = costToFund.GetItemCount(InventoryHelper.GOODS_ITEM_NAME);
					ShowFlyoffText(itemCount, textPosition.Value);
				}
				FranchiseDataModel franchise = null;
				if (sendPushNotif && FranchiseDataManager.Instance.TryGetFranchiseById(franchiseID, out franchise))
				{
					FranchiseSuppliedPushNotif(franchise, pid);
					FranchiseStats.RaiseFranchiseMemberFunded(franchise, pid);
					if (hardCashSpent > 0)
					{
						StatManager.Instance.TrackEconomy(hardCashSpent, InventoryHelper.HC_ITEM_NAME, "outflow", "fund_franchisee", "franchisor", "buythrough_resources", franchise.Name);
					}
				}
				if (purchaseCallback != null)
				{
					purchaseCallback(0, null);
				}
			}
			else
			{
				LogFranchiseError("Funding franchise failed even with costs covered!", franchiseID, pid);
				if (cancelCallback != null)
				{
					cancelCallback();
				}
			}
		}
		else
		{
			// The retry forwards hcSpent as hardCashSpent, so hard currency spent in the
			// out-of-resources flow is tracked once funding succeeds.
			OORSuccessHandler purchaseCallback2 = delegate(int hcSpent, List<ProtoItemAmount> missingItems)
			{
				Fund(franchiseID, pid, purchaseCallback, resetCallback, cancelCallback, sendPushNotif, textPosition, hcSpent);
			};
			InventoryHelper.OutOfResources(costToFund, false, "Franchise Supply Member", purchaseCallback2, resetCallback, cancelCallback);
		}
	}

	/// <summary>
	/// Adds amt to the local player's score on the current franchise leaderboard; failures are only
	/// logged by LeaderboardIncrementCallback.
	/// </summary>
	public static void IncrementLB(int amt)
	{
		Wellezo.Dravalin.LeaderboardsV2.IncrementScore(SVGameManager.PlayerIDString, CVMLeaderboards.CurrentFranchiseLeaderboardName, amt, "bronze-3", null, LeaderboardIncrementCallback);
	}

	private static void LeaderboardIncrementCallback(Wellezo.Dravalin.LeaderboardsV2.CallbackArgs<Wellezo.Dravalin.LeaderboardsV2Model.GenericDataModel> data)
	{
		// Any nonzero Result counts as an error.
		if (data.Result != 0)
		{
			UnityEngine.Debug.LogError("Error incrementing leaderboard: " + data);
		}
	}

	/// <summary>
	/// Funds every member that GetCostToFundAll counts, meaning those in the Accepted state with no
	/// pending reward. When none qualify, it returns without calling any callback. The combined
	/// cost is removed up front, and each member is then funded one at a time; failures are only
	/// logged. Non-coin rewards are gathered and granted in a single AddItems call after
	/// purchaseCallback has run.
	/// </summary>
	public static void FundAllMembers(string franchiseID, OORCancelHandler purchaseCallback, OORCancelHandler resetCallback, OORCancelHandler cancelCallback, bool sendPushNotif = true, Vector3? textPosition = default(Vector3?))
	{
		int fundableMembers = 0;
		ProtoItemAmount[] costToFundAll = GetCostToFundAll(franchiseID, out fundableMembers);
		if (fundableMembers != 0)
		{
			if (InventoryHelper.CheckItems(costToFundAll))
			{
				InventoryHelper.RemoveItems(costToFundAll, "Franchise Fund All", HudResourceUpdateActionType.Instant, string.Empty, null);
				List<ProtoItemAmount> list = new List<ProtoItemAmount>();
				FranchiseDataModel model = null;
				// The return value is ignored. This relies on GetCostToFundAll having already
				// found the franchise, because fundableMembers stays 0 otherwise.
				FranchiseDataManager.Instance.TryGetFranchiseById(franchiseID, out model);
				for (int i = 0; i < model.Members.Count; i++)
				{
					FranchiseMemberDataModel franchiseMemberDataModel = model.Members[i];
					// Same eligibility test as GetCostToFundAll, so the members funded here match
					// the cost that was charged.
					if (FranchiseMemberState.Accepted == franchiseMemberDataModel.State && franchiseMemberDataModel.RemainingReward == null)
					{
						string owner = model.Members[i].Owner;
						ProtoItemAmount franchiseCoinsReward = GetFranchiseCoinsReward(franchiseID, owner);
						bool funded = FranchiseDataManager.Instance.FundFranchiseMember(franchiseID, owner, SVTime.CurrentTime, franchiseCoinsReward);
						if (funded)
						{
							ProtoItemAmount[] franchiseFundRewards = GetFranchiseFundRewards(franchiseID, owner);
							if (franchiseFundRewards != null)
							{
								list.AddRange(franchiseFundRewards);
							}
							if (sendPushNotif)
							{
								FranchiseSuppliedPushNotif(model, model.Members[i].Owner);
							}
							FranchiseStats.RaiseFranchiseMemberFunded(model, owner);
						}
						else
						{
							LogFranchiseError("Funding franchise failed even with costs covered!", franchiseID, owner);
						}
					}
				}
				if (purchaseCallback != null)
				{
					purchaseCallback();
				}
				InventoryHelper.AddItems(list, "Franchise Supply Member Reward");
				if (textPosition.HasValue)
				{
					int itemCount = costToFundAll.GetItemCount(InventoryHelper.GOODS_ITEM_NAME);
					ShowFlyoffText(itemCount, textPosition.Value);
				}
			}
			else
			{
				// The retry does not forward hcSpent, so FundAllMembers tracks no hard-currency
				// spend.
				OORSuccessHandler purchaseCallback2 = delegate(int hcSpent, List<ProtoItemAmount> missingItems)
				{
					FundAllMembers(franchiseID, purchaseCallback, resetCallback, cancelCallback, sendPushNotif, textPosition);
				};
				InventoryHelper.OutOfResources(costToFundAll, false, "Franchise Fund All", purchaseCallback2, resetCallback, cancelCallback);
			}
		}
	}

	/// <summary>
	/// Collects one member's pending coin reward, capped by how much the inventory can take. With
	/// 100 pending and room for 60, the player gets 60, earnings grow by 60, the harvest-fail
	/// message shows, and 40 stays on the member. When there is no room at all, the message shows
	/// and the member's reward is left unchanged. textPosition is not read.
	/// </summary>
	public static void CollectFromMember(string franchiseId, string pid, Vector3? dooberViewportPosition = default(Vector3?), Vector3? textPosition = default(Vector3?))
	{
		bool hasRemainingReward = false;
		ProtoItemAmount franchiseCoinsReward = GetFranchiseCoinsReward(franchiseId, pid, out hasRemainingReward);
		// A null reward means the franchise or member lookup failed and is logged. A non-null
		// reward without the pending flag means the member has nothing waiting, and the method
		// returns quietly.
		if (!hasRemainingReward)
		{
			if (franchiseCoinsReward == null)
			{
				FranchiseDataManager.Instance.LogError("Critical error finding a franchise to get rewards from! Franchise Id : " + franchiseId);
			}
			return;
		}
		int amountAdded = InventoryHelper.AmountOfItemCanAdd(franchiseCoinsReward);
		if (amountAdded > 0)
		{
			ProtoItemAmount protoItemAmount = new ProtoItemAmount(franchiseCoinsReward.item, amountAdded);
			if (dooberViewportPosition.HasValue)
			{
				SVDooberPath dooberPath = new SVDooberPath(DooberPathType.VIEWPORT_TO_HUD, dooberViewportPosition.Value);
				InventoryHelper.AddItemWithDoober(protoItemAmount, dooberPath, true, DooberParamsContextName.DEFAULT, 0f, 1f, "Collect Franchise Member", null);
			}
			else
			{
				InventoryHelper.AddItem(protoItemAmount, "Collect Franchise Member");
			}
			FranchiseDataModel model = null;
			FranchiseDataManager.Instance.TryGetFranchiseById(franchiseId, out model);
			FranchiseStats.RaiseCollectFromMember(model, pid, amountAdded);
		}
		// Runs even when amountAdded is 0. AddEarnings ignores zero without logging.
		AddEarnings(franchiseId, amountAdded);
		if (franchiseCoinsReward.amount != amountAdded)
		{
			InventoryHelper.ShowHarvestFailMessage(franchiseCoinsReward.item);
			if (amountAdded > 0)
			{
				ProtoItemAmount remainingReward = new ProtoItemAmount(franchiseCoinsReward.item, franchiseCoinsReward.amount - amountAdded);
				FranchiseDataManager.Instance.CollectFranchiseMember(franchiseId, pid, remainingReward);
			}
		}
		else
		{
			FranchiseDataManager.Instance.CollectFranchiseMember(franchiseId, pid);
		}
	}

	/// <summary>
	/// Sums every pending reward that fits into one Coins grant, so a single doober or add call
	/// covers all members. The loop stops at the first member that can only be partly collected:
	/// its leftover is stored back on it, and later members are left untouched. Each capacity check
	/// runs before anything is added, since the grant happens after the loop. The franchise is
	/// assumed to exist; model is not null-checked.
	/// </summary>
	public static void CollectAllMembers(string franchiseId, Vector3? dooberViewportPosition = default(Vector3?), Vector3? textPosition = default(Vector3?))
	{
		ProtoItemAmount protoItemAmount = new ProtoItemAmount(InventoryHelper.COINS_ITEM_NAME, 0);
		FranchiseDataModel model = null;
		FranchiseDataManager.Instance.TryGetFranchiseById(franchiseId, out model);
		for (int i = 0; i < model.Members.Count; i++)
		{
			FranchiseMemberDataModel franchiseMemberDataModel = model.Members[i];
			if (franchiseMemberDataModel.RemainingReward != null)
			{
				int amountAdded = InventoryHelper.AmountOfItemCanAdd(franchiseMemberDataModel.RemainingReward);
				protoItemAmount.amount += amountAdded;
				AddEarnings(franchiseId, amountAdded);
				if (amountAdded == franchiseMemberDataModel.RemainingReward.amount)
				{
					FranchiseDataManager.Instance.CollectFranchiseMember(franchiseId, franchiseMemberDataModel.Owner);
					continue;
				}
				ProtoItemAmount remainingReward = new ProtoItemAmount(franchiseMemberDataModel.RemainingReward.item, franchiseMemberDataModel.RemainingReward.amount - amountAdded);
				FranchiseDataManager.Instance.CollectFranchiseMember(franchiseId, franchiseMemberDataModel.Owner, remainingReward);
				InventoryHelper.ShowHarvestFailMessage(franchiseMemberDataModel.RemainingReward.item);
				break;
			}
		}
		if (dooberViewportPosition.HasValue)
		{
			SVDooberPath dooberPath = new SVDooberPath(DooberPathType.VIEWPORT_TO_HUD, dooberViewportPosition.Value);
			InventoryHelper.AddItemWithDoober(protoItemAmount, dooberPath, true, DooberParamsContextName.DEFAULT, 0f, 1f, "Collect All Franchise Members", null);
		}
		else
		{
			InventoryHelper.AddItem(protoItemAmount, "Collect All Franchise Members");
		}
	}

	/// <summary>
	/// Adds positive earnings to the lifetime total and to the entry for the current week, which
	/// starts on Monday. A new weekly entry is appended when the list is empty or the last entry
	/// does not match the current week start according to WeeklyEarning.Equals. Zero is ignored and
	/// negative values are logged; an unknown franchise id is logged and nothing changes.
	/// </summary>
	private static void AddEarnings(string franchiseId, int earnings)
	{
		FranchiseDataModel franchise;
		if (!FranchiseDataManager.Instance.TryGetFranchiseById(franchiseId, out franchise))
		{
			UnityEngine.Debug.LogError("Couldn't get franchise for franchise id : " + franchiseId);
			return;
		}
		if (earnings <= 0)
		{
			if (earnings < 0)
			{
				UnityEngine.Debug.LogError("Invalid earnings value to add " + earnings);
			}
			return;
		}
		franchise.LifetimeEarnings += (uint)earnings;
		DateTime currentDateTimeForEarnings = GetCurrentDateTimeForEarnings();
		FranchiseDataModel.WeeklyEarning weeklyEarning = (franchise.WeeklyEarnings.Count <= 0) ? null : franchise.WeeklyEarnings[franchise.WeeklyEarnings.Count - 1];
		if (weeklyEarning == null || !weeklyEarning.Equals(currentDateTimeForEarnings))
		{
			int maxWeeklyEarningsToSave = GetMaxWeeklyEarningsToSave();
			// Trims the oldest entries so that, once the new one is added, the list holds exactly
			// the maximum. With a maximum of 8 and 8 entries, one is removed, leaving 7, and the
			// new week makes 8.
			if (franchise.WeeklyEarnings.Count >= maxWeeklyEarningsToSave)
			{
				franchise.WeeklyEarnings.RemoveRange(0, franchise.WeeklyEarnings.Count - (maxWeeklyEarningsToSave - 1));
			}
			weeklyEarning = new FranchiseDataModel.WeeklyEarning();
			weeklyEarning.Time = currentDateTimeForEarnings;
			weeklyEarning.Earnings = 0u;
			franchise.WeeklyEarnings.Add(weeklyEarning);
		}
		weeklyEarning.Earnings += (uint)earnings;
	}

	/// <summary>
	/// Steps back one day at a time to the most recent Monday, which may be today, and then clears
	/// the time of day. Because Minute - 1 is subtracted, the result is always 00:01 on that
	/// Monday. At 14:30, for example, it subtracts 14 h 29 min and leaves 00:01; at 09:00 the
	/// minutes part is -1, which adds one minute and still leaves 00:01.
	/// </summary>
	public static DateTime GetCurrentDateTimeForEarnings()
	{
		DateTime dateTime = SVDateTime.Now;
		for (; dateTime.DayOfWeek != DayOfWeek.Monday; dateTime = dateTime.Subtract(new TimeSpan(1, 0, 0, 0)))
		{
		}
		dateTime = dateTime.Subtract(new TimeSpan(0, dateTime.Hour, dateTime.Minute - 1, dateTime.Second, dateTime.Millisecond));
		return dateTime;
	}

	public static int GetMaxWeeklyEarningsToSave()
	{
		return (int)SVProtoDatabase.GetSetting("Franchises_MaxWeeklyEarningsToSave");
	}

	/// <summary>
	/// Shows the localized negative-count text for the Goods spent, at the given position, in white
	/// for 1.5 seconds.
	/// </summary>
	private static void ShowFlyoffText(int goodsSpent, Vector3 textPosition)
	{
		string text = LocHelper.T2App("doober_negative", "count", goodsSpent, "thing", LocHelper.TKItem(InventoryHelper.GOODS_ITEM_NAME + "_name", goodsSpent));
		SVFlyOffTextManager.Instance.SpawnText(text, textPosition, 1.5f, Color.white, true, true, false, 0.1f);
	}

	/// <summary>
	/// Returns a one-item array holding the business proto's funding item and amount, or null when
	/// the franchise is unknown. The business proto is not null-checked.
	/// </summary>
	public static ProtoItemAmount[] GetCostToFund(string franchiseID)
	{
		ProtoItemAmount[] cost = null;
		FranchiseDataModel franchise = null;
		if (FranchiseDataManager.Instance.TryGetFranchiseById(franchiseID, out franchise))
		{
			ProtoBusiness business = SVProtoDatabase.GetDataByTypeAndId<ProtoBusiness>(franchise.ProtoId);
			ProtoItemAmount item = new ProtoItemAmount(business.fundingItemName, business.fundingItemAmount);
			cost = new ProtoItemAmount[1]
			{
				item
			};
		}
		return cost;
	}

	/// <summary>
	/// Sums the per-member funding amount over members that are Accepted and have no pending
	/// reward. Three such members at 20 each give one entry of 60 and fundableMembers = 3. Returns
	/// null with fundableMembers = 0 when the franchise or business proto is missing.
	/// </summary>
	public static ProtoItemAmount[] GetCostToFundAll(string franchiseID, out int fundableMembers)
	{
		fundableMembers = 0;
		FranchiseDataModel model = null;
		if (!FranchiseDataManager.Instance.TryGetFranchiseById(franchiseID, out model))
		{
			return null;
		}
		ProtoBusiness business = SVProtoDatabase.GetDataByTypeAndId<ProtoBusiness>(model.ProtoId);
		if (business == null)
		{
			return null;
		}
		ProtoItemAmount[] cost = new ProtoItemAmount[1]
		{
			new ProtoItemAmount(business.fundingItemName, 0)
		};
		int fundingItemAmount = business.fundingItemAmount;
		foreach (FranchiseMemberDataModel member in model.Members)
		{
			if (member.State == FranchiseMemberState.Accepted && member.RemainingReward == null)
			{
				cost[0].amount += fundingItemAmount;
				fundableMembers++;
			}
		}
		return cost;
	}

	/// <summary>
	/// Totals every member's pending reward amount under the Coins item and counts how many members
	/// have one. Returns null with a count of 0 for an unknown franchise.
	/// </summary>
	public static ProtoItemAmount GetAllRemainingRewards(string franchiseID, out int numRewards)
	{
		numRewards = 0;
		FranchiseDataModel model = null;
		if (!FranchiseDataManager.Instance.TryGetFranchiseById(franchiseID, out model))
		{
			return null;
		}
		ProtoItemAmount protoItemAmount = new ProtoItemAmount(InventoryHelper.COINS_ITEM_NAME, 0);
		foreach (FranchiseMemberDataModel member in model.Members)
		{
			if (member.RemainingReward != null)
			{
				protoItemAmount.amount += member.RemainingReward.amount;
				numRewards++;
			}
		}
		return protoItemAmount;
	}

	/// <summary>
	/// Returns the business harvest loot with all Coins entries removed, because coins are paid
	/// separately through the stored member reward. Loot of [Coins 50, Wood 2] gives [Wood 2], loot
	/// holding a single Coins entry gives null, and loot without coins is returned as it is. pid is
	/// not used.
	/// </summary>
	public static ProtoItemAmount[] GetFranchiseFundRewards(string franchiseId, string pid)
	{
		ProtoItemAmount[] rewards = null;
		FranchiseDataModel model = null;
		if (FranchiseDataManager.Instance.TryGetFranchiseById(franchiseId, out model))
		{
			ProtoBusiness business = SVProtoDatabase.GetDataByTypeAndId<ProtoBusiness>(model.ProtoId);
			rewards = business.harvestLoot;
			if (rewards.ContainsItem(InventoryHelper.COINS_ITEM_NAME))
			{
				if (rewards.Length == 1)
				{
					rewards = null;
				}
				else
				{
					List<ProtoItemAmount> rewardList = new List<ProtoItemAmount>(rewards);
					for (int i = rewardList.Count - 1; i >= 0; i--)
					{
						if (rewardList[i].item == InventoryHelper.COINS_ITEM_NAME)
						{
							rewardList.RemoveAt(i);
						}
					}
					rewards = rewardList.ToArray();
				}
			}
		}
		return rewards;
	}

	/// <summary>
	/// Convenience overload for callers that don't need the pending-reward flag.
	/// </summary>
	private static ProtoItemAmount GetFranchiseCoinsReward(string franchiseId, string pid)
	{
		bool hasRemainingReward = false;
		return GetFranchiseCoinsReward(franchiseId, pid, out hasRemainingReward);
	}

	/// <summary>
	/// Returns a copy of the member's pending reward and sets the flag when one exists. Otherwise
	/// it computes a fresh coin reward from the business harvest loot, scaled by the global
	/// franchise-coins bonus taken as a percentage. 200 coins with a bonus of 15 gives 200 * 1.15 =
	/// 230. Returns null when the franchise or member is not found.
	/// </summary>
	private static ProtoItemAmount GetFranchiseCoinsReward(string franchiseId, string pid, out bool hasRemainingReward)
	{
		ProtoItemAmount protoItemAmount = null;
		hasRemainingReward = false;
		FranchiseDataModel model = null;
		if (FranchiseDataManager.Instance.TryGetFranchiseById(franchiseId, out model))
		{
			FranchiseMemberDataModel memberByPid = model.GetMemberByPid(pid);
			if (memberByPid != null)
			{
				if (memberByPid.RemainingReward != null)
				{
					protoItemAmount = new ProtoItemAmount(memberByPid.RemainingReward);
					hasRemainingReward = true;
				}
				else
				{
					ProtoBusiness business = SVProtoDatabase.GetDataByTypeAndId<ProtoBusiness>(model.ProtoId);
					protoItemAmount = new ProtoItemAmount(business.harvestLoot.FindItemAmount(InventoryHelper.COINS_ITEM_NAME));
					float bonusMultiplier = 1f + 0.01f * AreaOfEffectManager.GetTotalGlobalBonus(AreaOfEffectType.FRANCHISE_COINS);
					protoItemAmount.amount = Mathf.RoundToInt(protoItemAmount.amount * bonusMultiplier);
				}
			}
		}
		return protoItemAmount;
	}

	/// <summary>
	/// Always returns 0, whatever franchise is passed.
	/// </summary>
	public static int GetMasteryLevelForNewMember(FranchiseDataModel franchise)
	{
		return 0;
	}

	/// <summary>
	/// Always returns 1, whatever member is passed.
	/// </summary>
	public static int GetMasteryLevelIncrementForAcceptFund(FranchiseMemberDataModel member)
	{
		return 1;
	}

	/// <summary>
	/// Sums the mastery rating of every member; returns 0 for an unknown franchise.
	/// </summary>
	public static int GetMasteryRating(string franchiseID)
	{
		FranchiseDataModel franchise = null;
		int rating = 0;
		if (FranchiseDataManager.Instance.TryGetFranchiseById(franchiseID, out franchise))
		{
			foreach (FranchiseMemberDataModel member in franchise.Members)
			{
				rating += GetMasteryRating(franchiseID, member);
			}
		}
		return rating;
	}

	/// <summary>
	/// The rating of a member is its stored MasteryLevel; franchiseID is not used.
	/// </summary>
	public static int GetMasteryRating(string franchiseID, FranchiseMemberDataModel memberModel)
	{
		int masteryLevel = memberModel.MasteryLevel;
		return masteryLevel;
	}

	/// <summary>
	/// The entity list is computed when this method is called, not when a queued dialog actually
	/// opens, so the dialog shows that snapshot.
	/// </summary>
	public static bool OpenFranchisePurchaseDialog(bool isQueued = true)
	{
		if (!CheckNetworkAndNotify())
		{
			return false;
		}
		List<string> franchisableEntities = GetAllEntityIdsSortedByNotFranchised();
		SVUIManager.Instance.QueueOrOpenDialogByProtoId("FranchisePurchaseDialog", isQueued, delegate(GameObject dialog)
		{
			FranchisePurchaseDialog component = dialog.GetComponent<FranchisePurchaseDialog>();
			component.EntityIds = franchisableEntities.ToArray();
		});
		return true;
	}

	/// <summary>
	/// Each Open method stops with false when the connectivity check fails, which shows the offline
	/// toaster. Otherwise it queues or opens the dialog and sets its target in the callback run on
	/// the dialog object.
	/// </summary>
	public static bool OpenFranchiseNamingDialog(string entityId, bool isQueued = true)
	{
		if (!CheckNetworkAndNotify())
		{
			return false;
		}
		SVUIManager.Instance.QueueOrOpenDialogByProtoId("FranchiseNameDialog", isQueued, delegate(GameObject dialog)
		{
			FranchiseNameDialog component = dialog.GetComponent<FranchiseNameDialog>();
			component.EntityId = entityId;
		});
		return true;
	}

	public static bool OpenFranchiseShareDialog(string franchiseId, bool isQueued = true)
	{
		if (!CheckNetworkAndNotify())
		{
			return false;
		}
		SVUIManager.Instance.QueueOrOpenDialogByProtoId("FranchiseNamingCelebrationDialog", isQueued, delegate(GameObject dialog)
		{
			FranchiseShareDialog component = dialog.GetComponent<FranchiseShareDialog>();
			component.FranchiseId = franchiseId;
		});
		return true;
	}

	/// <summary>
	/// Uses the queue-or-update call, so an HQ dialog that is already open is updated in place. A
	/// tab is selected only when a non-empty id resolves to a known franchise.
	/// </summary>
	public static bool OpenFranchiseHQDialog(string toFranchiseId = null, bool reposition = true)
	{
		if (!CheckNetworkAndNotify())
		{
			return false;
		}
		SVUIManager.Instance.QueueOrUpdateDialogByProtoId("FranchiseHQDialog", delegate(GameObject dialog)
		{
			FranchiseHQDialog component = dialog.GetComponent<FranchiseHQDialog>();
			FranchiseDataModel franchise = null;
			if (!string.IsNullOrEmpty(toFranchiseId) && FranchiseDataManager.Instance.TryGetFranchiseById(toFranchiseId, out franchise))
			{
				component.SelectTab(franchise, reposition);
			}
		});
		return true;
	}

	/// <summary>
	/// Shows the offline toaster and returns false when the fast connectivity check fails.
	/// </summary>
	public static bool CheckNetworkAndNotify()
	{
		if (!SocialManager.FastConnectivityCheck())
		{
			UIPrefabHelper.ShowInfoToaster(ZLoc.T2("Dialogs", "OfflineToaster_Title"));
			return false;
		}
		return true;
	}

	/// <summary>
	/// The push notification methods share this shape: fill the localization arguments, find the
	/// receiver among friends, and log and skip when they are not a friend. The key gets its _FB
	/// variant when SocialManager.IsFacebookAuthenticated is true.
	/// </summary>
	public static void FranchiseAcceptedPushNotif(FranchiseDataModel franchise, string receiverPlayerId)
	{
		Dictionary<string, object> contentData = new Dictionary<string, object>
		{
			{
				"playerName",
				SocialManager.Instance.AnonymousPlayerName
			},
			{
				"playerCityName",
				PlayerManager.Instance.CityName
			},
			{
				"franchiseName",
				franchise.Name
			}
		};
		Friend friendByPID = SocialManager.Instance.GetFriendByPID(receiverPlayerId);
		if (friendByPID == null)
		{
			UnityEngine.Debug.LogError("Couldn't send push notif to friend " + receiverPlayerId + ", player not found.");
			return;
		}
		string key = (!SocialManager.IsFacebookAuthenticated) ? "franchise_accepted" : "franchise_accepted_FB";
		PushNotificationManager.Instance.PushNotification(friendByPID, 508630, "Notifications", key, contentData, "activesocial_franchise", "franchise_selected");
	}

	public static void FranchiseSuppliedPushNotif(FranchiseDataModel franchise, string receiverPlayerId)
	{
		Dictionary<string, object> contentData = new Dictionary<string, object>
		{
			{
				"playerName",
				SocialManager.Instance.AnonymousPlayerName
			},
			{
				"playerCityName",
				PlayerManager.Instance.CityName
			},
			{
				"franchiseName",
				franchise.Name
			}
		};
		Friend friendByPID = SocialManager.Instance.GetFriendByPID(receiverPlayerId);
		if (friendByPID == null)
		{
			UnityEngine.Debug.LogError("Couldn't send push notif to friend " + receiverPlayerId + ", player not found.");
			return;
		}
		string key = (!SocialManager.IsFacebookAuthenticated) ? "franchise_supplied" : "franchise_supplied_FB";
		PushNotificationManager.Instance.PushNotification(friendByPID, 508575, "Notifications", key, contentData, "activesocial_franchise", "franchisor_supply");
	}

	/// <summary>
	/// Unlike the others, this notification omits playerName and uses a single key with no
	/// authenticated variant.
	/// </summary>
	public static void FranchiseSupplyAcceptedPushNotif(FranchiseDataModel franchise, string receiverPlayerId)
	{
		Dictionary<string, object> contentData = new Dictionary<string, object>
		{
			{
				"playerCityName",
				PlayerManager.Instance.CityName
			},
			{
				"franchiseName",
				franchise.Name
			}
		};
		Friend friendByPID = SocialManager.Instance.GetFriendByPID(receiverPlayerId);
		if (friendByPID == null)
		{
			UnityEngine.Debug.LogError("Couldn't send push notif to friend " + receiverPlayerId + ", player not found.");
		}
		else
		{
			PushNotificationManager.Instance.PushNotification(friendByPID, 508802, "Notifications", "franchise_supply_accepted", contentData, "activesocial_franchise", "franchisee_collect");
		}
	}

	public static void FranchiseeRemindFranchisorPushNotif(FranchiseDataModel franchise, string receiverPlayerId)
	{
		Dictionary<string, object> contentData = new Dictionary<string, object>
		{
			{
				"playerName",
				SocialManager.Instance.AnonymousPlayerName
			},
			{
				"playerCityName",
				PlayerManager.Instance.CityName
			},
			{
				"franchiseName",
				franchise.Name
			}
		};
		Friend friendByPID = SocialManager.Instance.GetFriendByPID(receiverPlayerId);
		if (friendByPID == null)
		{
			UnityEngine.Debug.LogError("Couldn't send push notif to friend " + receiverPlayerId + ", player not found.");
			return;
		}
		string key = (!SocialManager.IsFacebookAuthenticated) ? "franchisee_remind_franchisor" : "franchisee_remind_franchisor_FB";
		PushNotificationManager.Instance.PushNotification(friendByPID, 509104, "Notifications", key, contentData, "activesocial_franchise", "franchisee_remind");
	}

	public static void FranchisorRemindFranchiseePushNotif(FranchiseDataModel franchise, string receiverPlayerId)
	{
		Dictionary<string, object> contentData = new Dictionary<string, object>
		{
			{
				"playerName",
				SocialManager.Instance.AnonymousPlayerName
			},
			{
				"playerCityName",
				PlayerManager.Instance.CityName
			},
			{
				"franchiseName",
				franchise.Name
			}
		};
		Friend friendByPID = SocialManager.Instance.GetFriendByPID(receiverPlayerId);
		if (friendByPID == null)
		{
			UnityEngine.Debug.LogError("Couldn't send push notif to friend " + receiverPlayerId + ", player not found.");
			return;
		}
		string key = (!SocialManager.IsFacebookAuthenticated) ? "franchisor_remind_franchisee" : "franchisor_remind_franchisee_FB";
		PushNotificationManager.Instance.PushNotification(friendByPID, 509105, "Notifications", key, contentData, "activesocial_franchise", "franchisor_remind");
	}

	/// <summary>
	/// The pid part is appended only when pid is non-empty, so franchise-only errors end after the
	/// franchise id.
	/// </summary>
	private static void LogFranchiseError(string error, string franchiseID, string pid = "")
	{
		UnityEngine.Debug.LogError(error + " franchiseID: " + franchiseID + ((!string.IsNullOrEmpty(pid)) ? (", pid: " + pid) : string.Empty));
	}
}
