/*
 * Declares the stat logging service. Every method except BuildSendKey and RebuildSendKey returns
 * void, so a caller gets no result back from a log call. Those two return an IEnumerator that a
 * caller steps through, for example as a coroutine, and they hand back their output through a
 * Ref<string> response. Most arguments are optional with null defaults. Value-type arguments are
 * nullable, so an unset value stays distinct from zero or false.
 */
using Wellezo.Core.UnityUtil;
using Wellezo.Dravalin.Services.Common;
using System.Collections;

namespace Wellezo.Dravalin.Services.Track
{
	public interface ITrackAsyncService
	{
		/// <summary>
		/// Only counter is required. A call with just a counter leaves value, taxonomy, attribute
		/// and both sampling settings unset.
		/// </summary>
		void LogCount (
				string counter,
				int? value = null,
				Taxonomy taxonomy = null,
				string attribute = null,
				bool? sampleByUser = null,
				double? sampleRate = null);
		void LogMulti (MultiTrack track);
		void LogMultiCount (MultiCountTrack track);
		/// <summary>
		/// Takes no counter name. Its data is carried only in the stringValues and numberValues
		/// arrays, and either may be left null.
		/// </summary>
		void LogCountDetail (
				string[] stringValues = null,
				int[] numberValues = null,
				bool? sampleByUser = null,
				double? sampleRate = null);
		void LogPerf (
				PerfMetric metric,
				int? value = null,
				Taxonomy taxonomy = null,
				bool? sampleByUser = null,
				double? sampleRate = null);
		void LogLanguage (
				string language,
				int? value1 = null,
				int? value2 = null,
				Taxonomy taxonomy = null,
				bool? isChanged = null);
		/// <summary>
		/// numFriends is required and not nullable, unlike most numeric arguments here.
		/// </summary>
		void LogNumFriends (NumFriendsMetric metric, int numFriends, string experimentName = null);
		/// <summary>
		/// The first eight arguments are required. Everything from ageMax on is optional, so a
		/// caller can log a partial profile.
		/// </summary>
		void LogDemographic (
				int age,
				string firstName,
				string lastName,
				string userName,
				Gender gender,
				string email,
				string locale,
				string timezone,
				int? ageMax = null,
				int? ageMin = null,
				System.DateTime? birthdate = null,
				string city = null,
				string state = null,
				string country = null,
				string zip = null,
				string ip = null,
				string ipCountry = null,
				string phone = null,
				string pictureUrl = null,
				bool? emailStatus = null);
		void LogAuth (
				string authFlow = null,
				System.DateTime? authTime = null,
				string ip = null,
				bool? ssoStatus = null);
		void LogVisit (
				bool? isActive = null,
				Taxonomy taxonomy = null,
				Channel? channel = null,
				Zid? fromZid = null,
				Snid? fromSnid = null,
				System.DateTime? fromTs = null,
				int? externalSendId = null);
		/// <summary>
		/// startTs and endTs are required. activeTime is an optional DateTime, not a duration type.
		/// </summary>
		void LogSession (
				System.DateTime startTs,
				System.DateTime endTs,
				System.DateTime? activeTime = null,
				Taxonomy taxonomy = null,
				string attribute1 = null);
		/// <summary>
		/// Takes a required Channel with an optional sendKey. LogInstallSendKey below takes the
		/// send key itself, and its externalSendId has no default, so the caller must pass it, even
		/// as null.
		/// </summary>
		void LogInstall (Channel channel, string sendKey = null, Taxonomy taxonomy = null, int? externalSendId = null);
		void LogInstallSendKey (string sendKey, int? externalSendId);
		void LogPreInstall (Taxonomy taxonomy = null);
		void LogPreinstallSendkey (string sendKey, int? externalSendId);
		void LogUninstall ();
		void LogAssociate (
				string attribute,
				string value1,
				Taxonomy taxonomy = null,
				string value2 = null,
				string value3 = null,
				string value4 = null);
		void LogSocialNetworkTransition (Snid priorSnid, Zid priorZid);
		void LogMilestone (string milestone, string value);
		void LogLevel (int level);

