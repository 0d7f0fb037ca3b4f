/*
 * Puts the signed-in player's session onto the located service client at two moments: a startup
 * step that reads DapiClientV2's current session, and a handler for every
 * InvestExpressAuthState.Authenticate event. Both paths end in ApplySession, which builds a
 * ServiceSession and sets it on the client.
 */
using System;
using System.Collections;
using System.Globalization;
using UnityEngine;
using Wellezo.Core.UnityUtil;
using Wellezo.Dravalin;
using Wellezo.Dravalin.Services.Common;

/// <summary>
/// Gives the shared service client (Locator&lt;IServicesCommonLocator&gt;) the signed-in player's
/// session, so the maker's services sign their requests with it: once sign-in (SVZDKInitializer)
/// is done, and again after every later sign-in.
/// </summary>
public class SVWellezoAuthInitializer : MonoBehaviour
{
	private void Awake()
	{
		// The startup step is registered with SVZDKInitializer as its dependency; the event
		// subscription made here is removed in OnDestroy.
		SVStartupManager.AddInitializer(StartupInitializer, new object[] { typeof(SVZDKInitializer) });
		InvestExpressAuthState.Authenticate += HandleAuthenticate;
	}

	private void OnDestroy()
	{
		InvestExpressAuthState.Authenticate -= HandleAuthenticate;
	}

	private IEnumerator StartupInitializer()
	{
		ApplySession(DapiClientV2.Singleton.CurrentSessionObject);
		yield break;
	}

	private void HandleAuthenticate(object sender, InvestExpressAuthEvent e)
	{
		ApplySession(e.Session);
	}

	private static void ApplySession(WellezoUsersession session)
	{
		IServicesCommonLocator services = Locator<IServicesCommonLocator>.Instance;
		// With no session or no located services instance, SetSession is not called at all.
		if (session == null || services == null)
		{
			return;
		}

		string userKey = WellezoUserKeyStore.Singleton.RetrieveStoredUserKey(false);
		// The same invariant-culture Zid string fills both the Zid and the Snuid.
		ServiceSession serviceSession = new ServiceSession(userKey, new Zid(session.Zid.ToString(CultureInfo.InvariantCulture)), (Snid)(int)session.SnId, new Snuid(session.Zid.ToString(CultureInfo.InvariantCulture)));
		if (!string.IsNullOrEmpty(session.PlayerId))
		{
			serviceSession.SetPlayerId(new Pid(session.PlayerId));
		}
		DateTime expires;
		// RoundtripKind keeps a trailing Z or offset so ToUniversalTime converts correctly; a null
		// or unparsable Expires falls back to the current UTC time.
		if (!DateTime.TryParse(session.Expires, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out expires))
		{
			expires = DateTime.UtcNow;
		}
		serviceSession.SetToken(session.SessionToken, expires.ToUniversalTime());
		services.ServiceClient.SetSession(serviceSession);
	}
}
