using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps track of the area-of-effect sources standing in the city and the buildings they reach,
/// and answers what bonus a building gets or gives.
///
/// A source is a built obstruction whose data carries an area of effect (decorations, businesses,
/// storage, landmarks once repaired). A local source reaches the buildings whose footprint lies
/// within its range around its own footprint and that its type applies to (houses for population,
/// businesses for coin and harvest-timer boosts, factories for training timers and goods); a
/// global source (hearts, building timers, franchise coins) counts for the whole city.
///
/// When the city has loaded, and whenever the board changes after that (an obstruction is added or
/// removed, a construction finishes, a landmark is repaired) the manager works out the sources and their targets again and raises the
/// differences: OnAreaOfEffectAddedToTarget / OnAreaOfEffectRemovedFromTarget for local sources,
/// OnGlobalAreaOfEffectAdded / OnGlobalAreaOfEffectRemoved for global ones.
///
/// While a source is carried around in placement it is the currentObstruction: the buildings
/// entering and leaving its range are raised as selection events, bent towards it with the
/// vortex vertex animation, and the placement start / move / done are passed on for the views.
/// </summary>
public class AreaOfEffectManager : MonoBehaviourSingleton<AreaOfEffectManager>
{
	/// <summary>
	/// How the range indicator of one type is drawn.
	/// </summary>
	[Serializable]
	public class AreaOfEffectInfo
	{
		public AreaOfEffectType aoeType;
		public Material material;
		public Material outlineMaterial;
	}

	public delegate void AreaOfEffectTargetHandler(AreaOfEffect areaOfEffect, SVObstruction obstruction);
	public delegate void AreaOfEffectSelectionHandler(AreaOfEffect areaOfEffect, SVObstruction obstruction, bool addTarget);
	public delegate void GlobalAreaOfEffectHandler(AreaOfEffect areaOfEffect);
	public delegate void AreaOfEffectObstructionHandler(SVObstruction obstruction);

	public static event AreaOfEffectTargetHandler OnAreaOfEffectAddedToTarget;
	public static event AreaOfEffectTargetHandler OnAreaOfEffectRemovedFromTarget;
	public static event GlobalAreaOfEffectHandler OnGlobalAreaOfEffectAdded;
	public static event GlobalAreaOfEffectHandler OnGlobalAreaOfEffectRemoved;
	public static event AreaOfEffectSelectionHandler OnAreaOfEffectTargetAddedToSelection;
	public static event AreaOfEffectTargetHandler OnAreaOfEffectTargetRemovedFromSelection;
	public static event AreaOfEffectObstructionHandler OnAreaOfEffectPlacementStarted;
	public static event AreaOfEffectObstructionHandler OnAreaOfEffectMovedIntoNewCell;
	public static event AreaOfEffectObstructionHandler OnAreaOfEffectPlacementDone;

	[SerializeField]
	protected List<AreaOfEffectInfo> _areaOfEffectInfos = new List<AreaOfEffectInfo>();

	/// <summary>
	/// Whether the selection pulse is also handed to the area-of-effect shaders.
	/// </summary>
	public bool EnableAoeShaders = true;

	/// <summary>
	/// The source now carried in placement, or null.
	/// </summary>
	public SVObstruction currentObstruction;

	// The sources standing in the city and, for local ones, the targets they reach.
	private readonly Dictionary<SVObstruction, AreaOfEffect> _sources = new Dictionary<SVObstruction, AreaOfEffect>();

	// The source in placement and the buildings now within its range.
	private AreaOfEffect _selection;
	private readonly HashSet<SVObstruction> _selectionTargets = new HashSet<SVObstruction>();

	/// <summary>
	/// The manager; made on first use when the scene has none.
	/// </summary>
	public static AreaOfEffectManager Instance
	{
		get { return Singleton; }
	}

	/// <summary>
	/// True while the city's entities are being loaded.
	/// </summary>
	public bool loadingBuildings
	{
		get { return !SVEntityChunkManager.AllEntitiesLoaded; }
	}

