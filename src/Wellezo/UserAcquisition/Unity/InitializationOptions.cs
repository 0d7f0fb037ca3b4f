using System.Collections.Generic;

namespace Wellezo.UserAcquisition.Unity
{
	/// <summary>
	/// How the tracker starts: whose events these are (user and app id), where they count, and the
	/// backends that receive them: Adjust, with a token per event, and Facebook.
	/// </summary>
	public class InitializationOptions
	{
		public InitializationOptions(string userId, string appId, TrackerEnvironment environment)
		{
			UserId = userId;
			AppId = appId;
			Environment = environment;
			LogLevel = TrackerLogLevel.Error;
		}

		public string UserId { get; private set; }

		public string AppId { get; private set; }

		public TrackerEnvironment Environment { get; private set; }

		public TrackerLogLevel LogLevel { get; set; }

		/// <summary>
		/// The game's build version; a change from the one seen at the last start is tracked as a
		/// game update.
		/// </summary>
		public string GameBundleVersion { get; set; }

		public AdjustOptions Adjust { get; set; }

		public FacebookOptions Facebook { get; set; }

		/// <summary>
		/// The Adjust app and the event tokens configured for it; an event without a token is not
		/// sent to Adjust.
		/// </summary>
		public class AdjustOptions
		{
			private readonly Dictionary<string, string> customEvents = new Dictionary<string, string>();

			public AdjustOptions(string appToken)
			{
				AppToken = appToken;
			}

			public string AppToken { get; private set; }

			public string AppOpenToken { get; set; }

			public string RegistrationToken { get; set; }

			public string FTUECompleteToken { get; set; }

			public string PurchaseToken { get; set; }

			public string GameUpdatedToken { get; set; }

			public string LeveledUpToken { get; set; }

			/// <summary>
			/// The token of the custom event named eventName (as passed to Tracker.TrackCustomEvent).
			/// </summary>
			public void AddCustomEvent(string eventName, string token)
			{
				customEvents[eventName] = token;
			}

			public string CustomEventToken(string eventName)
			{
				string token;
				return customEvents.TryGetValue(eventName, out token) ? token : null;
			}
		}

		public class FacebookOptions
		{
			public FacebookOptions(IFacebookTracker tracker)
			{
				Tracker = tracker;
			}

			public IFacebookTracker Tracker { get; private set; }
		}
	}
}
