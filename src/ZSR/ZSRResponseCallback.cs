namespace ZSR
{
	/// <summary>
	/// Receives the answer to a REST service call.
	/// </summary>
	public delegate void ZSRResponseCallback<T>(T response);
}