	void OnEnable()
	{
		SVObstruction.OnSVObstructionAdded += HandleObstructionChanged;
		SVObstruction.OnSVObstructionRemoved += HandleObstructionChanged;
		SVEntityChunkManager.LoadAddedEntitiesComplete += Refresh;
		ConstructableBuilding.BuildingConstructionFinished += HandleBuildingConstructionFinished;
		LandmarkBuilding.LandmarkRepaired += HandleLandmarkRepaired;
		SVEngineNotifications.PlacementStarted += HandlePlacementStarted;
		SVEngineNotifications.EntityMoveIntoNewCell += HandleEntityMoveIntoNewCell;
		SVEngineNotifications.PlacementDone += HandlePlacementDone;
		ActionBarController.ActionBarDialogOpened += HandleActionBarOpened;

		// Made after the city was loaded: catch up with what stands.
		if (SVEntityChunkManager.AllEntitiesLoaded)
		{
			Refresh();
		}
	}

	void OnDisable()
	{
		SVObstruction.OnSVObstructionAdded -= HandleObstructionChanged;
		SVObstruction.OnSVObstructionRemoved -= HandleObstructionChanged;
		SVEntityChunkManager.LoadAddedEntitiesComplete -= Refresh;
		ConstructableBuilding.BuildingConstructionFinished -= HandleBuildingConstructionFinished;
		LandmarkBuilding.LandmarkRepaired -= HandleLandmarkRepaired;
		SVEngineNotifications.PlacementStarted -= HandlePlacementStarted;
		SVEngineNotifications.EntityMoveIntoNewCell -= HandleEntityMoveIntoNewCell;
		SVEngineNotifications.PlacementDone -= HandlePlacementDone;
		ActionBarController.ActionBarDialogOpened -= HandleActionBarOpened;
	}

	#region Indicator look

	/// <summary>
	/// How the indicator of a type is drawn. A type the scene gave nothing for gets a plain
	/// green fill and outline.
	/// </summary>
	public AreaOfEffectInfo GetAreaOfEffectInfo(AreaOfEffectType aoeType)
	{
		for (int i = 0; i < _areaOfEffectInfos.Count; i++)
		{
			if (_areaOfEffectInfos[i] != null && _areaOfEffectInfos[i].aoeType == aoeType)
			{
				return _areaOfEffectInfos[i];
			}
		}
		if (aoeType == AreaOfEffectType.NONE || aoeType == AreaOfEffectType.Unknown)
		{
			return null;
		}

		AreaOfEffectInfo info = new AreaOfEffectInfo();
		info.aoeType = aoeType;
		info.material = new Material(Shader.Find("Transparent/Diffuse"));
		info.material.name = "AreaOfEffect_" + aoeType;
		info.material.color = new Color(0.4f, 0.9f, 0.4f, 0.4f);
		info.outlineMaterial = new Material(Shader.Find("Transparent/Diffuse"));
		info.outlineMaterial.name = "AreaOfEffectOutline_" + aoeType;
		info.outlineMaterial.color = new Color(0.4f, 0.9f, 0.4f, 1f);
		_areaOfEffectInfos.Add(info);
		return info;
	}

	/// <summary>
	/// After the delay the buildings bent towards the source in placement take up their
	/// animation again (a funding or a new percentage resets their materials).
	/// </summary>
	public void RestartAoeAnimDelayed(float delay)
	{
		StartCoroutine(RestartAoeAnim(delay));
	}

	private IEnumerator RestartAoeAnim(float delay)
	{
		yield return new WaitForSeconds(delay);
		foreach (SVObstruction target in _selectionTargets)
		{
			AreaOfEffectVertexAnimationView.StartVertexAnimation(target);
		}
		AreaOfEffectVertexAnimationView.UpdateVertexAnimation();
	}

	#endregion

	#region Bonuses

