using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Dravalin;

/// <summary>
/// Fetches the game's runtime variables (client properties) from the maker's services once the
/// device is signed in, and hands them to SVZRuntime. A failed fetch keeps the values in force.
/// </summary>
public class DRAVALINConfigManager : MonoBehaviour
{
	private const string kGetMethod = "ClientProperty.get";

	private void Awake()
	{
		SVStartupManager.AddInitializer(StartupInitializer, new object[] { typeof(SVZDKInitializer) });
	}

	private IEnumerator StartupInitializer()
	{
		bool waiting = true;
		Dictionary<string, object> arguments = new Dictionary<string, object>();
		arguments["appId"] = WellezoConstants.AppId;
		DapiClientV2.Singleton.CallImmediate(kGetMethod, arguments, delegate(DapiResponse response)
		{
			waiting = false;
			if (response.Error)
			{
				Debug.LogWarning("DRAVALINConfigManager: runtime variables not fetched: " + response.ErrorMessage);
				return;
			}
			Dictionary<string, object> values = response.Data as Dictionary<string, object>;
			SVZRuntime.SetValues(values);
		});
		while (waiting)
		{
			yield return null;
		}
	}
}
