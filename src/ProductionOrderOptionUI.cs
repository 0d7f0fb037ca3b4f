/*
 * Drives one selectable production order entry in a production dialog, which has a front face and
 * an info-side face chosen by the dialog's ShowInfo flag. One of three Init methods fills it
 * either as an unlocked order (cost icons, tooltips, reward and duration) or as a locked one
 * (unlock requirement text). Each Init stores the data, callback and dialog, names the GameObject,
 * rebinds the button and ends in UpdateUI. From Start onward, every inventory resource change
 * reruns UpdateLabels, so each cost row switches between its satisfied and not-satisfied label.
 * The stored callback receives this instance when the prefab's button is clicked.
 */
using UnityEngine;

using Wellezo.Dravalin.ZLocalization;

using ZLoc = Wellezo.Dravalin.ZLocalization.ZLoc;

public class ProductionOrderOptionUI : MonoBehaviour
{
	/// <summary>
	/// Joined with the option id to name the GameObject, so an id of "x" gives
	/// "ProductionOrderOption_x".
	/// </summary>
	private const string GAMEOBJECT_NAME_PREFIX = "ProductionOrderOption_";

	[SerializeField]
	protected UILabel[] _orderFictionNameLabels;
	
	//Handled strictly in Prefab - no direct component reference.
	[SerializeField]
	protected SVButtonCallDelegate _onClick;
	
	[SerializeField]
	protected GameObject _frontUiBackground;

	[SerializeField]
	protected GameObject _unlockedGroup;
	/// <summary>
	/// Callers can only read it; it exposes the same sprite as the serialized _orderFictionIcon
	/// below.
	/// </summary>
	public UISprite FictionIcon
	{ 
		get {
				return _orderFictionIcon;
			} 
		private set {
				this._orderFictionIcon = value;
			}
	}
	[SerializeField]
	protected UISprite _orderFictionIcon;
	
	[SerializeField]
	protected UISprite _timeIcon;
	
	[SerializeField]
	protected UILabel _timeLabel;
	
	/// <summary>
	/// _costIcon and _costLabel are the single-cost fallback, used only when _costIcons is empty.
	/// </summary>
	[SerializeField]
	protected UISprite _costIcon;
	
	/// <summary>
	/// Matched by index with _costLabels, _costLabelsNotSatisfied, _costTooltipColliders and
	/// _costGroups; its length caps how many cost rows InitUnlocked and UpdateLabels fill.
	/// </summary>
	[SerializeField]
	protected UISprite[] _costIcons;
	
	[SerializeField]
	protected UILabel _costLabel;
	
	[SerializeField]
	protected SVLocLabel[] _costLabels;
	
	[SerializeField]
	protected SVLocLabel[] _costLabelsNotSatisfied;
	
	/// <summary>
	/// Each collider gets forwarded drag and press events plus a tooltip spawner for the cost at
	/// the same index.
	/// </summary>
	[SerializeField]
	protected BoxCollider[] _costTooltipColliders;
	
	[SerializeField]
	protected UIGrid _costGrid;
	
	[SerializeField]
	protected GameObject[] _costGroups;
	
	[SerializeField]
	protected GameObject _lockedGroup;
	
	[SerializeField]
	protected UISprite _lockedOrderFictionIcon;
	
	[SerializeField]
	protected GameObject _unlockedGroupReverse;
	
	[SerializeField]
	protected UISprite _rewardIcon;
	
	[SerializeField]
	protected UILabel _rewardLabel;
	
	[SerializeField]
	protected UISprite _reverseFictionIcon;
	
	[SerializeField]
	protected GameObject _lockedGroupReverse;
	
	[SerializeField]
	protected UILabel _unlockLabel;
	
	//
	// Non-Prefab Properties
	//
	public ProtoProductionOrderOption Data { get; private set; }
	
	/// <summary>
	/// UpdateUI reads ShowInfo from it and InitUnlocked uses its drag scroll view; UpdateUI
	/// dereferences it, so every Init must receive a non-null dialog.
	/// </summary>
	private ProductionBuildingDialog _productionBuildingDialog;
	