	/// <summary>
	/// The bonus a building gets from the local sources of the type that reach it where it now
	/// stands, in percent (population: the percent or, for houses granting up to their cap, the
	/// people added). Capped by the largest effectivenessMax among those sources, when set.
	/// </summary>
	public static float GetTargetBonus(AreaOfEffectType aoeType, SVObstruction target)
	{
		if (target == null)
		{
			return 0f;
		}
		float total = 0f;
		float cap = 0f;
		foreach (AreaOfEffect source in GetActiveSources())
		{
			if (source.aoeType != aoeType || source.IsGlobal || source.Source == target)
			{
				continue;
			}
			if (IsWithinRange(source.Data, source.Source, target) && IsAreaOfEffectEligible(target, true, source))
			{
				total += source.effectiveness;
				cap = Mathf.Max(cap, source.Data.effectivenessMax);
			}
		}
		if (cap > 0f)
		{
			total = Mathf.Min(total, cap);
		}
		return total;
	}

	/// <summary>
	/// The bonus the city-wide sources of the type give, in percent. Landmarks in a boost add
	/// their boost effectiveness unless includeBoosts is false.
	/// </summary>
	public static float GetTotalGlobalBonus(AreaOfEffectType aoeType, bool includeBoosts = true)
	{
		float total = 0f;
		foreach (AreaOfEffect source in GetActiveSources())
		{
			if (source.aoeType != aoeType)
			{
				continue;
			}
			total += source.effectiveness;
			if (includeBoosts)
			{
				IBoostable boostable = source.Source.GetComponent<LandmarkBuilding>();
				if (boostable != null && boostable.TimeLeft() > 0)
				{
					total += boostable.BoostEffectiveness();
				}
			}
		}
		return total;
	}

	/// <summary>
	/// What a resource granter (a house) would gain from the sources of the type that reach it
	/// where it now stands: the percent bonus turned into an amount of its base grant (the amount
	/// itself for a granter that grants up to its cap).
	/// </summary>
	public static float GetResourceGranterTargetBonus(AreaOfEffectType aoeType, SVObstruction target)
	{
		float percent = GetTargetBonus(aoeType, target);
		if (target == null)
		{
			return percent;
		}
		ResourceGranterBuilding granter = target.GetComponent<ResourceGranterBuilding>();
		if (granter == null || granter.UpdateItemCap)
		{
			return percent;
		}
		string itemName = AreaOfEffectInventoryTracker.GetItemNameForAreaOfEffectType(aoeType);
		return Mathf.CeilToInt(0.01f * percent * granter.GetBaseItemCount(itemName));
	}

	/// <summary>
	/// What a source gives where it now stands: population, the people it adds to the houses in
	/// range; residence and business coin boosts, the fraction added (0.1 for 10%) once a target
	/// is in range; other local types, the percent once a target is in range; global types, the
	/// percent.
	/// </summary>
	public static float GetSourceBonus(ProtoAreaOfEffect areaOfEffect, SVObstruction source)
	{
		if (areaOfEffect == null || source == null)
		{
			return 0f;
		}
		if (AreaOfEffect.IsGlobalType(areaOfEffect.aoeType))
		{
			return areaOfEffect.effectiveness;
		}

		AreaOfEffect aoe = new AreaOfEffect(areaOfEffect, source);
		List<SVObstruction> targets = FindTargets(aoe);
		if (targets.Count == 0)
		{
			return 0f;
		}

		switch (areaOfEffect.aoeType)
		{
			case AreaOfEffectType.POPULATION:
			{
				float total = 0f;
				string itemName = AreaOfEffectInventoryTracker.GetItemNameForAreaOfEffectType(areaOfEffect.aoeType);
				for (int i = 0; i < targets.Count; i++)
				{
					ResourceGranterBuilding granter = targets[i].GetComponent<ResourceGranterBuilding>();
					if (granter == null || granter.UpdateItemCap)
					{
						total += (int)areaOfEffect.effectiveness;
					}
					else
					{
						total += Mathf.CeilToInt(0.01f * areaOfEffect.effectiveness * granter.GetBaseItemCount(itemName));
					}
				}
				if (areaOfEffect.effectivenessMax > 0f)
				{
					total = Mathf.Min(total, areaOfEffect.effectivenessMax);
				}
				return total;
			}
			case AreaOfEffectType.RESIDENCE:
			case AreaOfEffectType.BUSINESS_DECO:
				return areaOfEffect.effectiveness * 0.01f;
			default:
				return areaOfEffect.effectiveness;
		}
	}

