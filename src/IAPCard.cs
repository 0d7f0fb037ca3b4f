/*
 * Fills a store card's widgets from an in-app purchase record and its purchasable item, then
 * relays clicks on the attached button to whoever subscribed to Clicked. Initialize must be called
 * once, after the widgets are assigned. It shows the icon, the first nonzero granted amount, a
 * normal or sale price, a percent-more badge measured against a base item and a best-deal badge,
 * and only then subscribes to the button. OnDestroy removes that subscription.
 */
using System.Collections.Generic;
using Wellezo.Payments.IAP;
using UnityEngine;

[RequireComponent(typeof(SVButtonCallDelegate))]
public class IAPCard : MonoBehaviour
{
    public UISprite PackageIcon;
    public UILabel PackageLabel;
    public UISprite GrantedItemIcon;
    public UILabel GrantedItemAmount;

    public GameObject NormalPriceContainer;
    public UILabel NormalPrice;

    public GameObject SalePriceContainer;
    public UILabel SalePrice;
    public UILabel OriginalPrice;

    public GameObject PercentMoreContainer;
    public SVLocLabel PercentMoreLabel;

    public GameObject BestDealBadge;

    private SVButtonCallDelegate buttonComponent;

    /// <summary>
    /// Raised with this card as argument; when nothing is subscribed, OnClicked drops the click.
    /// </summary>
    public delegate void OnPurchaseButtonClicked(IAPCard card);
    public OnPurchaseButtonClicked Clicked;

    public ProtoInAppPurchase IapData { get; private set; }
    public PurchasableItem PurchasableItem { get; private set; }

    public void Initialize(ProtoInAppPurchase iapData, PurchasableItem purchasableItem, PurchasableItem baseItem)
    {
        this.IapData = iapData;
        this.PurchasableItem = purchasableItem;

        // If any widget is unassigned, nothing is shown and the button is never subscribed,
        // although IapData and PurchasableItem are already stored.
        if (PackageLabel == null || PackageIcon == null || GrantedItemIcon == null || GrantedItemAmount == null || NormalPriceContainer == null || NormalPrice == null || SalePriceContainer == null || SalePrice == null || OriginalPrice==null || PercentMoreContainer == null || PercentMoreLabel == null || BestDealBadge == null)
        {
            Debug.LogError("Some UI elements are not wired up to the IAPCard component.  All UI elements will remain uninitialized until you fix this.");
            return;
        }

        PackageLabel.text = iapData.GetItemName();

        if (PackageIcon != null)
        {
            UIHelper.SetIcon(PackageIcon, IapData.icon, 0);

            PackageIcon.MakePixelPerfect();
            // Applied after MakePixelPerfect, so the icon shows at twice its sprite's native size.
            PackageIcon.width *= 2;
            PackageIcon.height *= 2;
        }

        if ((purchasableItem.Adjustments != null) && GrantedItemAmount != null)
        {
            // isFirst turns true once a nonzero adjustment has been shown, and the next nonzero
            // entry then ends the loop. Only one granted item appears, and zero-valued entries are
            // skipped. Which entry comes first follows the dictionary's enumeration order.
            bool isFirst = false;

            foreach (KeyValuePair<string, long> entry in purchasableItem.Adjustments)
            {
                if (entry.Value == 0)
                {
                    continue;
                }

                if (isFirst)
                {
                    break;
                }

                ProtoItem item = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(entry.Key);

                if (item != null && GrantedItemIcon != null)
                {
                    UIHelper.SetIcon(GrantedItemIcon,item.icon, Mathf.Min(GrantedItemIcon.width, GrantedItemIcon.height));
                }

                GrantedItemAmount.text = entry.Value.ToString();

                isFirst = true;
            }
        }

        // The sale layout is used only when metadata holds, under 'original_price', a string for
        // the item's currency. Otherwise the normal price layout is shown.
        var originalPriceString = GetCurrencyLocalizedMetadataString(purchasableItem, "original_price");
        if (originalPriceString != null)
        {
            SalePriceContainer.SetActive(true);
            NormalPriceContainer.SetActive(false);

            SalePrice.text = purchasableItem.DisplayPrice;
            OriginalPrice.text = originalPriceString;
        }
        else
        {
            SalePriceContainer.SetActive(false);
            NormalPriceContainer.SetActive(true);

            NormalPrice.text = purchasableItem.DisplayPrice;
        }

        // Items are matched by Id, so the base package itself gets no badge.
        if (purchasableItem.Id == baseItem.Id)
        {
            PercentMoreContainer.SetActive(false);
        }
        else
        {
            var baseRatio = ComputeHardCurrencyToCurrencyRatio(baseItem);
            var itemRatio = ComputeHardCurrencyToCurrencyRatio(purchasableItem);
            // Example: a base of 100 units for 0.99 gives a ratio of about 101.01, and 550 units
            // for 4.99 gives about 110.22. The result is (110.22 - 101.01) / 101.01 ≈ 0.0912,
            // which becomes 9.12 and is rounded up to "10".
            var percentMore = (itemRatio - baseRatio) / baseRatio;

            var percentMoreString = Mathf.CeilToInt((float)(percentMore * 100.0)).ToString();

            PercentMoreContainer.SetActive(true);
            PercentMoreLabel.LocalizeWithReplacements(new object[] { "percent", percentMoreString });
        }

        // Missing metadata or a missing 'best_deal' key hides the badge.
        bool isBestDeal = (purchasableItem.Metadata != null)
                          && WellezoUtil.GetOrDefaultBoolean(purchasableItem.Metadata, "best_deal", false);

        BestDealBadge.SetActive(isBestDeal);

        buttonComponent = GetComponent<SVButtonCallDelegate>();
        // The handler is added here rather than in Awake, so a card that fails the widget check
        // above never relays clicks.
        buttonComponent.Clicked += OnClicked;
    }

    /// <summary>
    /// Reads metadata[metaDataKey][item.Currency] as a string. It returns null when the metadata,
    /// the nested dictionary or the currency entry is missing, or when the value is not a string.
    /// </summary>
    private static string GetCurrencyLocalizedMetadataString(PurchasableItem item, string metaDataKey)
    {
        if (item.Metadata == null)
        {
            return null;
        }

        var item1Dict = WellezoUtil.GetDictionary(item.Metadata, metaDataKey);
        if (item1Dict == null)
        {
            return null;
        }

        object valueObject;
        if (!item1Dict.TryGetValue(item.Currency, out valueObject))
        {
            return null;
        }

        var value = valueObject as string;
        return value;
    }
    
    private void OnDestroy()
    {
        if (buttonComponent != null)
        {
            buttonComponent.Clicked -= OnClicked;
        }
    }

    private void OnClicked(object sender, System.EventArgs e)
    {
        if (Clicked != null)
        {
            Clicked(this);
        }
    }

    /// <summary>
    /// Units granted per unit of price: the first nonzero adjustment value (0 if there is none)
    /// divided by PriceAmount. Example: 550 for 4.99 gives about 110.2.
    /// </summary>
    private double ComputeHardCurrencyToCurrencyRatio(PurchasableItem item)
    {
        long adjustment = 0;

        foreach (KeyValuePair<string, long> entry in item.Adjustments)
        {
            if (entry.Value == 0)
            {
                continue;
            }

            adjustment = entry.Value;
            break;
        }

        double priceAmountAsDouble = decimal.ToDouble(item.PriceAmount);
        double resultAsDouble = adjustment / priceAmountAsDouble;

        return resultAsDouble;
    }
}
