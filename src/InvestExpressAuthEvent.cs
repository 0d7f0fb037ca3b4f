using System;
using Wellezo.Dravalin;

/// <summary>
/// Raised through InvestExpressAuthState.Authenticate when a sign-in completes: the session now in
/// use, and whether the sign-in ran by itself (at startup) rather than on the player's choice.
/// </summary>
public class InvestExpressAuthEvent : EventArgs
{
	public InvestExpressAuthEvent(WellezoUsersession session, bool isAuto)
	{
		Session = session;
		IsAuto = isAuto;
	}

	public WellezoUsersession Session { get; private set; }

	public bool IsAuto { get; private set; }
}
