/*
 * Runs one player's repeating festival: a rebuild phase, then cycles in which generated item
 * orders are active for a set duration, followed by a cooldown. The State getter works out the
 * phase from rebuildMoment, startMoment and the stored durations, and begins the next cycle itself
 * once the cooldown has passed. BeginFestival promotes the prepared nextOrders, builds a fresh
 * preview batch, and derives bonus rewards from the order rewards. Finish grants those bonuses,
 * while Finish and Dismiss both pull startMoment back so the active period ends at once. Static
 * events broadcast cycle changes, and the blob methods save and restore every field under
 * one-letter keys.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Festival
{
	/// <summary>
	/// Sequence id for the tutorial that BeginFestival starts on the very first festival.
	/// </summary>
	private const string FTUE_NAME_REPAIRED = "FTUE_L16_1";

	/// <summary>
	/// orders holds the current cycle's orders, and nextOrders holds the batch prepared for the
	/// next cycle; both are saved and restored.
	/// </summary>
	public List<FestivalOrder> orders = new List<FestivalOrder>(0);
	public List<FestivalOrder> nextOrders = new List<FestivalOrder>(0);
	/// <summary>
	/// A value of 0 means the festival is still Ruined; otherwise UnlockMoment is rebuildMoment +
	/// RebuildDuration.
	/// </summary>
	public long rebuildMoment = 0;
	/// <summary>
	/// A value of 0 or less means no festival has started yet, and State then reports only
	/// Rebuilding or Waiting.
	/// </summary>
	private long startMoment = 0;
	/// <summary>
	/// Durations are copied from Data when a festival begins; while they are 0 or less (for example
	/// after restoring a blob that lacks them), EndMoment and CooldownMoment fall back to the live
	/// Data values.
	/// </summary>
	private long festivalDuration = 0;
	private long cooldownDuration = 0;
	/// <summary>
	/// streakMoment is the startMoment of the last finished festival, and lastMoment is the
	/// startMoment of the cycle before the current one; Finish keeps the streak only when the two
	/// match.
	/// </summary>
	public long streakMoment = 0;
	public long lastMoment = 0;
	public int streak = 0;
	/// <summary>
	/// Bonus rewards for finishing the current cycle; Finish empties the array, and CanFinish
	/// refuses while it is empty.
	/// </summary>
	public ProtoItemAmount[] rewards = new ProtoItemAmount[0];
	

	private string _playerId;

	public string PlayerId
	{
		get
		{
			// When the instance was built with a null playerId, this falls back to the local
			// player's id.
			return _playerId ?? SVGameManager.PlayerIDString;
		}
	}

	public ProtoFestival Data { get; private set; }

	/// <summary>
	/// The runtime flag counts as enabled when it is unset.
	/// </summary>
	public static bool RequestsEnabled()
	{
		return SVZRuntime.GetOrDefault("FestivalRequestsEnabled", true);
	}

	public FestivalState State
	{
		get
		{
			if (rebuildMoment == 0)
			{
				return FestivalState.Ruined;
			}
			long now = SVTime.CurrentTime;
			if (startMoment <= 0)
			{
				if (now < UnlockMoment)
				{
					return FestivalState.Rebuilding;
				}
				else
				{
					return FestivalState.Waiting;
				}
			}
			// Reading State has a side effect: once the cooldown is over, it begins the next
			// festival, which resets startMoment to now so the checks below see a fresh cycle. It
			// waits for cached city project values, since BuildOrders draws its costs from
			// CityProjectsManager. While startMoment is unset, State never begins a festival
			// itself.
			if (now >= CooldownMoment && CityProjectsManager.Instance.HasCachedValues())
			{
				BeginFestival();
			}
			// If BeginFestival returned early (visit mode) or the cache is missing, State keeps
			// reporting Cooldown even past CooldownMoment.
			if (now >= EndMoment)
			{
				return FestivalState.Cooldown;
			}
			else
			{
				// Idle is tested before Complete, and an empty orders list also counts as Idle,
				// because CanDismiss returns true when there is nothing to check.
				if (CanDismiss())
				{
					return FestivalState.Idle;
				}
				else if (CanFinish())
				{
					return FestivalState.Complete;
				}
				else
				{
					return FestivalState.Active;
				}
			}
		}
	}

	private int FestivalDuration
	{
		get { return Data.festivalDurationInSeconds; }
	}

	public int FestivalCooldown
	{
		get { return Data.festivalCooldownInSeconds; }
	}

	public int RebuildDuration
	{
		get { return Data.investmentData.timeInSeconds; }
	}

	private int StackThreshold
	{
		get { return (int)SVProtoDatabase.GetSetting("Festival_HouseStackThreshold"); }
	}
	
	private int TargetStackNumber
	{
		get
		{
			int numH = SVEntitiesManager.GetNumEntitiesOnWorldByGroupName("house");
			// Example: with a threshold of 10, 7 houses give 2 distinct stacks per festival, and
			// 10 or more give 3.
			return numH < StackThreshold ? 2 : 3;
		}
	}

	public int Duration
	{
		get
		{
			long now = SVTime.CurrentTime;
			// Seconds left until EndMoment, clamped at 0 once it has passed.
			return Mathf.Max((int)(EndMoment - now), 0);
		}
	}
	
	public int Cooldown
	{
		get
		{
			long now = SVTime.CurrentTime;
			return Mathf.Max((int)(CooldownMoment - now), 0);
		}
	}
	
	private float OrderRewardHeartFactor
	{
		get { return (float)SVProtoDatabase.GetSetting("Festival_OrderReward_HeartFactor"); }
	}
	
	private float OrderRewardXpFactor
	{
		get { return (float)SVProtoDatabase.GetSetting("Festival_OrderReward_XpFactor"); }
	}
	
	private float RewardHeartFactor
	{
		get { return (float)SVProtoDatabase.GetSetting("Festival_BonusReward_HeartFactor"); }
	}
	
	private float RewardXpFactor
	{
		get { return (float)SVProtoDatabase.GetSetting("Festival_BonusReward_XpFactor"); }
	}
	
	private int NumPermits
	{
		get { return (int)SVProtoDatabase.GetSetting("Festival_NumPermits"); }
	}


	public int RequestCount
	{
		get
		{
			int n = 0;
			foreach (FestivalOrder o in orders)
			{
				// askIndex is zero-based, so the count is the highest index + 1. Indices 0 and 2
				// give 3, and no orders give 0.
				n = Mathf.Max(n, o.askIndex + 1);
			}
			return n;
		}
	}
	
	public long StartMoment
	{
		get { return startMoment; }
	}
	
	public long EndMoment
	{
		// Example: a startMoment of 1000 with a stored duration of 3600 gives 4600, and a cooldown
		// of 600 then gives a CooldownMoment of 5200.
		get { return startMoment + (festivalDuration <= 0 ? FestivalDuration : festivalDuration); }
	}
	
	public long CooldownMoment
	{
		get { return EndMoment + (cooldownDuration <= 0 ? FestivalCooldown : cooldownDuration); }
	}
	
	public long UnlockMoment
	{
		get
		{
			return rebuildMoment + RebuildDuration;
		}
	}

	public Festival(string playerId, string id)
	{
		_playerId = playerId;
		// Every duration and cooldown property reads from this Data record.
		Data = SVProtoDatabase.GetDataByTypeAndId<ProtoFestival>(id);
	}

	/// <summary>
	/// The events are static, so one subscriber list serves every Festival instance, and handlers
	/// get the instance as an argument; each Raise helper does nothing when no one is subscribed.
	/// </summary>
	private static Action<Festival> festivalStarted;
	public static event Action<Festival> FestivalStarted
	{
		add
		{
			festivalStarted += value;
		}
		remove
		{
			festivalStarted -= value;
		}
	}

	private static Action<Festival> festivalFinished;
	public static event Action<Festival> FestivalFinished
	{
		add
		{
			festivalFinished += value;
		}
		remove
		{
			festivalFinished -= value;
		}
	}

	private static Action<Festival> festivalOpened;
	public static event Action<Festival> FestivalOpened
	{
		add
		{
			festivalOpened += value;
		}
		remove
		{
			festivalOpened -= value;
		}
	}

	public static void RaiseFestivalOpened(Festival festival)
	{
		if (festivalOpened != null)
		{
			festivalOpened(festival);
		}
	}

	private static Action<int, ProtoItemAmount, int> orderBuyThrough;
	public static event Action<int, ProtoItemAmount, int> OrderBuyThrough
	{
		add
		{
			orderBuyThrough += value;
		}
		remove
		{
			orderBuyThrough -= value;
		}
	}

	public static void RaiseOrderBuyThrough(int hcSpent, ProtoItemAmount pia, int amountBought)
	{
		if (orderBuyThrough != null)
		{
			orderBuyThrough(hcSpent, pia, amountBought);
		}
	}

	private static Action<int, int> cooldownBuyThrough;
	public static event Action<int, int> CooldownBuyThrough
	{
		add
		{
			cooldownBuyThrough += value;
		}
		remove
		{
			cooldownBuyThrough -= value;
		}
	}

	public static void RaiseCooldownBuyThrough(int hcSpent, int secondsRemaining)
	{
		if (cooldownBuyThrough != null)
		{
			cooldownBuyThrough(hcSpent, secondsRemaining);
		}
	}

	private static Action<ProtoItemAmount[]> festivalCompleted;
	public static event Action<ProtoItemAmount[]> FestivalCompleted
	{
		add
		{
			festivalCompleted += value;
		}
		remove
		{
			festivalCompleted -= value;
		}
	}

	public static void RaiseFestivalCompleted(ProtoItemAmount[] rewards)
	{
		if (festivalCompleted != null)
		{
			festivalCompleted(rewards);
		}
	}

	private static Action<ProtoItemAmount, ProtoItemAmount[]> festivalOrderCompleted;
	public static event Action<ProtoItemAmount, ProtoItemAmount[]> FestivalOrderCompleted
	{
		add
		{
			festivalOrderCompleted += value;
		}
		remove
		{
			festivalOrderCompleted -= value;
		}
	}

	public static void RaiseFestivalOrderCompleted(ProtoItemAmount stack, ProtoItemAmount[] rewards)
	{
		if (festivalOrderCompleted != null)
		{
			festivalOrderCompleted(stack, rewards);
		}
	}

	private static Action<ProtoItemAmount, ProtoItemAmount[]> festivalOrderDonated;
	public static event Action<ProtoItemAmount, ProtoItemAmount[]> FestivalOrderDonated
	{
		add
		{
			festivalOrderDonated += value;
		}
		remove
		{
			festivalOrderDonated -= value;
		}
	}

	public static void RaiseFestivalOrderDonated(ProtoItemAmount stack, ProtoItemAmount[] rewards)
	{
		if (festivalOrderDonated != null)
		{
			festivalOrderDonated(stack, rewards);
		}
	}

	public void BeginFestival()
	{
		bool vm = SVVisitModeManager.VisitMode;
		// In visit mode, BeginFestival returns without changing any state.
		if (vm)
		{
			return;
		}

		// Any leftover community Requests should be rushed
		if (RequestsEnabled())
		{
			GuildRequestsManager.Request gr = GuildRequestsManager.GetRequest(GuildRequestsManager.RequestCategory.Festival);
			if (gr != null)
			{
				gr.IssueRush();
			}
		}
		
		// If previous order list didn't seem to happen, make one now
		if (nextOrders.Count <= 0)
		{
			nextOrders = BuildOrders();
		}
		
		// The batch previewed through NextOrders becomes current, and a new preview is built at
		// once so nextOrders is refilled.
		orders = nextOrders;
		nextOrders = BuildOrders();

		// Bonus rewards, derived from the order rewards
		Dictionary<string, float> rewardQuotients = new Dictionary<string, float>();

		// Hearts reward
		float heartFactor = RewardHeartFactor;
		// A factor at or near zero leaves Hearts out of the rewards entirely. Example: order
		// Hearts totalling 40 with a factor of 0.5 give 20.
		if (heartFactor > 0.0001f)
		{
			float heartsReward = 0;
			foreach (FestivalOrder fo in orders)
			{
				foreach (ProtoItemAmount pia in fo.rewards)
				{
					if (pia.item == "Hearts")
					{
						heartsReward += pia.amount;
					}
				}
			}
			rewardQuotients["Hearts"] = heartsReward * heartFactor;
		}
		
		// Xp reward
		float xpFactor = RewardXpFactor;
		if (xpFactor > 0.0001f)
		{
			float xpReward = 0;
			foreach (FestivalOrder fo in orders)
			{
				foreach (ProtoItemAmount pia in fo.rewards)
				{
					if (pia.item == "Xp")
					{
						xpReward += pia.amount;
					}
				}
			}
			rewardQuotients["Xp"] = xpReward * xpFactor;
		}

		// Permits
		rewardQuotients["Permits"] = NumPermits;

		// Permits is always added, so rewards has at least one entry after BeginFestival and
		// CanFinish can pass. Each value is rounded up, so 20.2 becomes 21.
		rewards = new ProtoItemAmount[rewardQuotients.Count];
		int ctr = 0;
		foreach (KeyValuePair<string, float> rq in rewardQuotients)
		{
			rewards[ctr++] = new ProtoItemAmount(rq.Key, Mathf.CeilToInt(rq.Value));
		}

		long now = SVTime.CurrentTime;
		// The previous start is kept before it is overwritten; Finish uses it to track the streak,
		// and the tutorial check below treats 0 as the first festival.
		lastMoment = startMoment;
		startMoment = now;
		festivalDuration = FestivalDuration;
		cooldownDuration = FestivalCooldown;

		// The start sound plays only when there is at least one subscriber.
		if (festivalStarted != null)
		{
			festivalStarted(this);
			SVEngineNotifications.RaiseSound("sndBalloonReturn");
		}
		
		// Start the festival tutorial sequence on the first festival
		SVSequenceManager sqm = SVSequenceManager.Instance;
		// The tutorial starts only on the first festival, and only if the sequence is neither
		// active nor complete.
		if (lastMoment == 0 && sqm != null && !sqm.IsActiveOrComplete(FTUE_NAME_REPAIRED))
		{
			SVSequence sq = sqm.CreateAndGetSequenceById(FTUE_NAME_REPAIRED);
			if (sq != null)
			{
				sqm.StartSequence(sq);
			}
		}
	}

	// Reconcile State so that Festival becomes Active; client only
	public void Rush()
	{
		long now = SVTime.CurrentTime;
		// Backdating rebuildMoment makes UnlockMoment equal now. In visit mode, BeginFestival then
		// returns, so only this field changes.
		rebuildMoment = now - RebuildDuration;
		BeginFestival();
	}

	private float GetTieredSettingFloat(string prefix, ProtoItemTier tier)
	{
		// Keys take the form "Festival_<prefix>_<tier name>".
		return (float)SVProtoDatabase.GetSetting("Festival_" + prefix + "_" + tier);
	}

	private int GetTieredSettingInt(string prefix, ProtoItemTier tier)
	{
		return (int)SVProtoDatabase.GetSetting("Festival_" + prefix + "_" + tier);
	}

	private float Difficulty
	{
		get { return (float)SVProtoDatabase.GetSetting("Festival_Difficulty"); }
	}
	
	private List<FestivalOrder> BuildOrders()
	{
		List<FestivalOrder> l = new List<FestivalOrder>(0);

		// Bounds per tier
		Dictionary<ProtoItemTier, float> lb = new Dictionary<ProtoItemTier, float>();
		// Reads one lower and one upper bound from settings for each tier value.
		foreach (ProtoItemTier tier in Enum.GetValues(typeof(ProtoItemTier)))
		{
			lb[tier] = GetTieredSettingFloat("lowerBound", tier);
		}
		
		Dictionary<ProtoItemTier, float> ub = new Dictionary<ProtoItemTier, float>();
		foreach (ProtoItemTier tier in Enum.GetValues(typeof(ProtoItemTier)))
		{
			ub[tier] = GetTieredSettingFloat("upperBound", tier);
		}
		
		List<ProtoItemAmount> pias = CityProjectsManager.Instance.TieredCosts(Difficulty, lb, ub);
		
		// Adjust smallest stack size up as needed
		foreach (ProtoItemAmount pia in pias)
		{
			if (pia == null)
			{
				continue;
			}
			ProtoItem pi = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(pia.item);
			if (pi != null)
			{
				// A stack is raised to its tier's minimum, so an amount of 3 with a minStack of 5
				// becomes 5. Stacks whose item is not in the proto database keep their amount.
				pia.amount = Mathf.Max(pia.amount, GetTieredSettingInt("minStack", pi.tier));
			}
		}
		
		// Remove one stack on occasion to force repetition
		if (pias.Count > 3)
		{
			// Pick a random index in one of two forms
			if (UnityEngine.Random.Range(0, 2) < 1)
			{
				// Random.Range with int arguments excludes the upper bound, so each branch runs
				// half the time.
				pias.RemoveAt(2);
			}
			else
			{
				pias.RemoveAt(3);
			}
		}
		
		// Each stack is capped at 30% of the Specialists inventory cap, rounded up; a cap of 25
		// gives 8. The cap is applied after the minStack raise, so it wins when the two conflict.
		int hardCap = Mathf.CeilToInt(InventoryHelper.GetInventoryCap("Specialists") * 0.3f);
		float heartFactor = OrderRewardHeartFactor;
		float xpFactor = OrderRewardXpFactor;
		Dictionary<string, float> sortKeys = new Dictionary<string, float>();
		List<FestivalOrder> atoms = new List<FestivalOrder>(0);
		// Each stack becomes one order whose rewards are computed from that stack alone, and it
		// gets a random sort key per item name to shuffle the list. Stacks with the same item name
		// share the key written last.
		foreach (ProtoItemAmount pia in pias)
		{
			if (pia == null)
			{
				continue;
			}

			// Generate sort key
			sortKeys[pia.item] = UnityEngine.Random.Range(0f, 1f);
			
			pia.amount = System.Math.Min(pia.amount, hardCap);
			
			FestivalOrder atom = new FestivalOrder(this);
			atom.stack = pia;
			List<ProtoItemAmount> rc = new List<ProtoItemAmount>(0);
			rc.Add(atom.stack);
			atom.rewards = CityProjectsManager.Instance.CalculateCostRewards(rc, heartFactor, xpFactor).ToArray();
			atoms.Add(atom);
		}

		// Sort atoms by their sortKeys
		atoms.Sort((FestivalOrder a, FestivalOrder b) => {
			return sortKeys[a.stack.item].CompareTo(sortKeys[b.stack.item]);
		});
		
		// Triple the requests
		for (int i = 0, amt = Mathf.Min(atoms.Count, TargetStackNumber); i < amt * 3; ++i)
		{
			// The first amt shuffled orders (2 or 3, or fewer if fewer stacks exist) are cloned
			// round-robin three times, so A, B, C gives A, B, C, A, B, C, A, B, C. With no orders,
			// amt is 0 and the loop never runs, so an empty list is returned.
			FestivalOrder atom = atoms[i % amt];
			l.Add(atom.Clone());
		}
		
		return l;
	}

	public List<FestivalOrder> Orders()
	{
		// These accessors return the live lists and array, so callers see later changes.
		return orders;
	}

	public List<FestivalOrder> NextOrders()
	{
		return nextOrders;
	}

	public ProtoItemAmount[] Rewards()
	{
		return rewards;
	}

	public void HarvestCompletedOrder(FestivalOrder order, GameObject go, Dictionary<string, Vector3> locations)
	{
		// Rewards are spawned before the order is marked complete.
		SpawnDoobersForRewards(order.rewards, "FestivalOrderRewards", go, locations);
		order.Complete();
	}

	public bool Dismiss()
	{
		// Dismiss is allowed only while every order is Idle, which includes having no orders.
		if (CanDismiss())
		{
			DismissInternal();

			StatManager.Instance.TrackCount("game_action", "dismiss", "festival", null, null, 1);
			return true;
		}
		return false;
	}

	private void DismissInternal()
	{
		// Dismissing replaces the previously prepared preview with a newly built batch.
		nextOrders = BuildOrders();

		// Compress timer so that the next festival will start immediately
		long now = SVTime.CurrentTime;
		// Example: with an EndMoment of 4600 and now at 4000, remaining is 600. startMoment then
		// moves back 600, so EndMoment equals now, State reports Cooldown, and CooldownMoment
		// falls one cooldown later.
		int remaining = (int)Mathf.Max(0f, EndMoment - now);
		startMoment -= remaining;

		// Rush any outstanding community request
		if (RequestsEnabled())
		{
			GuildRequestsManager.Request gr = GuildRequestsManager.GetRequest(GuildRequestsManager.RequestCategory.Festival);
			if (gr != null)
			{
				gr.IssueRush();
			}
		}
		
		if (festivalFinished != null)
		{
			festivalFinished(this);
		}
	}
	
	public bool Finish(GameObject go, Dictionary<string, Vector3> locations)
	{
		if (CanFinish())
		{
			// Track win streaks
			if (lastMoment != streakMoment)
			{
				// The streak restarts when the cycle before this one was not finished.
				streak = 0;
			}
			++streak;
			StatManager.Instance.TrackCount("game_action", "send_off", "festival", null, streak.ToString(), 1);
		
			// Hand over rewards
			SpawnDoobersForRewards(rewards, "FestivalRewards", go, locations);
			RaiseFestivalCompleted(rewards);
			SVEngineNotifications.RaiseSound("sndBalloonTakeoff");
			
			// And clear them now that they've been granted
			rewards = new ProtoItemAmount[0];
	
			DismissInternal();
			// This is set after DismissInternal has shifted startMoment, so it equals the value
			// the next BeginFestival copies into lastMoment and the streak can continue.
			streakMoment = startMoment;
			return true;
		}
		return false;
	}
	
	public bool CanDonateAny()
	{
		foreach (FestivalOrder order in orders)
		{
			if (order.State == FestivalOrderState.Active)
			{
				return true;
			}
		}
		return false;
	}
	
	private bool CanDismiss()
	{
		foreach (FestivalOrder order in orders)
		{
			if (order.State != FestivalOrderState.Idle)
			{
				return false;
			}
		}
		return true;
	}
	
	private bool CanFinish()
	{
		if (rewards.Length <= 0)
		{
			// Nothing to hand over, so there is nothing to finish
			return false;
		}
		foreach (FestivalOrder order in orders)
		{
			if (order.State != FestivalOrderState.Complete)
			{
				return false;
			}
		}
		return true;
	}
	
	private void SpawnDoobersForRewards(ProtoItemAmount[] rewards, string reason, GameObject go, Dictionary<string, Vector3> locations)
	{
		foreach (ProtoItemAmount reward in rewards)
		{
			Vector3 loc = Vector3.zero;
			// With a null locations map, every doober starts from the viewport origin.
			if (locations != null && !locations.TryGetValue(reward.item, out loc))
			{
				// If we can't find the reward slot, use the building
				loc = UICamera.mainCamera.WorldToViewportPoint(go.transform.position);
			}
			InventoryHelper.AddItemWithDoober(reward, new SVDooberPath(DooberPathType.VIEWPORT_TO_HUD, loc), true, DooberParamsContextName.DEFAULT, 0f, 1f);
		}
	}

	public void OnDataReceived(GuildRequestsManager.Request request)
	{
		if (!RequestsEnabled())
		{
			return;
		}
		
		// Requests from other players are ignored.
		if (request.playerId != PlayerId)
		{
			return;
		}
		
		// If the post is older than the most recent timestamp, get rid of it
		if (request.Payload.Timestamp != startMoment)
		{
			// Only the local player's own stale request is rushed; a stale request for any other
			// player is just dropped.
			if (PlayerId == SVGameManager.PlayerIDString)
			{
				request.IssueRush();
			}
			return;
		}

		foreach (FestivalOrder order in orders)
		{
			// Each current order decides for itself how to apply the request.
			order.OnDataReceived(request);
		}
	}

	public BlobSaveDictionary GetBlobDataToSave()
	{
		BlobSaveDictionary _result = new BlobSaveDictionary();
		List<BlobSaveDictionary> l;
		
		l = new List<BlobSaveDictionary>();
		foreach (FestivalOrder order in orders)
		{
			l.Add(order.Save());
		}
		// The keys must match those read in RestoreFromBlobData. Orders are saved through each
		// order's own Save.
		_result.Add("o", new BlobSaveList(l.GetEnumerator(), true));
		
		l = new List<BlobSaveDictionary>();
		foreach (FestivalOrder order in nextOrders)
		{
			l.Add(order.Save());
		}
		_result.Add("n", new BlobSaveList(l.GetEnumerator(), true));
		
		_result.Add("b", rebuildMoment);
		_result.Add("s", startMoment);
		_result.Add("d", festivalDuration);
		_result.Add("c", cooldownDuration);
		_result.Add("l", lastMoment);
		_result.Add("m", streakMoment);
		_result.Add("k", streak);
		_result.Add("r", InventoryHelper.SaveItemList(rewards));
		return _result;
	}
	
	public void RestoreFromBlobData(Dictionary<string, object> membersAndValues)
	{
		List<Dictionary<string, object>> l;
		Dictionary<string, object> d;
		
		l = WellezoUtil.GetList<Dictionary<string, object>>(membersAndValues, "o");
		orders.Clear();
		foreach (Dictionary<string, object> m in l)
		{
			d = m;
			FestivalOrder o = new FestivalOrder(this);
			o.Load(d);
			orders.Add(o);
		}
		
		l = WellezoUtil.GetList<Dictionary<string, object>>(membersAndValues, "n");
		nextOrders.Clear();
		foreach (Dictionary<string, object> m in l)
		{
			d = m;
			FestivalOrder o = new FestivalOrder(this);
			o.Load(d);
			nextOrders.Add(o);
		}
		
		// Missing keys default to 0, so a blob without "b" restores as Ruined, and missing
		// durations fall back to Data.
		rebuildMoment = WellezoUtil.GetOrDefaultInt64(membersAndValues, "b", 0);
		startMoment = WellezoUtil.GetOrDefaultInt64(membersAndValues, "s", 0);
		festivalDuration = WellezoUtil.GetOrDefaultInt64(membersAndValues, "d", 0);
		cooldownDuration = WellezoUtil.GetOrDefaultInt64(membersAndValues, "c", 0);
		lastMoment = WellezoUtil.GetOrDefaultInt64(membersAndValues, "l", 0);
		streakMoment = WellezoUtil.GetOrDefaultInt64(membersAndValues, "m", 0);
		streak = WellezoUtil.GetOrDefaultInt32(membersAndValues, "k", 0);
		object rl = null;
		// rewards is reset first, so an absent "r" restores as no bonus rewards.
		rewards = new ProtoItemAmount[0];
		if (membersAndValues.TryGetValue("r", out rl))
		{
			rewards = InventoryHelper.LoadItemList(rl as List<object>);
		}
		
		// A restored festival that had already begun announces itself again, without the sound or
		// rebuilding any orders.
		if (festivalStarted != null && startMoment > 0)
		{
			festivalStarted(this);
		}
		
		// Grab latest Request notice in case it changed this session
		GuildRequestsManager.Request request = GuildRequestsManager.GetRequest(PlayerId, GuildRequestsManager.RequestCategory.Festival);
		if (request != null)
		{
			OnDataReceived(request);
		}
	}
}
