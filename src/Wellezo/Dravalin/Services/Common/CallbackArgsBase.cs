namespace Wellezo.Dravalin.Services.Common
{
	/// <summary>
	/// Base of the arguments a service client hands its callback; ResultCode is the transport-level outcome.
	/// </summary>
	public abstract class CallbackArgsBase
	{
		public enum ResultCode
		{
			SUCCESS,
			FAILURE,
			NETWORK_ERROR,
		}
	}
}
