using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Builds the game board and brings the player's city onto it. Awake makes the board's parts
/// (obstruction map, ground, entities and their loader, visit mode, the street grid from its
/// prefab Board/WorldCellManager, peep and vehicle paths, traffic, areas of effect, mesh merging
/// and particle batching) and one ExpansionEntity per plot of land the game data gives the board.
/// Start, once the whole start is up, makes the rest of the game scene from its prefabs: the main
/// camera (Scene/MainCamera) and the game states (Scene/GameStates, whose Warehouse enters play).
/// Its startup step, once the device is signed in (SVZDKInitializer), syncs the save with the
/// cloud, then loads the user blob: a returning player's saved entities come back through
/// SVEntitiesManager's restore; a new player gets the board's starting entities from the game
/// data (none when it lists none).
/// GameWillLoad is raised when the load starts, GameDidLoad once the entities are on the board
/// (the goals then start listening); the loading screen is up until then.
/// The board is the one whose land expansions the game data holds
/// (ProtoLandExpansionManagerData "LandExpansionManager_" + id); CurrentGameboardId is set once
/// it is known.
/// </summary>
public class GameboardManager : MonoBehaviour
{
	private const string kExpansionManagerPrefix = "LandExpansionManager_";
	private const string kDefaultGameboardId = "Default";
	/// <summary>
	/// The setting (followed by the board id) listing a new city's entities as
	/// "protoId x z" entries separated by ';' (positions in tiles, times tileSize in the world).
	/// </summary>
	private const string kStartingEntitiesSettingPrefix = "StartingEntities_";

	public static GameboardManager Instance { get; private set; }

	public static string CurrentGameboardId { get; private set; }

	private GameObject _board;

	private void Awake()
	{
		Instance = this;
		CurrentGameboardId = FindGameboardId();
		new GameObject("LoadingScreen").AddComponent<LoadingScreenController>();

		_board = new GameObject("Gameboard");
		AddBoardPart<SVObstructionManager>("ObstructionManager");
		AddBoardPart<Heightmap>("Heightmap");
		AddBoardPart<SVEntitiesManager>("Entities");
		AddBoardPart<SVEntityChunkManager>("EntityChunkManager");
		AddBoardPart<SVVisitModeManager>("VisitModeManager");
		AddBoardPrefab("Board/WorldCellManager");
		AddBoardPart<PeepPathManager>("PeepPathManager");
		AddBoardPart<VehiclePathManager>("VehiclePathManager");
		AddBoardPart<TrafficManager>("TrafficManager");
		AddBoardPart<AreaOfEffectManager>("AreaOfEffectManager").gameObject.AddComponent<AreaOfEffectInitializer>();
		AddBoardPart<MeshMergeManager>("MeshMergeManager");
		AddBoardPart<ParticleBatchManager>("ParticleBatchManager");
		CreateExpansionEntities();

		SVStartupManager.AddInitializer(StartupInitializer, new object[] { typeof(SVZDKInitializer) });
	}

	/// <summary>
	/// Once every manager of the start is up: the scene's camera over the board, the game
	/// states (whose Warehouse enters play, which shows play's HUD) and the placement controllers.
	/// </summary>
	private void Start()
	{
		AddScenePrefab("Scene/MainCamera");
		AddScenePrefab("Scene/GameStates");
		AddScenePrefab("Scene/PlacementControllers");
	}

	private void OnDestroy()
	{
		SVEntityChunkManager.LoadAddedEntitiesComplete -= OnEntitiesLoaded;
		if (Instance == this)
		{
			Instance = null;
			CurrentGameboardId = null;
		}
		if (_board != null)
		{
			Destroy(_board);
		}
	}

	private T AddBoardPart<T>(string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.parent = _board.transform;
		return go.AddComponent<T>();
	}

	// A board part that the scene held with its serialized settings, from its prefab.
	private GameObject AddBoardPrefab(string path)
	{
		GameObject go = AddScenePrefab(path);
		if (go != null)
		{
			go.transform.parent = _board.transform;
		}
		return go;
	}

	private static GameObject AddScenePrefab(string path)
	{
		GameObject prefab = SVAssetManager.Load<GameObject>(path);
		if (prefab == null)
		{
			Debug.LogError("GameboardManager: no prefab " + path);
			return null;
		}
		GameObject go = (GameObject)Instantiate(prefab);
		go.name = prefab.name;
		return go;
	}

	private static string FindGameboardId()
	{
		if (SVProtoDatabase.instance == null)
		{
			return kDefaultGameboardId;
		}
		List<string> ids = new List<string>(SVProtoDatabase.GetDataByType<ProtoLandExpansionManagerData>().Keys);
		ids.Sort(StringComparer.Ordinal);
		foreach (string id in ids)
		{
			if (id.StartsWith(kExpansionManagerPrefix, StringComparison.Ordinal))
			{
				return id.Substring(kExpansionManagerPrefix.Length);
			}
		}
		return kDefaultGameboardId;
	}

