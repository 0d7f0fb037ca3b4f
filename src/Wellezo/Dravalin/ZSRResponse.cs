namespace Wellezo.Dravalin
{
	/// <summary>
	/// The answer to a REST service call: StatusCode 0 when the service served it (then Data is the
	/// decoded reply body), otherwise the HTTP status it refused with, or -1 when it could not be
	/// reached; ErrorMessage says why.
	/// </summary>
	public class ZSRResponse
	{
		public int StatusCode;
		public string ErrorMessage;
		public object Data;
	}
}
