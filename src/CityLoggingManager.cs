/*
 * Captures messages delivered through Debug.LogPerformed into an in-memory buffer capped at 1000
 * entries, and also writes each one that isn't plain Log to a session file. Awake must run first:
 * it moves the last run's session file to PrevSessionLog.txt, subscribes OnLogCallback and creates
 * the buffer. Readers such as the logging dialog query the buffer through GetLogs, which filters
 * by type plus either search text or start time. Session files, or text built from buffered logs,
 * are sent through EmailToQA as a mailto link.
 */
using System.IO;
using System.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CityLoggingManager : MonoBehaviour
{
	// Max Values
	public const int MAX_LOG_COUNT = 1000;
	
	// Player Pref Keys	
	private const string LOGGING_ENABLED = "LoggingEnabled";
	public const string CRASH_STATUS_KEY = "DidLastSessionCrash";
	
	// Constants
	private const string QA_EMAIL = "CityMobileQA@studio.example";
	private const string EMAIL_SUBJECT = "Recovered session logs";
	
	// Log lists
	private List<CityLogMessage> _logs;
	/// <summary>
	/// Holds Error only, so Exception entries don't match when this list is used as a filter.
	/// </summary>
	public static List<LogType> ERROR_TYPE_LIST = new List<LogType>(){ LogType.Error };
	
	public string SessionLogPath;
	public string PrevSessionLogPath;
	
	public static CityLoggingManager Instance
	{
		get
		{
			return SVSingleton<CityLoggingManager>.Get();
		}
	}
	
	public bool LoggingEnabled
	{
		get
		{
			// Defaults to enabled when no preference is stored.
			return PlayerPrefs.GetInt(LOGGING_ENABLED, 1) == 1;
		}
		set
		{
			PlayerPrefs.SetInt(LOGGING_ENABLED, value ? 1 : 0);
            // Saved to disk at once rather than at a normal quit, then mirrored onto the external
            // logger's enabled flag.
            PlayerPrefs.Save();

			Wellezo.Core.ZLogger.Logger.enabled = value;
		}
	}
	
	public List<CityLogMessage> GetLogs(int num = 100, List<LogType> types = null, string searchString = null, DateTime startTime = default(DateTime))
	{
		List<CityLogMessage> logs = new List<CityLogMessage>();
		
		if (num <= 0)
		{
			Debug.LogError("You're trying to fetch <= 0 logs!");
			return logs;
		}
		
		if (types == null)
		{
			types = new LogType[] { LogType.Log, LogType.Warning, LogType.Error, LogType.Exception }.ToList();
		}
		
		// Walks from newest to oldest and keeps up to num matches, then reverses them so the
		// result runs oldest first. For example, with A, B, C, D all matching and num 2, it picks
		// D then C and returns [C, D]. A null types list means all four types; an empty list
		// matches nothing.
		for (int i = _logs.Count - 1; i >= 0; i--)
		{
			CityLogMessage log = _logs[i];
			
			if (types.Contains(log.Type))
			{
				bool add = false;
				
				// Search Parameters - startTime or searchString, not both.
				if (!string.IsNullOrEmpty(searchString))
				{
					// Search covers message and stack trace, case-insensitively; startTime is
					// ignored whenever search text is given.
					string messageString = log.Message + " " + log.StackTrace;
					
					bool result = messageString.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0;
					
					if (result)
					{
						add = true;
					}
				}
				else if (log.Time.CompareTo(startTime) >= 0)
				{
					// With the default startTime (DateTime.MinValue), every log passes this check.
					add = true;
				}
				
				if (add)
				{
					logs.Add(log);
					num--;
				}
			}
			
			// Checked after every entry, matched or not, so the loop stops as soon as num matches
			// are found.
			if (num <= 0)
			{
				break;
			}
		}
		
		logs.Reverse();
		
		return logs;
	}
	
	public string GetLogString(int num, List<LogType> types)
	{
		List<CityLogMessage> logs = GetLogs(num, types);
		
		return GetLogStringFromList(logs);
	}
	
	public string GetLogStringFromList(List<CityLogMessage> logs)
	{
		StringBuilder log = new StringBuilder(string.Empty);
		foreach (CityLogMessage logMessage in logs)
		{
			log.Append(logMessage.ToString() + "\n\n");
		}
		
		return log.ToString();
	}
	
	private void OnLogCallback(string logMessage, string stackTrace, LogType type)
	{
		DateTime now = SVDateTime.Now;
		// Keeps timestamps strictly increasing: if the clock hasn't passed the last entry, the
		// last time plus one tick is used. The dialog depends on this because it keys cards by
		// tick count.
		if (_logs.Count > 0 && now <= _logs[_logs.Count - 1].Time) now = _logs[_logs.Count - 1].Time.AddTicks(1);
		
		CityLogMessage message = new CityLogMessage(logMessage, type, now, stackTrace);
		
		AddToLogs(message);
	}
	
	private void AddToLogs(CityLogMessage message)
	{
		// Once 1000 entries are held, the oldest is dropped for each new one, so the buffer keeps
		// the latest 1000.
		if (_logs.Count >= MAX_LOG_COUNT)
		{
			_logs.RemoveAt(0);
		}
			
		_logs.Add(message);
		
		// Plain Log messages stay only in memory; all other types also go to the session file.
		if (message.Type != LogType.Log)
		{
			AddToSessionLog(message);
		}
	}

    private void AddToSessionLog(CityLogMessage message)
	{	
		string data = ConvertLogToString(message);

        // The file is opened, written and closed again for every message.
        if(!File.Exists(SessionLogPath))
        {
            using(StreamWriter sw = File.CreateText(SessionLogPath))
            {
                sw.WriteLine(data);
            }
        }
        else
        {
            using (StreamWriter sw = File.AppendText(SessionLogPath))
            {
                sw.WriteLine(data);
            }
        }
	}
	
	public string ConvertLogToString(CityLogMessage log)
	{
		string logString = string.Empty;
		
		// The layout is message, stack trace, then a separator line, each followed by a blank
		// line.
		logString += log.Message + "\n\n";
		logString += log.StackTrace + "\n\n";
		logString += "============================================\n\n";
		
		return logString;
	}
	
	public void EmailToQA(string text, string subject)
	{
		// Subject and body are passed through HTTP.URL.Encode before being put in the link, and
		// Application.OpenURL hands the link to the device.
		Application.OpenURL("mailto:" + QA_EMAIL + "?subject=" + HTTP.URL.Encode(subject) + "&body=" + HTTP.URL.Encode(text));
	}
	
	public void SendCurSessionLogs()
	{
		// Nothing is sent until this run has written a non-Log message, because Awake moves the
		// session file away at startup.
		if (File.Exists(SessionLogPath))
		{
			string text = "Logs from current session:\n";
			using (StreamReader reader = new StreamReader(SessionLogPath))
	        {
				text += reader.ReadToEnd();
	        }
			
			EmailToQA(text, EMAIL_SUBJECT);
		}
	}
	
	public void SendPrevSessionLogs()
	{
		// Sends the file that Awake moved aside at startup; nothing is sent if there is none.
		if (File.Exists(PrevSessionLogPath))
		{
			string text = "Logs from previous session:\n";
			using (StreamReader reader = new StreamReader(PrevSessionLogPath))
	        {
				text += reader.ReadToEnd();
	        }
			
			EmailToQA(text, EMAIL_SUBJECT);
		}
	}
	
	public void Awake()
	{
		SessionLogPath = Application.persistentDataPath + "/SessionLog.txt";
		PrevSessionLogPath = Application.persistentDataPath + "/PrevSessionLog.txt";

		// At most one earlier session is kept: an existing previous file is deleted, then this
		// run's leftover session file becomes the previous one, so the new session starts without
		// a file.
		if (File.Exists(SessionLogPath))
		{
			if(File.Exists(PrevSessionLogPath))
			{
				File.Delete(PrevSessionLogPath);
			}

			File.Move(SessionLogPath, PrevSessionLogPath);
			File.Delete(SessionLogPath);
		}

		Debug.LogPerformed += OnLogCallback;
		
		_logs = new List<CityLogMessage>();

		Wellezo.Core.ZLogger.Logger.enabled = this.LoggingEnabled;
	}
}
