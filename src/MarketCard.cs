/*
 * Drives one market card in the shop dialog: it classifies a market entry as buyable, locked or
 * capped, then shows the name, cost tags, cap counts, prerequisite text, lock and pro icons and
 * the alert badge to match. Init or UpdateMarketCardState runs DetermineBuyableType and then
 * UpdateMarketCardData, which switches the card's view and labels from the resulting Buyability.
 * Clicks toggle a stats tooltip, and a drag from the drag controller starts placement only while
 * the card is Buyable. A guided arrow effect can move the 3D icon. The alert badge for the entry
 * is cleared once the card is seen in the scrolled panel.
 */
using UnityEngine;
using System.Collections;
using ExhaustedEcho;
using System;
using Wellezo.Core.Util;
using System.Collections.Generic;
using Wellezo.Dravalin.ZLocalization;

public class MarketCard : MonoBehaviour 
{
	[SerializeField, Header("Card Info")]
	protected UILabel _displayNameLabel = null;
	[SerializeField]
	protected UILabel _lockedNameLabel = null;
	[SerializeField]
	protected MarketCardDragController _dragController = null;
	[SerializeField]
	protected CityUI3DModelContainer _buildingIconContainer = null;
	[SerializeField]
	protected UISprite _proIconSprite = null;
	[SerializeField]
	protected UISprite _lockIconSprite = null;
	[SerializeField]
	protected UILabel _lockedPrereqLabel = null;
	[SerializeField]
	protected UILabel _localCapCountLabel = null;
	[SerializeField]
	protected UILabel _storedBuildingCountLabel = null;
	[SerializeField]
	protected UILabel _storeBuildingLevelLabel = null;
	
	[SerializeField, Header("Costs")]
	protected GameObject _costContainer = null;
	[SerializeField]
	protected GenericCostDisplay _singleCostDisplay = null;
	[SerializeField]
	protected GenericCostDisplay _doubleCostLeftDisplay = null;
	[SerializeField]
	protected GenericCostDisplay _doubleCostRightDisplay = null;
	
	[SerializeField, Header("Tooltip")]
	protected MarketCardStatsTooltip _tooltipPrefab = null;
	[SerializeField]
	protected GameObject _tooltipAnchor = null;
	[SerializeField]
	protected float _tooltipOpenTime = 5;
	
	/// <summary>
	/// Holds the tooltip spawned under _tooltipAnchor; a non-null value means the tooltip is open,
	/// so ShowTooltip uses it as a toggle.
	/// </summary>
	private MarketCardStatsTooltip _tooltipInstance = null;
	
	[SerializeField, Header("Animations")]
	protected UISimpleTweenerGroup _errorClickAnimation = null;
	[SerializeField]
	protected GameObject _unlockAnimation = null;
	[SerializeField]
	protected SEArrowDragEffect _ftueDragEffectData = null;
	/// <summary>
	/// Saved by ShowArrowDrag so StopFollowingFTUEArrow can put the icon back where it started.
	/// </summary>
	private Vector3 _buildingIconContainerInitialPosition = Vector3.zero;
	/// <summary>
	/// Arrow follower object; while it is non-null, FollowFTUEArrowFollower keeps moving the icon
	/// each frame.
	/// </summary>
	private GameObject _ftueArrowFollower = null;
	
	/// <summary>
	/// View states switched by UpdateMarketCardData through Views.SetView with the MarketCardView
	/// value cast to int.
	/// </summary>
	[SerializeField, UIViewControllerEnum(typeof(MarketCardView))]
	protected UIViewController Views;

	/// <summary>
	/// Must be assigned before Init, since Init subscribes to market.DraggablePanel without a null
	/// check.
	/// </summary>
	[HideInInspector]public MarketDialog market = null;
	public CityUI3DModelContainer BuildingIconContainer
	{
		get { return _buildingIconContainer; }
	}

	public IProtoMarketInfo Info { get; private set; }
	public MarketInfoBuyableType Buyability { get; private set; }
	public int BuyableCount { get; private set; }
	
	private const float BUILDING_ICON_Z_DEPTH = -300;
	private const int MAX_NUM_COSTS = 2;
	
	/// <summary>
	/// Set by LockCardInteractivity; while true, clicks on a non-buyable card skip the error shake.
	/// SetMarketInfo and UpdateMarketCardState reset it to false.
	/// </summary>
	private bool _cardLockedByFTUE = false;
	public bool CardLockedByFTUE
	{
		get { return _cardLockedByFTUE; }
	}
	/// <summary>
	/// Makes the drag controller hookup in Init happen once per card, even when Init is called
	/// again with new market info.
	/// </summary>
	private bool _addedForwarder = false;
	
