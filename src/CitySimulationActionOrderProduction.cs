/// <summary>
/// Starts a production order (goods) at a factory. The factory offers it only when the order can
/// start, so it is affordable; the strategy ranks orders by their reward-to-cost ratio.
/// </summary>
public class CitySimulationActionOrderProduction : CitySimulationAction
{
	protected ProductionBuilding _building;
	public ProtoProductionOrderOption _orderType;

	public CitySimulationActionOrderProduction(ProductionBuilding building, ProtoProductionOrderOption orderType) : base(building)
	{
		actionType = ActionType.OrderProductionGoods;
		_building = building;
		_orderType = orderType;
		canAfford = orderType != null && (orderType.investment == null || orderType.investment.costs == null || InventoryHelper.CheckItems(orderType.investment.costs));
	}

	public override bool Execute()
	{
		if (_building == null || _orderType == null)
		{
			return false;
		}
		ProductionOrderErrorType error;
		return _building.StartProductionOrder(_orderType, out error) != null;
	}

	public override string ToString()
	{
		return string.Format("[{0} {1} {2}]", actionType, TargetName, _orderType != null ? _orderType.id : "none");
	}
}
