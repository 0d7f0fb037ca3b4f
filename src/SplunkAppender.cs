using System;
using System.Collections.Generic;
using System.Globalization;
using ServiceStandIns;
using UnityEngine;
using Wellezo.Core.ZLogger;

/// <summary>
/// The remote log ("splunk"): the messages it is given are kept and sent together to the log
/// upload service under the service host's "splunk/" route, at most once per flush interval
/// (every frame when the interval is 0). A batch that cannot be delivered is kept and sent with
/// the next one. With flushErrorsAtOnce an error is sent on the next frame, whatever the
/// interval.
/// </summary>
public class SplunkAppender : MonoBehaviour, IAppender
{
	private const string kRoute = "splunk/events";

	private readonly List<object> _pending = new List<object>();
	private float _flushInterval;
	private bool _flushErrorsAtOnce;
	private bool _errorPending;
	private float _lastFlushTime;

	public void Initialize(float flushIntervalSeconds, bool flushErrorsAtOnce)
	{
		_flushInterval = Mathf.Max(0f, flushIntervalSeconds);
		_flushErrorsAtOnce = flushErrorsAtOnce;
		_lastFlushTime = Time.realtimeSinceStartup;
	}

	public void WriteMessage(LogLevel level, string name, string message, Exception e = null)
	{
		Dictionary<string, object> entry = new Dictionary<string, object>();
		entry["time"] = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
		entry["level"] = level.ToString();
		entry["category"] = name;
		entry["message"] = message;
		if (e != null)
		{
			entry["exception"] = e.ToString();
		}
		entry["playerId"] = SVGameManager.PlayerIDString;
		_pending.Add(entry);
		if (level == LogLevel.Error)
		{
			_errorPending = true;
		}
	}

	private void Update()
	{
		if (_pending.Count == 0)
		{
			return;
		}
		bool due = Time.realtimeSinceStartup - _lastFlushTime >= _flushInterval;
		if (due || (_flushErrorsAtOnce && _errorPending))
		{
			Flush();
		}
	}

	private void OnApplicationQuit()
	{
		Flush();
	}

	private void Flush()
	{
		_lastFlushTime = Time.realtimeSinceStartup;
		if (_pending.Count == 0)
		{
			return;
		}
		Dictionary<string, object> body = new Dictionary<string, object>();
		body["events"] = new List<object>(_pending);
		int status;
		ServiceHost.Dispatch("POST", kRoute, body, SVGameManager.PlayerIDString, out status);
		if (status >= 200 && status < 300)
		{
			_pending.Clear();
			_errorPending = false;
		}
	}
}
