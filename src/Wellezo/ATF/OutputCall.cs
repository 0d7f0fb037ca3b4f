namespace Wellezo.ATF
{
	/// <summary>
	/// Where a debug or test hook writes its text results (one call per piece of output).
	/// </summary>
	public delegate void OutputCall(string text);
}
