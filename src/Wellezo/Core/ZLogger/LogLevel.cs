namespace Wellezo.Core.ZLogger
{
	/// <summary>
	/// Severity of a log message, least severe first. Config rules name these in lower case.
	/// </summary>
	public enum LogLevel
	{
		Debug,
		Info,
		Warn,
		Error
	}
}
