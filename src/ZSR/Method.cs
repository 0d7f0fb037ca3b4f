namespace ZSR
{
	/// <summary>
	/// The HTTP verb of a REST service call.
	/// </summary>
	public enum Method
	{
		GET,
		POST,
		PUT,
		DELETE
	}
}
