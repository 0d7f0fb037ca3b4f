using UnityEngine;

/// <summary>
/// The entry point for the entire game.
/// </summary>
public class Warehouse : MonoBehaviour
{
	
	void Awake ()
	{
		// The default game state is pushed before anything else in the scene's Awake order relies
		// on it.
		SVGameStateManager.Instance.PushDefaultGameState();
		
		CenterOnSelect centerOnSelect = this.GetComponent<CenterOnSelect>();
		if (centerOnSelect != null)
		{
			// Tap-to-center is turned off only when a CenterOnSelect sits on this object.
			centerOnSelect.centerOnTap = false;
		}
	}
}
