namespace Wellezo.Core.Net
{
	/// <summary>
	/// The HTTP verb of a service request.
	/// </summary>
	public enum WebMethod
	{
		GET,
		POST,
		PUT,
		DELETE
	}
}
