using System;
using System.Collections;
using UnityEngine;
using Wellezo.Dravalin;

/// <summary>
/// Signs the device in, with the game's part (InvestExpressAuthState) asked where the player must
/// choose. When the device's key signs in as the player the device last played as (or the device
/// never played), that session is put in use. When it signs in as another player, the player
/// picks whose save to keep: the other player's save is brought onto the device, or, once the
/// player confirms that the other save is given up, the key is bound to the device's own player.
/// Authenticate is raised when a sign-in completes.
/// </summary>
public class InvestExpressAuthFlow
{
	private readonly InvestExpressAuthState _state;

	public InvestExpressAuthFlow(InvestExpressAuthState state)
	{
		_state = state;
	}

	/// <summary>
	/// The startup sign-in. When it ends, DapiClientV2's current session is the player the game
	/// plays as; it stays null only when the device has never signed in and cannot reach the
	/// sign-in service. Without the service the stored session is used, and no Authenticate is
	/// raised.
	/// </summary>
	public IEnumerator AutoLogin()
	{
		WellezoUsersession local = WellezoUsersessionManager.Singleton.GetSession(ZDKSNID.Anonymous);
		WellezoUsersession remote = null;
		string error = null;
		WellezoMiSocialAnonymous.Authenticate(delegate(WellezoUsersession session, string errorMessage)
		{
			remote = session;
			error = errorMessage;
		});
		if (remote == null)
		{
			Debug.LogWarning("Sign-in failed: " + error);
			if (local != null)
			{
				DapiClientV2.Singleton.SetToUserContext(local);
			}
			yield break;
		}
		if (local == null || local.PlayerId == remote.PlayerId)
		{
			WellezoMiSocialAnonymous.UseSession(remote);
			Complete(remote, true);
			yield break;
		}

		// The choice is asked while the device's own player is the current session.
		DapiClientV2.Singleton.SetToUserContext(local);
		IEnumerator loading = Flatten(_state.EnsureInitialized(remote));
		while (loading.MoveNext())
		{
			yield return loading.Current;
		}
		while (true)
		{
			bool answered = false;
			string chosenPlayerId = null;
			_state.ConfirmPlayerIdSelected(remote, delegate(string playerId)
			{
				chosenPlayerId = playerId;
				answered = true;
			});
			while (!answered)
			{
				yield return null;
			}

			if (chosenPlayerId != null && chosenPlayerId == remote.PlayerId)
			{
				IEnumerator swap = Flatten(_state.EnsureAssociateSwapHandled(local.PlayerId, remote, true));
				while (swap.MoveNext())
				{
					yield return swap.Current;
				}
				WellezoMiSocialAnonymous.UseSession(remote);
				Complete(remote, false);
				yield break;
			}
			if (chosenPlayerId == null || chosenPlayerId != local.PlayerId)
			{
				break;
			}

			answered = false;
			bool confirmed = false;
			_state.ConfirmBlobDelete(remote.PlayerId, delegate(bool ok)
			{
				confirmed = ok;
				answered = true;
			});
			while (!answered)
			{
				yield return null;
			}
			if (!confirmed)
			{
				// Back to the choice.
				continue;
			}
			WellezoUsersession kept = null;
			WellezoMiSocialAnonymous.Associate(local, delegate(WellezoUsersession session, string errorMessage)
			{
				kept = session;
				error = errorMessage;
			});
			if (kept == null)
			{
				Debug.LogWarning("Keeping this device's player failed: " + error);
				break;
			}
			WellezoMiSocialAnonymous.UseSession(kept);
			Complete(kept, false);
			yield break;
		}

		// No choice was made: the device goes on as its own player and is asked again at the next
		// sign-in.
		if (!local.IsExpired)
		{
			Complete(local, false);
		}
	}

	private void Complete(WellezoUsersession session, bool isAuto)
	{
		_state.CompleteLogin(session.SnId);
		InvestExpressAuthState.RaiseAuthenticate(this, new InvestExpressAuthEvent(session, isAuto));
	}

	// Runs nested enumerators in place, so the caller's runner sees only what they yield.
	private static IEnumerator Flatten(IEnumerator routine)
	{
		while (routine.MoveNext())
		{
			IEnumerator inner = routine.Current as IEnumerator;
			if (inner != null)
			{
				IEnumerator flat = Flatten(inner);
				while (flat.MoveNext())
				{
					yield return flat.Current;
				}
			}
			else
			{
				yield return routine.Current;
			}
		}
	}
}
