using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The market: a row of category tabs and a scrolling tray of cards for the selected category.
/// Dragging a buyable card up out of the tray starts placing it (MarketCard, MarketController);
/// the dialog then closes. While it is open the game is in MarketState, where a tap outside
/// closes it (unless mustManuallyClose).
/// Tabs are made from the serialized category ids and icons, the building storage tab among
/// them; the last shown category opens again next time.
/// </summary>
public class MarketDialog : CityUIDialog
{
	public const string DIALOG_PROTO_ID = "MarketDialog";
	public const string STORAGE_CATEGORY_ID = BuildingStorageManager.BUILDING_STORAGE_INVENTORY_NAME;
	public const string SPECIAL_CATEGORY_ID = "special";

	/// <summary>A category's tray was shown: its id and how many cards it shows.</summary>
	public static event Action<string, int> MarketTabOpened;

	/// <summary>What a category's global cap allows and the text shown once it is reached.</summary>
	public class MarketGlobalCapInfo
	{
		public string categoryId;
		public int count;
		public int cap;
		public string globalCapReachedLocKey;

		public bool IsCapped
		{
			get { return cap >= 0 && count >= cap; }
		}
	}

	[SerializeField] protected string[] _categoryIds;
	[SerializeField] protected string[] _categoryIcons;
	[SerializeField] protected MarketCategory _categoryTabPrefab;
	[SerializeField] protected MarketTabGridController _tabGrid;

	[SerializeField] protected UIScrollView _draggablePanel;
	[SerializeField] protected UIGrid _cardGrid;
	[SerializeField] protected MarketCard _cardPrefab;
	[SerializeField] protected UILabel _categoryTitleLabel;
	[SerializeField] protected SVButtonCallDelegate _closeButton;

	/// <summary>Set once a card has been bought; further drags are then ignored.</summary>
	[HideInInspector] public bool itemBought;

	private static string _lastCategoryId;

	private readonly List<MarketCategory> _categories = new List<MarketCategory>();
	private readonly List<MarketCard> _cards = new List<MarketCard>();
	private bool _closeAnnounced;

	public UIScrollView DraggablePanel
	{
		get { return _draggablePanel; }
	}

	public string CurrentCategoryID { get; private set; }

	public static bool IsStorageTab(string categoryId)
	{
		return categoryId == STORAGE_CATEGORY_ID;
	}

	public static bool IsSpecialTab(string categoryId)
	{
		return categoryId == SPECIAL_CATEGORY_ID;
	}

	/// <summary>
	/// Opens the market; onOpened gets the dialog's object (null when it could not be opened).
	/// </summary>
	public static void OpenMarketDialog(Action<GameObject> onOpened)
	{
		GameObject dialog = SVUIManager.Instance.OpenDialogByProtoId(DIALOG_PROTO_ID);
		if (onOpened != null)
		{
			onOpened(dialog);
		}
	}

	#region Dialog lifetime

	protected override void DialogAwake()
	{
		base.DialogAwake();
		dialogIdentifier = DIALOG_PROTO_ID;
		itemBought = false;
		if (_closeButton != null)
		{
			_closeButton.Clicked += OnCloseClicked;
		}
		CreateTabs();
	}

	protected override void DialogStart()
	{
		base.DialogStart();
		SVGameStateManager.Instance.PushGameState(MarketState.Instance);
		MarketState.Instance.targetMarket = this;

		if (CurrentCategoryID == null && _categories.Count > 0)
		{
			string categoryId = _lastCategoryId;
			if (GetCategory(categoryId) == null)
			{
				categoryId = _categories[0].categoryId;
			}
			SetCategoryByCategoryId(categoryId, null);
		}
	}

	private void OnCloseClicked(object sender, EventArgs e)
	{
		CloseDialog(true, false);
	}

	/// <summary>Sent by SVDialog when closing starts.</summary>
	private void OnDialogClosing()
	{
		AnnounceClose();
	}

	protected override void DialogDestroyed()
	{
		base.DialogDestroyed();
		if (_closeButton != null)
		{
			_closeButton.Clicked -= OnCloseClicked;
		}
		AnnounceClose();
		// Taken off wherever it is: placement may already sit above it, or a forced flow may
		// have popped it.
		if (MarketState.Instance != null)
		{
			SVGameStateManager.Instance.RemoveStateFromStack(MarketState.Instance);
		}
	}

	private void AnnounceClose()
	{
		if (_closeAnnounced)
		{
			return;
		}
		_closeAnnounced = true;
		if (MarketState.Instance != null && MarketState.Instance.targetMarket == this)
		{
			MarketState.Instance.targetMarket = null;
		}
		SVGameNotifications.RaiseMarketClose();
	}

