using System;
using System.Collections.Generic;
using UnityEngine;
using SimCity;

/// <summary>
/// Keeps the entities of the board: each has an id, the proto it was made from and its game
/// object, a child of this manager's object. Entities live in a dictionary by id and, once put on
/// the board (MoveEntity), in sets by proto id; the lookups by proto id, group, proto type and
/// component read those sets. Destroyed objects drop out of the sets as they are met.
/// The list of entities on the board (id, proto, position) is saved with the user blob and, on
/// restore, handed to SVEntityChunkManager to be built again.
/// The entities' object also carries the EntityTouchController that routes touches to them, as
/// the scene's Entities object did.
/// </summary>
[RequireComponent(typeof(EntityTouchController))]
public class SVEntitiesManager : MonoBehaviour, IUserBlobCallbacksBase, IUserBlobCallbacks2
{
	private const string ENTITIES_KEY = "e";
	private const string NEXT_ID_KEY = "n";
	private const string ID_KEY = "i";
	private const string PROTO_KEY = "p";
	private const string POS_X_KEY = "x";
	private const string POS_Y_KEY = "y";
	private const string POS_Z_KEY = "z";

	public static SVEntitiesManager Instance { get; private set; }

	private readonly Dictionary<string, SVEntity> _entitiesById = new Dictionary<string, SVEntity>();
	private readonly Dictionary<GameObject, SVEntity> _entitiesByObject = new Dictionary<GameObject, SVEntity>();
	private readonly Dictionary<string, HashSet<GameObject>> _worldEntitiesByProtoId = new Dictionary<string, HashSet<GameObject>>();
	private int _nextId = 1;