	/// <summary>
	/// Set by whichever Init variant ran; it decides whether UpdateUI shows the locked or the
	/// unlocked groups.
	/// </summary>
	private bool _isLocked;
	
	private System.Action<ProductionOrderOptionUI> Clicked; 
	
	/// <summary>
	/// The subscription lasts from Start to OnDestroy; refreshes that arrive before Data is set are
	/// stopped by the null check in UpdateLabels.
	/// </summary>
	private void Start()
	{
		SVEngineNotifications.ResourceChanged += OnResourceChanged;
	}
	
	private void OnDestroy()
	{
		SVEngineNotifications.ResourceChanged -= OnResourceChanged;
	}
	
	private void OnResourceChanged(string inventoryName, string itemName, int amount, int delta, string reason)
	{
		UpdateLabels();
	}
	
	/// <summary>
	/// Re-localizes each cost row with the owned count and swaps visibility between the satisfied
	/// and not-satisfied label. It returns early, leaving the labels as they were, when there is no
	/// data, no costs, no cost icons or no cost labels.
	/// </summary>
	private void UpdateLabels(){
		if(Data == null || Data.investment == null){
			return;
		}
		
		if(this.Data.investment.costs == null || 
			this.Data.investment.costs.Length == 0 || 
			this._costIcons.Length == 0 || 
			this._costLabels == null || 
			this._costLabels.Length == 0)
		{
			return;
		}
		
		int rowIdx = 0;
		
		// Rows stop at the shorter of costs and _costIcons. Example: 3 costs and 2 icons fill rows
		// 0 and 1, rowIdx ends at 2, and label slots from index 2 on are hidden below.
		for(; rowIdx < this.Data.investment.costs.Length && rowIdx < this._costIcons.Length; rowIdx++){
			int currentAmount = InventoryHelper.GetItemCount(Data.investment.costs[rowIdx].item);
			
			// Met when the owned count is at least the cost: a cost of 5 with 5 owned is
			// satisfied, with 4 owned it is not.
			bool satisfied = (Data.investment.costs[rowIdx].amount <= currentAmount);
			
			if(rowIdx < this._costLabels.Length && this._costLabels[rowIdx] != null){
					// Both "amount" and "max" receive the cost amount, while "current" gets the
					// inventory count, so a template can show something like 4/5.
					this._costLabels[rowIdx].LocalizeWithReplacements(new object[]{
						"amount", this.Data.investment.costs[rowIdx].amount,
						"max", this.Data.investment.costs[rowIdx].amount,
						"current", currentAmount
					});
			}
			
			if(this._costLabelsNotSatisfied != null && rowIdx < this._costLabelsNotSatisfied.Length && this._costLabelsNotSatisfied[rowIdx] != null){
					this._costLabelsNotSatisfied[rowIdx].LocalizeWithReplacements(new object[]{
						"amount", this.Data.investment.costs[rowIdx].amount,
						"max", this.Data.investment.costs[rowIdx].amount,
						"current", currentAmount
					});
			}
			
			
			// Visibility is toggled only when both labels of this row exist; otherwise each keeps
			// its current active state.
			if(rowIdx < this._costLabels.Length && 
				this._costLabelsNotSatisfied != null && 
				rowIdx < this._costLabelsNotSatisfied.Length &&
				this._costLabels[rowIdx] != null && 
				this._costLabelsNotSatisfied[rowIdx] != null){
					
					this._costLabels[rowIdx].gameObject.SetActive(satisfied);
					this._costLabelsNotSatisfied[rowIdx].gameObject.SetActive(!satisfied);	
			}
		}
		
		// Hides the spare label rows that have no matching cost.
		for(int i = rowIdx; i < this._costLabels.Length; i++){
			this._costLabels[i].gameObject.SetActive(false);
		}
		
		for(int i = rowIdx; this._costLabelsNotSatisfied != null && i < this._costLabelsNotSatisfied.Length; i++){
			this._costLabelsNotSatisfied[i].gameObject.SetActive(false);
		}
		
	}

