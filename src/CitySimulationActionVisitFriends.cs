/// <summary>
/// Visits a neighbour and taps a farm there, as a player does for goods: the tap's goods drop is
/// added. Offered only while visit actions remain and goods are below their cap.
/// </summary>
public class CitySimulationActionVisitFriends : CitySimulationAction
{
	public CitySimulationActionVisitFriends()
	{
		actionType = ActionType.VisitFriends;
		canAfford = true;
	}

	public override bool Execute()
	{
		if (NeighborVisitManager.Instance == null || NeighborVisitManager.Instance.GetNumVisitActionsRemaining() <= 0)
		{
			return false;
		}
		ProtoItemAmount drop = new ProtoItemAmount(InventoryHelper.GOODS_ITEM_NAME, NeighborVisitManager.VisitActionGoodsDrop);
		if (drop.amount <= 0 || !InventoryHelper.CanAddItem(drop, true))
		{
			return false;
		}
		return InventoryHelper.AddItem(drop, "VisitActionTap", HudResourceUpdateActionType.Instant);
	}

	public override string ToString()
	{
		return "[VisitFriends]";
	}
}
