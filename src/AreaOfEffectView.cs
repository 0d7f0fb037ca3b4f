using Wellezo.Dravalin.ZLocalization;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Lorvoza;
using Lorvoza.Data;
using Lorvoza.UI;
using Lorvoza.Ngui;
using Lorvoza.Services;
using Lorvoza.Engine;

/// <summary>
/// Static view layer for area of effect visuals. Initialize must run before any handler fires,
/// because the collections are created there. It holds at most one running indicator per
/// obstruction, and stopped indicators are pooled for reuse.
/// </summary>
public static class AreaOfEffectView
{
	/// <summary>
	/// One running indicator per obstruction. StartIndicatorAtObstruction returns early when a key
	/// is already present, so a restart must stop first.
	/// </summary>
	static Dictionary<SVObstruction, AreaOfEffectIndicator> _activeAoeIndicatorsByObstruction = null;

	/// <summary>
	/// Pool of stopped indicators, taken from the front. RecycleIndicator keeps its size at 5 or
	/// fewer.
	/// </summary>
	static List<AreaOfEffectIndicator> _cachedAoeIndicators = null;

	static Dictionary<SVObstruction, AreaOfEffectSpriteController> _activeAoeSpriteControllersByObstruction = null;

	/// <summary>
	/// Used only to give instantiated indicators distinct names, such as "...__0" and then
	/// "...__1".
	/// </summary>
	static int _indicatorCreationCounter = 0;

    public static void Initialize()
    {
		// Any previous collections are replaced, so indicators still tracked in them are no longer
		// reachable from here.
		_activeAoeIndicatorsByObstruction = new Dictionary<SVObstruction, AreaOfEffectIndicator>();
		_cachedAoeIndicators = new List<AreaOfEffectIndicator>();
		_activeAoeSpriteControllersByObstruction = new Dictionary<SVObstruction, AreaOfEffectSpriteController>();

		AreaOfEffectManager.OnAreaOfEffectPlacementStarted += HandleOnAreaOfEffectPlacementStarted;
		AreaOfEffectManager.OnAreaOfEffectMovedIntoNewCell += HandleOnAreaOfEffectMovedIntoNewCell;
		SVEngineNotifications.PlacementRotated += HandlePlacementRotated;
		AreaOfEffectManager.OnAreaOfEffectPlacementDone += HandleOnAreaOfEffectPlacementDone;
		FundableBuilding.OnFund += HandleOnFund;
		
		SVVisitModeManager.VisitModeChanging += HandleVisitModeChanging;

		SVEntityChunkManager.LoadAddedEntitiesComplete += HandleLoadAddedEntitiesComplete;
		SVObstruction.OnSVObstructionAdded += HandleOnSVObstructionAdded;
		AreaOfEffectIndicator.AoeIndicatorDestroyed += HandleAoeIndicatorDestroyed;
	}

	/// <summary>
	/// Only unsubscribes; the collections keep their contents. Removing a handler that was already
	/// removed is a no-op in C#, so the two handlers dropped after loading are fine here.
	/// </summary>
	public static void Cleanup()
	{
		AreaOfEffectManager.OnAreaOfEffectPlacementStarted -= HandleOnAreaOfEffectPlacementStarted;
		AreaOfEffectManager.OnAreaOfEffectMovedIntoNewCell -= HandleOnAreaOfEffectMovedIntoNewCell;
		SVEngineNotifications.PlacementRotated -= HandlePlacementRotated;
		AreaOfEffectManager.OnAreaOfEffectPlacementDone -= HandleOnAreaOfEffectPlacementDone;
		FundableBuilding.OnFund -= HandleOnFund;
		SVVisitModeManager.VisitModeChanging -= HandleVisitModeChanging;
		SVEntityChunkManager.LoadAddedEntitiesComplete -= HandleLoadAddedEntitiesComplete;
		SVObstruction.OnSVObstructionAdded -= HandleOnSVObstructionAdded;
		AreaOfEffectIndicator.AoeIndicatorDestroyed -= HandleAoeIndicatorDestroyed;
	}