	public enum MarketCardView
	{
		Available = 1,
		Locked = 2,
		Storage = 4,
	}
	
	#region Shared Creation
	/// <summary>
	/// Classifies a market entry; unlockedAtCount gets the prerequisite count behind the lock or
	/// next cap raise. A null entry returns Buyable with 0. Precedence outside storage: unmet
	/// purchase prerequisite gives PreReqLocked; owned count equal to buildingCap under a Capped
	/// cap gives ForeverMax; a global cap gives GloballyCapped; otherwise LocallyCapped if count
	/// &gt;= maxCap, overridden by RewardCapped when the inventory cannot take the rewards.
	/// </summary>
	public static MarketInfoBuyableType DetermineBuyableType(IProtoMarketInfo marketInfo, bool isGloballyCapped, string categoryId, out int unlockedAtCount)
	{
		MarketInfoBuyableType buyableType = MarketInfoBuyableType.Buyable;
		unlockedAtCount = 0;
		if (marketInfo != null)
		{
			int cardCount = 0;
			bool isStorageTab = MarketDialog.IsStorageTab(categoryId);
			bool isSpecialTab = MarketDialog.IsSpecialTab(categoryId);
			
			// The storage tab ignores purchase prerequisites, so stored buildings can still be
			// placed while locked.
			if (marketInfo.purchasePreReq != null && marketInfo.purchasePreReq.NotMet() && !isStorageTab)
			{
				buyableType = MarketInfoBuyableType.PreReqLocked;
				unlockedAtCount = marketInfo.purchasePreReq.Count;
				if (isSpecialTab && (marketInfo.purchasePreReq.Kind == PreReqKind.Level))
				{
					// On special tabs a level prerequisite gets a combined number: level times
					// 1000 plus the first Permits cost. For example level 5 with a Permits cost of
					// 30 gives 5030.
					unlockedAtCount = unlockedAtCount * 1000;
					
					if (marketInfo.marketInvestment.costs != null)
					{
						for (int i = 0; i < marketInfo.marketInvestment.costs.Length; i++)
						{
							var cost = marketInfo.marketInvestment.costs[i];
							if (cost == null) 
							{ 
								continue; 
							}
							else if (cost.item == "Permits")
							{
								unlockedAtCount = unlockedAtCount + cost.amount;
								break;
							}
						}
					}
				}
				
			}
			else
			{
				int maxCap;
				int buildingCap;
				MarketCapType capType = MarketController.Instance.GetCachedCapFromMarketInfo(marketInfo, out maxCap, out buildingCap);
				// Owned count includes both buildings placed in the world and those in building
				// storage.
				cardCount = GameExpression.GetWorldIdCount(marketInfo.id) + BuildingStorageManager.Instance.GetNumStoredBuildingsById(marketInfo.id);
				
				if (marketInfo.purchasePreReq != null)
				{
					unlockedAtCount = marketInfo.purchasePreReq.Count;
				}
				
				// Walks cap raises to find the one the player must earn next. Base cap is 1 and
				// each entry adds plusCapAmount. With amounts 2 and 3 and a count of 4, the
				// running cap goes 3 (not above 4) then 6, so the second entry's Count is used.
				// The walk is skipped for a count of 0.
				if (marketInfo.capPreReqs != null && cardCount > 0)
				{
					int runningCap = 1;
					for (int i = 0; i < marketInfo.capPreReqs.Length; i++)
					{
						ProtoPlusCapPreReq preReq = marketInfo.capPreReqs[i];
						runningCap += preReq.plusCapAmount;
						if (cardCount < runningCap)
						{
							unlockedAtCount = preReq.plusCapPreReq.Count;
							break;
						}
					}
				}
				
				// Same level-times-1000 plus Permits combination as the locked branch, here
				// applied to the unlocked count.
				if (isSpecialTab && (marketInfo.purchasePreReq != null) && (marketInfo.purchasePreReq.Kind == PreReqKind.Level))
				{
					unlockedAtCount = unlockedAtCount * 1000;
					
					if (marketInfo.marketInvestment.costs != null)
					{
						for (int i = 0; i < marketInfo.marketInvestment.costs.Length; i++)
						{
							var cost = marketInfo.marketInvestment.costs[i];
							if (cost == null) 
							{ 
								continue; 
							}
							else if (cost.item == "Permits")
							{
								unlockedAtCount = unlockedAtCount + cost.amount;
								break;
							}
						}
					}
				}
				
				if (capType == MarketCapType.Capped && cardCount == buildingCap && !isStorageTab)
				{
					buyableType = MarketInfoBuyableType.ForeverMax;
				}
				else if (isGloballyCapped)
				{
					buyableType = MarketInfoBuyableType.GloballyCapped;
				}
				else
				{
					// if locally capped set the flag
					if (capType == MarketCapType.Capped && !isStorageTab && cardCount >= maxCap)
					{
						buyableType = MarketInfoBuyableType.LocallyCapped;
					}
					
					// Gathers every item a purchase would add: investment rewards, plus granted
					// resources unless the granter fills to cap. If any of them would not fit the
					// inventory, the card becomes RewardCapped, replacing LocallyCapped.
					List<ProtoItemAmount> toCheck = new List<ProtoItemAmount>();
					if (marketInfo.marketInvestment != null && marketInfo.marketInvestment.rewards != null)
					{
						toCheck.AddRange(marketInfo.marketInvestment.rewards);
					}
					
					IProtoResourceGranter grantingBuilding = marketInfo as IProtoResourceGranter;
					if (grantingBuilding != null && grantingBuilding.grantedResources != null)
					{
						if (!grantingBuilding.grantToCap)
						{
							toCheck.AddRange(grantingBuilding.grantedResources);
						}
					}
					if (!InventoryHelper.CanAddItems(toCheck))
					{
						buyableType = MarketInfoBuyableType.RewardCapped;
					}
				}
			}
		}
		return buyableType;
	}
	#endregion
	
