using System;
using UnityEngine;

/// <summary>
/// The game's log front: every message goes on to UnityEngine.Debug, and listeners such as the
/// in-game log console (CityLoggingManager) hear each one with its stack trace and type.
/// </summary>
public static class Debug
{
	public static event Action<string, string, LogType> LogPerformed;

	public static void Log(object message)
	{
		UnityEngine.Debug.Log(message);
		Raise(message, LogType.Log);
	}

	public static void LogWarning(object message)
	{
		UnityEngine.Debug.LogWarning(message);
		Raise(message, LogType.Warning);
	}

	public static void LogError(object message)
	{
		UnityEngine.Debug.LogError(message);
		Raise(message, LogType.Error);
	}

	public static void LogException(Exception exception)
	{
		UnityEngine.Debug.LogException(exception);
		Raise(exception, LogType.Exception);
	}

	private static void Raise(object message, LogType type)
	{
		Action<string, string, LogType> handler = LogPerformed;
		if (handler != null)
		{
			handler(message == null ? "Null" : message.ToString(), Environment.StackTrace, type);
		}
	}
}
