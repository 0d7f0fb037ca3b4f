/*
 * Every Log method ends in Send with an event name and a stat dictionary. Send appends to the
 * pending list, the class's only mutable state, and posts the whole list once both the services
 * and coroutines locators are usable. Send-key requests take a separate path: RequestSendKey is a
 * coroutine the caller must run. It posts at once without queueing and reads the "sendKey" entry
 * of the reply. Singleton stays null until Initialize has been called; nothing in the class calls
 * it.
 */
using System.Collections;
using System.Collections.Generic;

using Wellezo.Core.CustomCoroutines;
using Wellezo.Core.Net;
using Wellezo.Core.UnityUtil;
using Wellezo.Dravalin.Services.Common;
using Wellezo.Dravalin.Services.Track;

namespace Wellezo.Dravalin
{
	/// <summary>
	/// The game's track (analytics) service client. Each Log call builds its stat with TrackUtils and
	/// posts it, without waiting, to the track service ("track/v1/{event}") on the shared service
	/// client, signed with the session's player. Stats logged before the service client and the
	/// coroutine runner are in place wait and go out with the first stat logged after.
	/// </summary>
	public class WellezoTrack : ITrackAsyncService
	{
		/// <summary>
		/// Prefix of every track request; the event name is appended, so "count" posts to
		/// "track/v1/count".
		/// </summary>
		private const string TrackUri = "track/v1/";

		/// <summary>
		/// Pairs of event name and stat in the order they were logged; entries remain only while a
		/// locator or its inner object is missing, and Send empties the list whenever it can post.
		/// </summary>
		private readonly List<KeyValuePair<string, Dictionary<string, object>>> pending = new List<KeyValuePair<string, Dictionary<string, object>>>();

		/// <summary>
		/// The setter is private and only Initialize assigns it.
		/// </summary>
		public static WellezoTrack Singleton { get; private set; }

		public static bool IsInitialized
		{
			get { return Singleton != null; }
		}

		/// <summary>
		/// Makes the one track client if there is none yet, and returns it.
		/// </summary>
		public static WellezoTrack Initialize()
		{
			// Calling Initialize again returns the same instance, so it is safe to repeat.
			if (Singleton == null)
			{
				Singleton = new WellezoTrack();
			}
			return Singleton;
		}

		/// <summary>
		/// Private, so Initialize is the only way to get an instance.
		/// </summary>
		private WellezoTrack()
		{
		}

		/// <summary>
		/// Counts one log message (ZTrackAppender): payload holds the taxonomy levels and value, and
		/// goes out as a count named counter.
		/// </summary>
		public void LogCount(string counter, Dictionary<string, object> payload, float sampleRate)
		{
			// Copies the payload so adding counter and sampleRate leaves the caller's dictionary
			// unchanged; payload keys named "counter" or "sampleRate" are overwritten, and a null
			// payload throws ArgumentNullException from the Dictionary constructor.
			Dictionary<string, object> stat = new Dictionary<string, object>(payload);
			stat["counter"] = counter;
			// Widened to double; a float such as 0.1f becomes 0.10000000149011612, not 0.1.
			stat["sampleRate"] = (double)sampleRate;
			Send("count", stat);
		}

		public void LogMulti(MultiTrack track)
		{
			Dictionary<string, object> stat = new Dictionary<string, object>();
			// The Events object is stored as is, not copied.
			stat["events"] = track.Events;
			Send("multi", stat);
		}

		public void LogMultiCount(MultiCountTrack track)
		{
			Dictionary<string, object> stat = new Dictionary<string, object>();
			stat["counts"] = track.Counts;
			Send("multiCount", stat);
		}

		/// <summary>
		/// Asks the track service for a send key for a message sent on channel; response gets the
		/// key, or null when the service did not give one.
		/// </summary>
		public IEnumerator BuildSendKey(Channel channel, Taxonomy taxonomy = null, int? externalSendId = null, Ref<string> response = null)
		{
			// The stat is built from the arguments now; the request itself is sent when the caller
			// runs the returned coroutine.
			yield return RequestSendKey("buildSendKey", TrackUtils.BuildSendKeyToDictionary(channel, taxonomy, externalSendId), response);
		}

