/// <summary>
/// The placement state for moving a building already in the city.
/// </summary>
public class EditState : MoveState
{
	public static EditState Instance
	{
		get
		{
			// The state lives on the state manager's object, which is made on first use.
			SVGameStateManager states = SVGameStateManager.Instance;
			return SVSingleton<EditState>.Get();
		}
	}
}
