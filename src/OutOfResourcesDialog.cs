using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

/// <summary>
/// Tells the player which items they lack (and, when a builder is needed, that none is free) and
/// offers to buy them for hard currency. Buying adds the missing items, rushes the builder's job
/// that ends first, and calls the purchase callback with the price and the items; a failed
/// payment calls the reset callback; closing without buying calls the cancel callback.
/// </summary>
public class OutOfResourcesDialog : CityUIDialog
{
	[SerializeField] protected UILabel _missingItemsLabel;
	[SerializeField] protected UILabel _costLabel;
	[SerializeField] protected SVButtonCallDelegate _buyButton;
	[SerializeField] protected SVButtonCallDelegate _cancelButton;

	private ProtoItemAmount[] _requirements = new ProtoItemAmount[0];
	private List<ProtoItemAmount> _missing = new List<ProtoItemAmount>();
	private int _hcCost;
	private bool _needsBuilder;
	private OORSuccessHandler _onPurchased;
	private OORCancelHandler _onReset;
	private OORCancelHandler _onCancel;
	private string _statClass;
	private string _statFamily;
	private string _statGenus;
	private bool _resolved;

	public bool NeedsBuilder
	{
		get { return _needsBuilder; }
	}

	public void Init(ProtoItemAmount[] requirements, bool needsBuilder, OORSuccessHandler onPurchased, OORCancelHandler onReset, OORCancelHandler onCancel, string statClass, string statFamily, string statGenus)
	{
		_requirements = requirements ?? new ProtoItemAmount[0];
		_needsBuilder = needsBuilder;
		_onPurchased = onPurchased;
		_onReset = onReset;
		_onCancel = onCancel;
		_statClass = statClass;
		_statFamily = statFamily;
		_statGenus = statGenus;
		_hcCost = HardCurrencyHelper.GetHCCostForItemRequirements(_requirements, out _missing);
		if (_missing == null)
		{
			_missing = new List<ProtoItemAmount>();
		}
		List<ProtoItemAmount> shown = new List<ProtoItemAmount>(_missing);
		if (_needsBuilder)
		{
			// Freeing a builder is priced as rushing the job that would free one first.
			_hcCost += HardCurrencyHelper.GetHCCostForTime((int)(BuilderManager.Instance.NextBuilderAvailableTime - SVTime.CurrentTime), true);
			shown.Add(new ProtoItemAmount(BuilderManager.BUILDER_ITEM_NAME, 1));
		}
		if (_missingItemsLabel != null)
		{
			_missingItemsLabel.text = DescribeItems(shown);
		}
		if (_costLabel != null)
		{
			_costLabel.text = _hcCost.ToString();
		}
		if (_buyButton != null)
		{
			_buyButton.Clicked += (sender, e) => Buy();
		}
		if (_cancelButton != null)
		{
			_cancelButton.Clicked += (sender, e) => CloseDialog(true);
		}
		CancelDelegate = Cancel;
	}

	/// <summary>
	/// "amount name" for each item, one a line.
	/// </summary>
	public static string DescribeItems(IEnumerable<ProtoItemAmount> items)
	{
		StringBuilder text = new StringBuilder();
		foreach (ProtoItemAmount amount in items)
		{
			if (amount == null)
			{
				continue;
			}
			ProtoItem item = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(amount.item);
			if (text.Length > 0)
			{
				text.Append('\n');
			}
			text.Append(amount.amount).Append(' ').Append(item != null ? item.GetItemName() : amount.item);
		}
		return text.ToString();
	}

	private void Buy()
	{
		if (_resolved)
		{
			return;
		}
		_resolved = true;
		int cost = _hcCost;
		List<ProtoItemAmount> missing = _missing;
		CloseDialog(false);
		HardCurrencyHelper.TryRemoveHC(cost, "out_of_resources",
			() =>
			{
				InventoryHelper.AddItems(missing, "out_of_resources", HudResourceUpdateActionType.Instant);
				if (_needsBuilder && BuilderManager.Instance.BuildersAvailable == 0)
				{
					BuilderManager.Instance.RushInUseBuilder();
				}
				if (_onPurchased != null)
				{
					_onPurchased(cost, missing);
				}
			},
			() =>
			{
				if (_onReset != null)
				{
					_onReset();
				}
			},
			() =>
			{
				if (_onCancel != null)
				{
					_onCancel();
				}
			},
			null, false, false, _statClass, _statFamily, _statGenus);
	}

	private void Cancel()
	{
		if (_resolved)
		{
			return;
		}
		_resolved = true;
		if (_onCancel != null)
		{
			_onCancel();
		}
	}
}
