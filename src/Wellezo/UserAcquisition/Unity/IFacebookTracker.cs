using System.Collections.Generic;

namespace Wellezo.UserAcquisition.Unity
{
	/// <summary>
	/// The game's bridge to Facebook's app events, which the tracker hands every event to.
	/// </summary>
	public interface IFacebookTracker
	{
		bool IsInitialized { get; }

		/// <summary>
		/// Sends one event; eventName is a TrackerEvent name or a custom event's name. Returns
		/// whether it was sent.
		/// </summary>
		bool TrackEvent(string eventName, string currencyCode, double revenue, Dictionary<string, object> eventParameters);
	}
}
