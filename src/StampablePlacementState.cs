/// <summary>
/// The placement state for stamping roads and other stampable entities cell by cell.
/// </summary>
public class StampablePlacementState : MoveState
{
	public static StampablePlacementState Instance
	{
		get
		{
			// The state lives on the state manager's object, which is made on first use.
			SVGameStateManager states = SVGameStateManager.Instance;
			return SVSingleton<StampablePlacementState>.Get();
		}
	}
}
