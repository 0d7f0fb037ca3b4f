/// <summary>
/// Buys a plot of land: its unlock costs are paid and the expansion starts; one that takes no
/// time is opened at once.
/// </summary>
public class CitySimulationActionBuyExpansion : CitySimulationAction
{
	private readonly ExpansionEntity _expansion;

	public CitySimulationActionBuyExpansion(ExpansionEntity expansion)
	{
		actionType = ActionType.BuyExpansion;
		_expansion = expansion;
		ProtoInvestment investment = expansion != null ? expansion.NextInvestment : null;
		ProtoItemAmount[] costs = investment != null ? investment.costs : null;
		// Affordable only when there is a next investment; a null cost list counts as free.
		canAfford = investment != null && (costs == null || InventoryHelper.CheckItems(costs));
		overBankCap = costs != null && InventoryHelper.CheckItemsAboveCap(costs);
		costsHearts = CitySimulationActionBuild.CostsItem(costs, "Hearts");
	}

	public override bool Execute()
	{
		if (_expansion == null)
		{
			return false;
		}
		ProtoInvestment investment = _expansion.NextInvestment;
		if (investment == null)
		{
			return false;
		}
		// Re-reads NextInvestment and checks the inventory again instead of trusting canAfford
		// from construction; null costs become an empty array so the check and removal still run.
		ProtoItemAmount[] costs = investment.costs ?? new ProtoItemAmount[0];
		if (!InventoryHelper.CheckItems(costs))
		{
			return false;
		}
		InventoryHelper.RemoveItems(costs, "LandExpansionStart", HudResourceUpdateActionType.Instant);
		long now = SVTime.CurrentTime;
		// Negative times are clamped to zero; e.g. now 1000 with 60 seconds gives an end time of
		// 1060.
		long duration = System.Math.Max(0, investment.timeInSeconds);
		_expansion.StartExpansion(now + duration, now, false);
		// A zero duration completes the expansion in the same call, so the plot opens at once.
		if (duration == 0)
		{
			_expansion.CompleteExpansion(false, true, 0f);
		}
		// A save of the user blob is requested only after payment and start.
		SVUserBlobManager.RequestSaveUserBlob();
		return true;
	}

	public override string ToString()
	{
		return string.Format("[{0} {1}]", actionType, _expansion != null ? _expansion.name : "none");
	}
}
