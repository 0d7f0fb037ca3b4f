using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The city's vehicles: spawns them (from a pool per prefab), lets the ambient cars drive from one
/// road tile to another, and takes back a vehicle once it has nothing more to do.
///
/// Ambient cars: while spawning is allowed, one car at a time is added every SPAWN_INTERVAL
/// seconds until the city has as many as its road count allows (ProtoVehicleCount: the car count
/// of the largest road count not above the city's), capped by the performance level's numCars.
/// A car starts on a random road tile, drives to another one at least MIN_TRIP_TILES away and is
/// taken back when it arrives (or finds no way).
///
/// Vehicles spawned for others (the job board van, a setpiece's vehicle) are taken back when the
/// interactions they were given are over.
/// </summary>
public class TrafficManager : MonoBehaviourSingleton<TrafficManager>
{
	public const float SPAWN_INTERVAL = 2f;
	public const int MIN_TRIP_TILES = 6;
	public const float FADE_TIME = 0.5f;

	/// <summary>
	/// The steering grid the vehicles steer on (the vehicle path manager's, else any, when not
	/// set).
	/// </summary>
	public SteeringGridComponent steeringGridComponent;

	/// <summary>
	/// The material a vehicle fades in and out with (copied per vehicle through MaterialPool).
	/// </summary>
	public Material fadeMaterial;

	private bool _disableSpawningVehicles;
	private float _nextSpawnTime;
	private readonly List<Vehicle> _activeVehicles = new List<Vehicle>();
	private readonly HashSet<Vehicle> _ambientVehicles = new HashSet<Vehicle>();
	private readonly Dictionary<string, Stack<Vehicle>> _pool = new Dictionary<string, Stack<Vehicle>>();
	private Transform _container;

	public static TrafficManager Instance
	{
		get { return Singleton; }
	}

	/// <summary>
	/// While set no ambient car is spawned, and those driving are taken back.
	/// </summary>
	public bool DisableSpawningVehicles
	{
		get { return _disableSpawningVehicles; }
		set
		{
			_disableSpawningVehicles = value;
			if (value)
			{
				foreach (Vehicle vehicle in new List<Vehicle>(_ambientVehicles))
				{
					Despawn(vehicle);
				}
			}
		}
	}

	void Awake()
	{
		_container = new GameObject("Vehicles").transform;
		_container.parent = transform;
		if (fadeMaterial == null)
		{
			fadeMaterial = new Material(Shader.Find("SimCity/Fade Transparent"));
			fadeMaterial.name = "VehicleFade";
		}
	}

	void Start()
	{
		if (steeringGridComponent == null && VehiclePathManager.Instance != null)
		{
			steeringGridComponent = VehiclePathManager.Instance.GetComponentInChildren<SteeringGridComponent>();
		}
		if (steeringGridComponent == null)
		{
			steeringGridComponent = SVSingleton<SteeringGridComponent>.Get();
		}
	}

	/// <summary>
	/// A vehicle of that kind standing at the position, ready to be given interactions; null when
	/// its prefab cannot be loaded.
	/// </summary>
	public Vehicle SpawnVehicle(ProtoVehicle vehicleData, Vector3 position)
	{
		if (vehicleData == null || string.IsNullOrEmpty(vehicleData.prefab))
		{
			return null;
		}
		if (steeringGridComponent == null)
		{
			Start();
			if (steeringGridComponent == null)
			{
				Debug.LogError("TrafficManager: no steering grid to drive on");
				return null;
			}
		}

		Vehicle vehicle = null;
		Stack<Vehicle> pooled;
		if (_pool.TryGetValue(vehicleData.prefab, out pooled))
		{
			while (vehicle == null && pooled.Count > 0)
			{
				vehicle = pooled.Pop();
			}
		}
		if (vehicle == null)
		{
			GameObject prefab = SVAssetManager.Load<GameObject>(vehicleData.prefab);
			if (prefab == null)
			{
				Debug.LogError("TrafficManager: no vehicle prefab " + vehicleData.prefab);
				return null;
			}
			GameObject go = Instantiate(prefab, position, Quaternion.identity) as GameObject;
			go.transform.parent = _container;
			vehicle = go.GetComponent<Vehicle>();
			if (vehicle == null)
			{
				Debug.LogError("TrafficManager: prefab " + vehicleData.prefab + " has no Vehicle");
				Destroy(go);
				return null;
			}
			vehicle.PoolName = vehicleData.prefab;
			vehicle.GetComponent<InteractionController>().InteractionComplete += HandleInteractionComplete;
		}

		vehicle.transform.position = position;
		vehicle.gameObject.SetActive(true);
		vehicle.OnSpawn(vehicleData);
		_activeVehicles.Add(vehicle);
		return vehicle;
	}

	/// <summary>
	/// Takes back every vehicle standing on the cell (a road taken away under it).
	/// </summary>
	public void DespawnVehiclesInCell(WorldCell cell)
	{
		WorldCellManager cells = WorldCellManager.Instance;
		if (cells == null)
		{
			return;
		}
		foreach (Vehicle vehicle in new List<Vehicle>(_activeVehicles))
		{
			if (vehicle != null && cells.GetWorldCellAtIsoCoordinates(vehicle.transform.position) == cell)
			{
				Despawn(vehicle);
			}
		}
	}

	private void Despawn(Vehicle vehicle)
	{
		_activeVehicles.Remove(vehicle);
		_ambientVehicles.Remove(vehicle);
		if (vehicle == null)
		{
			return;
		}
		vehicle.OnDespawn();
		vehicle.gameObject.SetActive(false);
		Stack<Vehicle> pooled;
		if (!_pool.TryGetValue(vehicle.PoolName, out pooled))
		{
			pooled = new Stack<Vehicle>();
			_pool[vehicle.PoolName] = pooled;
		}
		pooled.Push(vehicle);
	}

