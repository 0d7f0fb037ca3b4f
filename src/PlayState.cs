/// <summary>
/// The default state: the player looks around the city and taps its buildings. Gestures go to
/// the entity touch controller first, then to the city camera.
/// </summary>
public partial class PlayState : SVGameState
{
	public static PlayState Instance
	{
		get
		{
			// The state lives on the state manager's object, which is made on first use.
			SVGameStateManager states = SVGameStateManager.Instance;
			return SVSingleton<PlayState>.Get();
		}
	}

	public override bool HandleGesture(SVGestureEvent gesture)
	{
		// The touch controller and the camera may come up after this state was first entered.
		AddTouchListener();
		AddListener(CityCameraController.MainGameCamera);
		return base.HandleGesture(gesture);
	}

	/// <summary>Puts the entity touch controller first in the chain (PlayState.Touch.cs).</summary>
	partial void AddTouchListener();
}
