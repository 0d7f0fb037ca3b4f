/*
 * Drives a guild chat tile for a resource request. Start records whether the request's target is
 * the local player and calls Update, which Unity also calls every frame. Update reads the request
 * payload and passes counts to setters that touch widgets only when a value changes. It rebuilds
 * donor and sub-request cells only when their sets change, toggles the donate controls, then drops
 * the cached payload so the next frame fetches it again. SetMessage fills the name labels and
 * icons, and the click handlers send donations and collections through the request manager,
 * adjusting the inventory around its asynchronous replies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;
using ZMOW;

public class GuildChatRequestTile : GuildChatTile
{
	public GameObject ResourcePrefab;

	public UIGrid[] ResourceGrids;

	public GameObject NotFilledPlayerContainer;

	public GameObject NotFilledContainer;

	public GameObject FilledContainer;

	public GameObject FilledPlayerContainer;

	public GameObject[] DonateGroupBasic;

	public GameObject[] DonateGroupExtra;

	public GameObject[] DonateGroupBasicDisabled;

	public GameObject[] DonateGroupExtraDisabled;

	public SimpleTextTooltipSpawner[] ToolTipSpawners;

	public SVLocLabel[] NameLabels;

	public UISlider[] DonatedSlider;

	public GameObject[] DonatedThumbs;

	public UISlider[] CollectedSlider;

	public GameObject[] CollectedThumbs;

	public SVLocLabel[] DonatedInfoLabel;

	public SVLocLabel[] CollectedInfoLabel;

	public SVLocLabel[] CanCollectInfoLabel;

	public SVLocLabel[] CanCollectInfoLabelOne;

	public GameObject[] CollectButtons;

	public GameObject[] VisitButtons;

	public UIGrid[] DonorGrids;

	/// <summary>
	/// Sub-request count the resource grids were last built for; because it starts at 0, a payload
	/// without sub-requests builds no cells.
	/// </summary>
	private int lastResourceCount;

	public UISprite[] ResourceIcons;

	public SVLocLabel[] ResourceAmounts;

	public SVLocLabel[] ResourceToDonateAmounts;

	/// <summary>
	/// True when the message is addressed to the local player; set in Start and read by the Filled
	/// setter and Update.
	/// </summary>
	private bool isSelf;

	private Friend _friend;

	/// <summary>
	/// The nullable backing fields below start without a value, so each setter's first assignment
	/// always reaches the widgets, even when it assigns 0 or false.
	/// </summary>
	private int? _resourceAmount;

	private int? _donatedAmount;

	private int? _donateAmount;

	private int? _collectedAmount;

	private int? _collectAmount;

	private bool? _filled;

	/// <summary>
	/// Cached by the Payload getter and cleared at the end of each Update.
	/// </summary>
	private GuildRequestsManager.Payload _payload;

	/// <summary>
	/// Donor mini-profile cells keyed by player id plus grid name; UpdateDonors replaces the whole
	/// dictionary.
	/// </summary>
	private Dictionary<string, GameObject> DonorCells = new Dictionary<string, GameObject>();

	/// <summary>
	/// Donor ids the donor grids were last built for; an equal set lets UpdateDonors return early.
	/// </summary>
	private HashSet<string> lastSet = new HashSet<string>();

	private Dictionary<string, GuildChatRequestCell> ResourceCells = new Dictionary<string, GuildChatRequestCell>();

	/// <summary>
	/// Set while a donation reply is pending so further donate clicks are ignored.
	/// </summary>
	private bool donating;

	public Action CloseParentDialog;

	private int ResourceAmount
	{
		set
		{
			int? resourceAmount = _resourceAmount;
			// Returns early only when a value is stored and equals the new one; the other setters
			// below use the same check.
			if (resourceAmount.GetValueOrDefault() == value)
			{
				if (resourceAmount.HasValue)
				{
					return;
				}
			}
			_resourceAmount = value;
			if (ResourceAmounts == null)
			{
				return;
			}
			foreach (SVLocLabel sVLocLabel in ResourceAmounts)
			{
				if (!(sVLocLabel == null))
				{
					sVLocLabel.LocalizeWithReplacements("count", value);
				}
			}
		}
	}

	private int DonatedAmount
	{
		set
		{
			int? donatedAmount = _donatedAmount;
			if (donatedAmount.GetValueOrDefault() == value)
			{
				if (donatedAmount.HasValue)
				{
					return;
				}
			}
			_donatedAmount = value;
			int amount = Payload.Amount;
			if (DonatedInfoLabel != null)
			{
				foreach (SVLocLabel sVLocLabel in DonatedInfoLabel)
				{
					if (!(sVLocLabel == null))
					{
						sVLocLabel.LocalizeWithReplacements("current", value, "max", amount);
					}
				}
			}
			if (DonatedSlider != null)
			{
				foreach (UISlider uISlider in DonatedSlider)
				{
					if (!(uISlider == null))
					{
						// Fill fraction of the request, e.g. 30 donated of 100 gives 0.3.
						uISlider.value = (float)value / (float)amount;
					}
				}
			}
			if (DonatedThumbs == null)
			{
				return;
			}
			foreach (GameObject gameObject in DonatedThumbs)
			{
				if (!(gameObject == null))
				{
					// Thumbs show only once something has been donated.
					gameObject.SetActive((float)value > 0f);
				}
			}
		}
	}

	private int DonateAmount
	{
		get
		{
			int? donateAmount = _donateAmount;
			return (!donateAmount.HasValue) ? 0 : donateAmount.Value;
		}
		set
		{
			int? donateAmount = _donateAmount;
			if (donateAmount.GetValueOrDefault() == value)
			{
				if (donateAmount.HasValue)
				{
					return;
				}
			}
			_donateAmount = value;
			if (ResourceToDonateAmounts == null)
			{
				return;
			}
			foreach (SVLocLabel sVLocLabel in ResourceToDonateAmounts)
			{
				if (!(sVLocLabel == null))
				{
					sVLocLabel.LocalizeWithReplacements("count", value);
				}
			}
		}
	}

	private int CollectedAmount
	{
		set
		{
			int? collectedAmount = _collectedAmount;
			if (collectedAmount.GetValueOrDefault() == value)
			{
				if (collectedAmount.HasValue)
				{
					return;
				}
			}
			_collectedAmount = value;
			int amount = Payload.Amount;
			if (CollectedInfoLabel != null)
			{
				foreach (SVLocLabel sVLocLabel in CollectedInfoLabel)
				{
					if (!(sVLocLabel == null))
					{
						sVLocLabel.LocalizeWithReplacements("current", value, "max", amount);
					}
				}
			}
			if (CollectedSlider != null)
			{
				foreach (UISlider uISlider in CollectedSlider)
				{
					if (!(uISlider == null))
					{
						// Same fraction as the donated slider, over collected units.
						uISlider.value = (float)value / (float)amount;
					}
				}
			}
			if (CollectedThumbs == null)
			{
				return;
			}
			foreach (GameObject gameObject in CollectedThumbs)
			{
				if (!(gameObject == null))
				{
					gameObject.SetActive((float)value > 0f);
				}
			}
		}
	}

	private int CollectAmount
	{
		get
		{
			int? collectAmount = _collectAmount;
			return (!collectAmount.HasValue) ? 0 : collectAmount.Value;
		}
		set
		{
			int? collectAmount = _collectAmount;
			if (collectAmount.GetValueOrDefault() == value)
			{
				if (collectAmount.HasValue)
				{
					return;
				}
			}
			_collectAmount = value;
			if (CollectButtons != null)
			{
				foreach (GameObject gameObject in CollectButtons)
				{
					if (!(gameObject == null))
					{
						GameObject gameObject2 = gameObject;
						int? collectAmount2 = _collectAmount;
						// Collect buttons show only when there is something to collect.
						gameObject2.SetActive((collectAmount2.HasValue ? collectAmount2.Value : 0) > 0);
					}
				}
			}
			if (CanCollectInfoLabel != null)
			{
				foreach (SVLocLabel sVLocLabel in CanCollectInfoLabel)
				{
					if (!(sVLocLabel == null))
					{
						// Only one of the two label sets is active: this one for counts above 1,
						// the other for 0 or 1. Both get the same replacements.
						sVLocLabel.gameObject.SetActive(value > 1);
						sVLocLabel.LocalizeWithReplacements("current", value, "amount", value, "count", value);
					}
				}
			}
			if (CanCollectInfoLabelOne == null)
			{
				return;
			}
			foreach (SVLocLabel sVLocLabel2 in CanCollectInfoLabelOne)
			{
				if (!(sVLocLabel2 == null))
				{
					sVLocLabel2.gameObject.SetActive(value <= 1);
					sVLocLabel2.LocalizeWithReplacements("current", value, "amount", value, "count", value);
				}
			}
		}
	}

	private bool Filled
	{
		set
		{
			bool? filled = _filled;
			if (filled.GetValueOrDefault() == value)
			{
				if (filled.HasValue)
				{
					return;
				}
			}
			_filled = value;
			if (FilledContainer != null)
			{
				// FilledContainer also stands in for the local player's filled view when
				// FilledPlayerContainer is not assigned; the not-filled containers have no such
				// fallback.
				FilledContainer.SetActive(value && (!isSelf || FilledPlayerContainer == null));
			}
			if (FilledPlayerContainer != null)
			{
				FilledPlayerContainer.SetActive(value && isSelf);
			}
			if (NotFilledContainer != null)
			{
				NotFilledContainer.SetActive(!value && !isSelf);
			}
			if (NotFilledPlayerContainer != null)
			{
				NotFilledPlayerContainer.SetActive(!value && isSelf);
			}
		}
	}

	public GuildRequestsManager.Payload Payload
	{
		get
		{
			// Built at most once per Update. The manager's live request wins; otherwise the
			// payload is parsed from the "payload" entry of the message meta. Returns null without
			// a message or meta, which makes Update skip its work.
			if (_payload == null)
			{
				if (base.Message == null)
				{
					return null;
				}
				if (base.Message.Meta == null)
				{
					return null;
				}
				GuildRequestsManager.Request request = GuildRequestsManager.GetRequest(base.Message.Meta);
				if (request != null)
				{
					_payload = request.Payload;
				}
				else
				{
					Dictionary<string, object> dictionary = WellezoUtil.GetDictionary(base.Message.Meta, "payload");
					_payload = new GuildRequestsManager.Payload(dictionary);
				}
			}
			return _payload;
		}
	}

	public override void Start()
	{
		base.Start();
		// Must come before Update, whose Filled and container logic depend on isSelf.
		isSelf = (base.Message.ToPlayerId == SVGameManager.PlayerIDString);
		Update();
	}

	/// <summary>
	/// A request with a non-positive amount is never satisfied. With sub-requests, it is satisfied
	/// only when every sub-request names a player, whatever Filled says. Otherwise it is satisfied
	/// when Filled reaches Amount, e.g. 10 of 10.
	/// </summary>
	public static bool IsSatisfied(GuildRequestsManager.Payload payload)
	{
		if (payload.Amount <= 0)
		{
			return false;
		}
		if (payload.SubRequests.Count > 0)
		{
			for (int i = 0; i < payload.SubRequests.Count; i++)
			{
				Dictionary<string, object> subReq = payload.SubRequests[i];
				GuildRequestsManager.SubPayload subPayload = new GuildRequestsManager.SubPayload(subReq);
				if (string.IsNullOrEmpty(subPayload.PlayerId))
				{
					return false;
				}
			}
			return true;
		}
		return payload.Filled >= payload.Amount;
	}

	/// <summary>
	/// Decides whether a request tile should stay. A null request or non-positive amount is always
	/// invalid. Another player's request stays only from its payload timestamp until the next
	/// request timestamp, and one with sub-requests leaves once all of them are taken. The
	/// requester's own request stays past the next request timestamp, or after being satisfied,
	/// only while something is still collectible.
	/// </summary>
	public static bool IsValid(GuildRequestsManager.Request request)
	{
		if (request == null)
		{
			return false;
		}
		long now = SVTime.CurrentUnix();
		bool isOwnRequest = request.playerId == SVGameManager.PlayerIDString;
		if (request.Payload.Amount <= 0)
		{
			return false;
		}
		if (!isOwnRequest && now >= request.GetNextRequestTimestamp())
		{
			return false;
		}
		if (!isOwnRequest && now < request.Payload.Timestamp)
		{
			return false;
		}
		if (isOwnRequest && now >= request.GetNextRequestTimestamp() && request.GetCollectibleAmount() <= 0)
		{
			return false;
		}
		if (isOwnRequest && IsSatisfied(request.Payload) && request.GetCollectibleAmount() <= 0)
		{
			return false;
		}
		if (!isOwnRequest && request.Payload.SubRequests.Count > 0 && IsSatisfied(request.Payload))
		{
			return false;
		}
		return true;
	}

	public override bool IsValid()
	{
		// Tiles that cannot expire skip the request rules entirely.
		if (!base.CanExpire)
		{
			return base.IsValid();
		}
		GuildRequestsManager.Request request = GuildRequestsManager.GetRequest(base.Message.Meta);
		return IsValid(request);
	}

	/// <summary>
	/// Uses the localized unknown-player name until the friend loads, and "??" for the item when
	/// the resource id is not in the proto database.
	/// </summary>
	private void UpdateLabels(Friend friend)
	{
		string playerName = ZLoc.T("Dialogs", "UnknownPlayer");
		if (friend != null)
		{
			playerName = friend.AnonymousOrCityName;
		}
		ProtoItem dataByTypeAndId = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(Payload.ResourceId);
		if (NameLabels == null)
		{
			return;
		}
		if (dataByTypeAndId != null)
		{
			foreach (SVLocLabel sVLocLabel in NameLabels)
			{
				if (!(sVLocLabel == null))
				{
					sVLocLabel.LocalizeWithReplacements("playerName", playerName, "itemName", dataByTypeAndId.GetItemNameToken(Payload.Amount, string.Empty));
				}
			}
			return;
		}
		foreach (SVLocLabel sVLocLabel2 in NameLabels)
		{
			if (!(sVLocLabel2 == null))
			{
				sVLocLabel2.LocalizeWithReplacements("playerName", playerName, "itemName", "??");
			}
		}
	}

	public override void SetMessage(GuildChatMessage message, Action<Friend> callback = null)
	{
		// Stored before UpdateLabels, which reaches Message through Payload.
		_message = message;
		UpdateLabels(null);
		_friend = null;
		// The wrapper keeps the loaded friend for OnVisitClicked and relabels with the real name
		// before forwarding to the caller.
		base.SetMessage(message, delegate(Friend friend)
		{
			_friend = friend;
			UpdateLabels(friend);
			if (callback != null)
			{
				callback(friend);
			}
		});
		if (ResourceIcons == null)
		{
			return;
		}
		foreach (UISprite sprite in ResourceIcons)
		{
			if (!(sprite == null))
			{
				UIHelper.SetIconForProtoItem(sprite, Payload.ResourceId);
			}
		}
	}

	private void Update()
	{
		// Without a payload nothing is touched, including the cached fields.
		if (Payload == null)
		{
			return;
		}
		ResourceAmount = InventoryHelper.GetItemCount(Payload.ResourceId);
		// Clamped so an overfilled request shows at most the full amount.
		DonatedAmount = Mathf.Min(Payload.Amount, Payload.Filled);
		GuildRequestsManager.Request request = GuildRequestsManager.GetRequest(base.Message.Meta);
		CollectedAmount = ((request != null) ? request.collected : 0);
		CollectAmount = ((request != null) ? request.GetCollectibleAmount() : 0);
		DonateAmount = AmountToDonate();
		if (Payload.SubRequests.Count > 0)
		{
			Filled = IsSatisfied(Payload);
		}
		else
		{
			// Without sub-requests, the local player's own full request still counts as not filled
			// while units remain to collect, so the not-filled player container stays up.
			Filled = (Payload.Filled >= Payload.Amount && (!isSelf || CollectAmount <= 0));
		}
		UpdateDonors();
		UpdateResourceGrids();
		UpdateResourceStates();
		// Donating needs a positive per-click amount that the inventory can cover. The basic and
		// extra groups each have an enabled and a disabled variant, so only one of the four groups
		// is active.
		bool canDonate = DonateAmount > 0 && InventoryHelper.CheckItem(Payload.ResourceId, DonateAmount);
		bool isBasicItem = isBasic();
		if (DonateGroupBasic != null)
		{
			foreach (GameObject gameObject in DonateGroupBasic)
			{
				if (!(gameObject == null))
				{
					gameObject.SetActive(isBasicItem && canDonate);
				}
			}
		}
		if (DonateGroupBasicDisabled != null)
		{
			foreach (GameObject gameObject2 in DonateGroupBasicDisabled)
			{
				if (!(gameObject2 == null))
				{
					gameObject2.SetActive(isBasicItem && !canDonate);
				}
			}
		}
		if (DonateGroupExtra != null)
		{
			foreach (GameObject gameObject3 in DonateGroupExtra)
			{
				if (!(gameObject3 == null))
				{
					gameObject3.SetActive(!isBasicItem && canDonate);
				}
			}
		}
		if (DonateGroupExtraDisabled != null)
		{
			foreach (GameObject gameObject4 in DonateGroupExtraDisabled)
			{
				if (!(gameObject4 == null))
				{
					gameObject4.SetActive(!isBasicItem && !canDonate);
				}
			}
		}
		// Tooltips are configured only for non-basic resources, as judged by InventoryHelper
		// rather than by isBasic.
		if (ToolTipSpawners != null && !InventoryHelper.IsBasicItem(Payload.ResourceId))
		{
			foreach (SimpleTextTooltipSpawner simpleTextTooltipSpawner in ToolTipSpawners)
			{
				if (!(simpleTextTooltipSpawner == null))
				{
					simpleTextTooltipSpawner.SetItemIdAndContext(Payload.ResourceId, SimpleTextTooltipSpawner.TooltipType.RESOURCE_ITEM);
				}
			}
		}
		// Cleared so the next call rebuilds the payload from current request data.
		_payload = null;
	}

	/// <summary>
	/// Collects donors from the payload's player ids plus every sub-request that names a player,
	/// and rebuilds only when this set differs from the last one. It walks the list from the end,
	/// making or reusing one mini profile per donor per grid, and stops after 5 distinct donors.
	/// E.g. ids [A, B] plus a sub-request by C give [A, B, C], visited as C, B, A, with cells named
	/// a2, a1, a0.
	/// </summary>
	private void UpdateDonors()
	{
		List<string> donorIds = new List<string>(Payload.PlayerIds);
		foreach (Dictionary<string, object> subRequest in Payload.SubRequests)
		{
			GuildRequestsManager.SubPayload subPayload = new GuildRequestsManager.SubPayload(subRequest);
			if (!string.IsNullOrEmpty(subPayload.PlayerId))
			{
				donorIds.Add(subPayload.PlayerId);
			}
		}
		HashSet<string> donorSet = new HashSet<string>(donorIds);
		if (donorSet.SetEquals(lastSet))
		{
			return;
		}
		HashSet<string> shownDonors = new HashSet<string>();
		Dictionary<string, GameObject> keptCells = new Dictionary<string, GameObject>();
		for (int index = donorIds.Count - 1; index >= 0; index--)
		{
			string donorId = donorIds[index];
			shownDonors.Add(donorId);
			foreach (UIGrid uIGrid in DonorGrids)
			{
				if (uIGrid == null)
				{
					continue;
				}
				string cellKey = donorId + "_" + uIGrid.gameObject.name;
				// A repeated id finds its key already kept and adds no cell.
				if (keptCells.ContainsKey(cellKey))
				{
					continue;
				}
				GameObject value;
				// Existing cells are reused; a new one is made only when none exists and the
				// prefab is set.
				if (!DonorCells.TryGetValue(cellKey, out value) && !(miniProfilePrefab == null))
				{
					MiniProfile component = NGUITools.AddChild(uIGrid.gameObject, miniProfilePrefab).GetComponent<MiniProfile>();
					value = component.gameObject;
					component.SetupWithPlayer(donorId, false, false, false, true);
				}
				if (!(value == null))
				{
					value.name = "a" + index;
					keptCells[cellKey] = value;
				}
			}
			if (shownDonors.Count >= 5)
			{
				break;
			}
		}
		foreach (UIGrid uIGrid2 in DonorGrids)
		{
			if (!(uIGrid2 == null))
			{
				uIGrid2.Reposition();
			}
		}
		// Cells not kept this round are destroyed, then keptCells becomes the new lookup.
		foreach (KeyValuePair<string, GameObject> donorCell in DonorCells)
		{
			if (!keptCells.ContainsKey(donorCell.Key))
			{
				UnityEngine.Object.Destroy(donorCell.Value);
			}
		}
		DonorCells = keptCells;
		lastSet = donorSet;
	}

	private void UpdateResourceStates()
	{
		foreach (KeyValuePair<string, GuildChatRequestCell> resourceCell in ResourceCells)
		{
			if (!(resourceCell.Value == null))
			{
				resourceCell.Value.CheckPayload(Payload);
			}
		}
	}

	/// <summary>
	/// Rebuilds only when the sub-request count changes; changes inside sub-requests are left to
	/// UpdateResourceStates. Shows at most the first 4 sub-requests, one cell per index per grid,
	/// and new cells are initialised with their index and the payload. Cells beyond the new count
	/// are destroyed, e.g. going from 3 to 2 removes the index-2 cells.
	/// </summary>
	private void UpdateResourceGrids()
	{
		if (Payload.SubRequests.Count == lastResourceCount)
		{
			return;
		}
		Dictionary<string, GuildChatRequestCell> keptCells = new Dictionary<string, GuildChatRequestCell>();
		for (int i = 0; i < 4 && i < Payload.SubRequests.Count; i++)
		{
			foreach (UIGrid uIGrid in ResourceGrids)
			{
				if (uIGrid == null)
				{
					continue;
				}
				string cellKey = i + "_" + uIGrid.gameObject.name;
				if (!keptCells.ContainsKey(cellKey))
				{
					GuildChatRequestCell value;
					if (!ResourceCells.TryGetValue(cellKey, out value) && !(ResourcePrefab == null))
					{
						value = NGUITools.AddChild(uIGrid.gameObject, ResourcePrefab).GetComponent<GuildChatRequestCell>();
						value.Init(i, Payload);
					}
					if (!(value == null))
					{
						value.gameObject.name = "a" + i;
						keptCells[cellKey] = value;
					}
				}
			}
		}
		foreach (UIGrid uIGrid2 in ResourceGrids)
		{
			if (!(uIGrid2 == null))
			{
				uIGrid2.Reposition();
			}
		}
		foreach (KeyValuePair<string, GuildChatRequestCell> resourceCell in ResourceCells)
		{
			if (!keptCells.ContainsKey(resourceCell.Key))
			{
				UnityEngine.Object.Destroy(resourceCell.Value.gameObject);
			}
		}
		ResourceCells = keptCells;
		lastResourceCount = Payload.SubRequests.Count;
	}

	/// <summary>
	/// Treats a missing payload or unknown item as basic; otherwise basic means donationPoints of
	/// at most 1.
	/// </summary>
	private bool isBasic()
	{
		GuildRequestsManager.Payload payload = Payload;
		if (payload == null)
		{
			return true;
		}
		ProtoItem dataByTypeAndId = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(payload.ResourceId);
		if (dataByTypeAndId == null)
		{
			return true;
		}
		return dataByTypeAndId.donationPoints <= 1f;
	}

	/// <summary>
	/// Units one click donates: about enough for one donation point, at least 1, and capped by what
	/// the request still accepts. E.g. donationPoints 0.25 gives 4. For 0.4, 1/0.4 = 2.5, which
	/// Convert.ToInt32 rounds to even, giving 2. For 2, 0.5 rounds to 0 and is raised to 1. With 4
	/// per click and 3 still donatable, the result is 3.
	/// </summary>
	private int AmountToDonate()
	{
		GuildRequestsManager.Request request = GuildRequestsManager.GetRequest(base.Message.Meta);
		if (request == null || request.Payload.GetDonatableAmount() <= 0)
		{
			return 0;
		}
		ProtoItem dataByTypeAndId = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(Payload.ResourceId);
		if (dataByTypeAndId == null || dataByTypeAndId.donationPoints <= 0f)
		{
			return 0;
		}
		int unitsPerClick = Mathf.Max(1, Convert.ToInt32(1f / dataByTypeAndId.donationPoints));
		return Mathf.Min(unitsPerClick, request.Payload.GetDonatableAmount());
	}

	public void OnDonateClicked(Transform t)
	{
		// Ignores clicks while the previous donation reply is pending.
		if (donating)
		{
			return;
		}
		GuildRequestsManager.Request request = GuildRequestsManager.GetRequest(base.Message.Meta);
		if (request == null || request.Payload.GetDonatableAmount() <= 0)
		{
			return;
		}
		int amount = AmountToDonate();
		if (amount <= 0)
		{
			return;
		}
		ProtoItem dataByTypeAndId = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(Payload.ResourceId);
		if (dataByTypeAndId != null && InventoryHelper.CheckItem(Payload.ResourceId, amount))
		{
			string guildId = null;
			if (GuildManager.CurrentGuild != null)
			{
				guildId = GuildManager.CurrentGuild.Id;
			}
			IInventory inventoryForItem = InventoryHelper.GetInventoryForItem(Payload.ResourceId);
			GuildBuildingComponent.LogStat("send_resources", guildId, (inventoryForItem != null) ? inventoryForItem.GetName() : null, Payload.ResourceId, 0);
			// Items leave the inventory before the server replies and are added back if the
			// response fails.
			InventoryHelper.RemoveItem(Payload.ResourceId, amount, "guild donation", HudResourceUpdateActionType.Instant, string.Empty);
			if (t != null)
			{
				string flyOffText = ZLoc.T2("Dialogs", "minusItemAmount", "amount", amount, "itemName", dataByTypeAndId.GetItemNameToken(amount, string.Empty));
				SVFlyOffTextManager.Instance.SpawnText(flyOffText, t.position, 1f, Color.white, 2f, true, true, false, 0.1f);
			}
			// Set only after the items are removed; the reply callback clears it whatever the
			// outcome.
			donating = true;
			request.IssueResponse(amount, delegate(bool success)
			{
				donating = false;
				if (!success)
				{
					InventoryHelper.AddItem(Payload.ResourceId, amount, "guild donation", HudResourceUpdateActionType.Instant, string.Empty);
				}
			});
		}
	}

	public void OnCollectClicked(GameObject go)
	{
		GuildRequestsManager.Request request = GuildRequestsManager.GetRequest(base.Message.Meta);
		if (request == null)
		{
			return;
		}
		int amount = request.GetCollectibleAmount();
		if (amount > 0)
		{
			// int.MaxValue means uncapped. At or over the cap nothing is collected, and an
			// item-specific inventory-full text is shown when one exists, otherwise the generic
			// one.
			int itemCap = InventoryHelper.GetItemCap(Payload.ResourceId);
			if (itemCap != int.MaxValue && itemCap <= InventoryHelper.GetItemCount(Payload.ResourceId))
			{
				string message = ZLoc.T2("Dialogs", "InventoryFullGeneric");
				if (ZLoc.Exists("Dialogs", "InventoryFull_" + Payload.ResourceId))
				{
					message = ZLoc.T2("Dialogs", "InventoryFull_" + Payload.ResourceId);
				}
				SVFlyOffTextManager.Instance.SpawnTextScreenCenter(message, 3.5f, Color.white);
			}
			else
			{
				if (itemCap != int.MaxValue)
				{
					// Clamps to the room left, e.g. with a cap of 100, 95 held and 20 collectible,
					// 5 are collected.
					amount = Mathf.Min(amount, itemCap - InventoryHelper.GetItemCount(Payload.ResourceId));
				}
				// The inventory gains only what the reply reports as collected.
				request.IssueCollect(amount, delegate(int collectedAmount)
				{
					if (collectedAmount > 0)
					{
						List<ProtoItemAmount> items = new List<ProtoItemAmount>
						{
							new ProtoItemAmount(request.Payload.ResourceId, collectedAmount)
						};
						InventoryHelper.AddItems(items, "GuildChat Collect", HudResourceUpdateActionType.Doober, "s");
					}
				});
			}
		}
	}

	public void OnVisitClicked()
	{
		// Does nothing until the SetMessage callback has stored a loaded friend; the parent dialog
		// closes before the visit starts.
		if (_friend != null)
		{
			if (CloseParentDialog != null)
			{
				CloseParentDialog();
			}
			StatManager.Instance.TrackCount("guild_chat_UI", "click", "guild_chat", "visit", 1);
			NeighborVisitManager.Instance.VisitFriend(_friend);
		}
	}

	private void OnCloseClicked()
	{
		// Unity's equality reports destroyed objects as null, so a tile that is already destroyed
		// is skipped.
		if (!(this == null))
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}
}
