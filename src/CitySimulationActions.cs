/*
 * Defines simulation actions. Four subclasses reuse the coin-harvest action's behavior and only
 * swap its action type tag in their constructors. The job-board action has its own Execute, which
 * hands the work to the city projects manager singleton.
 */
using System.Linq;

/// <summary>
/// Harvest goods
/// </summary>
public class CitySimulationActionHarvestGoods : CitySimulationActionHarvestCoins
{
    public CitySimulationActionHarvestGoods(ISimulationEntity targetObject) : base(targetObject)
    {
        // Runs after the base constructor, so it replaces the type the base set; all other harvest
        // logic is inherited unchanged.
        actionType = ActionType.HarvestGoods;
    }
}

/// <summary>
/// Repair festival grounds
/// </summary>
public class CitySimulationActionRepairFestivalGrounds : CitySimulationActionHarvestCoins
{
    public CitySimulationActionRepairFestivalGrounds(ISimulationEntity targetObject) : base(targetObject)
    {
        actionType = ActionType.RepairFestivalGrounds;
    }
}

/// <summary>
/// Complete festival grounds
/// </summary>
public class CitySimulationActionCompleteFestivalGrounds : CitySimulationActionHarvestCoins
{
    public CitySimulationActionCompleteFestivalGrounds(ISimulationEntity targetObject) : base(targetObject)
    {
        actionType = ActionType.CompleteFestivalGrounds;
    }
}

/// <summary>
/// Complete festival orders
/// </summary>
public class CitySimulationActionCompleteFestivalOrder : CitySimulationActionHarvestCoins
{
    public CitySimulationActionCompleteFestivalOrder(ISimulationEntity targetObject) : base(targetObject)
    {
        actionType = ActionType.CompleteFestivalOrder;
    }
}

/// <summary>
/// Collect from job board
/// </summary>
public class CitySimulationActionCollectJobBoard : CitySimulationAction
{
	public CitySimulationActionCollectJobBoard()
	{
        actionType = ActionType.CollectJobBoard;
        // No cost is checked anywhere here; the action counts as affordable from construction.
        canAfford = true;
	}

	public override bool Execute()
	{
        CityProjectsManager.Instance.SimulatorCollectJobBoard();
		// Always reports success; the manager call's outcome is not inspected.
		return true;
	}

	public override string ToString()
	{
		// With no format arguments this just returns the literal label.
		return string.Format("[Collect Job Board]");
	}
}