	/// <summary>
	/// Init the specified item
	/// </summary>
	public void InitUnlocked(ProtoProductionOrderOption data, System.Action<ProductionOrderOptionUI> onClickCallback, ProductionBuildingDialog prodDialog, int timeInSeconds, float goodsBonusModifier)
	{
		this.Data = data;
		this.Clicked = onClickCallback;
		this._productionBuildingDialog = prodDialog;
		gameObject.name = GAMEOBJECT_NAME_PREFIX + this.Data.id;
		
		this._isLocked = false;
		
		// Without an investment, only the fiction icon, name and button are set; the cost, reward
		// and time widgets are left as they were.
		if(this.Data.investment != null){
			if(this.Data.investment.costs != null && this.Data.investment.costs.Length > 0 && this._costIcons.Length > 0){

				int rowIdx = 0;
				
				// Uses the same row cap as UpdateLabels: the smaller of the cost count and the
				// _costIcons length.
				for(; rowIdx < this.Data.investment.costs.Length && rowIdx < this._costIcons.Length; rowIdx++){
					//We are using icons on prefab, and personalizing them here
					if(this._costIcons[rowIdx] != null){
						UIHelper.SetIconForProtoItem(this._costIcons[rowIdx], this.Data.investment.costs[rowIdx].item); 
					}
				}
				
				// Hides the prefab icons beyond the number of costs.
				for(int i = rowIdx; i < this._costIcons.Length; i++){
					if(this._costIcons[i] != null){
						this._costIcons[i].gameObject.SetActive(false);	
					}
				}
			}else if(this.Data.investment.costs != null && this.Data.investment.costs.Length > 0){
				//We are building singular products dynamicly - no need to have prefabs for all the costs
				UIHelper.SetIcon(this._costIcon, this.Data.investment.costs[0].item);	
				// Only the first cost is shown in this fallback path; further costs have no widget
				// here.
				this._costLabel.text = Wellezo.Dravalin.ZLocalization.LocaleFormatter.formatNumber(this.Data.investment.costs[0].amount, "number", false);
			}
			
			if(this._costTooltipColliders != null){
				// Runs to the shorter of the collider array and the costs array.
				for(int i = 0; this.Data.investment.costs != null && i < this._costTooltipColliders.Length && i < this.Data.investment.costs.Length;i++){
					if(this._costTooltipColliders[i] != null){
						
						UIForwardEvents forwardEvents = this._costTooltipColliders[i].gameObject.GetComponent<UIForwardEvents>();
						
						// The forwarder is added once, and only when the dialog has a drag scroll
						// view, so dragging or pressing a cost tooltip still reaches the order
						// list; a reused prefab keeps the forwarder it already has.
						if(forwardEvents == null){
							if(this._productionBuildingDialog != null && this._productionBuildingDialog.orderOptionsDragScrollView != null){
								forwardEvents = this._costTooltipColliders[i].gameObject.AddComponent<UIForwardEvents>();
								forwardEvents.onDrag = true;
								forwardEvents.onPress = true;
								forwardEvents.target = this._productionBuildingDialog.orderOptionsDragScrollView.gameObject;	
							}
						}
						
						ProtoItem item = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(Data.investment.costs[i].item);
						
						// Items aimed at the "Specialists" inventory get a building tooltip when
						// some building drops them; if GetBuildingIdForItemDrop returns null, no
						// tooltip is set up for that row.
						if(item.targetInventory == "Specialists")
						{
							string buildingId = HarvestableBuilding.GetBuildingIdForItemDrop(item.id);
							
							if(buildingId != null)
							{
								BuildingIconTextTooltipSpawner bSpawner = _costTooltipColliders[i].gameObject.GetComponent<BuildingIconTextTooltipSpawner>();
								if(bSpawner == null)
								{
									bSpawner = _costTooltipColliders[i].gameObject.AddComponent<BuildingIconTextTooltipSpawner>();
								}
								ProtoCraft craft = SVProtoDatabase.GetDataByTypeAndId<ProtoCraft>(buildingId);
								// A craft record for the building id selects the CRAFT_SPECIALIST
								// tooltip, otherwise RESOURCE_ITEM is used; in both cases the
								// building prefab is displayed.
								if(craft != null)
								{
									bSpawner.SetItemIdAndContext(item.id, SimpleTextTooltipSpawner.TooltipType.CRAFT_SPECIALIST, new string[]{});
								}else
								{
									bSpawner.SetItemIdAndContext(item.id, SimpleTextTooltipSpawner.TooltipType.RESOURCE_ITEM, new string[]{});	
								}
								bSpawner.SetPrefabDisplay(buildingId);
							}	
						} else {
							SimpleTextTooltipSpawner spawner = _costTooltipColliders[i].gameObject.GetComponent<SimpleTextTooltipSpawner>();
							if(spawner == null)
							{
								spawner = _costTooltipColliders[i].gameObject.AddComponent<SimpleTextTooltipSpawner>();
							}
							spawner.SetItemIdAndContext(Data.investment.costs[i].item, SimpleTextTooltipSpawner.TooltipType.RESOURCE_ITEM, new string[]{});
						}
					}
				}
			}
			
			// Fills the cost row text and satisfied state right away instead of waiting for the
			// next resource change.
			UpdateLabels();
			
			if(this._costGroups != null){
				for(int i = 0; i < _costGroups.Length; i++){
					if(_costGroups[i] != null){
						// A group is visible only for an existing cost with a positive amount:
						// costs of 0 and 3 show only the second group, and groups past the cost
						// count are hidden.
						_costGroups[i].SetActive((Data.investment.costs != null && i < Data.investment.costs.Length && Data.investment.costs[i].amount > 0));
					}
				}
			}
			
			if(this._costGrid != null){
				this._costGrid.enabled = true;
			}
			
			//GOODS REWARD - set the sprite with intention - toggled in prefab
			UIHelper.SetIconForProtoItem(this._rewardIcon, InventoryHelper.GOODS_ITEM_NAME);
			// The label uses the goods amount when it is positive and otherwise the first reward
			// amount, scaled by goodsBonusModifier and rounded; 10 goods at 1.3 show as +13.
			int goodsReward = Data.GetGoodsRewardAmount();
			
			if(goodsReward > 0){
				//One of the orders - has two rewards - one in gold and one GOODS prefix.
				//We are outputting only the goods reward (and it's incorrectly labeled - just in case)
				this._rewardLabel.text = ZLoc.T2("Dialogs", "plusAmount", new object[]{"amount", Mathf.RoundToInt(Data.GetGoodsRewardAmount() * goodsBonusModifier)});
			}else{
				this._rewardLabel.text = ZLoc.T2("Dialogs", "plusAmount", new object[]{"amount", Mathf.RoundToInt(Data.GetFirstRewardAmount() * goodsBonusModifier)});
			}
			UIHelper.SetIcon(this._timeIcon, UIPrefabHelper.TimeIconName);
			// The duration comes from the caller's timeInSeconds, not from Data.
			this._timeLabel.text = SVTime.SecondsAsFormattedString(timeInSeconds);
		}
		
		UIHelper.SetIcon(this._orderFictionIcon , this.Data.fictionIcon);
		if(this._reverseFictionIcon != null){
			UIHelper.SetIcon(this._reverseFictionIcon , this.Data.fictionIcon);	
		}
		
		this.SetFictionName(this.Data.fictionName);
		
		// Removing the handler before adding it keeps exactly one subscription when the same
		// instance is initialised again.
		if(this._onClick != null){
			this._onClick.Clicked -= ButtonClickHandler;
			this._onClick.Clicked += ButtonClickHandler;
		}
		
		UpdateUI();
	}
	
