using System;
using UnityEngine;

namespace Wellezo.Core.ZLogger
{
	/// <summary>
	/// The built-in appender named "console": writes to the engine log at the matching severity.
	/// </summary>
	public class ConsoleAppender : IAppender
	{
		public void WriteMessage(LogLevel level, string name, string message, Exception e = null)
		{
			string text = "[" + name + "] " + message;
			if (e != null)
			{
				text += "\n" + e;
			}
			switch (level)
			{
				case LogLevel.Error:
					Debug.LogError(text);
					break;
				case LogLevel.Warn:
					Debug.LogWarning(text);
					break;
				default:
					Debug.Log(text);
					break;
			}
		}
	}
}
