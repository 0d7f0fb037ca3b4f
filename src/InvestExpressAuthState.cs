using System;
using System.Collections;
using Wellezo.Dravalin;

/// <summary>
/// The game's part in sign-in (InvestExpressAuthFlow calls it): loading the saves to compare,
/// asking the player which save to keep, confirming that a save will be given up, putting a
/// chosen remote save on the device, and finishing the login. Authenticate tells the game a
/// sign-in completed.
/// </summary>
public abstract class InvestExpressAuthState
{
	public static event EventHandler<InvestExpressAuthEvent> Authenticate;

	/// <summary>
	/// Where the sign-in steps log their errors.
	/// </summary>
	protected static readonly Wellezo.Core.ZLogger.Logger Log = new Wellezo.Core.ZLogger.Logger(typeof(InvestExpressAuthState));

	/// <summary>
	/// Loads what the choice needs: the device's save and remoteSession's save.
	/// </summary>
	public abstract IEnumerator EnsureInitialized(WellezoUsersession remoteSession);

	/// <summary>
	/// The player must accept that session's player is kept (it is bound to snid); confirmed runs
	/// once they have.
	/// </summary>
	public abstract void ConfirmPlayerIdLocked(ZDKSNID snid, WellezoUsersession session, Action confirmed);

	/// <summary>
	/// The player picks the device's player or session's player; onSelected gets the chosen player
	/// id, or null when they chose neither.
	/// </summary>
	public abstract void ConfirmPlayerIdSelected(WellezoUsersession session, Action<string> onSelected);

	/// <summary>
	/// The player confirms (true) or refuses (false) giving up the save of fromPlayerId.
	/// </summary>
	public abstract void ConfirmBlobDelete(string fromPlayerId, Action<bool> confirmed);

	/// <summary>
	/// The device switches from fromPlayerId to session's player: session's save becomes the
	/// device's save. isAbandoned: fromPlayerId's save is left behind.
	/// </summary>
	public abstract IEnumerator EnsureAssociateSwapHandled(string fromPlayerId, WellezoUsersession session, bool isAbandoned);

	public abstract void CompleteLogin(ZDKSNID snid);

	public static void RaiseAuthenticate(object sender, InvestExpressAuthEvent e)
	{
		EventHandler<InvestExpressAuthEvent> handler = Authenticate;
		if (handler != null)
		{
			handler(sender, e);
		}
	}
}
