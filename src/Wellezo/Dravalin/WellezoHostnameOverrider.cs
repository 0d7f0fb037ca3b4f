using UnityEngine;
using Wellezo.Core.Net;
using Wellezo.Core.UnityUtil;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin
{
	/// <summary>
	/// Points an in-house build at another service host: when the preference
	/// "WellezoHostnameOverride" names a host, Init makes the services URL and the online check use
	/// it; Teardown puts back the values Init replaced. Without the preference nothing changes.
	/// </summary>
	public static class WellezoHostnameOverrider
	{
		public const string kOverridePrefKey = "WellezoHostnameOverride";

		private static bool s_applied;
		private static string s_previousServiceUrl;
		private static string s_previousActiveCheckUrl;

		public static void Init()
		{
			string hostname = PlayerPrefs.GetString(kOverridePrefKey, string.Empty);
			INetLocator net = Locator<INetLocator>.Instance;
			IServicesCommonLocator services = Locator<IServicesCommonLocator>.Instance;
			if (s_applied || string.IsNullOrEmpty(hostname) || net == null || services == null)
			{
				return;
			}
			s_previousServiceUrl = services.Settings.WellezoServiceUrl;
			s_previousActiveCheckUrl = net.Settings.ActiveCheckUrl;
			services.Settings.WellezoServiceUrl = string.Format("https://{0}/", hostname);
			net.Settings.ActiveCheckUrl = hostname;
			s_applied = true;
		}

		public static void Teardown()
		{
			if (!s_applied)
			{
				return;
			}
			s_applied = false;
			INetLocator net = Locator<INetLocator>.Instance;
			IServicesCommonLocator services = Locator<IServicesCommonLocator>.Instance;
			if (services != null)
			{
				services.Settings.WellezoServiceUrl = s_previousServiceUrl;
			}
			if (net != null)
			{
				net.Settings.ActiveCheckUrl = s_previousActiveCheckUrl;
			}
		}
	}
}