		/// <summary>
		/// The key is handed back through response, which defaults to null, so a caller that wants
		/// the key must pass a Ref.
		/// </summary>
		IEnumerator BuildSendKey (
				Channel channel,
				Taxonomy taxonomy = null,
				int? externalSendId = null,
				Ref<string> response=null);
		/// <summary>
		/// Every argument except sendKeyOld is optional. The rebuilt key is handed back through
		/// response, as in BuildSendKey.
		/// </summary>
		IEnumerator RebuildSendKey (
				string sendKeyOld,
				Channel? overrideChannel = null,
				Taxonomy overrideTaxonomy = null,
				int? overrideExternalSendId = null,
				string overrideKey1 = null,
				string overrideKey2 = null,
				string overrideKey3 = null,
				string overrideKey4 = null,
				string overrideKey5 = null,
				bool? setNewSendTime = null,
				Ref<string> response=null);
		void LogMessageSendKey (string sendKey, string status);
		/// <summary>
		/// Takes the recipients as an array of Zid along with a required channel. All send-key and
		/// override arguments are optional.
		/// </summary>
		void LogMessage (
				Zid[] toZidList,
				Channel channel,
				string sendKey = null,
				string overrideKey1 = null,
				string overrideKey2 = null,
				string overrideKey3 = null,
				string overrideKey4 = null,
				string overrideKey5 = null,
				System.DateTime? overrideFromTime = null,
				int? overrideExternalSendId = null,
				Taxonomy overrideTaxonomy=null);
		/// <summary>
		/// sendKey is required here. LogMessageClick below makes it optional and adds override
		/// fields and a taxonomy.
		/// </summary>
		void LogMessageClickSendKey (
				string sendKey,
				string clickType1 = null,
				string clickType2 = null,
				string clickType3 = null);
		void LogMessageClick (
				string sendKey = null,
				Channel? overrideChannel = null,
				string overrideKey1 = null,
				string overrideKey2 = null,
				string overrideKey3 = null,
				string overrideKey4 = null,
				string overrideKey5 = null,
				string clickType1 = null,
				string clickType2 = null,
				string clickType3 = null,
				Taxonomy overrideTaxonomy = null);
		void LogSocial (
				string action,
				Zid[] targetZidList,
				Taxonomy taxonomy = null,
				string actionObject = null,
				int? amount = null,
				string attribute1 = null,
				bool? sampleByUser = null,
				double? sampleRate = null);
		/// <summary>
		/// The item is named by goodsName, goodsType and goodsSubtype, all required. All currency,
		/// amount, balance and sampling fields are optional.
		/// </summary>
		void LogGoodsPurchase (
				string goodsName,
				GoodsType goodsType,
				GoodsSubtype goodsSubtype,
				Taxonomy taxonomy = null,
				int? amount1 = null,
				int? totalAmount = null,
				string currency1 = null,
				string currency2 = null,
				string currency3 = null,
				string currency4 = null,
				string currencyFlow = null,
				int? value1 = null,
				int? value2 = null,
				int? value3 = null,
				int? value4 = null,
				int? paidAmount = null,
				int? paidBalance = null,
				int? freeAmount = null,
				int? freeBalance = null,
				bool? sampleByUser = null,
				double? sampleRate = null,
				string itemCode = null,
				string imageUrl = null);
		/// <summary>
		/// Has the same leading arguments as LogGoodsPurchase. It ends with useType instead of
		/// itemCode and imageUrl.
		/// </summary>
		void LogGoodsUse (
				string goodsName,
				GoodsType goodsType,
				GoodsSubtype goodsSubtype,
				Taxonomy taxonomy = null,
				int? amount1 = null,
				int? totalAmount = null,
				string currency1 = null,
				string currency2 = null,
				string currency3 = null,
				string currency4 = null,
				string currencyFlow = null,
				int? value1 = null,
				int? value2 = null,
				int? value3 = null,
				int? value4 = null,
				int? paidAmount = null,
				int? paidBalance = null,
				int? freeAmount = null,
				int? freeBalance = null,
				bool? sampleByUser = null,
				double? sampleRate = null,
				string useType = null);
		/// <summary>
		/// amount1 and currency1 are required. The second to fourth currencies and amounts, the
		/// flow and the total are optional.
		/// </summary>
		void LogEconomy (
				int amount1,
				string currency1,
				Taxonomy taxonomy = null,
				string currency2 = null,
				string currency3 = null,
				string currency4 = null,
				string currencyFlow = null,
				int? amount2 = null,
				int? amount3 = null,
				int? amount4 = null,
				int? totalAmount = null);
		/// <summary>
		/// Takes kingdom and phylum as separate optional strings rather than a Taxonomy, unlike
		/// most methods here.
		/// </summary>
		void LogPayment (
				int amount1,
				string currency1,
				Provider provider,
				string transId = null,
				string status = null,
				string kingdom = null,
				string phylum = null,
				int? amount2 = null);
		/// <summary>
		/// Only userAgent is required. Browser, version, os and locale are optional strings.
		/// </summary>
		void LogUserAgent (
				string userAgent,
				string browser = null,
				string version = null,
				string os = null,
				string locale = null);
	}
}
