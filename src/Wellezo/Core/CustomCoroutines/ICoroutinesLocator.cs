namespace Wellezo.Core.CustomCoroutines
{
	/// <summary>
	/// Gives the coroutine runner to services through Locator&lt;ICoroutinesLocator&gt;.
	/// </summary>
	public interface ICoroutinesLocator
	{
		Coroutines Coroutines { get; }
	}
}
