// Stand-in for UnityEngine.Debug (engine stand-in): log messages go to the console's error stream (standard
// output stays for the host's answers), one line per message, prefixed with its LogType.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message)
		{
			Write(LogType.Log, message);
		}

		public static void LogWarning(object message)
		{
			Write(LogType.Warning, message);
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, message);
		}

		public static void LogException(Exception exception)
		{
			Write(LogType.Exception, exception);
		}

		public static void LogException(Exception exception, Object context)
		{
			Write(LogType.Exception, exception);
		}

		private static void Write(LogType type, object message)
		{
			Console.Error.WriteLine("[" + type + "] " + (message == null ? "Null" : message.ToString()));
		}
	}
}