	/// <summary>
	/// Init the specified item
	/// </summary>
	public void InitLocked(ProtoProductionOrderOption data, System.Action<ProductionOrderOptionUI> onClickCallback, ProductionBuildingDialog prodDialog, int unlockLevel)
	{
		
		this.Data = data;
		this.Clicked = onClickCallback;
		this._productionBuildingDialog = prodDialog;
		
		this._isLocked = true;
		
		gameObject.name = GAMEOBJECT_NAME_PREFIX + this.Data.id;

		// Shows the required level; the other InitLocked builds this text from prerequisite info
		// instead.
		this._unlockLabel.text = ZLoc.T2("Dialogs", "Production_UpgradeUnlock", new object[]{"level", unlockLevel});
		
		if(!UIHelper.SetIcon(this._lockedOrderFictionIcon , this.Data.fictionIcon)){
		}
		
		this.SetFictionName(this.Data.fictionName);

		if(this._onClick != null){
			this._onClick.Clicked -= ButtonClickHandler;
			this._onClick.Clicked += ButtonClickHandler;
		}
		
		UpdateUI();
	}
	
	/// <summary>
	/// Follows the same steps as the level-based InitLocked and differs only in how the unlock text
	/// is produced.
	/// </summary>
	public void InitLocked(ProtoProductionOrderOption data, System.Action<ProductionOrderOptionUI> onClickCallback, ProductionBuildingDialog prodDialog, ProtoPreReqInfo info)
	{
		
		this.Data = data;
		this.Clicked = onClickCallback;
		this._productionBuildingDialog = prodDialog;
		
		this._isLocked = true;
		
		gameObject.name = GAMEOBJECT_NAME_PREFIX + this.Data.id;

		this._unlockLabel.text = LocHelper.GetUnlockPreReqText(info);
		
		if(!UIHelper.SetIcon(this._lockedOrderFictionIcon , this.Data.fictionIcon)){
		}
		
		this.SetFictionName(this.Data.fictionName);

		if(this._onClick != null){
			this._onClick.Clicked -= ButtonClickHandler;
			this._onClick.Clicked += ButtonClickHandler;
		}
		
		UpdateUI();
	}
	
