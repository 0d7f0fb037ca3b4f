// Stand-in for HTTP.Request of the UnityHTTP library (outside library): a request by method and URL. It is never
// dialled: Send hands it to the in-process service host (ServiceHost), which answers by the URL's path, and the
// callback gets it back with its response at once.
using System;
using System.Text;
using ServiceStandIns;

namespace HTTP
{
	public class Request
	{
		public Request(string method, string uri)
		{
			this.method = method != null ? method.ToUpperInvariant() : "GET";
			this.uri = uri;
		}

		public string method { get; private set; }

		public string uri { get; private set; }

		/// <summary>Null until the request was sent.</summary>
		public Response response { get; private set; }

		public void Send(Action<Request> callback)
		{
			int status;
			string reply = ServiceHost.Dispatch(method, uri, null, SVGameManager.PlayerIDString, out status);
			response = new Response(status, reply != null ? Encoding.UTF8.GetBytes(reply) : new byte[0]);
			if (callback != null)
			{
				callback(this);
			}
		}
	}
}