	#region UI
	/// <summary>
	/// The drag controller events are wired only once per card. The panel drag handler is added on
	/// every call and removed in OnDestroy.
	/// </summary>
	public void Init(IProtoMarketInfo marketInfo, bool isGloballyCapped, MarketCategory category)
	{
		SetMarketInfo(marketInfo, isGloballyCapped, category);
		if (!_addedForwarder)
		{
			_dragController.Init(this);
			_dragController.DragInitiated += OnDragStarted;
			_dragController.PlacementInitiated += OnPlacementInitiated;
			_addedForwarder = true;
		}
		market.DraggablePanel.onDragFinished += OnMarketPanelDragComplete;
	}
	
	/// <summary>
	/// Clears the 3D model and its icon id so the card holds no model when destroyed.
	/// </summary>
	public void CleanUp()
	{
		if (_buildingIconContainer != null)
		{
			_buildingIconContainer.Clear();
			_buildingIconContainer.SetUI3DModelIcon(string.Empty);
		}
	}
	
	private void OnDestroy()
	{
		CleanUp();
		if (market != null && market.DraggablePanel != null)
		{
			market.DraggablePanel.onDragFinished -= OnMarketPanelDragComplete;
		}
		RemoveTooltip();
	}
	
	/// <summary>
	/// A non-buyable click plays the error tween unless the guided flow locked the card. Only a
	/// Buyable card opens or closes the tooltip.
	/// </summary>
	private void OnClick()
	{
		SVSoundManager.Instance.PlaySoundEvent("sndUIMove");
			
		if (!_cardLockedByFTUE && (Buyability != MarketInfoBuyableType.Buyable))
		{
			_errorClickAnimation.DoTween();
		}
		
		if (Buyability == MarketInfoBuyableType.Buyable)
		{
			ShowTooltip();
		}
	}
	
	/// <summary>
	/// First call spawns the tooltip, raises the building and reports this card to the market. The
	/// next call removes it and reports null.
	/// </summary>
	private void ShowTooltip()
	{
		if (_tooltipInstance == null)
		{
			var tooltip = NGUITools.AddChild(_tooltipAnchor, _tooltipPrefab.gameObject) as GameObject;
			_tooltipInstance = tooltip.GetComponent<MarketCardStatsTooltip>();
			_tooltipInstance.InitWithMarketInfo(Info);
			_dragController.RaiseBuilding();
			market.MarketCardTooltipShown(this);
		}
		else
		{
			RemoveTooltip();
			market.MarketCardTooltipShown(null);
		}
	}
	
	/// <summary>
	/// Lowers the building only when a tooltip was actually open, matching the raise in
	/// ShowTooltip.
	/// </summary>
	public void RemoveTooltip()
	{
		if (_tooltipInstance != null)
		{
			Destroy(_tooltipInstance.gameObject);
			_tooltipInstance = null;
			_dragController.LowerBuilding();
		}
	}
	
