using System;
using UnityEngine;
using Wellezo.Dravalin;

/// <summary>
/// Analytics of play sessions: each completed sign-in is tracked (automatic or by the player's
/// choice), and each play session, from start or return to the foreground until the game goes to
/// the background or quits, is tracked with its start and end.
/// </summary>
public class SVEosManager : MonoBehaviour
{
	private DateTime _sessionStart;
	private bool _inSession;

	private void Awake()
	{
		InvestExpressAuthState.Authenticate += HandleAuthenticate;
		StartSession();
	}

	private void OnDestroy()
	{
		InvestExpressAuthState.Authenticate -= HandleAuthenticate;
	}

	private void HandleAuthenticate(object sender, InvestExpressAuthEvent e)
	{
		WellezoTrack.Initialize().LogAuth(e.IsAuto ? "auto" : "choice", DateTime.UtcNow);
	}

	private void OnApplicationPause(bool paused)
	{
		if (paused)
		{
			EndSession();
		}
		else
		{
			StartSession();
		}
	}

	private void OnApplicationQuit()
	{
		EndSession();
	}

	private void StartSession()
	{
		_sessionStart = DateTime.UtcNow;
		_inSession = true;
	}

	private void EndSession()
	{
		if (!_inSession)
		{
			return;
		}
		_inSession = false;
		WellezoTrack.Initialize().LogSession(_sessionStart, DateTime.UtcNow);
	}
}
