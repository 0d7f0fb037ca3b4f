using System;

namespace Wellezo.Core.ZLogger
{
	/// <summary>
	/// A destination of log messages, registered under a name with ZLogger.Config.RegisterAppender
	/// and chosen by the rules of the current Config.
	/// </summary>
	public interface IAppender
	{
		void WriteMessage(LogLevel level, string name, string message, Exception e = null);
	}
}
