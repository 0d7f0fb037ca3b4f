/*
 * Fills a market item's stats tooltip with values taken from its market data. InitWithMarketInfo
 * stores the data and picks one view of the stats view controller from the item's prerequisite
 * kind and runtime type. The controller's ViewChanged event, subscribed only while this component
 * is enabled, calls OnViewChanged. OnViewChanged anchors the content grid to the first usable
 * background, then runs a setup method for each stats widget the chosen view has switched on. Each
 * setup method casts the stored data to the interface it needs and leaves its widgets unchanged
 * when the cast fails. Because the class runs in edit mode, the enable and disable handlers also
 * run in the editor.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class MarketCardStatsTooltip : MonoBehaviour
{
    /// <summary>
    /// Pairs a background widget with the content container and grid size used when that background
    /// is the one switched on in the current view.
    /// </summary>
    [System.Serializable]
    protected class TooltipBackground
    {
        public UIWidget backgroundWidget;
        public UIWidget contentContainer;
        public int rows;
        public int columns;
    }

    public enum MarketCardStatsState
    {
        /// <summary>
        /// Each state is a distinct bit value, and InitWithMarketInfo passes that value as the view
        /// index.
        /// </summary>
        House = 1 << 0,
        Business = 1 << 1,
        Decoration = 1 << 2,
        Crafting = 1 << 3,
        Storage = 1 << 4,
        Landmark = 1 << 5,
        Attraction = 1 << 6,
        Farm = 1 << 7,
        Warehouse = 1 << 8,
        Details = 1 << 9,
        ComingSoon = 1 << 10,
    }


    [SerializeField][Header("Base Connections")]
    protected TooltipBackground[] _backgrounds;
    [SerializeField]
    protected UIGridWidget _gridWidget;

    [Header("Stats Containers")]
    [SerializeField]
    protected UILabel _buildTimeLabel;
    [SerializeField]
    protected UISprite _buildIconSprite;
    [SerializeField]
    protected UILabel _populationLabel;
    [SerializeField]
    protected UISprite _proIconSprite;
    [SerializeField]
    protected UILabel _proNameLabel;
    [SerializeField]
    protected UILabel _supplyCostLabel;
    [SerializeField]
    protected UILabel _supplyTimeLabel;
    [SerializeField]
    protected UILabel _supplyRewardLabel;
    [SerializeField]
    protected UILabel _effectRangeBusinessLabel;
    [SerializeField]
    protected UILabel _effectStrengthBusinessLabel;
    [SerializeField]
    protected UILabel _areaOfEffectBoostTitleLabel;
    [SerializeField]
    protected UILabel _areaOfEffectBoostLabel;
    [SerializeField]
    protected UISprite _areaOfEffectBoostIcon;
    [SerializeField]
    protected UILabel _areaOfEffectRangeLabel;
    [SerializeField]
    protected UISprite _areaOfEffectRangeIcon;
    [SerializeField]
    protected UILabel _areaOfEffectGlobalBoostLabel;
    [SerializeField]
    protected UILabel _goodsCapacityLabel;
    [SerializeField]
    protected UILabel _detailsLabel;
    [SerializeField]
    protected UISprite[] _proGridIcons;

    /// <summary>
    /// Set by InitWithMarketInfo before it changes the view, so every setup method reads the item
    /// whose view was just chosen.
    /// </summary>
    private IProtoMarketInfo _marketInfo;
    
    [SerializeField]
    [UIViewControllerEnum(typeof(MarketCardStatsState))]
    protected UIViewController StatsViews;

    #region Unity Handlers
    private void OnEnable()
    {
        // Subscribing on enable and removing on disable and destroy keeps at most one subscription
        // while enabled; removing a handler that is not subscribed does nothing.
        StatsViews.ViewChanged += OnViewChanged;
    }

    private void OnDisable()
    {
        StatsViews.ViewChanged -= OnViewChanged;
    }

    private void OnDestroy()
    {
        StatsViews.ViewChanged -= OnViewChanged;
    }
    #endregion //Unity Handlers

    public void InitWithMarketInfo(IProtoMarketInfo marketInfo)
    {
        _marketInfo = marketInfo;

        // A ComingSoon prerequisite overrides the item type, and among the type tests the first
        // match wins; items matching none use Details.
        MarketCardStatsState statsState = MarketCardStatsState.Details;
        if (_marketInfo.purchasePreReq != null && _marketInfo.purchasePreReq.Kind == PreReqKind.ComingSoon)
        {
            statsState = MarketCardStatsState.ComingSoon;
        }
        else if (_marketInfo is ProtoHouse)
        {
            statsState = MarketCardStatsState.House;
        }
        else if (_marketInfo is ProtoBusiness)
        {
            statsState = MarketCardStatsState.Business;
        }
        else if (_marketInfo is ProtoStorage)
        {
            // Storage items whose id contains "Goods_Storage" get the warehouse view; all other
            // storage gets the plain one.
            if (_marketInfo.id.Contains("Goods_Storage"))
            {
                statsState = MarketCardStatsState.Warehouse;
            }
            else
            {
                statsState = MarketCardStatsState.Storage;
            }
        }
        else if (_marketInfo is ProtoLandmark)
        {
            statsState = MarketCardStatsState.Landmark;
        }
        else if (_marketInfo is ProtoDecoration)
        {
            statsState = MarketCardStatsState.Decoration;
        }
        else if (_marketInfo is ProtoCraft)
        {
            statsState = MarketCardStatsState.Crafting;
        }
        else if (_marketInfo is ProtoAttraction)
        {
            statsState = MarketCardStatsState.Attraction;
        }
        else if (_marketInfo is ProtoIndustry)
        {
            statsState = MarketCardStatsState.Farm;
        }
        else
        {
            statsState = MarketCardStatsState.Details;
        }

        // Passes the bit value as the index, for example Business as 2 and Details as 512.
        StatsViews.SetView((int)statsState);
    }

    #region Setup Stats

    void OnViewChanged(object sender, System.EventArgs e)
    {
        //Setup background
        TooltipBackground activeBackground = GetActiveBackground();
        // A null result can only come from a null first background, in which case the grid keeps
        // its current anchors and size.
        if(activeBackground != null)
        {
            UIHelper.SetAnchors(_gridWidget, activeBackground.contentContainer);
            _gridWidget.Rows = activeBackground.rows;
            _gridWidget.Columns = activeBackground.columns;
            // Rows and columns must be set before Reposition so the grid lays out with the new
            // size.
            _gridWidget.Reposition();
        }


        //Setup the time-to-build
        if (_buildTimeLabel != null && _buildIconSprite != null)
        {
            // The time widgets are tested only for null, not for being active, so the build time
            // is set in every view that wires them.
            SetupTime();
        }

        //Setup the person count
        if (NGUITools.GetActive(_populationLabel))
        {
            SetupPopulation();
        }

        //Setup the profession type
        if (NGUITools.GetActive(_proNameLabel) && NGUITools.GetActive(_proIconSprite))
        {
            SetupProfessional();
        }

        //Setup crafting info
        if (NGUITools.GetActive(_supplyCostLabel) && NGUITools.GetActive(_supplyTimeLabel) && NGUITools.GetActive(_supplyRewardLabel))
        {
            SetupSupplyInfo();
        }

        //Setup the business effect range and strength
        if (NGUITools.GetActive(_effectRangeBusinessLabel) && NGUITools.GetActive(_effectStrengthBusinessLabel))
        {
            SetupBusinessEffectRangeAndStrength();
        }

        //Setup the aoe type
        if (NGUITools.GetActive(_areaOfEffectBoostTitleLabel) && NGUITools.GetActive(_areaOfEffectBoostLabel) && NGUITools.GetActive(_areaOfEffectBoostIcon))
        {
            SetupAreaOfEffectBoost();
        }

        //Setup the aoe range
        if (NGUITools.GetActive(_areaOfEffectRangeLabel) && NGUITools.GetActive(_areaOfEffectRangeIcon))
        {
            SetupAreaOfEffectRange();
        }

        //Setup global aoe text
        if (NGUITools.GetActive(_areaOfEffectGlobalBoostLabel))
        {
            SetupGlobalAreaOfEffect();
        }

        //Setup goods capacity text
        if (NGUITools.GetActive(_goodsCapacityLabel))
        {
            SetupGoodsCapacity();
        }

        //Setup the item's specialized details
        if (NGUITools.GetActive(_detailsLabel))
        {
            SetupDetailsText();
        }

        //Setup the pro icons for indutries
        if (_proGridIcons.Length > 0 && NGUITools.GetActive(_proGridIcons[0]))
        {
            // Only the first pro icon's active state decides whether the production icons are
            // filled.
            SetupProductionProIcons();
        }
    }

    TooltipBackground GetActiveBackground()
    {
        TooltipBackground activeBackground = null;
        for (int i = 0; i < _backgrounds.Length; i++)
        {
            TooltipBackground b = _backgrounds[i];
            // Picks the first background with a widget, positive rows and columns, and a widget
            // whose own active flag is set; the active state of its parents is not checked.
            if(b != null && b.backgroundWidget != null && b.rows > 0 && b.columns > 0 && b.backgroundWidget.gameObject.activeSelf)
            {
                activeBackground = b;
                break;
            }
        }

        if(activeBackground == null)
        {
            Debug.LogError("No active background found! Attaching to first background");
            // Falls back to the first entry so the grid is still anchored; that entry may be
            // unusable.
            activeBackground = _backgrounds[0];
        }

        return activeBackground;
    }

    void SetupTime()
    {
        ProtoInvestment investment = _marketInfo.marketInvestment;
        // A build time of zero or less shows the localized instant label instead of a formatted
        // time.
        if (investment.timeInSeconds > 0)
        {
            _buildTimeLabel.text = SVTime.SecondsAsFormattedString(investment.timeInSeconds, 2);
        }
        else
        {
            _buildTimeLabel.text = LocHelper.TDialog("UpgradeDialog_InstantButton");
        }
    }

    void SetupPopulation()
    {
        IProtoResourceGranter granter = _marketInfo as IProtoResourceGranter;
        if(granter != null)
        { 
            int count = granter.grantedResources.GetItemCount("Population");
            // With no population granted, the label keeps its previous text.
            if(count > 0)
                _populationLabel.text = count.ToString();
        }
    }

    void SetupProfessional()
    {
        IProtoDropTable dropTable = _marketInfo as IProtoDropTable;

        if (dropTable != null && dropTable.harvestDropTable != null)
        {
            ProtoDropTable table = dropTable.harvestDropTable;
            ProtoItem professionalItem = null;
            for (int i = 0; i < table.dropItems.Length; ++i)
            {
                ProtoDropItem dropItem = table.dropItems[i];
                if (dropItem != null && dropItem.rewards != null)
                {
                    for (int j=0; j < dropItem.rewards.Length; ++j)
                    {
                        string itemID = dropItem.rewards[j].item;
            
                        ProtoItem item = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(itemID);
                        if(item.targetInventory == "Specialists")
                        {
                            professionalItem = item;
                            break;
                        }
                    }
                }
                if (professionalItem != null)
                {
                    break;
                }
            }

            if (professionalItem != null)
            {
                // If no specialist item is found, the icon and name keep their previous values.
                _proIconSprite.SetIcon(professionalItem.icon);
                _proNameLabel.text = professionalItem.GetItemName();
            }
        }




    }

    void SetupSupplyInfo()
    {
        IProtoFundedHarvest fundedHarvest = _marketInfo as IProtoFundedHarvest;
        if(fundedHarvest != null)
        {
            // Cost and harvest values are set separately, so an item that has only one of the
            // interfaces fills only its own labels.
            int suppliesCost = fundedHarvest.fundingItemAmount;
            _supplyCostLabel.text = suppliesCost.ToString();
        }

        IProtoHarvestable harvestable = _marketInfo as IProtoHarvestable;
        if(harvestable != null)
        {
            int timeToHarvest = harvestable.timeBetweenHarvests;
            _supplyTimeLabel.text = SVTime.SecondsAsFormattedString(timeToHarvest, 2);

            // The reward label shows only the coin amount in the harvest loot.
            int coinReward = harvestable.harvestLoot.GetItemCount(InventoryHelper.COINS_ITEM_NAME);
            _supplyRewardLabel.text = coinReward.ToString();
        }
    }

    void SetupBusinessEffectRangeAndStrength()
    {
        IProtoAreaOfEffect aoe = _marketInfo as IProtoAreaOfEffect;
        if(aoe != null)
        {
            // The business range shows rangeX alone.
            int aoeRadius = aoe.areaOfEffect.rangeX;
            _effectRangeBusinessLabel.text = aoeRadius.ToString();
        }

        IProtoCharger charger = _marketInfo as IProtoCharger;
        if(charger != null)
        {
            // The strength shown is the minimum charge rounded to a whole number.
            int aoePowerMin = Mathf.RoundToInt(charger.minChargeAmount);
            _effectStrengthBusinessLabel.text = aoePowerMin.ToString();
        }
    }

    void SetupAreaOfEffectBoost()
    {
        IProtoAreaOfEffect aoe = _marketInfo as IProtoAreaOfEffect;
        if(aoe != null && aoe.areaOfEffect != null)
        {
            //boost title
            string titleKey = null;
            // Each known effect type sets a title key and an icon. An unknown type logs an error
            // and leaves the title and icon unchanged, but the boost value is still written below.
            string iconName = null;
            AreaOfEffectType type = aoe.areaOfEffect.aoeType;
            switch(type)
            {
                case AreaOfEffectType.POPULATION:
                    titleKey = "MarketCard_Tooltip_AOE_Population";
                    iconName = "icon_Population";
                break;

                case AreaOfEffectType.BUSINESS_DECO:
                    titleKey = "MarketCard_Tooltip_AOE_BusinessDeco";
                    iconName = "icon_coin";
                break;

                case AreaOfEffectType.FARM_GOODS:
                    titleKey = "MarketCard_Tooltip_AOE_FarmGoods";
                    iconName = UIPrefabHelper.GoodsIconName;
                break;

                default:
                    Debug.LogError("Unsupported aoe type : " + type + " for stats on item : " + _marketInfo.id + " !");
                    break;
            }

            //title and icons
            if(!string.IsNullOrEmpty(titleKey))
            {
                _areaOfEffectBoostTitleLabel.text = LocHelper.TDialog(titleKey);
            }

            if(!string.IsNullOrEmpty(iconName))
            {
                _areaOfEffectBoostIcon.SetIcon(iconName);
            }


            //boost value
            float boostAmt = aoe.areaOfEffect.effectiveness;
            // Rounds for display: an effectiveness of 12.4 shows as "+12%".
            int boostAmtInt = Mathf.RoundToInt(boostAmt);
            _areaOfEffectBoostLabel.text = "+" + boostAmtInt + "%";

        }
    }

    void SetupAreaOfEffectRange()
    {
        IProtoAreaOfEffect aoe = _marketInfo as IProtoAreaOfEffect;
        if(aoe != null && aoe.areaOfEffect != null)
        {
            //icon name
            string iconName = null;
            // Uses its own range icons, separate from the boost icons chosen in
            // SetupAreaOfEffectBoost; an unknown type keeps the current icon and still sets the
            // range number.
            AreaOfEffectType type = aoe.areaOfEffect.aoeType;
            switch(type)
            {
                case AreaOfEffectType.POPULATION:
                    iconName = "icon_aoe_population";
                break;

                case AreaOfEffectType.BUSINESS_DECO:
                    iconName = "icon_aoe_coin";
                break;

                case AreaOfEffectType.FARM_GOODS:
                    iconName = "icon_aoe_goods";
                break;

                default:
                    Debug.LogError("Unsupported aoe type in market : " + type + " !");
                    break;
            }


            if(!string.IsNullOrEmpty(iconName))
            {
                _areaOfEffectRangeIcon.SetIcon(iconName);
            }


            int range = aoe.areaOfEffect.rangeX;
            _areaOfEffectRangeLabel.text = range.ToString();
        }
    }

    void SetupGlobalAreaOfEffect()
    {
        IProtoAreaOfEffect aoe = _marketInfo as IProtoAreaOfEffect;
        if(aoe != null)
        {
            // Looks up the text under the item id plus "_description_unlocked" and fills "amt"
            // with the effectiveness rounded up, so 12.1 becomes 13.
            string globalText = LocHelper.T2Dialog(_marketInfo.id + "_description_unlocked", "amt", Mathf.CeilToInt(aoe.areaOfEffect.effectiveness) );
            // Puts a line break before every plus sign, so each boost in the text starts on its
            // own line.
            globalText = globalText.Replace("+", "\n+");
            _areaOfEffectGlobalBoostLabel.text = globalText;
        }
    }

    void SetupGoodsCapacity()
    {
        IProtoResourceGranter granter = _marketInfo as IProtoResourceGranter;
        if(granter != null)
        {
            int goodsCapacity = granter.grantedResources.GetItemCount(InventoryHelper.GOODS_ITEM_NAME);
            // The capacity is shown only for items that grant up to a cap and grant a positive
            // amount of goods; otherwise the label keeps its text.
            if(granter.grantToCap && goodsCapacity > 0)
            {
                _goodsCapacityLabel.text = LocHelper.T2Dialog("MarketCard_Tooltip_GoodsCapacityLabel", "goodsAmount", goodsCapacity.ToString());
            }
        }
    }

    void SetupDetailsText()
    {
        IProtoLocalized localized = _marketInfo as IProtoLocalized;
        if(localized != null)
        {
            // The details text comes from the item's details key, through the details lookup
            // rather than the dialog lookup.
            _detailsLabel.text = LocHelper.TDetails(localized.detailsKey);
        }
    }

    void SetupProductionProIcons()
    {
        ProtoIndustry industry = _marketInfo as ProtoIndustry;
        List<string> proItemIcons = new List<string>();
        if(industry != null)
        {
            // Each production option adds at most one icon, from its first reward whose item
            // targets Specialists; options missing from the database or without an investment add
            // none.
            foreach(string pooID in industry.productionOrderOptionIds)
            {
                ProtoProductionOrderOption poo = SVProtoDatabase.GetDataByTypeAndId<ProtoProductionOrderOption>(pooID);
                if(poo != null && poo.investment != null)
                {
                    if (poo.investment.rewards != null)
                    {
                        for (int i = 0; i < poo.investment.rewards.Length; ++i)
                        {
                            ProtoItemAmount reward = poo.investment.rewards[i];
                            string itemID = reward.item;

                            ProtoItem item = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(itemID);
                            if(item.targetInventory == "Specialists")
                            {
                                proItemIcons.Add(item.icon);
                                break;
                            }
                        }
                    }
                }


                // Stops after three icons; the check runs after each option, so the list never
                // grows past three.
                if(proItemIcons.Count >= 3)
                {
                    break;
                }
            }

            // Fills only as many grid slots as there are both icons and sprites; extra slots keep
            // their previous sprites, and the sprite size is left unchanged.
            for(int i=0; i < proItemIcons.Count && i < _proGridIcons.Length; ++i)
            {
                _proGridIcons[i].SetSpriteWithoutResizing(proItemIcons[i]);
            }
        }
    }

    #endregion
}
