/*
 * Each Init entry point ends in InitWithCostList, which stores the costs and the time, fills the
 * labels and shows the view. The two buttons forward their clicks to InitiatePurchase and
 * InitiateInstant. The instant price is worked out again from the stored state when that button is
 * clicked. The builder flag is set only by InitWithUpgradeData; the other two entry points leave
 * it as it was.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

/// <summary>
/// The core dialog's price: the items an action costs and how long it takes, a purchase button
/// (InitiatePurchase) and an instant button that pays hard currency for the time and the missing
/// items (InitiateInstant, with that price and the items it buys).
/// </summary>
public class CoreDialogCostView : CoreDialogView
{
	public delegate void InstantPurchaseHandler(int hcCost, ProtoItemAmount[] itemsBought);

	[SerializeField] protected UILabel _costLabel;
	[SerializeField] protected UILabel _timeLabel;
	[SerializeField] protected UILabel _purchaseButtonLabel;
	[SerializeField] protected UILabel _instantCostLabel;
	[SerializeField] protected SVButtonCallDelegate _purchaseButton;
	[SerializeField] protected SVButtonCallDelegate _instantButton;

	/// <summary>
	/// Pulses the purchase button while the purchase can be made.
	/// </summary>
	public Behaviour purchaseButtonPulse;

	public event Action InitiatePurchase;
	public event InstantPurchaseHandler InitiateInstant;

	/// <summary>
	/// Starts empty rather than null, so InstantCost has a list to price even before any Init call.
	/// </summary>
	private ProtoItemAmount[] _costs = new ProtoItemAmount[0];
	private int _timeInSeconds;
	private bool _requiresBuilder;

	private void Awake()
	{
		// Either button may be left unassigned; Awake hooks up only those present, once per
		// component.
		if (_purchaseButton != null)
		{
			_purchaseButton.Clicked += OnPurchaseClicked;
		}
		if (_instantButton != null)
		{
			_instantButton.Clicked += OnInstantClicked;
		}
	}

	public void InitWithInvestment(ProtoInvestment investment)
	{
		if (investment == null)
		{
			InitWithCostList(null, 0);
			return;
		}
		InitWithCostList(investment.costs, investment.timeInSeconds);
	}

	/// <summary>
	/// Shows the price of upgrading to the building's next level.
	/// </summary>
	public void InitWithUpgradeData(ProtoUpgradeableBuilding buildingData)
	{
		IProtoBuildable nextLevel = buildingData != null ? SVProtoDatabase.GetDataByTypeAndId<IProtoBuildable>(buildingData.nextLevelId) : null;
		// Set before InitWithInvestment because InitWithCostList prices the instant label with
		// this flag.
		_requiresBuilder = nextLevel != null && nextLevel.usesBuilder;
		InitWithInvestment(nextLevel != null ? nextLevel.investmentData : null);
	}

	public void InitWithCostList(ProtoItemAmount[] costs, int timeInSeconds)
	{
		// A null list becomes empty, so a null investment shows an empty cost label, a blank time
		// label and the instant price of zero seconds.
		_costs = costs ?? new ProtoItemAmount[0];
		_timeInSeconds = timeInSeconds;
		if (_costLabel != null)
		{
			StringBuilder text = new StringBuilder();
			foreach (ProtoItemAmount cost in _costs)
			{
				if (cost == null)
				{
					continue;
				}
				ProtoItem item = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(cost.item);
				// Entries are separated by newlines only, e.g. two costs give "5 A\n3 B"; an item
				// not found in the database shows its raw id.
				if (text.Length > 0)
				{
					text.Append('\n');
				}
				text.Append(cost.amount).Append(' ').Append(item != null ? item.GetItemName() : cost.item);
			}
			_costLabel.text = text.ToString();
		}
		if (_timeLabel != null)
		{
			// Zero or negative time leaves the label blank instead of formatting it.
			_timeLabel.text = timeInSeconds > 0 ? SVTime.SecondsAsFormattedString(timeInSeconds) : string.Empty;
		}
		if (_instantCostLabel != null)
		{
			List<ProtoItemAmount> missing;
			// Only the price is shown here; the missing items are not used.
			_instantCostLabel.text = InstantCost(out missing).ToString();
		}
		SetViewVisible(true);
	}

	public void SetPurchaseButtonText(string text)
	{
		if (_purchaseButtonLabel != null)
		{
			_purchaseButtonLabel.text = text;
		}
	}

	private int InstantCost(out List<ProtoItemAmount> missing)
	{
		// The hard-currency price of the missing items plus the price of the remaining time.
		int hcCost = HardCurrencyHelper.GetHCCostForItemRequirements(_costs, out missing);
		return hcCost + HardCurrencyHelper.GetHCCostForTime(_timeInSeconds, _requiresBuilder);
	}

	private void OnPurchaseClicked(object sender, EventArgs e)
	{
		if (InitiatePurchase != null)
		{
			InitiatePurchase();
		}
	}

	private void OnInstantClicked(object sender, EventArgs e)
	{
		if (InitiateInstant == null)
		{
			return;
		}
		List<ProtoItemAmount> missing;
		// Priced at click time from the stored costs and time, not read back from the label.
		int hcCost = InstantCost(out missing);
		// A null missing list is passed as an empty array, so handlers never receive null.
		InitiateInstant(hcCost, missing != null ? missing.ToArray() : new ProtoItemAmount[0]);
	}
}
