/// <summary>
/// The placement state for placing a building bought in the market.
/// </summary>
public class MarketPlacementState : MoveState
{
	public static MarketPlacementState Instance
	{
		get
		{
			// The state lives on the state manager's object, which is made on first use.
			SVGameStateManager states = SVGameStateManager.Instance;
			return SVSingleton<MarketPlacementState>.Get();
		}
	}
}
