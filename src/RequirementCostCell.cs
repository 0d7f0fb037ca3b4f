/*
 * Shows one resource requirement: the required and owned amounts, an icon, a met checkmark and an
 * optional hard-currency buy-through button. SetRequirement looks up the item and its inventory,
 * picks one label pair by digit count and then calls SetMet, which hides the buy-through button,
 * so EnableBuythrough has to come afterwards and does nothing once the requirement is met. A
 * successful buy-through click charges the stored cost, marks the cell met, shows the full amount
 * and passes the item id to the caller's callback.
 */
using UnityEngine;
using System.Collections.Generic;
using Wellezo.Core.Util;

public class RequirementCostCell : MonoBehaviour
{
    public List<UILabel> InventoryQuantityLabels;
    public List<UILabel> RequiredQuantityLabels;

    public Color InventoryLabelNotMetColor;
    public Color InventoryLabelMetColor;

    public UISprite IconCheck;

    public GameObject BuythroughButton;
    public UILabel BuythroughCostLabel;
    public GameObject IconAnchor;

    public UISprite Divider;

    public GameObject CraftAtTooltipAnchor;
    public GameObject CraftAtTooltipPrefab;

    private BuythroughSuccessCallback _buyThroughSuccessCallback;

    public delegate void BuythroughSuccessCallback(string itemId);

    /// <summary>
    /// Index of the label pair in use; SetRequirement chooses it, and SetMet and the click handler
    /// reuse it.
    /// </summary>
    private int labelIndex = 0;

    private bool _isRequirementMet = false;

    private ProtoItem _resource;

    private int _buythroughCost = 0;

    private int _requirementCost = 0;

    public void SetRequirement(string resourceId, int requiredQuantity, string iconName, bool met)
    {
        for (int i = 0; i < InventoryQuantityLabels.Count; i++)
        {
            RequiredQuantityLabels[i].enabled = false;
            InventoryQuantityLabels[i].enabled = false;
        }

        // If the item or its inventory is unknown, every label stays disabled and the icon and met
        // state are left unchanged.
        _resource = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(resourceId);
        if (_resource != null)
        {
            SVInventoryManager inventoryManager = SVInventoryManager.Instance;
            IInventory inventory = inventoryManager.GetInventory(_resource.targetInventory);
            if (inventory != null)
            {
                int innerCount = inventory.GetCount(resourceId);
                // The owned count is capped at the requirement, and a met requirement always shows
                // as full.
                if (innerCount > requiredQuantity || met)
                {
                    innerCount = requiredQuantity;
                }
                // The pair is picked by the digit count of the longer number, clamped to the last
                // pair: 250 required with 7 owned gives 3 digits, so pair 3 when at least four
                // pairs exist.
                labelIndex = System.Math.Max(requiredQuantity.ToString().Length, innerCount.ToString().Length);
                labelIndex = System.Math.Min(labelIndex, InventoryQuantityLabels.Count - 1);
                RequiredQuantityLabels[labelIndex].text = requiredQuantity.ToString();
                InventoryQuantityLabels[labelIndex].text = innerCount.ToString();
                RequiredQuantityLabels[labelIndex].enabled = true;
                InventoryQuantityLabels[labelIndex].enabled = true;

                SetIcon(iconName);
                SetMet(met);
                _requirementCost = requiredQuantity;
            }
        }
    }

    public void SetMet(bool met)
    {
        IconCheck.gameObject.SetActive(met);
        BuythroughButton.SetActive(false);

        if (met)
        {
            InventoryQuantityLabels[labelIndex].color = InventoryLabelMetColor;
        }
        else
        {
            InventoryQuantityLabels[labelIndex].color = InventoryLabelNotMetColor;
        }
        _isRequirementMet = met;
    }

    public void EnableBuythrough(int hardCurrencyCost, BuythroughSuccessCallback callback)
    {
        if (_isRequirementMet)
            return;
        BuythroughCostLabel.text = string.Empty + hardCurrencyCost;
        BuythroughButton.SetActive(true);
        BuythroughButton.GetComponent<SVButtonCallDelegate>().Clicked += OnBuythroughClicked;
        _buythroughCost = hardCurrencyCost;
        _buyThroughSuccessCallback = callback;
    }

    private void SetIcon(string iconName)
    {
        if (IconAnchor != null)
        {
            UIAtlas atlas = SVUIManager.Instance.GetAtlasForSpriteName(iconName);
            if (atlas != null)
            {
                UISprite icon = NGUITools.AddSprite(IconAnchor, atlas, iconName);
                // Every call adds a new sprite at double scale, plus a collider and a UIButton, to
                // the anchor.
                icon.transform.localScale *= 2.0f;
                NGUITools.AddWidgetCollider(IconAnchor);
                IconAnchor.AddComponent<UIButton>().pressed = Color.white;
            }
        }
    }

    private void OnBuythroughClicked(object sender, System.EventArgs e)
    {
        if (HardCurrencyHelper.RemoveHC(_buythroughCost,"RequirementBuythrough "+ _resource.id))
        {
            SetMet(true);
            InventoryQuantityLabels[labelIndex].text = string.Empty + _requirementCost;
            // The callback runs only after a successful charge.
            _buyThroughSuccessCallback(_resource.id);
        }
    }

    public bool GetIsMet()
    {
        return _isRequirementMet;
    }
}