		/// <summary>
		/// Asks the track service for a new send key made from sendKeyOld with the given overrides.
		/// </summary>
		public IEnumerator RebuildSendKey(string sendKeyOld, Channel? overrideChannel = null, Taxonomy overrideTaxonomy = null, int? overrideExternalSendId = null, string overrideKey1 = null, string overrideKey2 = null, string overrideKey3 = null, string overrideKey4 = null, string overrideKey5 = null, bool? setNewSendTime = null, Ref<string> response = null)
		{
			// Same path as BuildSendKey, under the "rebuildSendKey" event.
			yield return RequestSendKey("rebuildSendKey", TrackUtils.RebuildSendKeyToDictionary(sendKeyOld, overrideChannel, overrideTaxonomy, overrideExternalSendId, overrideKey1, overrideKey2, overrideKey3, overrideKey4, overrideKey5, setNewSendTime), response);
		}

		/// <summary>
		/// From here on each Log method differs only in its TrackUtils converter and the event
		/// name, which becomes the last path segment; all optional arguments go to the converter
		/// unchanged.
		/// </summary>
		public void LogCount(string counter, int? value = null, Taxonomy taxonomy = null, string attribute = null, bool? sampleByUser = null, double? sampleRate = null)
		{
			Send("count", TrackUtils.CountToDictionary(counter, value, taxonomy, attribute, sampleByUser, sampleRate));
		}

		public void LogCountDetail(string[] stringValues = null, int[] numberValues = null, bool? sampleByUser = null, double? sampleRate = null)
		{
			Send("countDetail", TrackUtils.CountDetailToDictionary(stringValues, numberValues, sampleByUser, sampleRate));
		}

		public void LogPerf(PerfMetric metric, int? value = null, Taxonomy taxonomy = null, bool? sampleByUser = null, double? sampleRate = null)
		{
			Send("perf", TrackUtils.PerfToDictionary(metric, value, taxonomy, sampleByUser, sampleRate));
		}

		public void LogLanguage(string language, int? value1 = null, int? value2 = null, Taxonomy taxonomy = null, bool? isChanged = null)
		{
			Send("language", TrackUtils.LanguageToDictionary(language, value1, value2, taxonomy, isChanged));
		}

		public void LogNumFriends(NumFriendsMetric metric, int numFriends, string experimentName = null)
		{
			Send("numFriends", TrackUtils.NumFriendsToDictionary(metric, numFriends, experimentName));
		}

		public void LogDemographic(int age, string firstName, string lastName, string userName, Gender gender, string email, string locale, string timezone, int? ageMax = null, int? ageMin = null, System.DateTime? birthdate = null, string city = null, string state = null, string country = null, string zip = null, string ip = null, string ipCountry = null, string phone = null, string pictureUrl = null, bool? emailStatus = null)
		{
			// No field is dropped or masked here; whatever dictionary DemographicToDictionary
			// returns is queued and posted as given.
			Send("demographic", TrackUtils.DemographicToDictionary(age, firstName, lastName, userName, gender, email, locale, timezone, ageMax, ageMin, birthdate, city, state, country, zip, ip, ipCountry, phone, pictureUrl, emailStatus));
		}

		public void LogAuth(string authFlow = null, System.DateTime? authTime = null, string ip = null, bool? ssoStatus = null)
		{
			Send("auth", TrackUtils.AuthToDictionary(authFlow, authTime, ip, ssoStatus));
		}

		public void LogVisit(bool? isActive = null, Taxonomy taxonomy = null, Channel? channel = null, Zid? fromZid = null, Snid? fromSnid = null, System.DateTime? fromTs = null, int? externalSendId = null)
		{
			Send("visit", TrackUtils.VisitToDictionary(isActive, taxonomy, channel, fromZid, fromSnid, fromTs, externalSendId));
		}

		public void LogSession(System.DateTime startTs, System.DateTime endTs, System.DateTime? activeTime = null, Taxonomy taxonomy = null, string attribute1 = null)
		{
			Send("session", TrackUtils.SessionToDictionary(startTs, endTs, activeTime, taxonomy, attribute1));
		}

		public void LogInstall(Channel channel, string sendKey = null, Taxonomy taxonomy = null, int? externalSendId = null)
		{
			Send("install", TrackUtils.InstallToDictionary(channel, sendKey, taxonomy, externalSendId));
		}