	/// <summary>
	/// Whether the source's type applies to the target: population and residence boosts to
	/// houses, business boosts to businesses, training timers to factories, farm goods to farms
	/// and truck goods to truck depots. With requireBuilt the target must stand on the board and
	/// not be under construction. A source never targets itself; global types target nothing.
	/// </summary>
	public static bool IsAreaOfEffectEligible(SVObstruction target, bool requireBuilt, AreaOfEffect areaOfEffect)
	{
		if (target == null || areaOfEffect == null || areaOfEffect.IsGlobal || target == areaOfEffect.Source)
		{
			return false;
		}
		if (requireBuilt)
		{
			if (!target.IsAdded)
			{
				return false;
			}
			ConstructableBuilding construction = target.GetComponent<ConstructableBuilding>();
			if (construction != null && construction.Active && !construction.FinishedPersistentConstruction)
			{
				return false;
			}
		}

		SVDataScript dataScript = target.GetComponent<SVDataScript>();
		ProtoData data = dataScript != null ? dataScript.Data : null;
		if (data == null)
		{
			return false;
		}

		switch (areaOfEffect.aoeType)
		{
			case AreaOfEffectType.POPULATION:
				return data is ProtoHouse && target.GetComponent<ResourceGranterBuilding>() != null;
			case AreaOfEffectType.RESIDENCE:
				return data is ProtoHouse;
			case AreaOfEffectType.BUSINESS_DECO:
			case AreaOfEffectType.BUSINESS_TIMER:
				return data is ProtoBusiness;
			case AreaOfEffectType.TRAINING_TIMER:
				return target.GetComponent<ProductionBuilding>() != null;
			case AreaOfEffectType.FARM_GOODS:
			{
				ProductionBuilding production = target.GetComponent<ProductionBuilding>();
				return production != null && production.Data != null && production.Data.isFarm;
			}
			case AreaOfEffectType.TRUCK_GOODS:
			{
				ProductionBuilding production = target.GetComponent<ProductionBuilding>();
				return production != null && production.Data != null && production.Data.isTruckDepot;
			}
		}
		return false;
	}

	#endregion

	#region Sources and targets

	/// <summary>
	/// The area of effect an obstruction gives now: it must stand on the board, be built (a
	/// landmark repaired) and not be locked out by a pushback event.
	/// </summary>
	private static ProtoAreaOfEffect GetActiveSourceData(SVObstruction obstruction)
	{
		if (obstruction == null || !obstruction.IsAdded)
		{
			return null;
		}
		SVDataScript dataScript = obstruction.GetComponent<SVDataScript>();
		IProtoAreaOfEffect source = dataScript != null ? dataScript.Data as IProtoAreaOfEffect : null;
		if (source == null || source.areaOfEffect == null)
		{
			return null;
		}
		AreaOfEffectType type = source.areaOfEffect.aoeType;
		if (type == AreaOfEffectType.NONE || type == AreaOfEffectType.Unknown)
		{
			return null;
		}
		// Built once the lasting part of its construction is done (the rest is only show).
		ConstructableBuilding construction = obstruction.GetComponent<ConstructableBuilding>();
		if (construction != null && construction.Active && !construction.FinishedPersistentConstruction)
		{
			return null;
		}
		LandmarkBuilding landmark = obstruction.GetComponent<LandmarkBuilding>();
		if (landmark != null && !landmark.IsUnlocked)
		{
			return null;
		}
		PushbackEventTarget pushback = obstruction.GetComponent<PushbackEventTarget>();
		if (pushback != null && pushback.IsLockedOut)
		{
			return null;
		}
		return source.areaOfEffect;
	}

