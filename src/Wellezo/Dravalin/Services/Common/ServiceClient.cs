using System.Collections;
using System.Collections.Generic;
using Wellezo.Core.Net;
using Wellezo.Core.UnityUtil;
using ServiceStandIns;

namespace Wellezo.Dravalin.Services.Common
{
	/// <summary>
	/// The shared client of the maker's REST services. A request goes to the services URL plus uri,
	/// signed with the session's player; the in-process service host answers it (nothing is
	/// dialled), and the reply is handed back on the next frame, as a network round trip would be.
	/// contentRef gets the reply when the service answered with a 2xx status, and null when it
	/// refused the request or could not be reached.
	/// </summary>
	public class ServiceClient : IServiceClient
	{
		private readonly INetLocator _netLocator;
		private readonly ServicesSettings _settings;
		private ServiceSession _session;

		public ServiceClient(INetLocator netLocator, ServicesSettings settings)
		{
			_netLocator = netLocator;
			_settings = settings;
		}

		public ClientId ClientId
		{
			get { return (ClientId)(int)WellezoConstants.ClientId; }
		}

		public bool HasUserAuth
		{
			get { return _session != null && !string.IsNullOrEmpty(_session.Token); }
		}

		public ServiceSession Session
		{
			get { return _session; }
		}

		public void SetSession(ServiceSession session)
		{
			_session = session;
		}

		public IEnumerator Request(string uri, WebMethod method, Dictionary<string, object> requestParams, Ref<Dictionary<string, object>> contentRef)
		{
			return Request(uri, method, requestParams, contentRef, _session);
		}

		public IEnumerator Request(string uri, WebMethod method, Dictionary<string, object> requestParams, Ref<Dictionary<string, object>> contentRef, ServiceSession overrideSession)
		{
			string reply = Send(uri, method, requestParams, overrideSession);
			yield return null;
			contentRef.Value = reply == null ? null : Json.Deserialize(reply) as Dictionary<string, object>;
		}

		public IEnumerator Request(string uri, WebMethod method, Dictionary<string, object> requestParams, Ref<string> contentRef)
		{
			return Request(uri, method, requestParams, contentRef, _session);
		}

		public IEnumerator Request(string uri, WebMethod method, Dictionary<string, object> requestParams, Ref<string> contentRef, ServiceSession overrideSession)
		{
			string reply = Send(uri, method, requestParams, overrideSession);
			yield return null;
			contentRef.Value = reply;
		}

		private string Send(string uri, WebMethod method, Dictionary<string, object> requestParams, ServiceSession session)
		{
			string playerId = null;
			if (session != null && session.PlayerId.HasValue)
			{
				playerId = session.PlayerId.Value.ToString();
			}
			string url = (_settings.WellezoServiceUrl ?? string.Empty) + (uri ?? string.Empty);
			int status = 0;
			string reply = _netLocator.NetStatus.IsOnline ? ServiceHost.Dispatch(method.ToString(), url, requestParams, playerId, out status) : null;
			return (status >= 200 && status < 300) ? reply : null;
		}
	}
}
