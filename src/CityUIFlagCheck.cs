using UnityEngine;

/// <summary>
/// Keeps UI behind a flag: the component is enabled while the flag is set (or has no flag), and
/// its targets are shown exactly while it is enabled. It keeps listening to flag changes, and
/// checks again once the game (with its saved flags) has loaded, while disabled, so it can enable
/// itself again.
/// </summary>
public class CityUIFlagCheck : MonoBehaviour
{
	public string flag;
	public GameObject[] targets = new GameObject[0];

	protected void OnEnable()
	{
		FlagsHelper.FlagEnabled -= OnFlagEvent;
		FlagsHelper.FlagEnabled += OnFlagEvent;
		FlagsHelper.FlagDisabled -= OnFlagEvent;
		FlagsHelper.FlagDisabled += OnFlagEvent;
		SVEngineNotifications.GameDidLoad -= OnGameDidLoad;
		SVEngineNotifications.GameDidLoad += OnGameDidLoad;
		SetTargetsActive(true);
		OnFlagChanged(IsFlagSet());
	}

	protected void OnDisable()
	{
		SetTargetsActive(false);
	}

	protected void OnDestroy()
	{
		FlagsHelper.FlagEnabled -= OnFlagEvent;
		FlagsHelper.FlagDisabled -= OnFlagEvent;
		SVEngineNotifications.GameDidLoad -= OnGameDidLoad;
	}

	private void OnGameDidLoad()
	{
		OnFlagChanged(IsFlagSet());
	}

	private bool IsFlagSet()
	{
		return string.IsNullOrEmpty(flag) || FlagsHelper.IsFlagSet(flag);
	}

	private void OnFlagEvent(string flagName)
	{
		if (flagName == flag)
		{
			OnFlagChanged(IsFlagSet());
		}
	}

	/// <summary>
	/// Enables the check (and so shows its targets) while the flag is set.
	/// </summary>
	protected virtual void OnFlagChanged(bool state)
	{
		enabled = state;
	}

	private void SetTargetsActive(bool active)
	{
		if (targets == null)
		{
			return;
		}
		foreach (GameObject target in targets)
		{
			if (target != null && target.activeSelf != active)
			{
				target.SetActive(active);
			}
		}
	}
}
