using UnityEngine;
using Wellezo.Core.ZLogger;

/// <summary>
/// Lets the live service choose the log rules: when the runtime variable "LogConfig" holds
/// rules (ZLogger.Config form, separated by ','), they replace the rules in force, so the remote
/// log ("splunk") and the other appenders get what they select. Applied at start and whenever
/// the runtime variables change; without the variable the startup's rules stay.
/// </summary>
public class SVLogConfig : MonoBehaviour
{
	private const string kLogConfigKey = "LogConfig";

	private string _applied;

	private void Awake()
	{
		SVZRuntime.ZRuntimeChanged += Apply;
		Apply();
	}

	private void OnDestroy()
	{
		SVZRuntime.ZRuntimeChanged -= Apply;
	}

	private void Apply()
	{
		string rules = SVZRuntime.GetOrDefault(kLogConfigKey, (string)null);
		if (string.IsNullOrEmpty(rules) || rules == _applied)
		{
			return;
		}
		_applied = rules;
		ZLogger.Config.Current = new ZLogger.Config(rules.Split(','));
	}
}
