using System.Collections;
using System.Collections.Generic;
using ServiceStandIns;

namespace Wellezo.Dravalin
{
	/// <summary>
	/// The client of the maker's DAPI calls ("Service.method" with an argument object). It holds
	/// the session calls are made under (null until sign-in sets one); a call is answered in-process
	/// by the service host under "dapi/{method}" and its response handed to the callback on the
	/// next frame.
	/// </summary>
	public class DapiClientV2 : MonoBehaviourSingleton<DapiClientV2>
	{
		public delegate void DapiCallback(DapiResponse response);

		private WellezoUsersession _currentSession;

		public WellezoUsersession CurrentSessionObject
		{
			get { return _currentSession; }
		}

		/// <summary>
		/// The current session's account id, 0 before sign-in.
		/// </summary>
		public long Zid
		{
			get { return _currentSession == null ? 0 : _currentSession.Zid; }
		}

		/// <summary>
		/// Makes session the one later calls are made under; null signs the client out.
		/// </summary>
		public void SetToUserContext(WellezoUsersession session)
		{
			_currentSession = session;
		}

		/// <summary>
		/// Sends the call at once under the current session. The callback may be null.
		/// </summary>
		public void CallImmediate(string method, Dictionary<string, object> arguments, DapiCallback callback)
		{
			DapiResponse response = new DapiResponse();
			if (_currentSession == null || string.IsNullOrEmpty(_currentSession.SessionToken))
			{
				response.Error = true;
				response.ErrorType = "auth";
				response.ErrorMessage = "No session to call " + method + " under";
			}
			else
			{
				int status;
				string reply = ServiceHost.Dispatch("POST", "dapi/" + method, arguments, _currentSession.PlayerId, out status);
				if (status >= 200 && status < 300)
				{
					response.Data = reply == null ? null : Wellezo.Core.UnityUtil.Json.Deserialize(reply);
				}
				else
				{
					response.Error = true;
					response.ErrorType = status == 0 ? "network" : "http" + status;
					Dictionary<string, object> error = reply == null ? null : Wellezo.Core.UnityUtil.Json.Deserialize(reply) as Dictionary<string, object>;
					response.ErrorMessage = (error != null && error.ContainsKey("error")) ? error["error"] as string : (status == 0 ? "Service unreachable" : "Call failed with status " + status);
				}
			}
			StartCoroutine(Deliver(response, callback));
		}

		private IEnumerator Deliver(DapiResponse response, DapiCallback callback)
		{
			yield return null;
			if (callback != null)
			{
				callback(response);
			}
		}
	}
}
