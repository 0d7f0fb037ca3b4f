/*
 * Maps each event to a purchase call carrying currency and revenue, a level-up call with the new
 * level appended to the name, or a plain name-only call, and reports success every time.
 */
using System.Collections.Generic;
using UnityEngine;
using Wellezo.UserAcquisition.Unity;
using Wellezo.Dravalin;

/// <summary>
/// Forwards tracked game events to Facebook.
/// </summary>
public class FacebookTracker : IFacebookTracker
{
	public bool TrackEvent(string eventName, string currencyCode, double revenue, Dictionary<string, object> eventParameters)
	{
		if(eventName == TrackerEvent.Purchase.ToString())
		{
			WellezoMiSocialFacebook.TrackEventPurchased(string.Empty, string.Empty, 1, currencyCode, revenue);
		}
		else if(eventName == TrackerEvent.LeveledUp.ToString() && eventParameters.ContainsKey("newLevel"))
		{
			// Example: a new level of 5 sends "LeveledUp5".
			WellezoMiSocialFacebook.TrackEventByString(eventName + eventParameters["newLevel"]);
		}
		else
		{
			WellezoMiSocialFacebook.TrackEventByString(eventName);
		}
		return true;
	}
	#region IFacebookTracker implementation
	public bool IsInitialized
	{
		get
		{
			return true;
		}
	}
	#endregion
}
