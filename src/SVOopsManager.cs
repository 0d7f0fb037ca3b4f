using System;
using System.Collections;
using System.Collections.Generic;
using ServiceStandIns;
using Wellezo.Core.UnityUtil;
using UnityEngine;

/// <summary>
/// Fetches, once the device is signed in, the "oops" notices the live service holds for this
/// player (service host route "oops/"); OnOopsDataReceived is raised when they have arrived and
/// the city has loaded.
/// MotdManager shows one in an OopsDialog; when the player has taken it, CompleteOopsFlow tells
/// the service, which then no longer sends that notice to the player.
/// </summary>
public class SVOopsManager : MonoBehaviour
{
	private const string kLogCategory = "Oops";

	public static event Action OnOopsDataReceived;

	public static SVOopsManager Instance { get; private set; }

	private List<SVOopsConfiguration> _configurations;
	private SVOopsConfiguration _shown;

	private void Awake()
	{
		Instance = this;
		SVStartupManager.AddInitializer(StartupInitializer, new object[] { typeof(SVZDKInitializer) });
	}

	private void OnDestroy()
	{
		SVEntityChunkManager.LoadAddedEntitiesComplete -= RaiseOopsDataReceived;
		if (Instance == this)
		{
			Instance = null;
		}
	}

	public static void LogDiag(string format, params object[] args)
	{
		SVDebugLog.SplunkLog(args != null && args.Length > 0 ? string.Format(format, args) : format, kLogCategory);
	}

	public bool HasOopsConfigurationArrived()
	{
		return _configurations != null;
	}

	/// <summary>
	/// The first notice for the player that has text in the locale (or en_US); null when there is
	/// none or the notices have not arrived.
	/// </summary>
	public SVOopsConfiguration GetOopsConfiguration(string playerId, string locale)
	{
		if (_configurations == null || playerId != SVGameManager.PlayerIDString)
		{
			return null;
		}
		foreach (SVOopsConfiguration config in _configurations)
		{
			if (config.HasTextFor(locale))
			{
				_shown = config;
				return config;
			}
		}
		LogDiag("No oops notice for player {0} in locale {1}", playerId, locale);
		return null;
	}

	/// <summary>
	/// The notice last handed out has been taken: the service is told, and it is not offered again.
	/// </summary>
	public void CompleteOopsFlow()
	{
		if (_shown == null)
		{
			return;
		}
		Dictionary<string, object> body = new Dictionary<string, object>();
		body["id"] = _shown.Id;
		int status;
		ServiceHost.Dispatch("POST", "oops/complete", body, SVGameManager.PlayerIDString, out status);
		if (status < 200 || status >= 300)
		{
			LogDiag("Completing oops notice {0} failed with status {1}", _shown.Id, status);
		}
		if (_configurations != null)
		{
			_configurations.Remove(_shown);
		}
		_shown = null;
	}

	private IEnumerator StartupInitializer()
	{
		int status;
		string reply = ServiceHost.Dispatch("GET", "oops/notices", null, SVGameManager.PlayerIDString, out status);
		// The answer arrives as a network reply would, on a later frame.
		yield return null;

		if (status < 200 || status >= 300 || reply == null)
		{
			LogDiag("Oops notices not fetched, status {0}", status);
			yield break;
		}
		List<SVOopsConfiguration> configurations = new List<SVOopsConfiguration>();
		Dictionary<string, object> answer = Json.Deserialize(reply) as Dictionary<string, object>;
		List<Dictionary<string, object>> notices = answer != null ? WellezoUtil.GetList(answer, "notices") : null;
		if (notices != null)
		{
			foreach (Dictionary<string, object> notice in notices)
			{
				SVOopsConfiguration config = SVOopsConfiguration.FromDictionary(notice);
				if (config != null)
				{
					configurations.Add(config);
				}
			}
		}
		_configurations = configurations;
		LogDiag("{0} oops notices arrived", configurations.Count);
		// MotdManager reads the player's level when told, so it is told once the city has loaded.
		if (SVEntityChunkManager.AllEntitiesLoaded)
		{
			RaiseOopsDataReceived();
		}
		else
		{
			SVEntityChunkManager.LoadAddedEntitiesComplete += RaiseOopsDataReceived;
		}
	}

	private void RaiseOopsDataReceived()
	{
		SVEntityChunkManager.LoadAddedEntitiesComplete -= RaiseOopsDataReceived;
		if (OnOopsDataReceived != null)
		{
			OnOopsDataReceived();
		}
	}
}
