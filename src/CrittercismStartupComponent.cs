/*
 * Runs one-time startup setup: once registered after SVZDKInitializer, it sets the crash-report
 * username from the stored player id, and sets it again on the first GameDidLoad. It also handles
 * every memory warning. The first warning is logged with level, memory and device details, and
 * every warning asks the plugin to free memory.
 */
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class used to be Crittercism specific, but we realized it was a nice place to do all sorts of one-time set up.
/// </summary>
public class CrittercismStartupComponent : MonoBehaviour
{
	/// <summary>
	/// Latches on the first warning, so the log, sampled upload and breadcrumb go out once per
	/// component lifetime. The memory cleanup below still runs on every warning.
	/// </summary>
	private bool receivedMemoryWarning = false;

	private void Awake()
	{
		SVStartupManager.AddInitializer(StartupInitializer, new object[] { typeof(SVZDKInitializer) });

		SVMemoryWarningHandler.OnAppDidReceiveMemoryWarning += appDidReceiveMemoryWarning;
		SVEngineNotifications.GameDidLoad += OnGameLoad;
	}

	private IEnumerator StartupInitializer()
	{
		Wellezo.Dravalin.UserKeyData userKeyData = Wellezo.Dravalin.WellezoUserKeyStore.Singleton.RetrieveStoredUserKeyData();

		if (userKeyData.playerId != null)
		{
			SVCrittercism.CrittercismSetUsername(userKeyData.playerId);
		}

		yield break;
	}

	public void appDidReceiveMemoryWarning(string message)
	{
		if (!receivedMemoryWarning)
		{
			receivedMemoryWarning = true;

			float allocatedMB = 0.0f;
			// Resident bytes become megabytes, e.g. 157286400 / 1048576 = 150 MB.
			allocatedMB = SVPlugin.GetMemoryResidentBytes() / (1024.0f * 1024.0f);
			string playerPlat = (SVLevelManager.Instance != null) ? SVLevelManager.Instance.Level.ToString() : "NA";
			string warningSummary = "Player level " + playerPlat + ", " + allocatedMB + " MB \"" + SVPlugin.GetManufacturer() + "\" \"" + SVPlugin.GetModel() + "\" \"" + SystemInfo.operatingSystem + "\"";

			// Send to splunk
			SVDebugLog.SplunkLogSampled(warningSummary + " | " + message, "MemoryWarning");

			Debug.LogError("MemoryWarning; " + warningSummary + "; " + message);
			SVCrittercism.CrittercismLeaveBreadcrumb("MemoryWarning: " + warningSummary);
		}

		// Clean up.
		SVPlugin.AttemptToFreeMemory();
	}

	private void OnGameLoad()
	{
		// Unsubscribes at once, so later GameDidLoad events do not set the username again.
		SVEngineNotifications.GameDidLoad -= OnGameLoad;

		Wellezo.Dravalin.UserKeyData userKeyData = Wellezo.Dravalin.WellezoUserKeyStore.Singleton.RetrieveStoredUserKeyData();

		if (userKeyData.playerId != null)
		{
			SVCrittercism.CrittercismSetUsername(userKeyData.playerId);
		}
	}
}
