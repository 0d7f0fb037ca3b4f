using UnityEngine;

/// <summary>
/// The loading screen, up from the start until the city has loaded onto the board
/// (SVEngineNotifications.GameDidLoad), when it goes. LoadingScreenDestroyed tells whether it has
/// gone, so that what must not pop up over it (notices, dialogs) waits.
/// </summary>
public class LoadingScreenController : MonoBehaviour
{
	public static bool LoadingScreenDestroyed { get; private set; }

	private void Awake()
	{
		LoadingScreenDestroyed = false;
		SVEngineNotifications.GameDidLoad += OnGameDidLoad;
	}

	private void OnDestroy()
	{
		SVEngineNotifications.GameDidLoad -= OnGameDidLoad;
		LoadingScreenDestroyed = true;
	}

	private void OnGameDidLoad()
	{
		Destroy(gameObject);
	}
}
