using UnityEngine;

/// <summary>
/// Watches the device's hardware buttons: a press of the back button (the Escape key) is handed to
/// SVHardware.BackButtonInvoked when released.
/// </summary>
public class GameHardwareManager : MonoBehaviour
{
	// KeyCode.Escape, the key Android's back button reports.
	private const KeyCode kBackButtonKey = KeyCode.Escape;

	private void Update()
	{
		if (Input.GetKeyUp(kBackButtonKey))
		{
			SVHardware.RaiseBackButtonInvoked();
		}
	}
}
