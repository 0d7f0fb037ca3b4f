/// <summary>
/// Buys the next size upgrade of the specialist storage with its costs.
/// </summary>
public class CitySimulationActionUpgradeSpecialistStorage : CitySimulationAction
{
	private readonly ProtoInventoryUpgrade _upgrade;

	public CitySimulationActionUpgradeSpecialistStorage(ProtoInventoryUpgrade upgrade)
	{
		actionType = ActionType.UpgradeSpecialistStorage;
		_upgrade = upgrade;
		ProtoItemAmount[] costs = upgrade != null && upgrade.investmentData != null ? upgrade.investmentData.costs : null;
		// Unlike the expansion action, null costs here mean the upgrade cannot be afforded.
		canAfford = costs != null && InventoryHelper.CheckItems(costs);
		overBankCap = costs != null && InventoryHelper.CheckItemsAboveCap(costs);
		costsHearts = CitySimulationActionBuild.CostsItem(costs, "Hearts");
	}

	public override bool Execute()
	{
		// Any null in the chain fails the action, and affordability is checked again at run time
		// rather than read from canAfford.
		if (_upgrade == null || _upgrade.investmentData == null || _upgrade.investmentData.costs == null
			|| !InventoryHelper.CheckItems(_upgrade.investmentData.costs))
		{
			return false;
		}
		// Payment is left to PurchaseInventoryUpgrade; this class removes no items itself.
		InventoryUpgradeManager.Instance.PurchaseInventoryUpgrade(_upgrade);
		return true;
	}

	public override string ToString()
	{
		return string.Format("[{0} {1}]", actionType, _upgrade != null ? _upgrade.id : "none");
	}
}
