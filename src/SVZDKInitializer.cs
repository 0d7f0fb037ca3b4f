using System.Collections;
using UnityEngine;
using Wellezo.Dravalin;

/// <summary>
/// Signs the device in at startup. Its startup step runs AuthFlow (set by CityMobileStartup
/// right after this component is added, so it is read when the step runs, not in Awake) and then
/// makes the signed-in player the game's player. The steps that need a signed-in player depend
/// on this type.
/// </summary>
public class SVZDKInitializer : MonoBehaviour
{
	public InvestExpressAuthFlow AuthFlow { get; set; }

	private void Awake()
	{
		SVStartupManager.AddInitializer(StartupInitializer, null);
	}

	private IEnumerator StartupInitializer()
	{
		if (AuthFlow == null)
		{
			Debug.LogError("SVZDKInitializer: no AuthFlow; the device is not signed in.");
			yield break;
		}

		yield return AuthFlow.AutoLogin();

		WellezoUsersession session = DapiClientV2.Singleton.CurrentSessionObject;
		if (session == null || string.IsNullOrEmpty(session.PlayerId))
		{
			Debug.LogWarning("SVZDKInitializer: no signed-in player; playing as " + SVGameManager.PlayerIDString);
			yield break;
		}
		if (session.PlayerId != SVGameManager.PlayerIDString)
		{
			SVGameManager.SetPlayerId(session.PlayerId);
		}
		Debug.Log("SVZDKInitializer: signed in as player " + session.PlayerId);
	}
}