	private void OnDragStarted(object sender, EventArgs e)
	{
		// The market is told this card's tooltip is active before it is removed, and any guided
		// arrow stops driving the icon.
		market.MarketCardTooltipShown(this);
		RemoveTooltip();
		StopFollowingFTUEArrow();
	}
	
	/// <summary>
	/// A buyable drop starts placement for the current category, hides the icon and closes the
	/// dialog with itemBought set. Otherwise the icon snaps back.
	/// </summary>
	private void OnPlacementInitiated(object sender, EventArgs e)
	{
		if (Buyability == MarketInfoBuyableType.Buyable)
		{
			MarketController.Instance.InitiatePlacement (Info, market.CurrentCategoryID);
			_buildingIconContainer.gameObject.SetActive(false);
			market.itemBought = true;
			market.CloseDialog(false, true);
		}
		else
		{
			// Reset the icon to its initial position
			_dragController.ResetBuildingPosition(true);
		}
	}

	/// <summary>
	/// After the market panel stops scrolling, the card may now be visible, so the alert badge can
	/// be cleared.
	/// </summary>
	private void OnMarketPanelDragComplete()
	{
		TryRemoveAlert();
	}
	
	/// <summary>
	/// Arrow runs from 20 units left of the icon straight up by the drag controller's clearance
	/// needed to buy, which is the drag the player must copy.
	/// </summary>
	public void ShowArrowDrag()
	{
		// Shift the starting point of the arrow 
		_buildingIconContainerInitialPosition = _buildingIconContainer.gameObject.transform.localPosition;
		Vector3 arrowStart = _buildingIconContainerInitialPosition;
		arrowStart.x -= 20; // shift left of the 3D model
		Vector3 arrowEnd = new Vector3(arrowStart.x, arrowStart.y + _dragController.VerticalClearanceToBuy, arrowStart.z);
		_ftueArrowFollower = SEArrowDragEffect.ShowArrowDragEffect(gameObject, arrowStart, arrowEnd, _ftueDragEffectData);
		StartCoroutine(FollowFTUEArrowFollower());
	}
	
	/// <summary>
	/// Copies only the arrow follower's Y into the icon each frame, keeping the icon's own X and Z.
	/// Ends once StopFollowingFTUEArrow clears the follower.
	/// </summary>
	private IEnumerator FollowFTUEArrowFollower()
	{
		yield return new WaitForEndOfFrame(); // Wait a frame so that the initial position of the follower arrow is calculated
		while (_ftueArrowFollower != null)
		{
			// Shift to the right but follow the Y position of the arrow below
			Vector3 position = _buildingIconContainer.transform.localPosition;
			position.y = _ftueArrowFollower.transform.localPosition.y;
			_buildingIconContainer.transform.localPosition = position;
			yield return new WaitForEndOfFrame();
		}
	}
	
	/// <summary>
	/// Clearing the follower ends the coroutine loop; the icon then returns to its saved starting
	/// position.
	/// </summary>
	private void StopFollowingFTUEArrow()
	{
		if (_ftueArrowFollower != null)
		{
			_ftueArrowFollower = null;
			_buildingIconContainer.transform.localPosition = _buildingIconContainerInitialPosition;
		}
	}
	
	public void LockCardInteractivity()
	{
		_cardLockedByFTUE = true;
	}
	
	/// <summary>
	/// Badge visibility follows whether the alert manager still holds an alert keyed by this
	/// entry's id.
	/// </summary>
	private void ShowAlertBadge()
	{
		bool alertExistsForId = SVAlertManager.AlertExistsForId(GetAlertKey());
		if (_unlockAnimation != null)
		{
			_unlockAnimation.SetActive(alertExistsForId);
		}
	}

	public void HideAlertBadge()
	{
		_unlockAnimation.SetActive(false);
	}

	private string GetAlertKey()
	{
		return Info.id;
	}

	public void TryRemoveAlert()
	{
		if (ShouldRemoveAlert())
		{
			SVAlertManager.RemoveAlertById(GetAlertKey());
		}
	}
	
	/// <summary>
	/// Clears the alert only when it exists, the entry is not PreReqLocked or ForeverMax, the
	/// icon's world position is visible in the market panel, and the tab is not storage.
	/// </summary>
	private bool ShouldRemoveAlert()
	{
		bool alertExistsForId = SVAlertManager.AlertExistsForId(GetAlertKey());
		bool isBuildingBought = (Buyability == MarketInfoBuyableType.Buyable
			|| Buyability == MarketInfoBuyableType.RewardCapped
			|| Buyability == MarketInfoBuyableType.GloballyCapped
			|| Buyability == MarketInfoBuyableType.LocallyCapped);
		bool isLocationVisible = market != null
			&& market.DraggablePanel != null
			&& market.DraggablePanel.panel != null
			&& market.DraggablePanel.panel.IsVisible(_buildingIconContainer.transform.position);

		return alertExistsForId
			&& isBuildingBought
			&& isLocationVisible
			&& !MarketDialog.IsStorageTab(market.CurrentCategoryID);
	}
	#endregion
	
