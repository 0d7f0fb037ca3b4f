using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The game data, loaded once from the shipped database file (Resources/ProtoDatabase.bytes, loaded
/// through SVAssetManager and read through SVProtoSerializer2) and looked up by id and by type.
/// Records are keyed by their id; lookups by type include every record assignable to it,
/// interfaces included.
/// </summary>
public class SVProtoDatabase
{
	/// <summary>
	/// Resources path of the database file (src/Resources/ProtoDatabase.bytes).
	/// </summary>
	public const string DATABASE_RESOURCE_PATH = "ProtoDatabase";

	private static SVProtoDatabase _instance;

	/// <summary>
	/// The loaded database, loaded from the resource on first use. GameProtoDatabaseLoader clears it
	/// when it is destroyed, so the next use loads it again.
	/// </summary>
	public static SVProtoDatabase instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = LoadFromResources();
			}
			return _instance;
		}
		set
		{
			_instance = value;
		}
	}

	public ProtoDatabase protoDB;

	private readonly Dictionary<Type, object> _typeCache = new Dictionary<Type, object>();
	private readonly Dictionary<Type, object> _soTypeCache = new Dictionary<Type, object>();

	public SVProtoDatabase(ProtoDatabase database)
	{
		this.protoDB = database;
		if (database != null && database.datas != null)
		{
			// A record without an id of its own takes the key it is stored under.
			foreach (KeyValuePair<string, ProtoData> entry in database.datas)
			{
				if (entry.Value != null && string.IsNullOrEmpty(entry.Value.id))
				{
					entry.Value.id = entry.Key;
				}
			}
		}
	}

	/// <summary>
	/// Reads a database file's bytes through the precompiled serializer.
	/// </summary>
	public static SVProtoDatabase LoadFromBytes(byte[] bytes)
	{
		using (MemoryStream stream = new MemoryStream(bytes))
		{
			ProtoDatabase database = (ProtoDatabase)new SVProtoSerializer2().Deserialize(stream, null, typeof(ProtoDatabase));
			return new SVProtoDatabase(database);
		}
	}

	private static SVProtoDatabase LoadFromResources()
	{
		TextAsset asset = SVAssetManager.Load<TextAsset>(DATABASE_RESOURCE_PATH);
		if (asset == null || asset.bytes == null)
		{
			Debug.LogError("SVProtoDatabase: no database resource at " + DATABASE_RESOURCE_PATH);
			return new SVProtoDatabase(null);
		}
		try
		{
			return LoadFromBytes(asset.bytes);
		}
		catch (Exception e)
		{
			Debug.LogError("SVProtoDatabase: failed to read " + DATABASE_RESOURCE_PATH + ": " + e);
			return new SVProtoDatabase(null);
		}
	}

	private ProtoData Find(string id)
	{
		ProtoData data = null;
		if (id != null && protoDB != null && protoDB.datas != null)
		{
			protoDB.datas.TryGetValue(id, out data);
		}
		return data;
	}

	/// <summary>
	/// The record with this id if it is a T, otherwise null (default).
	/// </summary>
	public static T GetDataByTypeAndId<T>(string id)
	{
		ProtoData data = instance.Find(id);
		if (data is T)
		{
			return (T)(object)data;
		}
		return default(T);
	}

	/// <summary>
	/// Every record that is a T, by id. With canCache the same dictionary is returned on later
	/// calls, so callers must not change it.
	/// </summary>
	public static Dictionary<string, T> GetDataByType<T>(bool canCache = false)
	{
		SVProtoDatabase db = instance;
		object cached;
		if (canCache && db._typeCache.TryGetValue(typeof(T), out cached))
		{
			return (Dictionary<string, T>)cached;
		}
		Dictionary<string, T> result = new Dictionary<string, T>();
		if (db.protoDB != null && db.protoDB.datas != null)
		{
			foreach (KeyValuePair<string, ProtoData> entry in db.protoDB.datas)
			{
				if (entry.Value is T)
				{
					result[entry.Key] = (T)(object)entry.Value;
				}
			}
		}
		if (canCache)
		{
			db._typeCache[typeof(T)] = result;
		}
		return result;
	}

	/// <summary>
	/// Same records as GetDataByType, in an SODictionary.
	/// </summary>
	public static SODictionary<T> GetSODictionaryByType<T>(bool canCache = false)
	{
		SVProtoDatabase db = instance;
		object cached;
		if (canCache && db._soTypeCache.TryGetValue(typeof(T), out cached))
		{
			return (SODictionary<T>)cached;
		}
		SODictionary<T> result = new SODictionary<T>();
		foreach (KeyValuePair<string, T> entry in GetDataByType<T>(false))
		{
			result[entry.Key] = entry.Value;
		}
		if (canCache)
		{
			db._soTypeCache[typeof(T)] = result;
		}
		return result;
	}

	/// <summary>
	/// The setting record with this name, or null (logged) when the data has none.
	/// </summary>
	public static ProtoSetting GetSetting(string name)
	{
		ProtoSetting setting = GetDataByTypeAndId<ProtoSetting>(name);
		if (setting == null)
		{
			Debug.LogError("SVProtoDatabase: missing setting " + name);
		}
		return setting;
	}

	/// <summary>
	/// The level record for a player level, or null when the data has none.
	/// </summary>
	public static ProtoLevel GetProtoLevelForLevel(int level)
	{
		foreach (ProtoLevel protoLevel in GetDataByType<ProtoLevel>(true).Values)
		{
			if (protoLevel.level == level)
			{
				return protoLevel;
			}
		}
		return null;
	}
}
