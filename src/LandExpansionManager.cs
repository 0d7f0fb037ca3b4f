/*
 * Tracks land expansions on the current gameboard: which are in progress, complete or unlocked
 * from the start, which entity sits on each grid cell, and whether lock signs should show. State
 * is kept per "x,z" key in one dictionary for the player's own board and another for visited
 * boards, and it is saved and restored through the user blob callbacks. Awake calls Initialize,
 * which starts two coroutines. The first loads the gameboard's expansion data. The second waits
 * until entities and chunks are loaded, computes adjacency, the afford and prerequisite flags and
 * the set of frontier expansions, and only then subscribes to resource, gateway and adjacency
 * events. Taps outside visit mode are mapped from world points to expansion cells and passed to
 * the matching entity.
 */
using Cytera.Valrevex.Common;

using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class LandExpansionManager : MonoBehaviour,
									IUserBlobCallbacksBase, IUserBlobCallbacks2, IVisitBlobCallbacks, IGestureListener
{
	#region Blob Save Keys, etc

	/// <summary>
	/// Top-level blob key for a dictionary of in-progress expansions; each entry is keyed by
	/// expansion key and holds start and finish times under the two time keys below.
	/// </summary>
	const string WORKING_EXPANSIONS_SAVE_KEY = "w";
	/// <summary>
	/// Top-level blob key for the flat list of completed expansion keys.
	/// </summary>
	const string COMPLETE_EXPANSIONS_SAVE_KEY = "c";
	const string WORKING_EXPANSION_START_TIME_KEY = "s";
	const string WORKING_EXPANSION_FINISH_TIME_KEY = "f";
	const int ADJACENT_EXPANSION_SEARCH_RANGE = 0;

	#endregion

	#region Animation Prefab and Ids

	/// <summary>
	/// Inspector-set names and tuning values; the static accessors below read them through
	/// Instance, so they need the singleton to be obtainable.
	/// </summary>
	[SerializeField]
	protected string expansionDialogName = "ExpansionDialog";

	[SerializeField]
	protected string cannotAffordSignPrefabName = "L1_decoration_sign_expansion";

	[SerializeField]
	protected string canAffordSignPrefabName = "L1_decoration_sign_expansion_unlocked";

	[SerializeField]
	protected string expansionAnimationDynamicPrefabName = "expansion_dynamic_slots";

	[SerializeField]
	protected string expansionInProgressSetpieceAnimationId = "expansion_inProgress_anim";

	[SerializeField]
	protected string expansionWaitForTapSetpieceAnimationId = "expansion_waitForTap_anim";

	[SerializeField]
	protected string expansionUnlockSetpieceAnimationId = "expansion_unlock_anim";

	[SerializeField]
	protected GameObject expansionAnimationNodePrefab;

	[SerializeField]
	protected float expansionUnlockAnimationLength = 12.0f;

	[SerializeField]
	protected float expansionFireworksDelay = 7.0f;

	[SerializeField]
	protected GameObject expansionFireworksPrefab;

	[SerializeField]
	protected GameObject expansionFireworksWithTrailPrefab;

	[SerializeField]
	protected float expansionTractorFadeStart = -1.0f;

	[SerializeField]
	protected float expansionTractorFadeDuration;

	[SerializeField]
	protected Material expansionFadeMaterial;

	public static string ExpansionDialogName
	{
		get { return Instance.expansionDialogName; }
	}

	public static string CannotAffordSignPrefabName
	{
		get { return Instance.cannotAffordSignPrefabName; }
	}

	public static string CanAffordSignPrefabName
	{
		get { return Instance.canAffordSignPrefabName; }
	}

	public static GameObject ExpansionAnimationNodePrefab
	{
		get { return Instance.expansionAnimationNodePrefab; }
	}

	public static string ExpansionAnimationDynamicPrefabName
	{
		get { return Instance.expansionAnimationDynamicPrefabName; }
	}

	public static string ExpansionInProgressSetpieceAnimationId
	{
		get { return Instance.expansionInProgressSetpieceAnimationId; }
	}

	public static string ExpansionWaitForTapSetpieceAnimationId
	{
		get { return Instance.expansionWaitForTapSetpieceAnimationId; }
	}

	public static string ExpansionUnlockSetpieceAnimationId
	{
		get { return Instance.expansionUnlockSetpieceAnimationId; }
	}

	public static GameObject ExpansionFireworksPrefab
	{
		get { return Instance.expansionFireworksPrefab; }
	}

	public static GameObject ExpansionFireworksWithTrailPrefab
	{
		get { return Instance.expansionFireworksWithTrailPrefab; }
	}

	public static float ExpansionUnlockAnimationLength
	{
		get { return Instance.expansionUnlockAnimationLength; }
	}

	public static float ExpansionFireworksDelay
	{
		get { return Instance.expansionFireworksDelay; }
	}

	public static float ExpansionTractorFadeStart
	{
		get { return Instance.expansionTractorFadeStart; }
	}

	public static float ExpansionTractorFadeDuration
	{
		get { return Instance.expansionTractorFadeDuration; }
	}

	public static Material ExpansionFadeMaterial
	{
		get { return Instance.expansionFadeMaterial; }
	}

	#endregion

	/// <summary>
	/// Lazily cached settings; -1 means not yet read. Once read from the proto database they are
	/// never refreshed.
	/// </summary>
	private static int _tilesPerExpansion = -1;
	private static float _expansionSingleTileSize = -1;

	public static LandExpansionManager Instance
	{
		get { return SVSingleton<LandExpansionManager>.Get(); }
	}

	public static int TilesPerExpansion
	{
		get
		{
			if (_tilesPerExpansion == -1)
				_tilesPerExpansion = (int) SVProtoDatabase.GetSetting("tilesPerExpansion");

			return _tilesPerExpansion;
		}
	}

	public static float ExpansionSingleTileSize
	{
		get
		{
			if (_expansionSingleTileSize < 0 )
				_expansionSingleTileSize = (float) SVProtoDatabase.GetSetting("tileSize");

			return _expansionSingleTileSize;
		}
	}

	/// <summary>
	/// Convenience overload that discards the integer cell coordinates.
	/// </summary>
	public static Vector3 GetExpansionCenter(string expansionKey)
	{
		int x;
		int z;
		Vector3 center = GetExpansionCenter(expansionKey, out x, out z);
		return center;
	}

	/// <summary>
	/// Parses an "x,z" key and returns the world centre of that cell: (coord + 0.5) * tileSize *
	/// tilesPerExpansion. With key "2,3", tile size 1 and 10 tiles per expansion, the centre is
	/// (25, 0, 35) before the heightmap transform, and x=2, z=3. A key without a comma throws on
	/// the index, and non-numeric parts throw in float.Parse.
	/// </summary>
	public static Vector3 GetExpansionCenter(string expansionKey, out int x, out int z)
	{
		Vector3 center = new Vector3(0, 0, 0);

		string[] expansionKeyIconPositionString = expansionKey.Split(',');
		float expansionKeyPositionX = float.Parse(expansionKeyIconPositionString[0]);
		float expansionKeyPositionY = float.Parse(expansionKeyIconPositionString[1]);
		float expansionKeyWorldPositionX = (expansionKeyPositionX + 0.5f) * ExpansionSingleTileSize * TilesPerExpansion;
		float expansionKeyWorldPositionY = (expansionKeyPositionY + 0.5f) * ExpansionSingleTileSize * TilesPerExpansion;
		center.x = expansionKeyWorldPositionX;
		center.z = expansionKeyWorldPositionY;
		x = Mathf.FloorToInt(expansionKeyPositionX);
		z = Mathf.FloorToInt(expansionKeyPositionY);
		if (Heightmap.Current != null)
		{
			center = Heightmap.Current.TransformPoint(center);
		}
		return center;
	}

	/// <summary>
	/// Proto data per expansion key, rebuilt each time Initialize runs.
	/// </summary>
	private Dictionary<string, ProtoLandExpansion> _expansionData;

	/// <summary>
	/// Registered entities per key; the first registration for a key is kept.
	/// </summary>
	private Dictionary<string, ExpansionEntity> _expansionEntities;

	private ProtoLandExpansionManagerData _managerData;

	/// <summary>
	/// Keys of unlockable, unstarted expansions that border a completed one. It stays null until
	/// FindExpansionsAdjacentToPlayableArea first runs.
	/// </summary>
	private HashSet<string> _nextToPlayableAreaExpansions;
	/// <summary>
	/// Cached results of CanAffordNextUnlockCosts and HasMetNextUnlockPrereq, refreshed only by the
	/// event handlers and the startup coroutine.
	/// </summary>
	private bool _canAffordNextUnlockCosts;
	private bool _hasMetNextUnlockPreReq;
	public LayerMask expansionSignMask;

	/// <summary>
	/// Home-board state survives visits; visitor state is cleared whenever visit mode is entered.
	/// Only localExpansionState is written to the save blob.
	/// </summary>
	private Dictionary<string, LandExpansionState> localExpansionState = new Dictionary<string, LandExpansionState>();
	private Dictionary<string, LandExpansionState> visitorExpansionState = new Dictionary<string, LandExpansionState>();

	public Dictionary<string, LandExpansionState> CurrentExpansionState
	{
		get { return SVVisitModeManager.VisitMode ? visitorExpansionState : localExpansionState; }
	}

	/// <summary>
	/// Signs show only when both cached flags are true and the player is on their own board.
	/// </summary>
	private bool ShouldShowSigns()
	{
		return _canAffordNextUnlockCosts && _hasMetNextUnlockPreReq && !SVVisitModeManager.VisitMode;
	}

	#region MonoBehaviour and SVInitialized methods

	/// <summary>
	/// Initialize runs before the event subscriptions, so entity events raised afterwards always
	/// find fresh dictionaries.
	/// </summary>
	public void Awake()
	{
		Initialize(false);

		ExpansionEntity.ExpansionStarted += OnExpansionStarted;
		ExpansionEntity.ExpansionComplete += OnExpansionComplete;
		SVVisitModeManager.VisitModeChanging += OnVisitModeChanging;
	}

	/// <summary>
	/// Runs at Awake and on every visit mode change. It replaces the data and entity dictionaries,
	/// so entities must register again, and it restarts both loading coroutines. Passing true
	/// clears visitor state; local state is never cleared here.
	/// </summary>
	void Initialize(bool visitMode)
	{
		SVGameManager.Instance.RegisterComponentForUserBlob(this); 
		_expansionData = new Dictionary<string, ProtoLandExpansion>();
		_expansionEntities = new Dictionary<string, ExpansionEntity>();

		if (visitMode)
		{
			visitorExpansionState.Clear();
		}

		StartCoroutine(LoadExpansionData());
		StartCoroutine(UpdateAdjacencyOnExpansions());
	}

	/// <summary>
	/// Also removes handlers that UpdateAdjacencyOnExpansions adds only later; removing a handler
	/// that was never added does nothing in C#.
	/// </summary>
	private void OnDestroy()
	{
		ExpansionEntity.ExpansionStarted -= OnExpansionStarted;
		ExpansionEntity.ExpansionComplete -= OnExpansionComplete;
		ExpansionEntity.ExpansionAdjacentToPlayableArea -= OnExpansionBecameAdjacentToPlayable;
		SVVisitModeManager.VisitModeChanging -= OnVisitModeChanging;
		SVEngineNotifications.ResourceChanged -= OnResourceChanged;
		GatewayBuilding.GatewayUnlocked -= OnGatewayBuildingUnlocked;
	}

	/// <summary>
	/// Polls each frame until a gameboard id exists, then loads that board's expansion list.
	/// Entities that registered before this point receive their data here, and later ones receive
	/// it in RegisterExpansionEntity, so either order works.
	/// </summary>
	IEnumerator LoadExpansionData()
	{
		while (GameboardManager.Instance == null || GameboardManager.CurrentGameboardId == null )
		{
			yield return new WaitForEndOfFrame();
		}

		string managerKey = ProtoLandExpansionManagerData.GetKeyForGameboardId(GameboardManager.CurrentGameboardId);

		_managerData = SVProtoDatabase.GetDataByTypeAndId<ProtoLandExpansionManagerData>(managerKey);

		for (int i = 0; i < _managerData.expansionData.Length; i++)
		{
			ProtoLandExpansion toSave = _managerData.expansionData[i];
			_expansionData[toSave.key] = toSave;

			if (toSave.expansionType == LandExpansionType.Unlocked)
			{
				// Unlocked-type expansions are marked Complete and StartsUnlocked, so the counts
				// and investment index leave them out.
				LandExpansionState state = GetOrCreateState(CurrentExpansionState, toSave.key);
				state.Complete = true;
				state.StartsUnlocked = true;
			}

			if (_expansionEntities.ContainsKey(toSave.key))
			{
				ExpansionEntity e = _expansionEntities[toSave.key];
				e.SetData(toSave);
			}
		}
	}

	/// <summary>
	/// Returns the existing state for the key, or adds an empty one to the given dictionary and
	/// returns it.
	/// </summary>
	public static LandExpansionState GetOrCreateState(Dictionary<string, LandExpansionState> collection, string key)
	{
		LandExpansionState state;
		if (!collection.TryGetValue(key, out state))
		{
			collection[key] = state = new LandExpansionState();
		}
		return state;
	}

	#endregion

	#region SVIEntity Methods

	/// <summary>
	/// Registers an entity by key and, if its data is already loaded, applies the data and
	/// completes the entity when the current state says it is done.
	/// </summary>
	public void RegisterExpansionEntity(ExpansionEntity expansionEntity)
	{
		if (!_expansionEntities.ContainsKey(expansionEntity.Key))
		{
			_expansionEntities.Add(expansionEntity.Key, expansionEntity);
		}

		ProtoLandExpansion data;
		if (_expansionData.TryGetValue(expansionEntity.Key, out data))
		{
			expansionEntity.SetData(data);

			LandExpansionState state;
			if (CurrentExpansionState.TryGetValue(expansionEntity.Key, out state) && state.Complete)
			{
				expansionEntity.CompleteExpansion(false,false,0);
			}
		}
	}

	#endregion

	#region User Blob Callbacks

	/// <summary>
	/// Writes only home-board state. Working and Complete are checked separately, so one key can
	/// land in both sections. Start-unlocked expansions are Complete and are listed too.
	/// </summary>
	public BlobSaveDictionary GetBlobDataToSave()
	{
		BlobSaveDictionary retval  = new BlobSaveDictionary();
		BlobSaveDictionary workingExpansions = new BlobSaveDictionary();
		BlobSaveList completeExpansions = new BlobSaveList();

		foreach (var expansion in localExpansionState)
		{
			string key = expansion.Key;
			LandExpansionState state = expansion.Value;

			if (state.Working)
			{
				BlobSaveDictionary workingExpansion = new BlobSaveDictionary();
				workingExpansion.Add(WORKING_EXPANSION_START_TIME_KEY, state.StartTime);
				workingExpansion.Add(WORKING_EXPANSION_FINISH_TIME_KEY, state.FinishTime);
				workingExpansions.Add(key, workingExpansion);
			}

			if (state.Complete)
			{
				completeExpansions.Add(key);
			}
		}

		retval.Add(WORKING_EXPANSIONS_SAVE_KEY, workingExpansions);
		retval.Add(COMPLETE_EXPANSIONS_SAVE_KEY, completeExpansions);
		return retval;
	}

	/// <summary>
	/// Used for both the own board and visits, and writes into whichever dictionary
	/// CurrentExpansionState selects. A missing top-level key throws KeyNotFoundException, and the
	/// time casts need boxed longs.
	/// </summary>
	public void RestoreFromBlobData(Dictionary<string, object> membersAndValues)
	{

		// !Important! DESERIALIZED BLOBS ARE READONLY

		var workingExpansions = membersAndValues[WORKING_EXPANSIONS_SAVE_KEY] as Dictionary<string,object>;
		if (workingExpansions != null)
		{
			foreach (var expansionKey in workingExpansions.Keys)
			{
				var expansion = workingExpansions[expansionKey] as Dictionary<string, object>;
				if (expansion != null)
				{
					long startTime = (long)expansion[WORKING_EXPANSION_START_TIME_KEY];
					long finishTime = (long)expansion[WORKING_EXPANSION_FINISH_TIME_KEY];

					LandExpansionState state = GetOrCreateState(CurrentExpansionState, expansionKey);
					state.StartTime = startTime;
					state.FinishTime = finishTime;

					// When the entity exists, StartExpansion receives the saved times and Working
					// is not set here. Without an entity, Working is set directly so the state
					// survives until the entity registers.
					ExpansionEntity ex = GetExpansionEntity(expansionKey);
					if (ex != null)
					{
						ex.StartExpansion(finishTime, startTime, true);
					}
					else
					{
						state.Working = true;
					}
				}
			}
		}

		var completedExpansions = membersAndValues[COMPLETE_EXPANSIONS_SAVE_KEY] as List<object>;
		if (completedExpansions != null)
		{
			// The foreach casts each list element to string; a non-string element throws
			// InvalidCastException.
			foreach (string expansionKey in completedExpansions)
			{
				LandExpansionState state = GetOrCreateState(CurrentExpansionState, expansionKey);
				state.Complete = true;


				ExpansionEntity ex = GetExpansionEntity(expansionKey);
				if (ex != null)
				{
					ex.CompleteExpansion(false, false, 0);
				}
			}
		}
	}

	#endregion

	#region Visit Blob Callbacks

	/// <summary>
	/// In visit mode CurrentExpansionState is the visitor dictionary, so this shared path fills
	/// visitor state.
	/// </summary>
	public void RestoreOnVisit(Dictionary<string, object> membersAndValues)
	{
		// Same as user blob
		RestoreFromBlobData(membersAndValues);
	}

	#endregion

	/// <summary>
	/// Loops until at least one entity and one data entry exist and all chunks are loaded. Events
	/// are subscribed last, so OnExpansionBecameAdjacentToPlayable never runs before the frontier
	/// set exists.
	/// </summary>
	private IEnumerator UpdateAdjacencyOnExpansions()
	{
		// wait for everything
		while (_expansionEntities.Count == 0 || _expansionData.Count == 0 || !SVEntityChunkManager.AllEntitiesLoaded)
		{
			yield return new WaitForEndOfFrame();
		}

		foreach (var entity in _expansionEntities.Values)
		{
			if (!entity.Complete)
			{
				if (entity.data != null)
				{
					entity.UpdateAdjacency(true);
				} else
				{
					Debug.LogError("Failed to update adjacency for expansion "+entity.Key+" because its data is null");
				}
			}
		}

		_canAffordNextUnlockCosts = CanAffordNextUnlockCosts();
		_hasMetNextUnlockPreReq = HasMetNextUnlockPrereq();

		FindExpansionsAdjacentToPlayableArea();
		UpdateSignsOnExpansionsAdjacentToPlayableArea();

		SVEngineNotifications.ResourceChanged += OnResourceChanged;
		GatewayBuilding.GatewayUnlocked += OnGatewayBuildingUnlocked;
		ExpansionEntity.ExpansionAdjacentToPlayableArea += OnExpansionBecameAdjacentToPlayable;
	}

	#region IGestureListener
	public bool HandleGesture(SVGestureEvent gesture)
	{
		return HandleGestureFrom(gesture);
	}


	/// <summary>
	/// Only taps are handled, and only on the home board when ActionBarCheck passes; the result
	/// tells the gesture system whether the tap was consumed.
	/// </summary>
	public bool HandleGestureFrom(SVGestureEvent gesture, GameObject source = null)
	{
		bool handled = false;
		if (!SVVisitModeManager.VisitMode && ActionBarController.ActionBarCheck())
		{
			if (gesture is SVTapEvent)
			{
				handled = HandleTap(((SVTapEvent)gesture).Position, source);
			}
		}

		return handled;
	}

	/// <summary>
	/// Maps the tap to a ground point, then to an expansion cell. With an expansion there, it
	/// raycasts against the sign layer. A hit on an object with ModelReference, or a hit without a
	/// collider, goes to the entity's tap handler. A hit on another ExpansionEntity's reward
	/// collider shows its locked text. A miss bounces the sign and returns false.
	/// </summary>
	private bool HandleTap(Vector2 tapPoint, GameObject source)
	{
		//Disallow if we're in visit mode or if we're loading visit mode
		if (SVVisitModeManager.VisitMode || SVVisitModeManager.VisitModeLoading)
		{
			return false;
		}

		bool handled = false;

		// Find whether our tap context is within the zone of any expansions we have...
		Vector3 worldPos = SVTouchManager.GroundPositionFromScreenAndColliders(tapPoint,
			Heightmap.Current.GroundColliders);

		ExpansionEntity entity = GetExpansionForWorldPoint(worldPos);

		if (entity != null)
		{
			Ray ray = Camera.main.ScreenPointToRay(tapPoint);
			RaycastHit rayHit;

			if (Physics.Raycast(ray, out rayHit, float.PositiveInfinity, (int)expansionSignMask))
			{
				if (rayHit.collider == null || rayHit.collider.gameObject.GetComponent<ModelReference>() != null)
				{
					handled = entity.HandleTapOnExpansion(source);
				}
				else
				{
					GameObject colliderObj = rayHit.collider.gameObject;
					ExpansionEntity rewardChestEntity = colliderObj.GetComponentInParent<ExpansionEntity>();
					if (rewardChestEntity != null && rewardChestEntity.DoesContainRewardCollider(rayHit.collider))
					{
						rewardChestEntity.ShowLandmarkLockedText();
						handled = true;
					}
				}

			}
			else
			{
				entity.BounceSign();
			}
		}
		return handled;
	}

	#endregion

	private static string GetExpansionKeyForWorldPoint(Vector3 worldPoint)
	{
		Vector2i xz = GetExpansionXZForWorldPoint(worldPoint);
		return BuildKey(xz.x, xz.z);
	}

	/// <summary>
	/// World coordinates first become obstruction grid cells, then expansion cells.
	/// </summary>
	private static Vector2i GetExpansionXZForWorldPoint(Vector3 worldPoint)
	{
		int gridX = SVObstructionManager.IsoToObstruction(worldPoint.x);
		int gridZ = SVObstructionManager.IsoToObstruction(worldPoint.z);
		Vector2i xz;
		xz.x = ObstructionToExpansion(gridX);
		xz.z = ObstructionToExpansion(gridZ);
		return xz;
	}

	public ExpansionEntity GetExpansionForWorldPoint(Vector3 worldPoint)
	{
		return GetExpansionEntity(GetExpansionKeyForWorldPoint(worldPoint));
	}

	/// <summary>
	/// Float floor rather than integer division, so negative cells round down. With 10 tiles per
	/// expansion, cell 25 gives 2 and cell -1 gives -1, where integer division would give 0.
	/// </summary>
	public static int ObstructionToExpansion(int x)
	{
		return Mathf.FloorToInt((float)x / TilesPerExpansion);
	}

	// Event handlers

	private void OnExpansionStarted(ExpansionEntity entity)
	{
		string expansionKey = entity.Key;

		LandExpansionState state = GetOrCreateState(CurrentExpansionState, expansionKey);

		if (!state.Working)
		{
			state.Working = true;

			if (_nextToPlayableAreaExpansions != null)
			{
				_nextToPlayableAreaExpansions.Remove(entity.Key);
			}

			_canAffordNextUnlockCosts = CanAffordNextUnlockCosts();
			UpdateSignsOnExpansionsAdjacentToPlayableArea();
		}
		else
		{
			Debug.LogError("Attempted to double-add expansion: " + entity.Key);
		}
	}

	/// <summary>
	/// Completion clears Working and asks each registered orthogonal neighbour to recheck its
	/// adjacency.
	/// </summary>
	private void OnExpansionComplete(ExpansionEntity entity)
	{
		string expansionKey = entity.Key;

		LandExpansionState state = GetOrCreateState(CurrentExpansionState, expansionKey);
		state.Working = false;
		state.Complete = true;

		foreach (ExpansionEntity adjacent in AdjacentExpansions(entity.X, entity.Z))
		{
			adjacent.UpdateAdjacency(false);
		}
	}

	/// <summary>
	/// Subscribed only after the frontier set is built, so the set is never null here.
	/// </summary>
	private void OnExpansionBecameAdjacentToPlayable(ExpansionEntity entity)
	{
		_nextToPlayableAreaExpansions.Add(entity.Key);
		entity.UpdateSignDisplay(ShouldShowSigns());
	}

	private void OnVisitModeChanging(Boolean visitMode)
	{
		Initialize(visitMode);
	}

	/// <summary>
	/// Only recomputes when the change could flip sign visibility. A gain while signs show, or a
	/// loss while they are hidden, returns early, and a delta of 0 passes both checks. Population
	/// changes refresh the prerequisite flag; other items refresh the cost flag. Signs are redrawn
	/// only when the combined result changes, for example when spending an item makes the next cost
	/// unaffordable.
	/// </summary>
	private void OnResourceChanged(String inventoryName, String itemName, Int32 amount, Int32 delta, String reason)
	{
		bool initialShouldShowSigns = ShouldShowSigns();

		// early-out for 'addition' types that couldn't possibly raise signs through their addition
		if (initialShouldShowSigns && delta > 0)
		{
			return;
		}

		if (!initialShouldShowSigns && delta < 0)
		{
			return;
		}

		// early-out on resources we know aren't in the cost set
		if (itemName == "Xp" || itemName == InventoryHelper.GOODS_ITEM_NAME 
			|| itemName == InventoryHelper.HC_ITEM_NAME)
		{
			return;
		}

		if (itemName == "Population")
		{
			_hasMetNextUnlockPreReq = HasMetNextUnlockPrereq();
		}
		else
		{
			_canAffordNextUnlockCosts = CanAffordNextUnlockCosts();
		}

		if (initialShouldShowSigns != ShouldShowSigns())
		{
			UpdateSignsOnExpansionsAdjacentToPlayableArea();
		}
	}

	private void OnGatewayBuildingUnlocked(GatewayBuilding gatewayBuilding)
	{
		UpdateSignsOnExpansionsAdjacentToPlayableArea();
	}

	/// <summary>
	/// Rebuilds the frontier: unlockable expansions with data that are not complete, rushable or
	/// ready to finish and that border a completed, playable expansion.
	/// </summary>
	private void FindExpansionsAdjacentToPlayableArea()
	{
		_nextToPlayableAreaExpansions = new HashSet<string>();

		foreach (ExpansionEntity entity in _expansionEntities.Values)
		{
			if (entity.data != null && entity.data.expansionType == LandExpansionType.Unlockable && !entity.Complete
				&& !entity.CanRush() && !entity.ReadyToFinish && HasAdjacentUnlockedExpansion(entity.X, entity.Z))
			{
				_nextToPlayableAreaExpansions.Add(entity.Key);
			}
		}
	}

	/// <summary>
	/// Every frontier entity gets the same visibility value; keys without a registered entity are
	/// skipped.
	/// </summary>
	private void UpdateSignsOnExpansionsAdjacentToPlayableArea()
	{
		if (_nextToPlayableAreaExpansions != null)
		{
			ExpansionEntity entity = null;

			foreach (string expansionKey in _nextToPlayableAreaExpansions)
			{
				entity = GetExpansionEntity(expansionKey);

				if (entity != null)
				{
					entity.UpdateSignDisplay(ShouldShowSigns());
				}
			}
		}
	}

	#region Public methods

	/// <summary>
	/// Counts completed expansions in the current dictionary, leaving out start-unlocked ones;
	/// returns 0 without an Instance.
	/// </summary>
	public static int GetCompletedExpansionCount()
	{
		int count = 0;

		if (Instance != null)
		{
			foreach (var kvp in Instance.CurrentExpansionState)
			{
				if (kvp.Value.Complete && !kvp.Value.StartsUnlocked)
				{
					++count;
				}
			}
		}

		return count;
	}

	/// <summary>
	/// Lazy iterator over the live dictionary; changing the state while enumerating makes
	/// Dictionary throw InvalidOperationException.
	/// </summary>
	public static IEnumerable<string> GetCompletedExpansions()
	{
		if (Instance != null)
		{
			foreach (var kvp in Instance.CurrentExpansionState)
			{
				if (kvp.Value.Complete && !kvp.Value.StartsUnlocked)
				{
					yield return kvp.Key;
				}
			}
		}
	}

	public ExpansionEntity GetExpansionEntity(int x, int z)
	{
		string expansionKey = BuildKey(x, z);

		return GetExpansionEntity(expansionKey);
	}

	/// <summary>
	/// Returns null for keys with no registered entity.
	/// </summary>
	public ExpansionEntity GetExpansionEntity(string expansionKey)
	{
		ExpansionEntity entity = null;

		if (_expansionEntities.ContainsKey(expansionKey))
		{
			entity = _expansionEntities[expansionKey];
		}
		return entity;
	}

	/// <summary>
	/// Produces the "x,z" format read by DecodeKey and GetExpansionCenter, for example (-2, 5)
	/// becomes "-2,5".
	/// </summary>
	public static string BuildKey(int x, int z)
	{
		return x + "," + z;
	}

	/// <summary>
	/// Null becomes an empty string, which splits into one part and returns false. Any parse
	/// failure returns false; "3,abc" leaves x=3, z=0.
	/// </summary>
	public static bool DecodeKey(string key, out int x, out int z)
	{
		key = key ?? string.Empty;
		string[] xz = key.Split(',');

		bool valid = true;

		x = 0;
		z = 0;
		if (xz.Length == 2)
		{
			valid &= int.TryParse(xz[0], out x);
			valid &= int.TryParse(xz[1], out z);
		}
		else
		{
			valid = false;
		}

		return valid;
	}

	/// <summary>
	/// Takes the footprint's first obstruction cell and the inclusive last cell (start + size - 1),
	/// converts both to expansion cells, and lazily yields each registered expansion in that
	/// rectangle. Start 8 with width 4 covers cells 8 to 11, which is expansions 0 to 1 at 10 tiles
	/// each.
	/// </summary>
	public IEnumerable<ExpansionEntity> CoveredLandExpansions(Vector3 center, int w, int h)
	{
		int startX, startZ;
		SVObstructionManager.GetStartObstruction(center, w, h, out startX, out startZ);

		int stopX = startX + w - 1, stopZ = startZ + h - 1;

		// build min and max expansions
		startX = ObstructionToExpansion(startX);
		startZ = ObstructionToExpansion(startZ);
		stopX = ObstructionToExpansion(stopX);
		stopZ = ObstructionToExpansion(stopZ);

		// loop minx-minz
		for (int x = startX; x <= stopX; x++)
		{
			for (int z = startZ; z <= stopZ; z++)
			{
				// emit valid expansion objects along the way
				ExpansionEntity entity = GetExpansionEntity(x, z);
				if (entity != null)
				{
					yield return entity;
				}
			}
		}
	}

	/// <summary>
	/// Objects without an SVObstruction, or with a size below 1, are treated as one cell.
	/// </summary>
	public IEnumerable<ExpansionEntity> CoveredLandExpansions(GameObject entity)
	{
		int w = 1, h = 1;

		SVObstruction obj = entity.GetComponent<SVObstruction>();
		if (obj != null)
		{
			w = Mathf.Max(1, obj.currentSizeX);
			h = Mathf.Max(1, obj.currentSizeZ);
		}

		return CoveredLandExpansions(entity.transform.position, w, h);
	}

	private bool CanAffordNextUnlockCosts()
	{
		ProtoInvestment investment = GetNextUnlockInvestment();

		return InventoryHelper.CheckItems(investment.costs);
	}

	/// <summary>
	/// False when there is no investment; true when the investment has no prerequisite.
	/// </summary>
	private bool HasMetNextUnlockPrereq()
	{
		ProtoInvestment investment = GetNextUnlockInvestment();

		if (investment != null)
		{
			if (investment.unlockPreReq == null)
			{
				return true;
			}

			return investment.unlockPreReq.Met(true);
		}

		return false;
	}

	/// <summary>
	/// The index is the number of working or complete, not start-unlocked expansions, clamped to
	/// the last entry. With 3 investments and 5 open expansions the index is 2, so the last
	/// investment repeats.
	/// </summary>
	public ProtoInvestment GetNextUnlockInvestment()
	{
		var numOpenExpansions = 0;

		foreach (var kvp in CurrentExpansionState)
		{
			if (kvp.Value.Working || kvp.Value.Complete)
			{
				if (!kvp.Value.StartsUnlocked)
				{
					++numOpenExpansions;
				}
			}
		}

		int idx = Mathf.Min(numOpenExpansions, _managerData.unlockInvestments.Length - 1);
		return _managerData.unlockInvestments[idx];
	}

	/// <summary>
	/// Returns null, not an empty list, when the next investment's prerequisite is unmet. Otherwise
	/// it returns enabled, playable, incomplete expansions with data that have an adjacent
	/// expansion and met zone prerequisites.
	/// </summary>
	public List<ExpansionEntity> GetPurchasableExpansionEntities()
	{
		IProtoRequirement preReq = Instance.GetNextUnlockInvestment().unlockPreReq;
		if (preReq != null && preReq.NotMet())
		{
			return null;
		}

		List<ExpansionEntity> requestedExpansions = new List<ExpansionEntity>();

		foreach (ExpansionEntity entity in _expansionEntities.Values)
		{
			if (entity.enabled && entity.data != null && !entity.Unplayable 
				&& !entity.Complete && entity.HasAdjacentExpansion && entity.ZonePrereqsMet)
			{
				requestedExpansions.Add(entity);
			}
		}

		return requestedExpansions;
	}

	/// <summary>
	/// True only when an entity is registered at the cell and is complete.
	/// </summary>
	public bool IsExpansionUnlockedAt(int expansionX, int expansionZ)
	{
		ExpansionEntity entity = GetExpansionEntity(expansionX, expansionZ);

		bool complete = entity != null && entity.Complete;

		entity = null;
		return complete;
	}

	public bool IsExpansionUnlockedAt(Vector3 worldPos)
	{
		string expansionKey = GetExpansionKeyForWorldPoint(worldPos);

		ExpansionEntity expansionEntity = GetExpansionEntity(expansionKey);

		bool complete = expansionEntity != null && expansionEntity.Complete;

		expansionKey = null;
		expansionEntity = null;

		return complete;
	}

	/// <summary>
	/// Completes every expansion with data except Unplayable ones, passing true as the second
	/// argument, unlike the restore paths.
	/// </summary>
	public void TakeAllExpansions()
	{
		foreach (ExpansionEntity expansionEntity in _expansionEntities.Values)
		{
			if (expansionEntity.data != null)
			{
				if (expansionEntity.data.expansionType != LandExpansionType.Unplayable)
				{
					expansionEntity.CompleteExpansion(false, true, 0);
				}
			}
		}
	}

	public List<ExpansionEntity> GetUnlockedExpansionEntities()
	{
		List<ExpansionEntity> unlocked = new List<ExpansionEntity>();

		foreach (ExpansionEntity entity in _expansionEntities.Values)
		{
			if (entity.enabled && entity.data != null && entity.Complete)
			{
				unlocked.Add(entity);
			}
		}

		return unlocked;
	}

	/// <summary>
	/// Collects up to four registered orthogonal neighbours; a reach of 0 means Unplayable cells
	/// are not skipped.
	/// </summary>
	public List<ExpansionEntity> AdjacentExpansions(int x, int z)
	{
		List<ExpansionEntity> adjacent = new List<ExpansionEntity>(4);

		AddExpansionWithDeltaIfNotNull(adjacent, x, z, -1, 0, 0);
		AddExpansionWithDeltaIfNotNull(adjacent, x, z, 1, 0, 0);
		AddExpansionWithDeltaIfNotNull(adjacent, x, z, 0, -1, 0);
		AddExpansionWithDeltaIfNotNull(adjacent, x, z, 0, 1, 0);

		return adjacent;
	}

	void AddExpansionWithDeltaIfNotNull(List<ExpansionEntity> list, int startX, int startZ, int deltaX, int deltaZ, int searchReach)
	{
		ExpansionEntity entity = GetExpansionWithDelta(startX, startZ, deltaX, deltaZ, searchReach);

		if (entity != null)
		{
			list.Add(entity);
		}
	}

	/// <summary>
	/// Completed Unplayable neighbours do not count as playable land.
	/// </summary>
	public bool HasAdjacentUnlockedExpansion(int x, int z)
	{
		foreach (ExpansionEntity entity in AdjacentExpansions(x, z))
		{
			if (entity.Complete && entity.data.expansionType != LandExpansionType.Unplayable)
			{
				return true;
			}
		}

		return false;
	}

	public bool HasAdjacentUnlockedExpansion(Vector3 worldPos)
	{
		var xz = GetExpansionXZForWorldPoint(worldPos);
		return HasAdjacentUnlockedExpansion(xz.x, xz.z);
	}

	/// <summary>
	/// Counts as an edge when it has fewer than four registered neighbours, or when any neighbour
	/// is complete or Unplayable.
	/// </summary>
	public bool IsEdgeExpansion(int x, int z)
	{
		var neighbors = AdjacentExpansions(x, z);
		if (neighbors.Count < 4)
		{
			return true;
		}

		foreach (ExpansionEntity entity in neighbors)
		{
			if (entity.Complete || entity.data.expansionType == LandExpansionType.Unplayable)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// While searchReach is positive, an Unplayable neighbour is skipped and the search continues
	/// one more step in the same direction. For example, a reach of 2 can look past two Unplayable
	/// cells; a reach of 0 returns the direct neighbour.
	/// </summary>
	ExpansionEntity GetExpansionWithDelta(int startX, int startZ, int deltaX, int deltaZ, int searchReach)
	{
		ExpansionEntity entity = GetExpansionEntity(startX + deltaX, startZ + deltaZ);

		if (searchReach > 0 && entity != null && entity.data.expansionType == LandExpansionType.Unplayable)
		{
			entity = GetExpansionWithDelta(entity.X, entity.Z, deltaX, deltaZ, searchReach - 1);
		}

		return entity;
	}
	#endregion
}