	private static List<AreaOfEffect> GetActiveSources()
	{
		List<AreaOfEffect> result = new List<AreaOfEffect>();
		List<SVObstruction> all = SVObstruction.AllObstructions;
		for (int i = 0; i < all.Count; i++)
		{
			ProtoAreaOfEffect data = GetActiveSourceData(all[i]);
			if (data != null)
			{
				result.Add(new AreaOfEffect(data, all[i]));
			}
		}
		return result;
	}

	/// <summary>
	/// Whether the target's footprint, where it now stands, lies within the source's range
	/// around the source's footprint where that now stands.
	/// </summary>
	private static bool IsWithinRange(ProtoAreaOfEffect data, SVObstruction source, SVObstruction target)
	{
		WorldCellRect area = GetRangeRect(data, source);
		WorldCellRect footprint = WorldCellManager.GetObstructionFootprintRect(target);
		return footprint.X1 < area.X2 && area.X1 < footprint.X2 && footprint.Z1 < area.Z2 && area.Z1 < footprint.Z2;
	}

	private static WorldCellRect GetRangeRect(ProtoAreaOfEffect data, SVObstruction source)
	{
		Vector2i range = new Vector2i(data.GetRangeX(source.isRotated), data.GetRangeZ(source.isRotated));
		return WorldCellManager.ExpandRect(WorldCellManager.GetObstructionFootprintRect(source), range);
	}

	/// <summary>
	/// The built buildings within the source's range, where it now stands, that its type
	/// applies to.
	/// </summary>
	private static List<SVObstruction> FindTargets(AreaOfEffect aoe)
	{
		List<SVObstruction> result = new List<SVObstruction>();
		if (aoe.IsGlobal)
		{
			return result;
		}
		foreach (SVObstruction candidate in SVObstruction.GetIntersectingObstructions(GetRangeRect(aoe.Data, aoe.Source)))
		{
			if (IsAreaOfEffectEligible(candidate, true, aoe))
			{
				result.Add(candidate);
			}
		}
		return result;
	}

	/// <summary>
	/// Works the sources and their targets out again and raises what changed: targets lost
	/// before targets gained, sources gone before sources come.
	/// </summary>
	public void Refresh()
	{
		Dictionary<SVObstruction, ProtoAreaOfEffect> current = new Dictionary<SVObstruction, ProtoAreaOfEffect>();
		List<SVObstruction> all = SVObstruction.AllObstructions;
		for (int i = 0; i < all.Count; i++)
		{
			ProtoAreaOfEffect data = GetActiveSourceData(all[i]);
			if (data != null)
			{
				current[all[i]] = data;
			}
		}

		// Sources gone (or whose data changed, as after an upgrade).
		List<SVObstruction> gone = new List<SVObstruction>();
		foreach (KeyValuePair<SVObstruction, AreaOfEffect> pair in _sources)
		{
			ProtoAreaOfEffect data;
			if (pair.Key == null || !current.TryGetValue(pair.Key, out data) || data != pair.Value.Data)
			{
				gone.Add(pair.Key);
			}
		}
		for (int i = 0; i < gone.Count; i++)
		{
			AreaOfEffect aoe = _sources[gone[i]];
			_sources.Remove(gone[i]);
			RemoveSource(aoe);
		}

		// Targets lost by the sources that stay.
		Dictionary<AreaOfEffect, List<SVObstruction>> newTargets = new Dictionary<AreaOfEffect, List<SVObstruction>>();
		foreach (AreaOfEffect aoe in _sources.Values)
		{
			if (aoe.IsGlobal)
			{
				continue;
			}
			List<SVObstruction> targets = FindTargets(aoe);
			newTargets[aoe] = targets;
			List<SVObstruction> lost = new List<SVObstruction>();
			foreach (SVObstruction target in aoe.Targets)
			{
				if (!targets.Contains(target))
				{
					lost.Add(target);
				}
			}
			for (int i = 0; i < lost.Count; i++)
			{
				aoe.Targets.Remove(lost[i]);
				RaiseRemovedFromTarget(aoe, lost[i]);
			}
		}

		// Targets gained by the sources that stay.
		foreach (KeyValuePair<AreaOfEffect, List<SVObstruction>> pair in newTargets)
		{
			for (int i = 0; i < pair.Value.Count; i++)
			{
				if (pair.Key.Targets.Add(pair.Value[i]))
				{
					RaiseAddedToTarget(pair.Key, pair.Value[i]);
				}
			}
		}

		// Sources come.
		foreach (KeyValuePair<SVObstruction, ProtoAreaOfEffect> pair in current)
		{
			if (_sources.ContainsKey(pair.Key))
			{
				continue;
			}
			AreaOfEffect aoe = new AreaOfEffect(pair.Value, pair.Key);
			_sources[pair.Key] = aoe;
			if (aoe.IsGlobal)
			{
				if (OnGlobalAreaOfEffectAdded != null)
				{
					OnGlobalAreaOfEffectAdded(aoe);
				}
				continue;
			}
			List<SVObstruction> targets = FindTargets(aoe);
			for (int i = 0; i < targets.Count; i++)
			{
				aoe.Targets.Add(targets[i]);
				RaiseAddedToTarget(aoe, targets[i]);
			}
		}
	}