		public void LogInstallSendKey(string sendKey, int? externalSendId)
		{
			Send("installSendKey", TrackUtils.InstallSendKeyToDictionary(sendKey, externalSendId));
		}

		public void LogPreInstall(Taxonomy taxonomy = null)
		{
			Send("preInstall", TrackUtils.PreInstallToDictionary(taxonomy));
		}

		public void LogPreinstallSendkey(string sendKey, int? externalSendId)
		{
			Send("preinstallSendkey", TrackUtils.PreinstallSendKeyToDictionary(sendKey, externalSendId));
		}

		public void LogUninstall()
		{
			Send("uninstall", TrackUtils.UninstallToDictionary());
		}

		public void LogAssociate(string attribute, string value1, Taxonomy taxonomy = null, string value2 = null, string value3 = null, string value4 = null)
		{
			Send("associate", TrackUtils.AssociateToDictionary(attribute, value1, taxonomy, value2, value3, value4));
		}

		public void LogSocialNetworkTransition(Snid priorSnid, Zid priorZid)
		{
			Send("socialNetworkTransition", TrackUtils.SocialNetworkTransitionToDictionary(priorSnid, priorZid));
		}

		public void LogMilestone(string milestone, string value)
		{
			Send("milestone", TrackUtils.MilestoneToDictionary(milestone, value));
		}

		public void LogLevel(int level)
		{
			Send("level", TrackUtils.LevelToDictionary(level));
		}

		public void LogMessageSendKey(string sendKey, string status)
		{
			Send("messageSendKey", TrackUtils.MessageSendKeyToDictionary(sendKey, status));
		}

		public void LogMessage(Zid[] toZidList, Channel channel, string sendKey = null, string overrideKey1 = null, string overrideKey2 = null, string overrideKey3 = null, string overrideKey4 = null, string overrideKey5 = null, System.DateTime? overrideFromTime = null, int? overrideExternalSendId = null, Taxonomy overrideTaxonomy=null)
		{
			// The toZidList array goes to the converter as the caller passed it.
			Send("message", TrackUtils.MessageToDictionary(toZidList, channel, sendKey, overrideKey1, overrideKey2, overrideKey3, overrideKey4, overrideKey5, overrideFromTime, overrideExternalSendId, overrideTaxonomy));
		}

		public void LogMessageClickSendKey(string sendKey, string clickType1 = null, string clickType2 = null, string clickType3 = null)
		{
			Send("messageClickSendKey", TrackUtils.MessageClickSendKeyToDictionary(sendKey, clickType1, clickType2, clickType3));
		}

		public void LogMessageClick(string sendKey = null, Channel? overrideChannel = null, string overrideKey1 = null, string overrideKey2 = null, string overrideKey3 = null, string overrideKey4 = null, string overrideKey5 = null, string clickType1 = null, string clickType2 = null, string clickType3 = null, Taxonomy overrideTaxonomy = null)
		{
			Send("messageClick", TrackUtils.MessageClickToDictionary(sendKey, overrideChannel, overrideKey1, overrideKey2, overrideKey3, overrideKey4, overrideKey5, clickType1, clickType2, clickType3, overrideTaxonomy));
		}

		public void LogSocial(string action, Zid[] targetZidList, Taxonomy taxonomy = null, string actionObject = null, int? amount = null, string attribute1 = null, bool? sampleByUser = null, double? sampleRate = null)
		{
			Send("social", TrackUtils.SocialToDictionary(action, targetZidList, taxonomy, actionObject, amount, attribute1, sampleByUser, sampleRate));
		}

		public void LogGoodsPurchase(string goodsName, GoodsType goodsType, GoodsSubtype goodsSubtype, Taxonomy taxonomy = null, int? amount1 = null, int? totalAmount = null, string currency1 = null, string currency2 = null, string currency3 = null, string currency4 = null, string currencyFlow = null, int? value1 = null, int? value2 = null, int? value3 = null, int? value4 = null, int? paidAmount = null, int? paidBalance = null, int? freeAmount = null, int? freeBalance = null, bool? sampleByUser = null, double? sampleRate = null, string itemCode = null, string imageUrl = null)
		{
			Send("goodsPurchase", TrackUtils.GoodsPurchaseToDictionary(goodsName, goodsType, goodsSubtype, taxonomy, amount1, totalAmount, currency1, currency2, currency3, currency4, currencyFlow, value1, value2, value3, value4, paidAmount, paidBalance, freeAmount, freeBalance, sampleByUser, sampleRate, itemCode, imageUrl));
		}