	/// <summary>
	/// Runs once. After this, action bar wiring for new obstructions comes only from
	/// HandleOnAreaOfEffectPlacementDone.
	/// </summary>
	static void HandleLoadAddedEntitiesComplete()
	{
		// After everything is loaded we.. er.. "unhook" this delegate.
		// Looks like the main point of this function is to not send signals to AreaOfEffectManager
		// about obstructions that are newly added to the world during load, because these will 
		// get recalculated later and will cause a GUI refresh, which will attempt to destroy and
		// recreate new HUD items. This causes it to crash.
		SVEntityChunkManager.LoadAddedEntitiesComplete -= HandleLoadAddedEntitiesComplete;
		SVObstruction.OnSVObstructionAdded -= HandleOnSVObstructionAdded;
	}

	/// <summary>
	/// Wires the action bar so that selecting the obstruction later shows its indicator.
	/// </summary>
	static void HandleOnSVObstructionAdded(SVObstruction obstruction)
	{
		//Handle any future ActionBars from being created for this obstruction.
		ActionBarController abc = obstruction.GetComponent<ActionBarController>();
		if (abc != null)
		{
			SubscribeToActionBarEvents(abc);
		}
	}

	static void HandleOnAreaOfEffectPlacementDone(SVObstruction obstruction)
	{
		// A null obstruction stands for deselecting from inventory, so every indicator is stopped,
		// not just one.
		if (obstruction == null)
		{
			//Stop all if null obstruction (deselect from inventory logic)
			StopAllIndicators();
			return;
		}
		//Handle any future ActionBars from being created for this obstruction.
		ActionBarController abc = obstruction.GetComponent<ActionBarController>();
		if (abc != null)
		{
			SubscribeToActionBarEvents(abc);
		}

		//Handle the aoe indicator.
		if (obstruction != null)
		{
			//Update the indicator.
			StopIndicatorAtObstruction(obstruction);
		}
		else
		{
			Debug.LogError("Area of effect placement done called with no obstruction.");
		}
	}
	
	static void StopAllIndicators(bool animate = true)
	{
		// Entries are not removed inside the loop because a Dictionary cannot change during
		// foreach. The map is cleared once afterwards.
		foreach (AreaOfEffectIndicator indicator in _activeAoeIndicatorsByObstruction.Values)
		{
			indicator.StopIndicator(animate);
			RecycleIndicator(indicator);
		}
		
		_activeAoeIndicatorsByObstruction.Clear();
	}

	static void HandleActionBarSpawned(ActionBarController abc, ActionBar actionBar)
	{
		//Get the obstruction.
		SVObstruction obstruction = abc.GetComponent<SVObstruction>();
		if (obstruction != null)
		{
			//Update the indicator.
			StartIndicatorAtObstruction(obstruction, AreaOfEffectIndicator.AnimationType.CLIP);
		}
	}

	static void HandleActionBarDismissed(ActionBarController abc, ActionBar actionBar)
	{
		//Get the obstruction.
		SVObstruction obstruction = abc.gameObject.GetComponent<SVObstruction>();
		if (obstruction != null)
		{
			//Update the indicator.
			StopIndicatorAtObstruction(obstruction);
		}
	}

	static void HandleOnFund(FundableBuilding building)
	{
		SVObstruction obstruction = building.gameObject.GetComponent<SVObstruction>();

		if (obstruction != null)
		{
			// The stop is needed because a start is skipped while an indicator exists. Stopping
			// without animation avoids a visible fade before the SECONDARY start.
			StopIndicatorAtObstruction(obstruction, false);
			StartIndicatorAtObstruction(obstruction, AreaOfEffectIndicator.AnimationType.SECONDARY);

			//restart animation after a percentage is applied
			AreaOfEffectManager.Instance.RestartAoeAnimDelayed(1f);
		}
	}

	static void HandleVisitModeChanging(bool visitMode)
	{
		//Stop all indicators on visit mode starting/ending.
		StopAllIndicators(false);
	}

	/// <summary>
	/// Coroutine helper that invokes the action once, after delaySeconds of scaled game time.
	/// </summary>
	static IEnumerator InvokeAfterDelay(Action action, float delaySeconds)
	{
		yield return new WaitForSeconds(delaySeconds);
		action();
	}