	private void RemoveSource(AreaOfEffect aoe)
	{
		if (aoe.IsGlobal)
		{
			if (OnGlobalAreaOfEffectRemoved != null)
			{
				OnGlobalAreaOfEffectRemoved(aoe);
			}
			return;
		}
		List<SVObstruction> targets = new List<SVObstruction>(aoe.Targets);
		aoe.Targets.Clear();
		for (int i = 0; i < targets.Count; i++)
		{
			RaiseRemovedFromTarget(aoe, targets[i]);
		}
	}

	private static void RaiseAddedToTarget(AreaOfEffect aoe, SVObstruction target)
	{
		if (OnAreaOfEffectAddedToTarget != null && target != null)
		{
			OnAreaOfEffectAddedToTarget(aoe, target);
		}
	}

	private static void RaiseRemovedFromTarget(AreaOfEffect aoe, SVObstruction target)
	{
		// A target destroyed meanwhile has nothing left to take the bonus from.
		if (OnAreaOfEffectRemovedFromTarget != null && target != null)
		{
			OnAreaOfEffectRemovedFromTarget(aoe, target);
		}
	}

	// While the city loads, the changes wait for the one Refresh when loading completes.
	private void HandleObstructionChanged(SVObstruction obstruction)
	{
		if (!loadingBuildings)
		{
			Refresh();
		}
	}

	private void HandleBuildingConstructionFinished(ConstructableBuilding building, string buildingId)
	{
		if (!loadingBuildings)
		{
			Refresh();
		}
	}

	private void HandleLandmarkRepaired(LandmarkBuilding landmark)
	{
		if (!loadingBuildings)
		{
			Refresh();
		}
	}

	#endregion

	#region Placement

	private static SVObstruction GetSourceObstruction(GameObject item, out ProtoAreaOfEffect data)
	{
		data = null;
		if (item == null)
		{
			return null;
		}
		SVObstruction obstruction = item.GetComponent<SVObstruction>();
		SVDataScript dataScript = item.GetComponent<SVDataScript>();
		IProtoAreaOfEffect source = dataScript != null ? dataScript.Data as IProtoAreaOfEffect : null;
		if (obstruction == null || source == null || source.areaOfEffect == null)
		{
			return null;
		}
		AreaOfEffectType type = source.areaOfEffect.aoeType;
		if (type == AreaOfEffectType.NONE || type == AreaOfEffectType.Unknown)
		{
			return null;
		}
		data = source.areaOfEffect;
		return obstruction;
	}

