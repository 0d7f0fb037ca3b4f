using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Core.ZLogger;

/// <summary>
/// The "dialog" log appender: the errors the log rules send to it are shown to the player, one
/// generic dialog at a time, in the order they came. Nothing is shown before Init gives it the
/// component to run on; errors that came before wait until then.
/// </summary>
public class CityErrorHandling : IAppender
{
	private static CityErrorHandling _instance;

	private readonly Queue<string> _errors = new Queue<string>();
	private MonoBehaviour _host;
	private bool _dialogOpen;

	public static CityErrorHandling Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new CityErrorHandling();
			}
			return _instance;
		}
	}

	public void Init(MonoBehaviour host)
	{
		_host = host;
		_dialogOpen = false;
		_host.StartCoroutine(ShowErrors(host));
	}

	public void WriteMessage(LogLevel level, string name, string message, Exception e = null)
	{
		if (level != LogLevel.Error)
		{
			return;
		}
		string text = string.IsNullOrEmpty(name) ? message : name + ": " + message;
		if (e != null)
		{
			text += "\n" + e.Message;
		}
		_errors.Enqueue(text);
	}

	private IEnumerator ShowErrors(MonoBehaviour host)
	{
		while (_host == host)
		{
			if (!_dialogOpen && _errors.Count > 0 && SVUIManager.Instance != null)
			{
				_dialogOpen = true;
				SVGenericDialog dialog = SVGenericDialog.Open("Error", _errors.Dequeue(), "OK", OnDialogClosed, OnDialogClosed);
				if (dialog == null)
				{
					_dialogOpen = false;
				}
			}
			yield return null;
		}
	}

	private void OnDialogClosed()
	{
		_dialogOpen = false;
	}
}