	static void HandlePlacementRotated(GameObject movedItem)
	{
		SVObstruction obstruction = movedItem.GetComponent<SVObstruction>();
		if(obstruction != null)
		{
			// Rotation reshapes any running indicator. The sprite controller is updated even when
			// no indicator is running.
			if(_activeAoeIndicatorsByObstruction.ContainsKey(obstruction) && _activeAoeIndicatorsByObstruction[obstruction] != null)
			{
				_activeAoeIndicatorsByObstruction[obstruction].UpdateOnRotate();
			}
			// Update sprite location too.
			UpdateAreaOfEffectSpriteControllerAtObstruction(obstruction);
		}
	}
	
	static void HandleOnAreaOfEffectMovedIntoNewCell(SVObstruction obstruction)
	{
		if (obstruction != null)
		{
			UpdateAreaOfEffectSpriteControllerAtObstruction(obstruction);
		}
		else
		{
			Debug.LogError("Area of effect moved into new cell called with no obstruction.");
		}
	}
	
	static void HandleOnAreaOfEffectPlacementStarted(SVObstruction obstruction)
	{
		if (obstruction != null)
		{
			//Update the indicator.
			StartIndicatorAtObstruction(obstruction, AreaOfEffectIndicator.AnimationType.CLIP);
		}
		else
		{
			Debug.LogError("Area of effect placement started with no obstruction.");
		}
	}
	
	/// <summary>
	/// Removes the entry only when it still maps to this exact indicator, so a newer indicator for
	/// the same obstruction stays tracked.
	/// </summary>
	static void HandleAoeIndicatorDestroyed(AreaOfEffectIndicator aoeIndicator)
	{
		if(aoeIndicator.Obstruction != null)
		{
			if(_activeAoeIndicatorsByObstruction.ContainsKey(aoeIndicator.Obstruction))
			{
				if(_activeAoeIndicatorsByObstruction[aoeIndicator.Obstruction] == aoeIndicator)
				{
					_activeAoeIndicatorsByObstruction.Remove (aoeIndicator.Obstruction);
				}
			}
		}
	}

	public static void RegisterAreaOfEffectSpriteController(AreaOfEffectSpriteController aoeSpriteController, SVObstruction obstruction)
	{
		// The first registration wins. Later controllers for the same obstruction are ignored
		// until that one deregisters.
		if(!_activeAoeSpriteControllersByObstruction.ContainsKey(obstruction))
		{
			_activeAoeSpriteControllersByObstruction[obstruction] = aoeSpriteController; 
		}
	}
	
	public static void DeregisterAreaOfEffectSpriteController(AreaOfEffectSpriteController aoeSpriteController, SVObstruction obstruction)
	{
		// Unity's bool conversion is also false for a destroyed object, so a destroyed obstruction
		// is skipped. Only the matching controller is removed.
		if(obstruction && _activeAoeSpriteControllersByObstruction.ContainsKey(obstruction))
		{
			if(_activeAoeSpriteControllersByObstruction[obstruction] == aoeSpriteController)
			{
				_activeAoeSpriteControllersByObstruction.Remove (obstruction);
			}
		}
	}
	
	static void UpdateAreaOfEffectSpriteControllerAtObstruction(SVObstruction obstruction)
	{
		// Inactive controllers are skipped and keep their old position.
		if(_activeAoeSpriteControllersByObstruction.ContainsKey(obstruction))
			if(_activeAoeSpriteControllersByObstruction[obstruction].gameObject.activeInHierarchy)
				_activeAoeSpriteControllersByObstruction[obstruction].UpdateAreaOfEffectSourceSpriteController();
	}

	static void SubscribeToActionBarEvents(ActionBarController abc)
	{
		// Removing before adding keeps exactly one subscription when this runs repeatedly for the
		// same controller.
		abc.ActionBarSpawned -= HandleActionBarSpawned;
		abc.ActionBarSpawned += HandleActionBarSpawned;
		abc.ActionBarDismissed -= HandleActionBarDismissed;
		abc.ActionBarDismissed += HandleActionBarDismissed;
	}

