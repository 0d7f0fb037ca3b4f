/*
 * Keeps this component enabled only while the last reported flag is on and guilds are unlocked. It
 * reapplies the stored flag on level ups, runtime changes and finished entity loads, and ignores
 * flag changes in visit mode.
 */
using UnityEngine;
using ZMOW;

public class GuildChatUIFlagCheck : CityUIFlagCheck
{
	private bool _flagState;

	private void OnDestroy()
	{
		base.OnDestroy();
		SVLevelManager.ReachLevel -= LevelUpHandler;
		SVZRuntime.ZRuntimeChanged -= OnZRuntimeChanged;
		SVEntityChunkManager.LoadAddedEntitiesComplete -= OnAllEntitiesLoaded;
	}

	private void OnEnable()
	{
		base.OnEnable();
		// Removing before adding stops a re-enable from subscribing twice. These handlers stay
		// subscribed while disabled, so they can re-enable the component.
		SVLevelManager.ReachLevel -= LevelUpHandler;
		SVLevelManager.ReachLevel += LevelUpHandler;
		SVZRuntime.ZRuntimeChanged -= OnZRuntimeChanged;
		SVZRuntime.ZRuntimeChanged += OnZRuntimeChanged;
		SVEntityChunkManager.LoadAddedEntitiesComplete -= OnAllEntitiesLoaded;
		SVEntityChunkManager.LoadAddedEntitiesComplete += OnAllEntitiesLoaded;
	}

	private void OnAllEntitiesLoaded()
	{
		OnFlagChanged(_flagState);
	}

	private void OnZRuntimeChanged()
	{
		OnFlagChanged(_flagState);
	}

	private void LevelUpHandler(int level)
	{
		OnFlagChanged(_flagState);
	}

	protected override void OnFlagChanged(bool state)
	{
		if (!SVVisitModeManager.VisitMode)
		{
			_flagState = state;
			base.enabled = (_flagState && GuildManager.IsUnlocked);
		}
	}
}