		public void LogGoodsUse(string goodsName, GoodsType goodsType, GoodsSubtype goodsSubtype, Taxonomy taxonomy = null, int? amount1 = null, int? totalAmount = null, string currency1 = null, string currency2 = null, string currency3 = null, string currency4 = null, string currencyFlow = null, int? value1 = null, int? value2 = null, int? value3 = null, int? value4 = null, int? paidAmount = null, int? paidBalance = null, int? freeAmount = null, int? freeBalance = null, bool? sampleByUser = null, double? sampleRate = null, string useType = null)
		{
			Send("goodsUse", TrackUtils.GoodsUseToDictionary(goodsName, goodsType, goodsSubtype, taxonomy, amount1, totalAmount, currency1, currency2, currency3, currency4, currencyFlow, value1, value2, value3, value4, paidAmount, paidBalance, freeAmount, freeBalance, sampleByUser, sampleRate, useType));
		}

		public void LogEconomy(int amount1, string currency1, Taxonomy taxonomy = null, string currency2 = null, string currency3 = null, string currency4 = null, string currencyFlow = null, int? amount2 = null, int? amount3 = null, int? amount4 = null, int? totalAmount = null)
		{
			Send("economy", TrackUtils.EconomyToDictionary(amount1, currency1, taxonomy, currency2, currency3, currency4, currencyFlow, amount2, amount3, amount4, totalAmount));
		}

		public void LogPayment(int amount1, string currency1, Provider provider, string transId = null, string status = null, string kingdom = null, string phylum = null, int? amount2 = null)
		{
			Send("payment", TrackUtils.PaymentToDictionary(amount1, currency1, provider, transId, status, kingdom, phylum, amount2));
		}

		public void LogUserAgent(string userAgent, string browser = null, string version = null, string os = null, string locale = null)
		{
			Send("userAgent", TrackUtils.UserAgentToDictionary(userAgent, browser, version, os, locale));
		}

		private IEnumerator RequestSendKey(string eventType, Dictionary<string, object> stat, Ref<string> response)
		{
			IServicesCommonLocator services = Locator<IServicesCommonLocator>.Instance;
			Ref<Dictionary<string, object>> reply = new Ref<Dictionary<string, object>>();
			// With no services locator no request is made, and reply stays empty.
			if (services != null)
			{
				yield return services.ServiceClient.Request(TrackUri + eventType, WebMethod.POST, stat, reply);
			}
			if (response != null)
			{
				// A missing reply sets response to null; otherwise GetString reads the "sendKey"
				// entry from it.
				response.Value = reply.Value != null ? reply.Value.GetString("sendKey") : null;
			}
		}

		private void Send(string eventType, Dictionary<string, object> stat)
		{
			// The new stat is added first so it keeps its place after any earlier stats that were
			// not sent.
			pending.Add(new KeyValuePair<string, Dictionary<string, object>>(eventType, stat));

			IServicesCommonLocator services = Locator<IServicesCommonLocator>.Instance;
			ICoroutinesLocator coroutines = Locator<ICoroutinesLocator>.Instance;
			// If any of the four pieces is missing, the stat stays queued and this call posts
			// nothing.
			if (services == null || services.ServiceClient == null || coroutines == null || coroutines.Coroutines == null)
			{
				return;
			}

			foreach (KeyValuePair<string, Dictionary<string, object>> entry in pending)
			{
				// Each entry gets its own coroutine and its own reply Ref, which nothing reads
				// afterward; the posts start in queue order, but none is awaited, so this loop
				// sets no order for their completion.
				coroutines.Coroutines.Begin(services.ServiceClient.Request(TrackUri + entry.Key, WebMethod.POST, entry.Value, new Ref<Dictionary<string, object>>()));
			}
			// Cleared only after every entry has been started, so an empty list means no stat is
			// waiting.
			pending.Clear();
		}
	}
}