	static void ShowAreaOfEffectBonusIndicatorAtObstruction(SVObstruction obstruction, bool isFunding)
	{
		// don't show ui element when loading a building.
		if (AreaOfEffectManager.Instance.loadingBuildings) return;

		SVDataScript dataScript = obstruction.GetComponent<SVDataScript>();
		if (dataScript == null){ return; }
		IProtoAreaOfEffect source = dataScript.Data as IProtoAreaOfEffect;
		if (source != null)
		{
			float bonusAmount = AreaOfEffectManager.GetSourceBonus(source.areaOfEffect, obstruction);
			if ((bonusAmount > 0))
			{
				// Only ALWAYS activation with a positive bonus gets a bonus indicator. Each call
				// adds a new one under the UI root.
				bool isPermanentIndicator = source.areaOfEffect.aoeActivationType == AreaOfEffectActivationType.ALWAYS;
				if (isPermanentIndicator)
				{
					GameObject allocatedBonusIndicator = NGUITools.AddChild(SVUIManager.Instance.Root.gameObject,
						AreaOfEffectAssets.Instance.AreaOfEffectBonusIndicatorPrefab.gameObject);
					string bonusString = AreaOfEffectLoc.GetFormattedAreaOfEffectBonusString(bonusAmount, source.areaOfEffect.aoeType);
					AreaOfEffectBonusIndicator bonusIndicator = allocatedBonusIndicator.GetComponent<AreaOfEffectBonusIndicator>();
					bonusIndicator.Init(bonusString, source.areaOfEffect.aoeType, obstruction.transform);
				}
			}
		}
	}

	#region Area of Effect Indicator Creation and Destruction
	/// <summary>
	/// Starts the indicator at obstruction.
	/// </summary>
	/// <param name='obstruction'>
	/// Obstruction.
	/// </param>
	static void StartIndicatorAtObstruction(SVObstruction obstruction, AreaOfEffectIndicator.AnimationType animationType = AreaOfEffectIndicator.AnimationType.NONE)
	{
		// No indicators until every entity is loaded. Earlier requests are dropped, not queued.
		if (obstruction != null && SVEntityChunkManager.AllEntitiesLoaded)
		{
			//Check to see if the obstruction already has a indicator started on it.  If so then return.
			if(_activeAoeIndicatorsByObstruction.ContainsKey(obstruction)) 
			{ 
				return; 
			}

			Action<string> logMissingComponent = (string missingComponentName) =>
			{
				Debug.LogError(missingComponentName + " component missing on Area of Effect source: "
					+ obstruction.gameObject + ". Cannot show area of effect indicator.");
			};
			
			//The obstruction has a SVDataScript component (data source).
			SVDataScript dataScript = obstruction.GetComponent<SVDataScript>();
			if (dataScript == null){ logMissingComponent("SVDataScript"); return; }
			//This source contains an AreaOfEffect to process.
			IProtoAreaOfEffect source = dataScript.Data as IProtoAreaOfEffect;
			if (source == null) { return; }
			
			// Landmarks no longer produce aoe indicators.
			LandmarkBuilding landmarkBuilding = obstruction.GetComponent<LandmarkBuilding>();
			// Landmarks are excluded even when their data carries an area of effect.
			if (landmarkBuilding != null){	return; };

			//Create the new area of effect indicator based on the area of effect.
			if (source.areaOfEffect != null)
			{
				StartIndicator(source.areaOfEffect, obstruction, animationType);
			}
		}
	}

	/// <summary>
	/// Returns null when the pool is empty and no prefab is set. The indicator component may sit on
	/// a child of the instantiated root, which is parented under the manager.
	/// </summary>
	static AreaOfEffectIndicator RetrieveIndicator()
	{
		AreaOfEffectIndicator newIndicator = null;
		if (_cachedAoeIndicators.Count > 0)
		{
			newIndicator = _cachedAoeIndicators[0];
			_cachedAoeIndicators.RemoveAt(0);
		}
		else if (AreaOfEffectAssets.Instance.AreaOfEffectIndicatorPrefab != null &&
				 AreaOfEffectAssets.Instance.AreaOfEffectIndicatorPrefab.gameObject != null)
		{
			GameObject indicator = UnityEngine.Object.Instantiate(AreaOfEffectAssets.Instance.AreaOfEffectIndicatorPrefab.gameObject) as GameObject;
			indicator.transform.parent = AreaOfEffectManager.Instance.gameObject.transform;
			newIndicator = indicator.GetComponentInChildren<AreaOfEffectIndicator>();
			indicator.name = indicator.name + "__" + _indicatorCreationCounter;
			++_indicatorCreationCounter;
		}
		
		return newIndicator;
	}
	