	private void HandlePlacementStarted(GameObject movedItem)
	{
		ProtoAreaOfEffect data;
		SVObstruction obstruction = GetSourceObstruction(movedItem, out data);
		if (obstruction == null)
		{
			return;
		}
		ClearSelection();
		Refresh();
		currentObstruction = obstruction;
		_selection = new AreaOfEffect(data, obstruction);

		if (OnAreaOfEffectPlacementStarted != null)
		{
			OnAreaOfEffectPlacementStarted(obstruction);
		}

		// What it reaches is shown as a gain: a source taken up from the board (its tiles freed) gives nothing until placed.
		List<SVObstruction> targets = FindTargets(_selection);
		for (int i = 0; i < targets.Count; i++)
		{
			_selectionTargets.Add(targets[i]);
			if (OnAreaOfEffectTargetAddedToSelection != null)
			{
				OnAreaOfEffectTargetAddedToSelection(_selection, targets[i], true);
			}
			AreaOfEffectVertexAnimationView.StartVertexAnimation(targets[i]);
		}
	}

	private void HandleEntityMoveIntoNewCell(GameObject movedItem, Vector3 oldPosition)
	{
		if (_selection == null || currentObstruction == null || movedItem != currentObstruction.gameObject)
		{
			return;
		}

		List<SVObstruction> targets = FindTargets(_selection);
		List<SVObstruction> lost = new List<SVObstruction>();
		foreach (SVObstruction target in _selectionTargets)
		{
			if (!targets.Contains(target))
			{
				lost.Add(target);
			}
		}
		for (int i = 0; i < lost.Count; i++)
		{
			_selectionTargets.Remove(lost[i]);
			AreaOfEffectVertexAnimationView.StopAreaOfEffectTargetAnims(lost[i]);
			if (OnAreaOfEffectTargetRemovedFromSelection != null)
			{
				OnAreaOfEffectTargetRemovedFromSelection(_selection, lost[i]);
			}
		}
		for (int i = 0; i < targets.Count; i++)
		{
			if (_selectionTargets.Add(targets[i]))
			{
				if (OnAreaOfEffectTargetAddedToSelection != null)
				{
					OnAreaOfEffectTargetAddedToSelection(_selection, targets[i], true);
				}
				AreaOfEffectVertexAnimationView.StartVertexAnimation(targets[i]);
			}
		}
		AreaOfEffectVertexAnimationView.UpdateVertexAnimation();

		if (OnAreaOfEffectMovedIntoNewCell != null)
		{
			OnAreaOfEffectMovedIntoNewCell(currentObstruction);
		}
	}

	private void HandlePlacementDone(GameObject movedItem, bool result)
	{
		if (currentObstruction == null || movedItem == null || movedItem != currentObstruction.gameObject)
		{
			return;
		}
		SVObstruction obstruction = currentObstruction;
		ClearSelection();

		if (OnAreaOfEffectPlacementDone != null)
		{
			OnAreaOfEffectPlacementDone(obstruction);
		}
		Refresh();
	}

	// A standing source's action bar shows what it gives: the buildings it reaches, whose bonus already holds its effect.
	private void HandleActionBarOpened(ActionBarController source, ActionBar actionBar)
	{
		ProtoAreaOfEffect data;
		SVObstruction obstruction = GetSourceObstruction(source.Target, out data);
		if (obstruction == null || OnAreaOfEffectTargetAddedToSelection == null)
		{
			return;
		}
		AreaOfEffect aoe = new AreaOfEffect(data, obstruction);
		List<SVObstruction> targets = FindTargets(aoe);
		for (int i = 0; i < targets.Count; i++)
		{
			OnAreaOfEffectTargetAddedToSelection(aoe, targets[i], false);
		}
	}

	private void ClearSelection()
	{
		AreaOfEffectVertexAnimationView.ClearCache();
		_selectionTargets.Clear();
		_selection = null;
		currentObstruction = null;
	}

	#endregion
}
