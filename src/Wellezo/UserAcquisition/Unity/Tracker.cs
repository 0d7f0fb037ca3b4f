using System.Collections.Generic;

using UnityEngine;

using AdjustSdk;

namespace Wellezo.UserAcquisition.Unity
{
	/// <summary>
	/// User-acquisition tracking: reports the player's milestones (app open, registration, end of
	/// the tutorial, purchases, level ups, game updates, custom events) to Adjust, each under the
	/// token the options give it, and to Facebook through the game's Facebook tracker. Nothing is
	/// tracked before Initialize.
	/// </summary>
	public static class Tracker
	{
		private const string BundleVersionKey = "UATracker_GameBundleVersion";

		private static InitializationOptions options;

		/// <summary>
		/// Starts tracking with initOptions and tracks the app open; also a game update when the
		/// build version differs from the one seen at the last start. Only the first call counts.
		/// </summary>
		public static void Initialize(InitializationOptions initOptions)
		{
			if (options != null)
			{
				return;
			}
			options = initOptions;

			if (options.Adjust != null)
			{
				Adjust.Start(options.Adjust.AppToken, options.Environment.ToString().ToLowerInvariant(), options.UserId);
			}

			Send(TrackerEvent.AppOpen.ToString(), AdjustToken(a => a.AppOpenToken), null, null, 0, null);

			string lastVersion = PlayerPrefs.GetString(BundleVersionKey, null);
			if (!string.IsNullOrEmpty(options.GameBundleVersion))
			{
				if (!string.IsNullOrEmpty(lastVersion) && lastVersion != options.GameBundleVersion)
				{
					Dictionary<string, object> parameters = new Dictionary<string, object>();
					parameters["previousVersion"] = lastVersion;
					parameters["newVersion"] = options.GameBundleVersion;
					Send(TrackerEvent.GameUpdated.ToString(), AdjustToken(a => a.GameUpdatedToken), parameters, null, 0, null);
				}
				PlayerPrefs.SetString(BundleVersionKey, options.GameBundleVersion);
				PlayerPrefs.Save();
			}
		}

		public static void OnApplicationPaused()
		{
			if (options != null && options.Adjust != null)
			{
				Adjust.OnPause();
			}
		}

		public static void OnApplicationResumed()
		{
			if (options != null && options.Adjust != null)
			{
				Adjust.OnResume();
			}
		}

		public static void OnFTUECompleted()
		{
			Send(TrackerEvent.FTUEComplete.ToString(), AdjustToken(a => a.FTUECompleteToken), null, null, 0, null);
		}

		/// <summary>
		/// The registration method of a social network id, given by name ("Facebook") or number
		/// ("1"); null for a network with no registration method.
		/// </summary>
		public static RegistrationMethod? ConvertToRegistrationMethod(string snId)
		{
			switch (snId)
			{
				case "Anonymous":
				case "0":
					return RegistrationMethod.Device;
				case "Facebook":
				case "1":
					return RegistrationMethod.Facebook;
				case "GameCenter":
				case "2":
					return RegistrationMethod.GameCenter;
				case "Google":
				case "3":
					return RegistrationMethod.Google;
				default:
					return null;
			}
		}

		public static void OnRegistration(RegistrationMethod method)
		{
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			parameters["method"] = method.ToString();
			Send(TrackerEvent.Registration.ToString(), AdjustToken(a => a.RegistrationToken), parameters, null, 0, null);
		}

		/// <summary>
		/// A purchase of amount in currency (ISO 4217), with the store order behind it.
		/// </summary>
		public static void TrackPurchase(string currency, double amount, TransactionInfo transactionInfo)
		{
			Send(TrackerEvent.Purchase.ToString(), AdjustToken(a => a.PurchaseToken), null, currency, amount,
			     transactionInfo != null ? transactionInfo.TransactionId : null);
		}

		public static void OnLeveledUp(string newLevel)
		{
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			parameters["newLevel"] = newLevel;
			Send(TrackerEvent.LeveledUp.ToString(), AdjustToken(a => a.LeveledUpToken), parameters, null, 0, null);
		}

		/// <summary>
		/// A game-defined event; Adjust receives it only when a token was added for eventName.
		/// </summary>
		public static void TrackCustomEvent(string eventName, Dictionary<string, object> eventParameters)
		{
			Send(eventName, AdjustToken(a => a.CustomEventToken(eventName)), eventParameters, null, 0, null);
		}

		private static string AdjustToken(System.Func<InitializationOptions.AdjustOptions, string> token)
		{
			return options != null && options.Adjust != null ? token(options.Adjust) : null;
		}

		private static void Send(string eventName, string adjustToken, Dictionary<string, object> parameters, string currency, double revenue, string transactionId)
		{
			if (options == null)
			{
				return;
			}

			if (options.LogLevel == TrackerLogLevel.Verbose)
			{
				Debug.Log(string.Format("[Tracker] {0} token={1} currency={2} revenue={3}", eventName, adjustToken, currency, revenue));
			}

			if (!string.IsNullOrEmpty(adjustToken))
			{
				Adjust.TrackEvent(adjustToken, parameters, currency != null ? (double?)revenue : null, currency, transactionId);
			}
			else if (options.LogLevel == TrackerLogLevel.Verbose)
			{
				Debug.Log("[Tracker] no Adjust token for " + eventName);
			}

			if (options.Facebook != null && options.Facebook.Tracker != null && options.Facebook.Tracker.IsInitialized)
			{
				options.Facebook.Tracker.TrackEvent(eventName, currency, revenue, parameters ?? new Dictionary<string, object>());
			}
		}
	}
}
