// Stand-in for UnityEngine.WWW (engine stand-in): an HTTP request that runs while the game goes on. The stand-in
// dials only the local machine (127.0.0.1, localhost, ::1): a form is posted there as multipart/form-data and the
// answer's body and status come back. A request to any other host is done at once with an error and an empty body.
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW
	{
		private static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		private readonly Task<HttpResponseMessage> _request;
		private readonly string _error;
		private byte[] _bytes;

		public WWW(string url, WWWForm form)
		{
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || !uri.IsLoopback)
			{
				_error = "Cannot connect to destination host (the engine stand-in dials only the local machine)";
				return;
			}
			HttpRequestMessage message = new HttpRequestMessage(form != null ? HttpMethod.Post : HttpMethod.Get, uri);
			if (form != null)
			{
				MultipartFormDataContent content = new MultipartFormDataContent();
				foreach (WWWForm.Field field in form.m_fields)
				{
					ByteArrayContent part = new ByteArrayContent(field.contents);
					part.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
					if (field.fileName != null)
					{
						content.Add(part, field.name, field.fileName);
					}
					else
					{
						content.Add(part, field.name);
					}
				}
				message.Content = content;
			}
			_request = s_client.SendAsync(message);
		}

		public bool isDone
		{
			get { return _request == null || _request.IsCompleted; }
		}

		/// <summary>Null while running and after a success; the failure or the answer's status otherwise.</summary>
		public string error
		{
			get
			{
				if (_error != null)
				{
					return _error;
				}
				if (!_request.IsCompleted)
				{
					return null;
				}
				if (_request.IsFaulted || _request.IsCanceled)
				{
					Exception e = _request.Exception != null ? _request.Exception.GetBaseException() : null;
					return e != null ? e.Message : "Request canceled";
				}
				HttpStatusCode status = _request.Result.StatusCode;
				return (int)status >= 200 && (int)status < 300 ? null : (int)status + " " + status;
			}
		}

		public string text
		{
			get { return System.Text.Encoding.UTF8.GetString(bytes); }
		}

		public byte[] bytes
		{
			get
			{
				if (_bytes == null)
				{
					if (_request == null || !_request.IsCompleted || _request.IsFaulted || _request.IsCanceled)
					{
						return new byte[0];
					}
					_bytes = _request.Result.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
				}
				return _bytes;
			}
		}
	}
}