	public void Awake()
	{
		Instance = this;
		SVGameManager.Instance.RegisterComponentForUserBlob(this);
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	#region Creation

	/// <summary>
	/// Builds an entity of the given proto from its prefab at the given position, under the
	/// entities' object. The proto id is on its SVDataScript before the prefab's scripts wake, so
	/// their Awake can read the data. The entity has an id at once but is put on the board only by
	/// MoveEntity. Returns null when the prefab cannot be loaded.
	/// </summary>
	public static SVEntity CreateEntity(IProtoPrefab proto, Vector3 position, float scale = 1f)
	{
		return CreateEntity(proto, position, scale, null);
	}

	/// <summary>
	/// As CreateEntity, under a given id (a saved entity built again); a new id when id is null.
	/// </summary>
	public static SVEntity CreateEntity(IProtoPrefab proto, Vector3 position, float scale, string id)
	{
		if (proto == null || Instance == null)
		{
			return null;
		}
		GameObject prefab = SVAssetManager.Load<GameObject>(proto.prefab);
		if (prefab == null)
		{
			Debug.LogError("SVEntitiesManager: no prefab \"" + proto.prefab + "\" for " + proto.id);
			return null;
		}

		// Cloned inactive, so that no script wakes before the data script names its proto.
		bool prefabActive = prefab.activeSelf;
		prefab.SetActive(false);
		GameObject go = Instantiate(prefab, position, Quaternion.identity) as GameObject;
		prefab.SetActive(prefabActive);

		go.name = prefab.name;
		go.transform.parent = Instance.transform;
		go.transform.position = position;
		go.transform.localScale = go.transform.localScale * scale;

		SVDataScript dataScript = go.GetComponent<SVDataScript>();
		if (dataScript == null)
		{
			dataScript = go.AddComponent<SVDataScript>();
		}
		dataScript.ProtoInstanceName = proto.id;

		SVEntity entity = Instance.Register(go, proto.id, id);
		go.SetActive(true);
		return entity;
	}

	/// <summary>
	/// An empty object under the entities' object at the given position, not an entity.
	/// </summary>
	public static GameObject CreateGameObject(Vector3 position)
	{
		GameObject go = new GameObject("WorldObject");
		if (Instance != null)
		{
			go.transform.parent = Instance.transform;
		}
		go.transform.position = position;
		return go;
	}

	/// <summary>
	/// Puts the entity on the board where it now stands (an object not yet known, such as a
	/// stamped road, becomes an entity here). It then counts in the lookups and is saved.
	/// </summary>
	public void MoveEntity(GameObject entityObject)
	{
		if (entityObject == null)
		{
			return;
		}
		SVEntity entity;
		if (!_entitiesByObject.TryGetValue(entityObject, out entity))
		{
			SVDataScript dataScript = entityObject.GetComponent<SVDataScript>();
			entity = Register(entityObject, dataScript != null ? dataScript.ProtoInstanceName : null, null);
			if (entityObject.transform.parent == null)
			{
				entityObject.transform.parent = transform;
			}
		}
		else
		{
			SVDataScript dataScript = entityObject.GetComponent<SVDataScript>();
			if (dataScript != null && dataScript.ProtoInstanceName != entity.ProtoId)
			{
				RemoveFromWorld(entity);
				entity.ProtoId = dataScript.ProtoInstanceName;
			}
		}
		if (!entity.OnWorld && entity.ProtoId != null)
		{
			HashSet<GameObject> set;
			if (!_worldEntitiesByProtoId.TryGetValue(entity.ProtoId, out set))
			{
				set = new HashSet<GameObject>();
				_worldEntitiesByProtoId.Add(entity.ProtoId, set);
			}
			set.Add(entityObject);
		}
		entity.OnWorld = true;
	}

	/// <summary>
	/// Forgets every entity and destroys its object (the board is emptied before another city is
	/// loaded onto it).
	/// </summary>
	public void DestroyAllEntities()
	{
		foreach (SVEntity entity in _entitiesById.Values)
		{
			if (entity.GameObject != null)
			{
				Destroy(entity.GameObject);
			}
		}
		_entitiesById.Clear();
		_entitiesByObject.Clear();
		_worldEntitiesByProtoId.Clear();
		_nextId = 1;
	}

	private SVEntity Register(GameObject go, string protoId, string id)
	{
		if (string.IsNullOrEmpty(id) || _entitiesById.ContainsKey(id))
		{
			do
			{
				id = _nextId.ToString();
				_nextId++;
			}
			while (_entitiesById.ContainsKey(id));
		}
		else
		{
			int number;
			if (int.TryParse(id, out number) && number >= _nextId)
			{
				_nextId = number + 1;
			}
		}
		SVEntity entity = new SVEntity(id, protoId, go);
		_entitiesById[id] = entity;
		_entitiesByObject[go] = entity;
		return entity;
	}

	private void RemoveFromWorld(SVEntity entity)
	{
		HashSet<GameObject> set;
		if (entity.OnWorld && entity.ProtoId != null && _worldEntitiesByProtoId.TryGetValue(entity.ProtoId, out set))
		{
			set.Remove(entity.GameObject);
		}
		entity.OnWorld = false;
	}

	/// <summary>
	/// Drops the entities whose objects have been destroyed.
	/// </summary>
	private void Purge()
	{
		List<SVEntity> gone = null;
		foreach (SVEntity entity in _entitiesById.Values)
		{
			if (entity.GameObject == null)
			{
				if (gone == null)
				{
					gone = new List<SVEntity>();
				}
				gone.Add(entity);
			}
		}
		if (gone == null)
		{
			return;
		}
		foreach (SVEntity entity in gone)
		{
			_entitiesById.Remove(entity.Id);
			_entitiesByObject.Remove(entity.GameObject);
			HashSet<GameObject> set;
			if (entity.ProtoId != null && _worldEntitiesByProtoId.TryGetValue(entity.ProtoId, out set))
			{
				set.RemoveWhere(go => go == null);
				if (set.Count == 0)
				{
					_worldEntitiesByProtoId.Remove(entity.ProtoId);
				}
			}
		}
	}

	#endregion

	#region Lookups

	public string GetEntityIdByEntity(GameObject entityObject)
	{
		SVEntity entity;
		if (entityObject != null && _entitiesByObject.TryGetValue(entityObject, out entity))
		{
			return entity.Id;
		}
		return null;
	}

	public GameObject GetEntityByEntityId(string entityId)
	{
		SVEntity entity;
		if (entityId != null && _entitiesById.TryGetValue(entityId, out entity) && entity.GameObject != null)
		{
			return entity.GameObject;
		}
		return null;
	}

	/// <summary>
	/// Calls visitor once per proto id with the board's entities of that proto.
	/// </summary>
	public void VisitEntities(Action<string, HashSet<GameObject>> visitor)
	{
		Purge();
		foreach (KeyValuePair<string, HashSet<GameObject>> pair in new List<KeyValuePair<string, HashSet<GameObject>>>(_worldEntitiesByProtoId))
		{
			visitor(pair.Key, pair.Value);
		}
	}

	public static HashSet<GameObject> GetWorldEntitiesByProtoId(string protoId)
	{
		HashSet<GameObject> result = new HashSet<GameObject>();
		HashSet<GameObject> set;
		if (Instance != null && protoId != null && Instance._worldEntitiesByProtoId.TryGetValue(protoId, out set))
		{
			foreach (GameObject go in set)
			{
				if (go != null)
				{
					result.Add(go);
				}
			}
		}
		return result;
	}

	public static int GetNumEntitiesOnWorldById(string protoId)
	{
		return GetWorldEntitiesByProtoId(protoId).Count;
	}

	/// <summary>
	/// The board's entities whose proto belongs to the given group (house, business, ...).
	/// </summary>
	public static HashSet<GameObject> GetWorldEntitiesByGroupName(string groupName)
	{
		HashSet<GameObject> result = new HashSet<GameObject>();
		foreach (string protoId in GetUniqueWorldEntitiesByGroupName(groupName))
		{
			result.UnionWith(GetWorldEntitiesByProtoId(protoId));
		}
		return result;
	}

	public static int GetNumEntitiesOnWorldByGroupName(string groupName)
	{
		return GetWorldEntitiesByGroupName(groupName).Count;
	}

	/// <summary>
	/// The ids of the protos of the given group that have at least one entity on the board.
	/// </summary>
	public static HashSet<string> GetUniqueWorldEntitiesByGroupName(string groupName)
	{
		HashSet<string> result = new HashSet<string>();
		if (Instance == null)
		{
			return result;
		}
		Instance.Purge();
		foreach (KeyValuePair<string, HashSet<GameObject>> pair in Instance._worldEntitiesByProtoId)
		{
			if (pair.Value.Count == 0)
			{
				continue;
			}
			IProtoGrouped grouped = SVProtoDatabase.GetDataByTypeAndId<IProtoGrouped>(pair.Key);
			if (grouped != null && grouped.groupName == groupName)
			{
				result.Add(pair.Key);
			}
		}
		return result;
	}

	public static int GetNumUniqueWorldEntitiesByGroupName(string groupName)
	{
		return GetUniqueWorldEntitiesByGroupName(groupName).Count;
	}

	/// <summary>
	/// The board's entities whose proto record is a T.
	/// </summary>
	public static HashSet<GameObject> GetWorldEntitiesByType<T>() where T : class
	{
		HashSet<GameObject> result = new HashSet<GameObject>();
		if (Instance == null)
		{
			return result;
		}
		Instance.Purge();
		foreach (KeyValuePair<string, HashSet<GameObject>> pair in Instance._worldEntitiesByProtoId)
		{
			if (SVProtoDatabase.GetDataByTypeAndId<T>(pair.Key) != null)
			{
				result.UnionWith(pair.Value);
			}
		}
		return result;
	}

	/// <summary>
	/// The board's entities that carry a T.
	/// </summary>
	public static HashSet<GameObject> GetWorldEntitiesByComponent<T>() where T : Component
	{
		HashSet<GameObject> result = new HashSet<GameObject>();
		if (Instance == null)
		{
			return result;
		}
		Instance.Purge();
		foreach (HashSet<GameObject> set in Instance._worldEntitiesByProtoId.Values)
		{
			foreach (GameObject go in set)
			{
				if (go.GetComponent<T>() != null)
				{
					result.Add(go);
				}
			}
		}
		return result;
	}

	#endregion

	#region IUserBlobCallbacks2

	public BlobSaveDictionary GetBlobDataToSave()
	{
		Purge();
		BlobSaveDictionary dict = new BlobSaveDictionary();
		BlobSaveList list = new BlobSaveList();
		foreach (SVEntity entity in _entitiesById.Values)
		{
			if (!entity.OnWorld || string.IsNullOrEmpty(entity.ProtoId))
			{
				continue;
			}
			Vector3 position = entity.GameObject.transform.position;
			BlobSaveDictionary entry = new BlobSaveDictionary();
			entry.Add(ID_KEY, entity.Id);
			entry.Add(PROTO_KEY, entity.ProtoId);
			entry.Add(POS_X_KEY, position.x);
			entry.Add(POS_Y_KEY, position.y);
			entry.Add(POS_Z_KEY, position.z);
			list.Add(entry);
		}
		dict.Add(ENTITIES_KEY, list);
		dict.Add(NEXT_ID_KEY, _nextId);
		return dict;
	}

	/// <summary>
	/// Empties the board and builds the saved entities again through SVEntityChunkManager.
	/// </summary>
	public void RestoreFromBlobData(Dictionary<string, object> membersAndValues)
	{
		DestroyAllEntities();
		_nextId = Math.Max(1, WellezoUtil.GetOrDefaultInt32(membersAndValues, NEXT_ID_KEY, 1));

		List<SVEntityChunkManager.EntityRecord> records = new List<SVEntityChunkManager.EntityRecord>();
		object entries;
		if (membersAndValues.TryGetValue(ENTITIES_KEY, out entries) && entries is System.Collections.IEnumerable)
		{
			foreach (object item in (System.Collections.IEnumerable)entries)
			{
				Dictionary<string, object> entry = item as Dictionary<string, object>;
				if (entry == null && item is BlobSaveDictionary)
				{
					entry = BlobSaveCollectionsUtil.ConvertBlobSaveDictionaryToDictionary((BlobSaveDictionary)item);
				}
				if (entry == null)
				{
					continue;
				}
				SVEntityChunkManager.EntityRecord record = new SVEntityChunkManager.EntityRecord();
				record.Id = WellezoUtil.GetOrDefaultString(entry, ID_KEY, null);
				record.ProtoId = WellezoUtil.GetOrDefaultString(entry, PROTO_KEY, null);
				record.Position = new Vector3(ToFloat(entry, POS_X_KEY), ToFloat(entry, POS_Y_KEY), ToFloat(entry, POS_Z_KEY));
				records.Add(record);
			}
		}

		if (SVEntityChunkManager.Instance != null)
		{
			SVEntityChunkManager.Instance.LoadEntities(records);
		}
	}

	private static float ToFloat(Dictionary<string, object> entry, string key)
	{
		object value;
		if (entry.TryGetValue(key, out value) && value != null)
		{
			return Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
		}
		return 0f;
	}

	#endregion
}
