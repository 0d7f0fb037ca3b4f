using System.Collections;
using System.Collections.Generic;
using Wellezo.Core.CustomCoroutines;
using Wellezo.Core.UnityUtil;
using Wellezo.Core.Net;
using ServiceStandIns;

namespace Wellezo.Dravalin
{
	/// <summary>
	/// Base of the clients of the maker's REST services. A call goes to Endpoint + "/" + path under
	/// the signed-in player; the in-process service host answers it (nothing is dialled) and the
	/// callback gets the response on the next frame.
	/// </summary>
	public abstract class WellezoService
	{
		/// <summary>
		/// The service's base URL, without a trailing slash.
		/// </summary>
		public abstract string Endpoint { get; }

		/// <summary>
		/// The callback may be null.
		/// </summary>
		protected void ServiceCall<T>(ZSR.Method method, string path, Dictionary<string, object> arguments, ZSR.ZSRResponseCallback<T> callback) where T : ZSRResponse, new()
		{
			T response = new T();
			INetLocator net = Locator<INetLocator>.Instance;
			if (net != null && !net.NetStatus.IsOnline)
			{
				response.StatusCode = -1;
				response.ErrorMessage = "Service unreachable";
			}
			else
			{
				WellezoUsersession session = DapiClientV2.Singleton.CurrentSessionObject;
				int status;
				string reply = ServiceHost.Dispatch(method.ToString(), Endpoint + "/" + path, arguments, session == null ? null : session.PlayerId, out status);
				object body = reply == null ? null : Json.Deserialize(reply);
				if (status >= 200 && status < 300)
				{
					response.Data = body;
				}
				else
				{
					response.StatusCode = status == 0 ? -1 : status;
					Dictionary<string, object> error = body as Dictionary<string, object>;
					response.ErrorMessage = (error != null && error.ContainsKey("error")) ? error["error"] as string : "Call failed with status " + status;
				}
			}
			ICoroutinesLocator coroutines = Locator<ICoroutinesLocator>.Instance;
			if (coroutines != null && coroutines.Coroutines != null)
			{
				coroutines.Coroutines.Begin(Deliver(response, callback));
			}
			else if (callback != null)
			{
				callback(response);
			}
		}

		private static IEnumerator Deliver<T>(T response, ZSR.ZSRResponseCallback<T> callback) where T : ZSRResponse
		{
			yield return null;
			if (callback != null)
			{
				callback(response);
			}
		}
	}
}
