/// <summary>
/// The state pushed while the game is being left or must stop (a required download): no
/// listener, so gestures go nowhere.
/// </summary>
public class SVQuittingState : SVGameState
{
	public static SVQuittingState Instance
	{
		get
		{
			// The state lives on the state manager's object, which is made on first use.
			SVGameStateManager states = SVGameStateManager.Instance;
			return SVSingleton<SVQuittingState>.Get();
		}
	}
}
