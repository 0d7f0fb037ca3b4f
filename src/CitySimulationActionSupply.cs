/// <summary>
/// Supplies (funds) a business. The factory offers it only when the goods are on hand or the
/// business's franchise pays (freeFranchiseFunded), so it is affordable.
/// </summary>
public class CitySimulationActionSupply : CitySimulationAction
{
	public bool freeFranchiseFunded;

	public CitySimulationActionSupply(FundableBuilding building, bool franchiseFunded) : base(building)
	{
		actionType = ActionType.SupplyBusiness;
		freeFranchiseFunded = franchiseFunded;
		canAfford = true;
	}

	public override bool Execute()
	{
		FundableBuilding building = targetObject as FundableBuilding;
		if (building == null || building.fundableBuilding == null || !building.fundableBuilding.CanFund())
		{
			return false;
		}
		targetObject.SimulationExecuteAction();
		return true;
	}
}
