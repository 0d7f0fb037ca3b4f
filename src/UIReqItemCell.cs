/*
 * Displays one item requirement as a localized current/total string with an icon, tooltip and
 * checkmark, and can offer a hard-currency buy-through for the shortfall. SetItemRequirement works
 * out RequirementMet from the player's count and then asks the owning IRequirementGroup to
 * recompute; Refresh reruns it with the stored id and amount. A successful buy-through click
 * charges the cost, adds the missing amount to the inventory and refreshes the cell.
 */
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

public class UIReqItemCell : MonoBehaviour {

	#region inspector assigned variables
	[SerializeField] protected GameObject _buyThroughButton = null;
	[SerializeField] protected UILabel _cashCostLabel = null;
	[SerializeField] protected SVButtonCallDelegate _buyThroughCallDelegate = null;
	[SerializeField] protected UILabel _amountLabel = null;
	[SerializeField] protected Color _reqMetColor;
	[SerializeField] protected Color _reqNotMetColor;
	[SerializeField] protected UISprite _itemIcon = null;
	[SerializeField] protected UISprite _checkmark = null;
	#endregion
	#region member variables
	private string _itemId;
	private int _reqAmount;

	public bool RequirementMet { get; private set; }
	public bool buyThroughEnabled = false;
	// the containing requirement group. need to avoid IRequiremtGroup being a component/interface
	[HideInInspector]
	public IRequirementGroup owner;
	/// <summary>
	/// When true, the shown current amount never exceeds the requirement, so 12 owned of 10 shows
	/// as 10 of 10.
	/// </summary>
	public bool capCurrentToRequirement = true;

	[SerializeField] protected SimpleTextTooltipSpawner _tooltipSpawner = null;
	[SerializeField] protected UIWidget _displayWidget = null;

	#endregion

	public void SetItemRequirement(string itemId, int reqAmount)
	{
		_itemId = itemId;
		_reqAmount = reqAmount;
		ProtoItem item = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(_itemId);
		
		if (item != null)
		{	
			// set icon
			UIHelper.SetIcon(_itemIcon, item.icon);
			if(_tooltipSpawner != null && !InventoryHelper.IsBasicItem(_itemId))
			{
				_tooltipSpawner.SetItemIdAndContext(_itemId,SimpleTextTooltipSpawner.TooltipType.RESOURCE_ITEM);	
			}	
			//set text
			int curAmount = InventoryHelper.GetItemCount(item.id);
			if (capCurrentToRequirement)
			{
				curAmount = Mathf.Min(curAmount, _reqAmount);
			}
			string amountString = ZLoc.T2("Dialogs", "UpgradeDialog_Reqs_Amount", new object[] {  "current", curAmount.ToString()
																						  ,"total", _reqAmount.ToString() });
			_amountLabel.text = amountString;
			// A positive difference means unmet: 3 owned of 10 gives 7, which sets the not-met
			// colour and, if enabled, the buy-through button.
			int diff = _reqAmount - curAmount;
			_amountLabel.color = diff > 0 ? _reqNotMetColor : _reqMetColor;

			if(diff > 0)
			{
				RequirementMet = false;
				if(_buyThroughButton != null)
				{
					// dont show buy through button for hard cost
					if( _itemId == GameProtoDatabase.GetHardCostCurrencyName() )
					{
						// An item that is the hard currency itself never shows a buy-through
						// button.
						_buyThroughButton.SetActive(false);
					}
					else if(buyThroughEnabled && _buyThroughButton != null)
					{
						_buyThroughButton.SetActive(true);
						int hardCurrencyCost = HardCurrencyHelper.GetHCCostForItemRequirement(item.id, _reqAmount);
						_cashCostLabel.text = hardCurrencyCost.ToString();
						// Removing the handler before adding it keeps exactly one subscription,
						// however often the cell is refreshed.
						_buyThroughCallDelegate.Clicked -= BuyThroughClicked;
						_buyThroughCallDelegate.Clicked += BuyThroughClicked;
					}
				}
			}
			else
			{
				if(_buyThroughButton != null)
				{
					_buyThroughButton.SetActive(false);
				}
				RequirementMet = true;
			}

			// The owner is told after RequirementMet is set, so its recount sees the new value.
			if(owner != null) 
			{
				owner.UpdateRequirementsMet();
			}
			if(_checkmark != null)
			{
				_checkmark.enabled = RequirementMet;
			}
		}
	}

	public void Refresh()
	{
		SetItemRequirement(_itemId, _reqAmount);
	}

	private void BuyThroughClicked(object sender, System.EventArgs e)
	{
		// The cost is worked out again at click time rather than read from the label.
		int cost = HardCurrencyHelper.GetHCCostForItemRequirement(_itemId, _reqAmount);
		string reason = "BuyThrough " + _itemId;
		if (HardCurrencyHelper.RemoveHC(cost, reason))
		{
			int curAmount = InventoryHelper.GetItemCount(_itemId);
			int amountToAdd = _reqAmount - curAmount;
			string actionDetail = "BuyThrough " + _itemId;
			InventoryHelper.AddItem(new ProtoItemAmount(_itemId, amountToAdd), actionDetail);
			// Refresh reads the inventory again, which updates the label, colour and checkmark and
			// notifies the owner.
			Refresh();
			_buyThroughCallDelegate.Clicked -= BuyThroughClicked;
			RequirementMet = true;
			if(owner != null) 
			{
				owner.UpdateRequirementsMet();
			}
		}
		else
		{
			// A failed charge raises the need-more-premium-currency notification and changes
			// nothing else.
			SVEngineNotifications.RaiseNeedMorePremiumCurrency(string.Empty, string.Empty, null);
		}
	}

	public void SetContainerWidget (UIWidget widget, bool parent = true)
	{
		UIHelper.SetAnchors(_displayWidget, widget);
	}

}