	static void RecycleIndicator(AreaOfEffectIndicator indicator)
	{
		// Keeps at most 5 pooled indicators. Beyond that it destroys the indicator's parent, which
		// is assumed to be the instantiated root.
		if (_cachedAoeIndicators.Count < 5)
		{
			_cachedAoeIndicators.Add(indicator);
		}
		else
		{
			UnityEngine.Object.Destroy(indicator.transform.parent.gameObject);
		}
	}
	
	/// <summary>
	/// Stops the indicator at obstruction.
	/// </summary>
	/// <param name='obstruction'>
	/// Obstruction.
	/// </param>
	public static void StopIndicatorAtObstruction(SVObstruction obstruction, bool animate = true)
	{
		if(_activeAoeIndicatorsByObstruction.ContainsKey(obstruction))
		{
			AreaOfEffectIndicator indicator = _activeAoeIndicatorsByObstruction[obstruction];
			// Removed from the map before stopping, so the obstruction can take a new indicator
			// straight away.
			_activeAoeIndicatorsByObstruction.Remove(obstruction);

			//Get rid of the indicator.
			indicator.StopIndicator(animate);

			RecycleIndicator(indicator);
		}
	}

	static void StartIndicator(ProtoAreaOfEffect areaOfEffect, SVObstruction obstruction, AreaOfEffectIndicator.AnimationType animationType = AreaOfEffectIndicator.AnimationType.NONE)
	{	
		// Get the area of effect info.
		AreaOfEffectManager.AreaOfEffectInfo areaOfEffectInfo = AreaOfEffectManager.Instance.GetAreaOfEffectInfo(areaOfEffect.aoeType);
		// Types without info are skipped without logging. The map entry is set only after an
		// indicator is actually started.
		if (areaOfEffectInfo != null)
		{
			// Get a new indicator.
			AreaOfEffectIndicator newIndicator = RetrieveIndicator();
			if (newIndicator != null)
			{
				// Run the indicator.
				newIndicator.StartIndicator(areaOfEffect, obstruction, areaOfEffectInfo.material, areaOfEffectInfo.outlineMaterial, animationType);
				_activeAoeIndicatorsByObstruction[obstruction] = newIndicator;
			}
			else
			{
				Debug.LogError("Failed to find or create an aoe indicator at obstruction " + obstruction.gameObject.name);
			}
		}
	}
	#endregion //Area of Effect Indicator Creation and Destruction

	static string GetIconForAreaOfEffectType(AreaOfEffectType aoeType)
	{
		switch (aoeType)
		{
		// RESIDENCE and BUSINESS_DECO share the coin boost icon. Every other type gets null.
		case AreaOfEffectType.RESIDENCE:
			return UIPrefabHelper.BusinessCoinBoostIconName;

		case AreaOfEffectType.POPULATION:
			return UIPrefabHelper.DecoPopulationBoostIconName;
	
		case AreaOfEffectType.BUSINESS_DECO:
			return UIPrefabHelper.BusinessCoinBoostIconName;
		}

		return null; //We don't have a sprite for some area of effects.
	}

	/// <summary>
	/// This method sets the appropriate sprite based on the supplied aoe type.
	/// </summary>
	/// <param name="aoeSprite">The sprite to update.</param>
	/// <param name="aoeType">The aoe type to search for in the sprite mapping.</param>
	public static void SetSpriteWithAreaOfEffectType(UISprite aoeSprite, AreaOfEffectType aoeType)
	{
		string iconName = GetIconForAreaOfEffectType(aoeType);
		UIAtlas allocedAtlas = SVUIManager.Instance.GetAtlasForSpriteName(iconName);
		// If no atlas holds the icon, including when the name is null, the sprite is left
		// unchanged.
		if (allocedAtlas != null)
		{
			aoeSprite.atlas = allocedAtlas;
			aoeSprite.spriteName = iconName;
		}
		allocedAtlas = null;
		iconName = null;
	}
}
