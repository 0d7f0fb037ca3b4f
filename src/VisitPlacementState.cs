/// <summary>
/// The placement state for placing an item during a visit.
/// </summary>
public class VisitPlacementState : MoveState
{
	public static VisitPlacementState Instance
	{
		get
		{
			// The state lives on the state manager's object, which is made on first use.
			SVGameStateManager states = SVGameStateManager.Instance;
			return SVSingleton<VisitPlacementState>.Get();
		}
	}
}