	/// <summary>
	/// Writes the localized name into every non-null label in _orderFictionNameLabels.
	/// </summary>
	private void SetFictionName(string itemNameKey)
	{
		if(_orderFictionNameLabels != null)
		{
			foreach(UILabel l in _orderFictionNameLabels)
			{
				if(l != null)
				{
					l.text = LocHelper.GetItemNameFromFictionName(itemNameKey);
				}
			}
		}	
	}
	
	/// <summary>
	/// Passes the prefab button click on to the callback stored by the most recent Init, handing
	/// over this option so the receiver knows which one was chosen.
	/// </summary>
	private void ButtonClickHandler(object sender, System.EventArgs e)
	{
		if(Clicked != null){
			Clicked(this);
		}
	}	
	
	/// <summary>
	/// Shows at most one of four faces based on _isLocked and ShowInfo: locked front, locked
	/// reverse, unlocked front or unlocked reverse. The front background is visible only while
	/// ShowInfo is false. The reverse groups and the background are optional, but both front groups
	/// are required. Each Init calls this method, and it can be called again after ShowInfo
	/// changes.
	/// </summary>
	public void UpdateUI()
    {
        this._lockedGroup.SetActive(this._isLocked && !this._productionBuildingDialog.ShowInfo);
        
        if(this._lockedGroupReverse != null){
        	this._lockedGroupReverse.SetActive(this._isLocked && this._productionBuildingDialog.ShowInfo);
        }
        
        this._unlockedGroup.SetActive(!this._isLocked && !this._productionBuildingDialog.ShowInfo);
        
        if(this._unlockedGroupReverse != null){
        	this._unlockedGroupReverse.SetActive(!this._isLocked && this._productionBuildingDialog.ShowInfo);
        }

		if(this._frontUiBackground != null){
        	this._frontUiBackground.SetActive(!this._productionBuildingDialog.ShowInfo);
		}
    }
	
}