	#endregion

	#region Categories

	private void CreateTabs()
	{
		if (_categoryIds == null || _categoryTabPrefab == null)
		{
			return;
		}
		GameObject tabParent = _tabGrid != null ? _tabGrid.gameObject : gameObject;
		for (int i = 0; i < _categoryIds.Length; i++)
		{
			string id = _categoryIds[i];
			string icon = (_categoryIcons != null && i < _categoryIcons.Length) ? _categoryIcons[i] : string.Empty;
			GameObject tabObject = NGUITools.AddChild(tabParent, _categoryTabPrefab.gameObject);
			tabObject.name = "Tab_" + id;
			MarketCategory tab = tabObject.GetComponent<MarketCategory>();
			tab.Init(this, id, icon, typeof(MarketControllerForCategoryBase));
			if (_tabGrid != null)
			{
				_tabGrid.AddTab(tab);
			}
			_categories.Add(tab);
		}
		RefreshTabBadges();
		if (_tabGrid != null && _categories.Count > 0)
		{
			_tabGrid.SetSelectedIndex(0, true);
		}
	}

	private MarketCategory GetCategory(string categoryId)
	{
		if (categoryId == null)
		{
			return null;
		}
		foreach (MarketCategory category in _categories)
		{
			if (category.categoryId == categoryId)
			{
				return category;
			}
		}
		return null;
	}

	/// <summary>
	/// Shows the category's cards; with itemId, the tray scrolls to that record's card. An
	/// unknown category is ignored.
	/// </summary>
	public void SetCategoryByCategoryId(string categoryId, string itemId)
	{
		MarketCategory category = GetCategory(categoryId);
		if (category == null)
		{
			Debug.LogWarning("MarketDialog: no category " + categoryId);
			return;
		}
		CurrentCategoryID = categoryId;
		_lastCategoryId = categoryId;
		if (_categoryTitleLabel != null)
		{
			_categoryTitleLabel.text = MarketCategory.GetCategoryName(categoryId);
		}

		MarketCardTooltipShown(null);
		ClearCards();
		bool globallyCapped = GetGlobalCapInfoForCategory(categoryId).IsCapped && !IsStorageTab(categoryId);
		int shown = 0;
		foreach (IProtoMarketInfo info in category.marketControllerForCategory.GetMarketInfosForCategory(category))
		{
			MarketCard card = AddCard(info, globallyCapped, category);
			if (card != null && card.gameObject.activeSelf)
			{
				shown++;
			}
		}
		if (_cardGrid != null)
		{
			_cardGrid.Reposition();
		}
		if (_draggablePanel != null)
		{
			_draggablePanel.ResetPosition();
		}
		RefreshTabBadges();

		if (MarketTabOpened != null)
		{
			MarketTabOpened(categoryId, shown);
		}
		if (!string.IsNullOrEmpty(itemId))
		{
			ScrollToCard(FindCard(itemId));
		}
	}

	private MarketCard AddCard(IProtoMarketInfo info, bool globallyCapped, MarketCategory category)
	{
		if (_cardPrefab == null || info == null)
		{
			return null;
		}
		GameObject parent = _cardGrid != null ? _cardGrid.gameObject : gameObject;
		GameObject cardObject = NGUITools.AddChild(parent, _cardPrefab.gameObject);
		cardObject.name = "Card_" + info.id;
		MarketCard card = cardObject.GetComponent<MarketCard>();
		card.market = this;
		card.Init(info, globallyCapped, category);
		card.InitBuilding3DIcon();
		_cards.Add(card);
		SVGameNotifications.RaiseMarketCardAdded(card);
		return card;
	}

	private void ClearCards()
	{
		foreach (MarketCard card in _cards)
		{
			if (card != null)
			{
				card.gameObject.SetActive(false);
				Destroy(card.gameObject);
			}
		}
		_cards.Clear();
	}

	/// <summary>
	/// Each tab's badge counts the buyable records of its category that carry a market alert.
	/// </summary>
	private void RefreshTabBadges()
	{
		foreach (MarketCategory category in _categories)
		{
			if (category.marketControllerForCategory == null || IsStorageTab(category.categoryId))
			{
				category.RefreshBuyableCount(0);
				continue;
			}
			bool globallyCapped = GetGlobalCapInfoForCategory(category.categoryId).IsCapped;
			int count = 0;
			foreach (IProtoMarketInfo info in category.marketControllerForCategory.GetMarketInfosForCategory(category))
			{
				int unlockedAt;
				if (SVAlertManager.AlertExistsForId(info.id)
					&& MarketCard.DetermineBuyableType(info, globallyCapped, category.categoryId, out unlockedAt) == MarketInfoBuyableType.Buyable)
				{
					count++;
				}
			}
			category.RefreshBuyableCount(count);
		}
	}

