using System;
using System.Globalization;

namespace Wellezo.Core.ZLogger
{
	/// <summary>
	/// A named source of log messages (named after the class that owns it). Messages go where the
	/// current ZLogger.Config routes them, unless logging is switched off with enabled.
	/// </summary>
	public class Logger
	{
		/// <summary>
		/// Switches every logger on or off at once (the player's logging setting).
		/// </summary>
		public static bool enabled = true;

		private readonly string _name;

		public Logger(Type type)
		{
			_name = type != null ? type.FullName : string.Empty;
		}

		/// <summary>
		/// Logs string.Format(format, args) as an error. An Exception among args also reaches the
		/// appenders as the message's exception.
		/// </summary>
		public void Error(string format, params object[] args)
		{
			Write(LogLevel.Error, format, args);
		}

		/// <summary>
		/// The same as Error, with three typed arguments.
		/// </summary>
		public void Error<T1, T2, T3>(string format, T1 arg1, T2 arg2, T3 arg3)
		{
			Write(LogLevel.Error, format, new object[] { arg1, arg2, arg3 });
		}

		/// <summary>
		/// The same as Error, for callers that forward an argument array they were given.
		/// </summary>
		public void ErrorParams(string format, params object[] args)
		{
			Write(LogLevel.Error, format, args);
		}

		private void Write(LogLevel level, string format, object[] args)
		{
			ZLogger.Config config = ZLogger.Config.Current;
			if (!enabled || config == null)
			{
				return;
			}

			string message = format ?? string.Empty;
			Exception exception = null;
			if (args != null && args.Length > 0)
			{
				foreach (object arg in args)
				{
					if (arg is Exception)
					{
						exception = (Exception)arg;
					}
				}
				try
				{
					message = string.Format(CultureInfo.InvariantCulture, message, args);
				}
				catch (FormatException)
				{
					message = message + " " + string.Join(", ", Array.ConvertAll(args, a => Convert.ToString(a, CultureInfo.InvariantCulture)));
				}
			}
			config.Write(level, _name, message, exception);
		}
	}
}
