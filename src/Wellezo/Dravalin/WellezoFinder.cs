using System.Collections.Generic;
using Wellezo.Core.UnityUtil;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin
{
	/// <summary>
	/// Client of the finder (matchmaking) service: players put documents into a named index, and a
	/// named query finds the documents that match its parameters, a page at a time. The service is
	/// under the services URL, at "finder/app/{AppId}".
	/// </summary>
	public class WellezoFinder : WellezoService
	{
		private static readonly WellezoFinder s_instance = new WellezoFinder();

		public static WellezoFinder Instance
		{
			get { return s_instance; }
		}

		private WellezoFinder()
		{
		}

		public override string Endpoint
		{
			get
			{
				IServicesCommonLocator services = Locator<IServicesCommonLocator>.Instance;
				string serviceUrl = services == null ? string.Empty : services.Settings.WellezoServiceUrl;
				return string.Format("{0}finder/app/{1}", serviceUrl, WellezoConstants.AppId);
			}
		}

		/// <summary>
		/// Stores document under documentId in the index, replacing an earlier one.
		/// </summary>
		public void CreateOrUpdateDocument(string indexId, string documentId, Dictionary<string, object> document, ZSR.ZSRResponseCallback<WellezoFinderResponse> callback)
		{
			ServiceCall<WellezoFinderResponse>(ZSR.Method.PUT, string.Format("index/{0}/document/{1}", indexId, documentId), document, callback);
		}

		/// <summary>
		/// Runs the query queryId over the index with these parameters; the response holds the
		/// matches (WellezoFinderResponse.TryGetMatches).
		/// </summary>
		public void FindMatchingDocuments(string indexId, string queryId, Dictionary<string, object> parameters, ZSR.ZSRResponseCallback<WellezoFinderResponse> callback)
		{
			Dictionary<string, object> arguments = new Dictionary<string, object>();
			arguments["params"] = parameters;
			ServiceCall<WellezoFinderResponse>(ZSR.Method.POST, string.Format("index/{0}/query/{1}", indexId, queryId), arguments, callback);
		}

		/// <summary>
		/// The form a query takes a list of values in: one object per value, {key: value}.
		/// </summary>
		public static List<object> CorrectJsonList(string key, List<string> values)
		{
			List<object> list = new List<object>();
			if (values == null)
			{
				return list;
			}
			foreach (string value in values)
			{
				Dictionary<string, object> entry = new Dictionary<string, object>();
				entry[key] = value;
				list.Add(entry);
			}
			return list;
		}
	}
}