	#endregion

	#region Cards

	private MarketCard FindCard(string itemId)
	{
		foreach (MarketCard card in _cards)
		{
			if (card != null && card.Info != null && card.Info.id == itemId)
			{
				return card;
			}
		}
		return null;
	}

	private void ScrollToCard(MarketCard card)
	{
		if (card == null || _draggablePanel == null || _draggablePanel.panel == null)
		{
			return;
		}
		// Moves the tray so that the card stands where the tray's first card stood.
		Vector3 cardLocal = _draggablePanel.transform.InverseTransformPoint(card.transform.position);
		Vector3 firstLocal = _cards.Count > 0 && _cards[0] != null
			? _draggablePanel.transform.InverseTransformPoint(_cards[0].transform.position)
			: Vector3.zero;
		_draggablePanel.MoveRelative(new Vector3(firstLocal.x - cardLocal.x, 0f, 0f));
		_draggablePanel.RestrictWithinBounds(true, true, false);
	}

	/// <summary>
	/// Only one card shows its stats at a time: the card that shows them now (null for none)
	/// makes every other card drop its tooltip.
	/// </summary>
	public void MarketCardTooltipShown(MarketCard card)
	{
		foreach (MarketCard other in _cards)
		{
			if (other != null && other != card)
			{
				other.RemoveTooltip();
			}
		}
	}

	/// <summary>
	/// Points the drag arrow at the card when it sells itemId; with lockOtherCards the other
	/// cards stop taking input. Returns whether the arrow was shown.
	/// </summary>
	public bool TryAttachArrowToCard(MarketCard card, string itemId, bool lockOtherCards)
	{
		if (card == null || card.Info == null || card.Info.id != itemId || !card.gameObject.activeInHierarchy)
		{
			return false;
		}
		card.ShowArrowDrag();
		if (lockOtherCards)
		{
			foreach (MarketCard other in _cards)
			{
				if (other != null && other != card)
				{
					other.LockCardInteractivity();
				}
			}
		}
		return true;
	}

	public bool TryAttachArrowToAnyCard(string itemId, bool lockOtherCards)
	{
		MarketCard card = FindCard(itemId);
		if (card == null)
		{
			return false;
		}
		ScrollToCard(card);
		return TryAttachArrowToCard(card, itemId, lockOtherCards);
	}

	#endregion

	#region Global caps

	/// <summary>
	/// A category's global cap comes from the ProtoMarketCap whose type is the category id: its
	/// capArray gives the cap at each player level (the last entry beyond), never above maxCap
	/// when that is set. count is what the player owns of the category, placed and stored. A
	/// category without one has cap -1 (no cap).
	/// </summary>
	public MarketGlobalCapInfo GetGlobalCapInfoForCategory(string categoryId)
	{
		MarketGlobalCapInfo info = new MarketGlobalCapInfo();
		info.categoryId = categoryId;
		info.cap = -1;
		info.globalCapReachedLocKey = "Market_GlobalCapReached_" + categoryId;

		ProtoMarketCap marketCap = null;
		foreach (ProtoMarketCap candidate in SVProtoDatabase.GetDataByType<ProtoMarketCap>(true).Values)
		{
			if (candidate.type == categoryId)
			{
				marketCap = candidate;
				break;
			}
		}
		if (marketCap == null || marketCap.capArray == null || marketCap.capArray.Length == 0)
		{
			return info;
		}
		int level = SVLevelManager.Instance != null ? SVLevelManager.Instance.Level : 1;
		int index = Mathf.Clamp(level - 1, 0, marketCap.capArray.Length - 1);
		info.cap = marketCap.capArray[index];
		if (marketCap.maxCap > 0)
		{
			info.cap = Mathf.Min(info.cap, marketCap.maxCap);
		}

		int count = BuildingStorageManager.Instance.GetNumStoredBuildingsByMarketCategory(categoryId);
		foreach (IProtoMarketInfo marketInfo in SVProtoDatabase.GetDataByType<IProtoMarketInfo>(true).Values)
		{
			if (marketInfo.marketCategoryId == categoryId)
			{
				count += SVEntitiesManager.GetNumEntitiesOnWorldById(marketInfo.id);
			}
		}
		info.count = count;
		return info;
	}

	#endregion
}
