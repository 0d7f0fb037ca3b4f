using System;
using UnityEngine;

/// <summary>
/// The HUD builder button's dialog (BuilderResourceButton.buyDialogId): shows the price of the next
/// builder; buying goes through BuilderManager.AttemptBuyMoreBuilders.
/// </summary>
public class BuyBuilderDialog : CityUIDialog
{
	[SerializeField]
	protected UILabel _costLabel;

	[SerializeField]
	protected SVButtonCallDelegate _buyButton;

	protected override void DialogStart()
	{
		ProtoInventoryUpgrade nextUpgrade = BuilderManager.Instance.GetNextBuilderUpgrade();
		_costLabel.text = nextUpgrade != null ? OutOfResourcesDialog.DescribeItems(nextUpgrade.investmentData.costs) : string.Empty;
		_buyButton.Clicked += OnBuy;
	}

	protected override void DialogDestroyed()
	{
		_buyButton.Clicked -= OnBuy;
	}

	private void OnBuy(object sender, EventArgs e)
	{
		CloseDialog(false);
		BuilderManager.Instance.AttemptBuyMoreBuilders(null, null);
	}
}
