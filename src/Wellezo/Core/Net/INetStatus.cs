namespace Wellezo.Core.Net
{
	/// <summary>
	/// Whether the services can be reached right now.
	/// </summary>
	public interface INetStatus
	{
		bool IsOnline { get; }
	}
}