	private void CreateExpansionEntities()
	{
		if (SVProtoDatabase.instance == null)
		{
			return;
		}
		ProtoLandExpansionManagerData managerData = SVProtoDatabase.GetDataByTypeAndId<ProtoLandExpansionManagerData>(ProtoLandExpansionManagerData.GetKeyForGameboardId(CurrentGameboardId));
		if (managerData == null || managerData.expansionData == null)
		{
			Debug.LogWarning("GameboardManager: no land expansions for board " + CurrentGameboardId);
			return;
		}
		GameObject parent = new GameObject("Expansions");
		parent.transform.parent = _board.transform;
		foreach (ProtoLandExpansion expansion in managerData.expansionData)
		{
			GameObject go = new GameObject("Expansion " + expansion.key);
			go.transform.parent = parent.transform;
			ExpansionEntity entity = go.AddComponent<ExpansionEntity>();
			entity.Key = expansion.key;
		}
	}

	private IEnumerator StartupInitializer()
	{
		SVEngineNotifications.RaiseGameWillLoad();
		if (SVProtoDatabase.instance != null && SVProtoDatabase.instance.protoDB != null && SVProtoDatabase.instance.protoDB.datas != null)
		{
			Debug.Log("GameboardManager: game data loaded, " + SVProtoDatabase.instance.protoDB.datas.Count + " records");
		}
		SVEntityChunkManager.LoadAddedEntitiesComplete += OnEntitiesLoaded;

		// The cloud may hold a newer save of this player (another device); the sync puts the
		// save to play on the device before it is read.
		SVCloudSyncV3 cloudSync = FindObjectOfType<SVCloudSyncV3>();
		if (cloudSync != null && cloudSync.IsEnabled && !string.IsNullOrEmpty(SVGameManager.PlayerIDString) && SVGameManager.PlayerIDString != "0")
		{
			bool syncing = true;
			cloudSync.Sync(delegate(SVCloudSyncV3.SyncResult result)
			{
				Debug.Log("GameboardManager: cloud sync " + result);
				syncing = false;
			});
			while (syncing)
			{
				yield return null;
			}
		}

		if (SVGameManager.Instance.LoadUserBlob())
		{
			Debug.Log("GameboardManager: loading the saved city of player " + SVGameManager.PlayerIDString);
		}
		else
		{
			List<SVEntityChunkManager.EntityRecord> records = GetStartingEntities();
			Debug.Log("GameboardManager: starting a new city with " + records.Count + " entities");
			SVEntityChunkManager.Instance.LoadEntities(records);
		}
	}

	private void OnEntitiesLoaded()
	{
		SVEntityChunkManager.LoadAddedEntitiesComplete -= OnEntitiesLoaded;
		int count = 0;
		SVEntitiesManager.Instance.VisitEntities(delegate(string protoId, HashSet<GameObject> entities)
		{
			count += entities.Count;
		});
		Debug.Log("GameboardManager: board " + CurrentGameboardId + " loaded with " + count + " entities");
		// The goals' hooks count what is done on the board from now on.
		if (GoalsManager.Instance != null)
		{
			GoalsManager.Instance.StartListening();
		}
		SVEngineNotifications.RaiseGameDidLoad();
	}

	private static List<SVEntityChunkManager.EntityRecord> GetStartingEntities()
	{
		List<SVEntityChunkManager.EntityRecord> records = new List<SVEntityChunkManager.EntityRecord>();
		// Optional: a board may start empty.
		ProtoSetting setting = SVProtoDatabase.instance != null ? SVProtoDatabase.GetDataByTypeAndId<ProtoSetting>(kStartingEntitiesSettingPrefix + CurrentGameboardId) : null;
		if (setting == null || string.IsNullOrEmpty(setting.stringValue))
		{
			return records;
		}
		foreach (string entry in setting.stringValue.Split(';'))
		{
			string[] parts = entry.Trim().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0)
			{
				continue;
			}
			float x, z;
			if (parts.Length != 3
				|| !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
				|| !float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z))
			{
				Debug.LogError("GameboardManager: bad starting entity \"" + entry + "\" in " + setting.id);
				continue;
			}
			SVEntityChunkManager.EntityRecord record = new SVEntityChunkManager.EntityRecord();
			record.ProtoId = parts[0];
			record.Position = new Vector3(x, 0f, z) * SVObstructionManager.tileSize;
			records.Add(record);
		}
		return records;
	}
}
