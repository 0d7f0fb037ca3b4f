namespace Wellezo.Core.Net
{
	/// <summary>
	/// The network package as services find it through Locator&lt;INetLocator&gt;.
	/// </summary>
	public interface INetLocator
	{
		INetStatus NetStatus { get; }
		NetSettings Settings { get; }
	}
}
