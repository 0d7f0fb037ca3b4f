// Stand-in for HTTP.Response of the UnityHTTP library (outside library): the status, status message and body bytes
// of the answer to an HTTP.Request (status 0 when nothing answered).
namespace HTTP
{
	public class Response
	{
		public Response(int status, byte[] bytes)
		{
			this.status = status;
			Bytes = bytes;
		}

		public int status { get; private set; }

		/// <summary>The status as text: "200 OK", "404 NotFound", "0 No answer".</summary>
		public string message
		{
			get
			{
				string reason = status == 0 ? "No answer" : ((System.Net.HttpStatusCode)status).ToString();
				return status + " " + reason;
			}
		}

		public byte[] Bytes { get; private set; }
	}
}
