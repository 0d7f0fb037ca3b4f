using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using ServiceStandIns;
using UnityEngine;
using Wellezo.Core.UnityUtil;

/// <summary>
/// The game's experiment manager: once the device is signed in, it asks the maker's experiment
/// service (service host route "experiments/") for the overrides that the experiments the player
/// is in bring to the game data, sets each on its record through the record type's
/// SVProtoSerializer2Overrides.OverrideValue (an override is a record id, a field path and a
/// value), and raises OnNewExperimentOverrides so that the managers read their settings again.
/// </summary>
public class SVExperimentManager : SVExperimentManagerBase
{
	private void Awake()
	{
		SVStartupManager.AddInitializer(StartupInitializer, new object[] { typeof(SVZDKInitializer) });
	}

	private IEnumerator StartupInitializer()
	{
		int status;
		string reply = ServiceHost.Dispatch("GET", "experiments/overrides", null, SVGameManager.PlayerIDString, out status);
		Dictionary<string, object> answer = status >= 200 && status < 300 && reply != null ? Json.Deserialize(reply) as Dictionary<string, object> : null;
		List<Dictionary<string, object>> overrides = answer != null ? WellezoUtil.GetList(answer, "overrides") : null;
		if (overrides == null)
		{
			Debug.LogWarning("SVExperimentManager: no experiment overrides, status " + status);
			yield break;
		}
		foreach (Dictionary<string, object> entry in overrides)
		{
			OverrideValue(WellezoUtil.GetOrDefaultString(entry, "id", null), WellezoUtil.GetOrDefaultString(entry, "field", null), entry.ContainsKey("value") ? entry["value"] : null);
		}
		if (overrides.Count > 0)
		{
			RaiseNewExperimentOverrides();
		}
	}

	/// <summary>
	/// Sets the record's field through the OverrideValue of its type or else of the nearest base type that has one.
	/// </summary>
	private static void OverrideValue(string id, string field, object val)
	{
		ProtoData record = SVProtoDatabase.GetDataByTypeAndId<ProtoData>(id);
		for (Type type = record != null ? record.GetType() : null; type != null; type = type.BaseType)
		{
			MethodInfo method = typeof(SVProtoSerializer2Overrides).GetMethod("OverrideValue", new Type[] { type, typeof(string), typeof(object) });
			if (method != null)
			{
				method.Invoke(null, new object[] { record, field, val });
				return;
			}
		}
		Debug.LogWarning("SVExperimentManager: no override for " + id + " field " + field);
	}
}