	#region Set Card Details
	private MarketCategory _category;
	
	/// <summary>
	/// Info and _category must be set before UpdateMarketCardData, which reads both.
	/// </summary>
	private void SetMarketInfo(IProtoMarketInfo marketInfo, bool isGloballyCapped, MarketCategory category)
	{
		Info = marketInfo;
		_category = category;
		SetDisplayName(Info.GetItemName());
		_cardLockedByFTUE = false;
		
		UpdateMarketCardData(isGloballyCapped);
	}
	
	// returns true if the card should be animated
	public bool UpdateMarketCardState(bool isGloballyCapped)
	{
		_buildingIconContainer.gameObject.SetActive(true);
		_cardLockedByFTUE = false;
		
		// Determine whether or not the market card should animate
		MarketInfoBuyableType prevBuyableType = Buyability;
		int prevBuyableCount = BuyableCount;
		
		UpdateMarketCardData(isGloballyCapped);
		return (prevBuyableType != Buyability || (prevBuyableCount != BuyableCount));
	}
	
	private void UpdateMarketCardData(bool isGloballyCapped)
	{
		int numUnits;
		// ForeverMax hides the whole card object. Every other state reactivates it and refreshes
		// all parts.
		Buyability = DetermineBuyableType(Info, isGloballyCapped, _category.categoryId, out numUnits);
		if (Buyability != MarketInfoBuyableType.ForeverMax)
		{
			gameObject.SetActive(true);
		
			// populate type specific data
			ShowPrereqText(Buyability);
			BuyableCount = numUnits;
		
			bool isLockedCard = Buyability == MarketInfoBuyableType.PreReqLocked;
			EnableLockedSprites(isLockedCard);
		
			var isStorageTab = MarketDialog.IsStorageTab(_category.categoryId);
			bool isBuyable = Buyability == MarketInfoBuyableType.Buyable;
			// Storage tab wins over the locked view; any non-Buyable state elsewhere uses the
			// Locked view.
			MarketCardView view = MarketCardView.Available;
			if (isStorageTab)
			{
				view = MarketCardView.Storage;
			}
			else if (!isBuyable)
			{
				view = MarketCardView.Locked;
			}
			Views.SetView((int)view);
			
			// Note these functions require Buyability to have been set correctly
			EnableLocalCapLabelText(!isLockedCard && !isGloballyCapped && !isStorageTab, Info);
			// The storage tab never shows prices or the alert badge, whatever the buyable state.
			SetUpPriceTag(isStorageTab ? false : isBuyable, Info.marketInvestment);
			
			// Notifications
			EnableAlertBadge(isStorageTab ? false : isBuyable);
			
			// In storage, count and level labels are shown only when the entry is not RewardCapped
			// or LocallyCapped.
			bool remainingSpaceAvailable = (Buyability == MarketInfoBuyableType.RewardCapped || Buyability == MarketInfoBuyableType.LocallyCapped);
			EnableNumStoredBuildingsText(isStorageTab && !remainingSpaceAvailable, Info.id);
			EnableBuildingLevelText(isStorageTab && !remainingSpaceAvailable, Info);
			
			// Pro adjustment
			EnableProIcon();
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
	
	private void EnableAlertBadge(bool enable)
	{
		if (enable)
		{
			ShowAlertBadge();
		}
		else
		{
			HideAlertBadge();
		}
	}
	
	/// <summary>
	/// Runs after SetUpPriceTag, so on the storage tab it reopens the cost container with all three
	/// cost displays hidden. The count label appears only with at least one stored building.
	/// </summary>
	private void EnableNumStoredBuildingsText(bool enable, string storedBuildingId)
	{
		if (_storedBuildingCountLabel != null)
		{
			_storedBuildingCountLabel.gameObject.SetActive(false);
			if (enable)
			{
				int numWorldIdCount = BuildingStorageManager.Instance.GetNumStoredBuildingsById(storedBuildingId, false);
				if (numWorldIdCount > 0)
				{
					_storedBuildingCountLabel.gameObject.SetActive(true);
					_storedBuildingCountLabel.text = LocHelper.T2Dialog("xCount", "count", numWorldIdCount);
				}
			}
		}
		
		if (enable)
		{
			_costContainer.SetActive(true);
			_singleCostDisplay.gameObject.SetActive(false);
			_doubleCostLeftDisplay.gameObject.SetActive(false);
			_doubleCostRightDisplay.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Level label is for upgradeable entries other than ProtoCraft and ProtoAttraction.
	/// </summary>
	private void EnableBuildingLevelText(bool enable, IProtoMarketInfo marketInfo)
	{
		var upgradeableBuilding = marketInfo as IProtoUpgradeable;
		if (_storeBuildingLevelLabel != null)
		{
			_storeBuildingLevelLabel.gameObject.SetActive(false);
			if (enable && upgradeableBuilding != null && marketInfo as ProtoCraft == null && marketInfo as ProtoAttraction == null)
			{
				_storeBuildingLevelLabel.gameObject.SetActive(true);
				_storeBuildingLevelLabel.text = LocHelper.T2Dialog("BuildingLevelToShow", "level", upgradeableBuilding.level);
			}
		}
	}
	
	/// <summary>
	/// Shows owned over cap for Capped entries. For example 3 placed plus 1 stored with a cap of 5
	/// fills current 4 and total 5.
	/// </summary>
	private void EnableLocalCapLabelText(bool enable, IProtoMarketInfo marketInfo)
	{
		if (_localCapCountLabel != null)
		{
			_localCapCountLabel.gameObject.SetActive(false);
			if (enable)
			{
				int buildingCap;
				MarketCapType capType = MarketController.Instance.GetCachedCapFromMarketInfo(marketInfo, out buildingCap);
				if (capType == MarketCapType.Capped)
				{
					int totalHave = 0;
					totalHave = GameExpression.GetWorldIdCount(marketInfo.id);
					totalHave += BuildingStorageManager.Instance.GetNumStoredBuildingsById(marketInfo.id);

					_localCapCountLabel.gameObject.SetActive(true);
					_localCapCountLabel.text = ZLoc.T2("Dialogs", "Fraction", "current", totalHave, "total", buildingCap);
				}
			}
		}
	}
	
	/// <summary>
	/// All cost displays are hidden first, then one or two are shown. Exactly one or two costs are
	/// shown; zero costs leaves an empty container, and more than MAX_NUM_COSTS logs an error and
	/// shows none.
	/// </summary>
	private void SetUpPriceTag(bool isBuyable, ProtoInvestment investment)
	{
		_costContainer.SetActive(false);
		_singleCostDisplay.gameObject.SetActive(false);
		_doubleCostLeftDisplay.gameObject.SetActive(false);
		_doubleCostRightDisplay.gameObject.SetActive(false);
		if (isBuyable)
		{
			var costs = investment.costs;
			if (costs != null)
			{
				// Show the container
				_costContainer.SetActive(true);
				
				// Check the costs
				var numCosts = costs.Length;
				if (numCosts == 1)
				{
					// Set up the single one
					_singleCostDisplay.gameObject.SetActive(true);
					_singleCostDisplay.InitWithCost(costs[0], true);
				}
				else if (numCosts == 2)
				{
					// Shoot out the left one
					_doubleCostLeftDisplay.gameObject.SetActive(true);
					_doubleCostLeftDisplay.InitWithCost(costs[0], true);
					
					// Shoot out the right one
					_doubleCostRightDisplay.gameObject.SetActive(true);
					_doubleCostRightDisplay.InitWithCost(costs[1], true);
				}
				else if (numCosts > MAX_NUM_COSTS)
				{
					Debug.LogError("More than " + MAX_NUM_COSTS + " costs not supported in the market! Contact an engineer! marketInfo=" + Info.id);
				}
			}
		}
	}

	/// <summary>
	/// Looks for the first reward item whose targetInventory is Specialists: in harvest drop table
	/// rewards, or, if the entry has no drop table, in the rewards of each production order option.
	/// Found items set the sprite and show its parent; otherwise the parent is hidden.
	/// </summary>
	private void EnableProIcon()
	{
		if (_proIconSprite != null)
		{
			var dropTableMark = Info as IProtoDropTable;
			var industryMark = Info as ProtoIndustry;
			ProtoItem resultingItem = null;
			
			if (dropTableMark != null)
			{
				ProtoDropTable dropTable = dropTableMark.harvestDropTable;
				for (int i = 0; i < dropTable.dropItems.Length; ++i)
				{
					ProtoDropItem drop = dropTable.dropItems[i];
					if (drop != null && drop.rewards != null)
					{
						for (int j = 0; j < drop.rewards.Length; ++j)
						{
							string dropId = drop.rewards[j].item;
							ProtoItem dropData = dropId.GetDataByTypeAndId<ProtoItem>();
							if (dropData.targetInventory == "Specialists")
							{
								resultingItem = dropData;
								break;
							}
						}
					}
					
					if (resultingItem != null)
					{
						break;
					}
				}
			}
			else if (industryMark != null)
			{
				foreach (string productionOrderOptionId in industryMark.productionOrderOptionIds)
				{
					var productionOrderOption = productionOrderOptionId.GetDataByTypeAndId<ProtoProductionOrderOption>();
					if (productionOrderOption != null && productionOrderOption.investment != null && productionOrderOption.investment.rewards != null)
					{
						var rewards = productionOrderOption.investment.rewards;
						foreach (var reward in rewards)
						{
							string resultingItemId = reward.item;
							ProtoItem resultingData = resultingItemId.GetDataByTypeAndId<ProtoItem>();
							if (resultingData.targetInventory == "Specialists")
							{
								resultingItem = resultingData;
								break;
							}
						}
					}
					
					if (resultingItem != null)
					{
						break;
					}
				}
			}
			
			if (resultingItem != null)
			{
				_proIconSprite.gameObject.transform.parent.gameObject.SetActive(true);
				_proIconSprite.SetSpriteWithoutResizing(resultingItem.icon);
			}
			else
			{
				_proIconSprite.gameObject.transform.parent.gameObject.SetActive(false);
			}
		}
	}
	
	private void EnableLockedSprites(bool isLocked)
	{
		if (_lockIconSprite != null)
		{
			_lockIconSprite.gameObject.SetActive(isLocked);
		}
	}
	
	/// <summary>
	/// Label is enabled first and hidden only for states with no message, such as Buyable.
	/// </summary>
	private void ShowPrereqText(MarketInfoBuyableType buyableState)
	{
		// Reset this
		_lockedPrereqLabel.gameObject.SetActive(true);
		
		if (buyableState == MarketInfoBuyableType.PreReqLocked)
		{
			_lockedPrereqLabel.text = GetPreReqText(Info.purchasePreReq);
		}
		else if (buyableState == MarketInfoBuyableType.RewardCapped)
		{
			_lockedPrereqLabel.text = ZLoc.T("Dialogs", "Market_HouseCapReached");
		}
		else if (buyableState == MarketInfoBuyableType.LocallyCapped)
		{
			// Determine if a new plus cap is gettable
			ProtoPlusCapPreReq nextPlusCap = GetNextPlusCapPreReq(Info);
			if (nextPlusCap != null)
			{
				_lockedPrereqLabel.text = GetLocalCapText(nextPlusCap.plusCapPreReq);
			}
			else
			{
				// Just set it to the default local cap weirldess
				_lockedPrereqLabel.text = LocHelper.TDialog("MarketCard_EndOfCapContent");
			}
		}
		else if (buyableState == MarketInfoBuyableType.GloballyCapped)
		{
			MarketDialog.MarketGlobalCapInfo info = market.GetGlobalCapInfoForCategory(Info.marketCategoryId);
			_lockedPrereqLabel.text = ZLoc.T2("Dialogs", info.globalCapReachedLocKey + "_Lite");
		}
		else
		{
			_lockedPrereqLabel.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Model loading is deferred: the flag and idle animations are queued and started by Update
	/// once the container reports a model.
	/// </summary>
	public void InitBuilding3DIcon()
	{
		if (_buildingIconContainer != null && Info != null)
		{
			_buildingIconContainer.SetUI3DModelIcon(Info.prefabDisplay);
			_buildingIconContainer.gameObject.SetActive(true);

			buildingContainerAction = () => MarketBoughtBuildingAnimation.StartIdleAnimation(Info.prefabDisplay, _buildingIconContainer.ui3DModelObject, Info as ProtoData);
			buildingContainerActionInit = () => MarketBoughtBuildingAnimation.StartFlagAnimation(Info.prefabDisplay, _buildingIconContainer.ui3DModelObject);
		}
	}
	
	System.Action buildingContainerAction;
	System.Action buildingContainerActionInit;
	/// <summary>
	/// Each queued action is cleared before it runs, so it fires once. When both are ready in the
	/// same frame, the flag animation runs before the idle one.
	/// </summary>
	void Update()
	{
		if (!_buildingIconContainer.IsEmpty && buildingContainerActionInit != null)
		{
			var action = buildingContainerActionInit;
			buildingContainerActionInit = null;
			action();
		}
		
		if (!_buildingIconContainer.IsEmpty && buildingContainerAction != null)
		{
			var action = buildingContainerAction;
			buildingContainerAction = null;
			action();
		}
	}

	/// <summary>
	/// Locked and available views each have their own name label, so both get the same text.
	/// </summary>
	private void SetDisplayName(string buildingName)
	{
		_displayNameLabel.text = buildingName;
		_lockedNameLabel.text = buildingName;
	}
	#endregion
	
	// prereq list strings, here be localization + switch statement spaghetti
	#region PreReqList Strings
	private string GetPreReqText(IProtoRequirement preReq)
	{
		string preReqString = null;
		// A prerequisite of one building that resolves to an upgradeable building gets a
		// level-specific message. Any other case goes to the switch.
		if (preReq.Kind == PreReqKind.Building && preReq.Count == 1)
		{
			ProtoUpgradeableBuilding building = preReq.Id.GetDataByTypeAndId<ProtoUpgradeableBuilding>();
			if (building != null)
			{
				return ZLoc.T2("Dialogs", "Market_PrereqLockedAt", "building", ZLoc.TK("Item", preReq.itemsKey, string.Empty, int.MinValue), "level", building.level);
			}
		}
		
		switch (preReq.Kind) 
		{
			case PreReqKind.Level:	
				preReqString = ZLoc.T2("Dialogs", "Market_LevelUnlock", "level", preReq.Count);
				break;
			case PreReqKind.Population:
				preReqString = ZLoc.T2("Dialogs", "Market_PopulationUnlock", "population", preReq.Count);
				break;
			case PreReqKind.Building:
				if (preReq.Count > 1)
				{
					preReqString = ZLoc.T2("Dialogs", "Market_BuildingUnlockPlural", "count", preReq.Count, "building", ZLoc.TK("Item", preReq.itemsKey, string.Empty, preReq.Count));
				}
				else
				{
					preReqString = ZLoc.T2("Dialogs", "Market_BuildingUnlockSingle", "building", ZLoc.TK("Item", preReq.itemsKey, string.Empty, preReq.Count));
				}
				break;
			case PreReqKind.ComingSoon:
				// Coming-soon prerequisites show an empty label.
				return string.Empty;
			case PreReqKind.Project:
			case PreReqKind.Goal:
			case PreReqKind.Sequence:	
			default:
				preReqString = "You need to unlock a prereq for this!";
				break;
		}
		return preReqString;
	}
	
	/// <summary>
	/// Returns the first cap raise whose requirement is not met, or null when there are none or all
	/// are met.
	/// </summary>
	private static ProtoPlusCapPreReq GetNextPlusCapPreReq(IProtoMarketInfo info)
	{
		ProtoPlusCapPreReq nextPlusCap = null;
		if (info.capPreReqs != null)
		{
			// Calculate which one is next
			for (int i = 0; i < info.capPreReqs.Length; i++)
			{
				if (info.capPreReqs[i].plusCapPreReq.Met(true))
				{
					continue;
				}
				
				nextPlusCap = info.capPreReqs[i];
				break;
			}
		}
		return nextPlusCap;
	}
	
	/// <summary>
	/// Text for the next cap raise; the building case uses the count to pick the plural form of the
	/// item name.
	/// </summary>
	public static string GetLocalCapText(IProtoRequirement preReq)
	{
		string preReqString = null;
		switch (preReq.Kind) 
		{
			case PreReqKind.Level:	
				preReqString = ZLoc.T2("Dialogs", "Market_GetMoreAtLevel", "level", preReq.Count);
				break;
			case PreReqKind.Population:
				preReqString = ZLoc.T2("Dialogs", "Market_GetMoreAtPopulation", "population", preReq.Count);
				break;
			case PreReqKind.Building:
				preReqString = ZLoc.T2("Dialogs", "Market_GetMoreAtBuilding", "count", preReq.Count, "building", ZLoc.TK("Item", preReq.itemsKey, string.Empty, preReq.Count));
				break;
			case PreReqKind.ComingSoon:
				preReqString = ZLoc.T2("Dialogs", "Market_GetMoreAtComingSoon");
				break;
			case PreReqKind.Project:
			case PreReqKind.Goal:
			case PreReqKind.Sequence:
			default:
				preReqString = "Get more later!";
				break;
		}
		return preReqString;
	}
    #endregion
}
