using Cityville;

/// <summary>
/// Drives the game's interstitial ad: each time a city has loaded onto the board, it tries to
/// show one; the ad's game data (enabled, cooldown, daily cap) decides whether it is shown.
/// Made once per process by CityMobileStartup.
/// </summary>
public class DorvadorController
{
	private InterstitialAdAdapter _interstitial;

	public DorvadorController()
	{
		SVEngineNotifications.GameDidLoad += OnGameDidLoad;
	}

	private void OnGameDidLoad()
	{
		if (_interstitial == null)
		{
			_interstitial = new InterstitialAdAdapter();
		}
		_interstitial.TryExecute();
	}
}
