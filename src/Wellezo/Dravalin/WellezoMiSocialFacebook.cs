using System.Collections.Generic;
using ServiceStandIns;

namespace Wellezo.Dravalin
{
	/// <summary>
	/// The Facebook module's event tracking: game events go to Facebook's app events, a purchase
	/// with its content, quantity, currency and revenue.
	/// </summary>
	public static class WellezoMiSocialFacebook
	{
		public const string PurchasedEventName = "fb_mobile_purchase";

		public static void TrackEventPurchased(string contentType, string contentId, int numItems, string currencyCode, double revenue)
		{
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			parameters["fb_content_type"] = contentType;
			parameters["fb_content_id"] = contentId;
			parameters["fb_num_items"] = numItems;
			parameters["fb_currency"] = currencyCode;
			FacebookAppEvents.LogEvent(PurchasedEventName, revenue, parameters);
		}

		public static void TrackEventByString(string eventName)
		{
			FacebookAppEvents.LogEvent(eventName, null, null);
		}
	}
}
