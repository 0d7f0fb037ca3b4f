using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the saved entities of a city onto the board through SVEntitiesManager. Entities whose
/// proto is gone, or refunded as obsolete, are skipped.
/// AllEntitiesLoaded is false from the start of a load until it is done;
/// LoadAddedEntitiesComplete is raised then, one frame after the entities were built, so that
/// their scripts have run Start (where many subscribe to it) first. Each entity built is announced
/// with EntityDidLoadWithPin (its id as the pin).
/// </summary>
public class SVEntityChunkManager : MonoBehaviour
{
	/// <summary>
	/// One saved entity: its id, proto and position.
	/// </summary>
	public class EntityRecord
	{
		public string Id;
		public string ProtoId;
		public Vector3 Position;
	}

	public static event Action LoadAddedEntitiesComplete;

	public static bool AllEntitiesLoaded { get; private set; }

	public static SVEntityChunkManager Instance { get; private set; }

	private Coroutine _loading;

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>
	/// Builds the given entities and puts them on the board; an empty list still completes a load.
	/// </summary>
	public void LoadEntities(IList<EntityRecord> records)
	{
		if (_loading != null)
		{
			StopCoroutine(_loading);
		}
		AllEntitiesLoaded = false;
		// The entities' touch controller gives up its slot when the city switches (the scene's Entities object was
		// the city's own); enabled again, it takes the slot for the city coming on the board.
		if (EntityTouchController.Instance == null && SVEntitiesManager.Instance != null)
		{
			EntityTouchController touch = SVEntitiesManager.Instance.GetComponent<EntityTouchController>();
			touch.enabled = false;
			touch.enabled = true;
		}
		_loading = StartCoroutine(LoadEntitiesCoroutine(new List<EntityRecord>(records)));
	}

	/// <summary>
	/// Removes every entity from the board; the board counts as not loaded until the next load.
	/// </summary>
	public void UnloadAllEntities()
	{
		if (_loading != null)
		{
			StopCoroutine(_loading);
			_loading = null;
		}
		AllEntitiesLoaded = false;
		if (SVEntitiesManager.Instance != null)
		{
			SVEntitiesManager.Instance.DestroyAllEntities();
		}
	}

	private IEnumerator LoadEntitiesCoroutine(List<EntityRecord> records)
	{
		ObsoleteEntityChecker obsolete = new ObsoleteEntityChecker();
		foreach (EntityRecord record in records)
		{
			if (string.IsNullOrEmpty(record.ProtoId) || obsolete.IsObsoleteProtoId(record.ProtoId))
			{
				continue;
			}
			IProtoPrefab proto = SVProtoDatabase.GetDataByTypeAndId<IProtoPrefab>(record.ProtoId);
			if (proto == null)
			{
				Debug.LogError("SVEntityChunkManager: no proto " + record.ProtoId + " for saved entity " + record.Id);
				continue;
			}
			SVEntity entity = SVEntitiesManager.CreateEntity(proto, record.Position, 1f, record.Id);
			if (entity != null)
			{
				SVEntitiesManager.Instance.MoveEntity(entity.GameObject);
				SVEngineNotifications.RaiseEntityDidLoadWithPin(entity.GameObject, record.Id);
			}
		}

		// One frame for the new entities' Start.
		yield return null;

		_loading = null;
		AllEntitiesLoaded = true;
		if (LoadAddedEntitiesComplete != null)
		{
			LoadAddedEntitiesComplete();
		}
	}
}
