using System;
using UnityEngine;
using Wellezo.Core.ZLogger;

/// <summary>
/// Game log messages for the remote log (the splunk appender that CityMobileStartup creates).
/// Messages are dropped until that appender is set. Errors also go to the console.
/// </summary>
public static class SVDebugLog
{
	private const string kDefaultCategory = "General";

	private static IAppender _splunkAppender;

	public static void SetSplunkLogAppender(IAppender appender)
	{
		_splunkAppender = appender;
	}

	/// <summary>Sends an information message under the given category.</summary>
	public static void SplunkLog(string message, string category = kDefaultCategory, Exception exception = null)
	{
		Write(LogLevel.Info, category, message, exception);
	}

	/// <summary>
	/// Sends an information message meant to be sampled. Every message is sent: no sample rate is
	/// configured.
	/// </summary>
	public static void SplunkLogSampled(string message, string category = kDefaultCategory, Exception exception = null)
	{
		Write(LogLevel.Info, category, message, exception);
	}

	/// <summary>Logs an error to the console and sends it under the given category.</summary>
	public static void LogError(string category, string message)
	{
		Debug.LogError(category + ": " + message);
		Write(LogLevel.Error, category, message, null);
	}

	private static void Write(LogLevel level, string category, string message, Exception exception)
	{
		if (_splunkAppender != null)
		{
			_splunkAppender.WriteMessage(level, category ?? kDefaultCategory, message, exception);
		}
	}
}