	/// <summary>
	/// A vehicle whose last interaction is over, with none queued, goes back to the pool (at the
	/// end of the frame, after the interaction's own callbacks).
	/// </summary>
	private void HandleInteractionComplete(Interaction interaction, GameObject actor)
	{
		Vehicle vehicle = actor != null ? actor.GetComponent<Vehicle>() : null;
		if (vehicle != null && _activeVehicles.Contains(vehicle))
		{
			StartCoroutine(DespawnWhenIdle(vehicle));
		}
	}

	private IEnumerator DespawnWhenIdle(Vehicle vehicle)
	{
		yield return new WaitForEndOfFrame();
		if (vehicle != null && _activeVehicles.Contains(vehicle)
			&& vehicle.GetComponent<InteractionController>().CurrentInteraction == null)
		{
			Despawn(vehicle);
		}
	}

	#region Ambient traffic

	void Update()
	{
		_activeVehicles.RemoveAll(v => v == null);
		if (_disableSpawningVehicles || !SVEntityChunkManager.AllEntitiesLoaded || Time.time < _nextSpawnTime)
		{
			return;
		}
		_nextSpawnTime = Time.time + SPAWN_INTERVAL;
		if (_ambientVehicles.Count < GetCarLimit())
		{
			SpawnAmbientCar();
		}
	}

	private List<WorldCell> GetRoadCells()
	{
		List<WorldCell> roads = new List<WorldCell>();
		WorldCellManager cells = WorldCellManager.Instance;
		if (cells == null || cells.StreetTiles == null)
		{
			return roads;
		}
		for (int x = 0; x < cells.Dimensions.x; x++)
		{
			for (int z = 0; z < cells.Dimensions.z; z++)
			{
				if (cells.StreetTiles[x, z] != null)
				{
					roads.Add(new WorldCell(x, z));
				}
			}
		}
		return roads;
	}

	private int GetCarLimit()
	{
		int roadCount = GetRoadCells().Count;
		int cars = 0;
		int bestRoads = -1;
		Dictionary<string, ProtoVehicleCount> counts = null;
		try
		{
			counts = SVProtoDatabase.GetDataByType<ProtoVehicleCount>(true);
		}
		catch (System.Exception)
		{
			// No game data loaded yet.
		}
		if (counts != null)
		{
			foreach (ProtoVehicleCount count in counts.Values)
			{
				if (count.roadCountToCarCount == null)
				{
					continue;
				}
				foreach (KeyValuePair<int, int> pair in count.roadCountToCarCount)
				{
					if (pair.Key <= roadCount && pair.Key > bestRoads)
					{
						bestRoads = pair.Key;
						cars = pair.Value;
					}
				}
			}
		}
		return Mathf.Min(cars, CityDefconManager.Instance.GetCityDefconValues().numCars);
	}

	/// <summary>
	/// A car the player's level allows, picked by the cars' weights.
	/// </summary>
	private ProtoVehicle PickCar()
	{
		List<ProtoVehicle> cars = new List<ProtoVehicle>();
		float totalWeight = 0f;
		int level = SVLevelManager.Instance != null ? SVLevelManager.Instance.Level : 0;
		foreach (ProtoVehicle vehicle in SVProtoDatabase.GetDataByType<ProtoVehicle>(true).Values)
		{
			if (vehicle.vehicleType == eVehicleType.kCar && vehicle.levelLock <= level && vehicle.weight > 0f)
			{
				cars.Add(vehicle);
				totalWeight += vehicle.weight;
			}
		}
		if (cars.Count == 0)
		{
			return null;
		}
		cars.Sort((a, b) => string.CompareOrdinal(a.id, b.id));
		float roll = Random.Range(0f, totalWeight);
		foreach (ProtoVehicle car in cars)
		{
			roll -= car.weight;
			if (roll <= 0f)
			{
				return car;
			}
		}
		return cars[cars.Count - 1];
	}

	private void SpawnAmbientCar()
	{
		List<WorldCell> roads = GetRoadCells();
		if (roads.Count < 2)
		{
			return;
		}
		ProtoVehicle car = PickCar();
		if (car == null)
		{
			return;
		}
		WorldCell start = roads[Random.Range(0, roads.Count)];
		List<WorldCell> far = roads.FindAll(c => Mathf.Abs(c.X - start.X) + Mathf.Abs(c.Z - start.Z) >= MIN_TRIP_TILES);
		if (far.Count == 0)
		{
			return;
		}
		WorldCell end = far[Random.Range(0, far.Count)];

		WorldCellManager cells = WorldCellManager.Instance;
		Vehicle vehicle = SpawnVehicle(car, cells.GetWorldPosition(start));
		if (vehicle == null)
		{
			return;
		}
		_ambientVehicles.Add(vehicle);
		vehicle.FadeIn(FADE_TIME);
		vehicle.RunInteraction(new AmbientDrive(cells.GetWorldPosition(end)));
	}

	/// <summary>
	/// Drives to the destination and fades out there.
	/// </summary>
	private class AmbientDrive : Interaction
	{
		private readonly Vector3 _destination;

		public AmbientDrive(Vector3 destination)
		{
			_destination = destination;
		}

		public override IEnumerator Run(InteractionController controller)
		{
			Vehicle vehicle = controller.GetComponent<Vehicle>();
			yield return controller.StartCoroutine(vehicle.Navigation.MoveToPositionBlocking(_destination));
			vehicle.FadeOut(FADE_TIME);
			yield return new WaitForSeconds(FADE_TIME);
		}
	}

	#endregion
}
