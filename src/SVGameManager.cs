using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Core.UnityUtil;

/// <summary>
/// Keeps the player's id and the user blob: the save of everything that registered for it.
/// Each component that implements IUserBlobCallbacks2 registers in its Awake. A save asks every
/// live registered component for its data and stores them, under each one's key, in one JSON
/// blob with the progress values and the cloud-sync metadata; the blob is written through
/// SVBlobIO("UserBlob") into the data folder and handed to cloud sync. Loading reads that blob
/// and gives each component its data back: those already registered at once, those that register
/// later (the buildings of the restored board) at the end of the frame they were made in.
/// A component's key is its UniqueIdentifier when it has one; on an entity it is the entity id
/// with the component's type; otherwise its type.
/// Saves wait while a pause handle is held, and nothing is saved before the blob was loaded or
/// after it was reset, so a save cannot overwrite a city that has not come up yet.
/// </summary>
public partial class SVGameManager : MonoBehaviour
{
	public const string kUserBlobName = "UserBlob";

	private const string kPlayerIdPrefsKey = "SVGameManager.PlayerId";
	private const string kNoPlayerId = "0";

	private const string kMetaDataKey = "MetaData";
	private const string kProgressKey = "Progress";
	private const string kSubProgressKey = "SubProgress";
	private const string kComponentsKey = "Components";
	private const string kSavedAtKey = "SavedAt";

	private static SVGameManager _instance;

	private readonly List<IUserBlobCallbacks2> _registered = new List<IUserBlobCallbacks2>();
	private readonly HashSet<IUserBlobCallbacks2> _waitingForRestore = new HashSet<IUserBlobCallbacks2>();
	private IUserBlobProgressCallbacks _progressCallbacks;

	/// <summary>Saved data not yet handed back, by component key.</summary>
	private Dictionary<string, object> _pendingComponentData;
	/// <summary>The metadata of the blob last read or written, so save history carries on.</summary>
	private Dictionary<string, object> _lastMetaData;

	private bool _blobLoaded;
	private bool _saveRequested;

	public static SVGameManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = SceneSingleton.FindOrCreate<SVGameManager>("SVGameManager");
			}
			return _instance;
		}
	}

	#region Player id

	/// <summary>The signed-in player's id; "0" while nobody has signed in on this device.</summary>
	public static string PlayerIDString
	{
		get { return PlayerPrefs.GetString(kPlayerIdPrefsKey, kNoPlayerId); }
	}

	/// <summary>The player id as a number; 0 when it is not numeric.</summary>
	public static long PlayerID
	{
		get
		{
			long id;
			return long.TryParse(PlayerIDString, out id) ? id : 0;
		}
	}

	/// <summary>Switches to the given player and remembers it for the next start.</summary>
	public static void SetPlayerId(string playerId)
	{
		PlayerPrefs.SetString(kPlayerIdPrefsKey, string.IsNullOrEmpty(playerId) ? kNoPlayerId : playerId);
		PlayerPrefs.Save();
	}

	#endregion

	#region Registration

	public void RegisterComponentForUserBlob(IUserBlobCallbacks2 component)
	{
		if (component == null || _registered.Contains(component))
		{
			return;
		}
		_registered.Add(component);
		_waitingForRestore.Add(component);
	}

	/// <summary>The source of the progress values and details saved with the blob.</summary>
	public void RegisterForUserBlobProgress(IUserBlobProgressCallbacks progressCallbacks)
	{
		_progressCallbacks = progressCallbacks;
	}

	#endregion

	#region Saving

	/// <summary>Asks for a save; requests made in one frame are written once, at its end.</summary>
	public static void RequestSaveUserBlob()
	{
		Instance._saveRequested = true;
	}

	/// <summary>Pauses saving until the handle is disposed.</summary>
	public static IDisposable GetBlobSavePauseHandle()
	{
		return SVBlobSerializer.GetBlobSavePauseHandle();
	}

	/// <summary>
	/// Forgets the saved city: the stored blob becomes one with only its metadata (the save history
	/// carries on, so cloud sync takes it over the city it replaces, and it is uploaded at once), and
	/// nothing is saved until a blob is loaded again, so the next load starts a new city.
	/// </summary>
	public static void ResetUserBlob()
	{
		SVGameManager manager = Instance;
		manager._saveRequested = false;
		manager._pendingComponentData = null;
		manager._waitingForRestore.Clear();

		Dictionary<string, object> blob = new Dictionary<string, object>();
		blob[kMetaDataKey] = manager.BuildMetaData(new Dictionary<string, object>());
		blob[kSavedAtKey] = SVTime.CurrentUnix();
		SVBlobIO blobIO = new SVBlobIO(kUserBlobName, true);
		blobIO.Contents = Json.Serialize(blob);
		blobIO.WriteContentsToLocalStorageImmediate();

		manager._blobLoaded = false;
		manager._lastMetaData = null;
		bool started = false;
		manager.UploadToCloud(null, ref started);
	}

	/// <summary>Writes the blob now, pauses aside, and hands it to cloud sync.</summary>
	public void SaveImmediate()
	{
		if (WriteUserBlob())
		{
			bool started = false;
			UploadToCloud(null, ref started);
		}
	}

	/// <summary>
	/// Saves and reports when the save is done, locally and in the cloud. onWaiting is called
	/// first when the save cannot finish at once (saving is paused or the upload is on its way),
	/// onComplete when it has finished. Either may be null.
	/// </summary>
	public void SaveUserBlobAndObserve(Action onWaiting, Action onComplete)
	{
		StartCoroutine(SaveAndObserve(onWaiting, onComplete));
	}

	private IEnumerator SaveAndObserve(Action onWaiting, Action onComplete)
	{
		bool waited = false;
		if (SVBlobSerializer.IsSavingPaused)
		{
			waited = true;
			if (onWaiting != null)
			{
				onWaiting();
			}
			while (SVBlobSerializer.IsSavingPaused)
			{
				yield return null;
			}
		}

		if (WriteUserBlob())
		{
			bool uploading = true;
			bool started = false;
			UploadToCloud(delegate { uploading = false; }, ref started);
			if (started)
			{
				if (uploading && !waited && onWaiting != null)
				{
					onWaiting();
				}
				while (uploading)
				{
					yield return null;
				}
			}
		}

		if (onComplete != null)
		{
			onComplete();
		}
	}

	/// <summary>
	/// Hands the stored blob to cloud sync (SVGameManager.CloudSync.cs); started tells whether an
	/// upload began, after which onDone is called when it has ended.
	/// </summary>
	partial void UploadToCloud(Action onDone, ref bool started);

	/// <summary>The cloud-sync metadata of a new save (SVGameManager.CloudSync.cs).</summary>
	partial void CreateCloudSyncBlobInfo(ref SVCloudSyncV3BlobInfo info);

	/// <summary>The id of the entity a component belongs to (SVGameManager.Entities.cs).</summary>
	partial void FindEntityId(Component component, ref string entityId);

	/// <summary>
	/// Builds the blob from the registered components and writes it. False when there is nothing
	/// to save yet (no blob loaded, or it was reset).
	/// </summary>
	private bool WriteUserBlob()
	{
		_saveRequested = false;
		// While visiting, the components hold the visited city.
		if (!_blobLoaded || SVVisitModeManager.VisitMode)
		{
			return false;
		}

		RestorePendingComponents();

		Dictionary<string, object> components = new Dictionary<string, object>();
		// Data loaded for components that have not come back yet is kept, so a save made while
		// the board is still being built loses nothing.
		if (_pendingComponentData != null)
		{
			foreach (KeyValuePair<string, object> pair in _pendingComponentData)
			{
				components[pair.Key] = pair.Value;
			}
		}
		PurgeDestroyed();
		// Each entity hears of the save around it, so one being moved is saved where it stood (PlacementControllerBase).
		List<GameObject> entities = new List<GameObject>();
		if (SVEntitiesManager.Instance != null)
		{
			SVEntitiesManager.Instance.VisitEntities((protoId, set) => entities.AddRange(set));
		}
		entities.ForEach(SVEngineNotifications.RaiseEntityBeforeSave);
		foreach (IUserBlobCallbacks2 component in _registered)
		{
			BlobSaveDictionary data = component.GetBlobDataToSave();
			if (data != null)
			{
				components[KeyOf(component)] = BlobSaveCollectionsUtil.ConvertBlobSaveDictionaryToDictionary(data);
			}
		}
		entities.ForEach(SVEngineNotifications.RaiseEntityDidSave);

		Dictionary<string, object> blob = new Dictionary<string, object>();
		blob[kMetaDataKey] = BuildMetaData(_progressCallbacks != null ? _progressCallbacks.GetBlobProgressDetailsToSave() : new Dictionary<string, object>());
		blob[kProgressKey] = _progressCallbacks != null ? _progressCallbacks.GetBlobProgressToSave() : 0;
		blob[kSubProgressKey] = _progressCallbacks != null ? _progressCallbacks.GetBlobSubProgressToSave() : 0;
		blob[kSavedAtKey] = SVTime.CurrentUnix();
		blob[kComponentsKey] = components;

		SVBlobIO blobIO = new SVBlobIO(kUserBlobName, true);
		blobIO.Contents = Json.Serialize(blob);
		blobIO.WriteContentsToLocalStorageImmediate();
		return true;
	}

	private Dictionary<string, object> BuildMetaData(Dictionary<string, object> details)
	{
		Dictionary<string, object> metaData = new Dictionary<string, object>();
		SVCloudSyncV3BlobInfo info = null;
		CreateCloudSyncBlobInfo(ref info);
		if (info == null)
		{
			info = new SVCloudSyncV3BlobInfo();
		}
		if (_lastMetaData != null)
		{
			info.LoadFromBlobMetadata(_lastMetaData);
		}
		info.OnSavingBlob();
		info.Details = details;
		info.SaveToBlobMetadata(metaData);

		// The save collections become plain dictionaries and lists, as the next load reads them.
		Dictionary<string, object> plain = new Dictionary<string, object>();
		foreach (KeyValuePair<string, object> pair in metaData)
		{
			BlobSaveDictionary saved = pair.Value as BlobSaveDictionary;
			plain[pair.Key] = saved != null ? BlobSaveCollectionsUtil.ConvertBlobSaveDictionaryToDictionary(saved) : pair.Value;
		}
		_lastMetaData = plain;
		return plain;
	}

	#endregion

	#region Loading

	/// <summary>
	/// Reads the stored user blob and gives the registered components their data; components
	/// that register later get theirs at the end of their first frame. False when there is no
	/// saved city (a new player, or a reset one), after which saving starts from the city the game
	/// builds.
	/// </summary>
	public bool LoadUserBlob()
	{
		_pendingComponentData = null;
		_lastMetaData = null;

		SVBlobIO blobIO = new SVBlobIO(kUserBlobName, true);
		Dictionary<string, object> blob = null;
		if (blobIO.IsValid())
		{
			blobIO.ReadContentsFromLocalStorageImmediate(true);
			blob = Json.Deserialize(blobIO.Contents) as Dictionary<string, object>;
			if (blob == null)
			{
				Debug.LogError("SVGameManager: the stored user blob cannot be read; starting a new city.");
			}
		}

		_blobLoaded = true;
		if (blob == null)
		{
			return false;
		}

		_lastMetaData = WellezoUtil.GetDictionary(blob, kMetaDataKey);
		_pendingComponentData = WellezoUtil.GetDictionary(blob, kComponentsKey);
		if (_pendingComponentData == null)
		{
			// A reset city: only its metadata.
			return false;
		}
		foreach (IUserBlobCallbacks2 component in _registered)
		{
			_waitingForRestore.Add(component);
		}
		RestorePendingComponents();
		return true;
	}

	/// <summary>True once a blob was loaded (or found missing) and until it is reset.</summary>
	public bool IsUserBlobLoaded
	{
		get { return _blobLoaded; }
	}

	/// <summary>
	/// Gives each registered component that waits for its data the saved data under its key.
	/// </summary>
	private void RestorePendingComponents()
	{
		if (_waitingForRestore.Count == 0)
		{
			return;
		}
		if (_pendingComponentData == null || _pendingComponentData.Count == 0)
		{
			if (_blobLoaded)
			{
				_waitingForRestore.Clear();
			}
			return;
		}

		PurgeDestroyed();
		// In registration order, so a manager restores before what it builds.
		List<IUserBlobCallbacks2> ready = new List<IUserBlobCallbacks2>();
		foreach (IUserBlobCallbacks2 component in _registered)
		{
			if (_waitingForRestore.Contains(component))
			{
				ready.Add(component);
			}
		}
		_waitingForRestore.Clear();

		foreach (IUserBlobCallbacks2 component in ready)
		{
			string key = KeyOf(component);
			object data;
			if (!_pendingComponentData.TryGetValue(key, out data))
			{
				continue;
			}
			_pendingComponentData.Remove(key);
			Dictionary<string, object> values = data as Dictionary<string, object>;
			if (values == null)
			{
				continue;
			}
			try
			{
				// A visited city goes to the components that keep it apart from the player's own.
				IVisitBlobCallbacks visited = SVVisitModeManager.VisitMode ? component as IVisitBlobCallbacks : null;
				if (visited != null)
				{
					visited.RestoreOnVisit(values);
				}
				else
				{
					component.RestoreFromBlobData(values);
				}
			}
			catch (Exception e)
			{
				Debug.LogError("SVGameManager: restoring " + key + " failed: " + e);
			}
		}
	}

	#endregion

	#region Keys

	private string KeyOf(IUserBlobCallbacks2 component)
	{
		IUserBlobCallbacksUniqueIdentifier identified = component as IUserBlobCallbacksUniqueIdentifier;
		if (identified != null && !string.IsNullOrEmpty(identified.UniqueIdentifier))
		{
			return identified.UniqueIdentifier;
		}

		string typeName = component.GetType().Name;
		Component asComponent = component as Component;
		if (asComponent != null)
		{
			string entityId = null;
			FindEntityId(asComponent, ref entityId);
			if (!string.IsNullOrEmpty(entityId))
			{
				return "entity/" + entityId + "/" + typeName;
			}
		}
		return typeName;
	}

	private void PurgeDestroyed()
	{
		_registered.RemoveAll(IsDestroyed);
		_waitingForRestore.RemoveWhere(IsDestroyed);
	}

	private static bool IsDestroyed(IUserBlobCallbacks2 component)
	{
		// A destroyed engine object compares equal to null; plain objects stay.
		if (component is UnityEngine.Object)
		{
			return (UnityEngine.Object)component == null;
		}
		return component == null;
	}

	#endregion

	#region Frame and application events

	private void Awake()
	{
		SceneSingleton.Claim(ref _instance, this);
	}

	private void OnDestroy()
	{
		SceneSingleton.Release(ref _instance, this);
	}

	private void LateUpdate()
	{
		RestorePendingComponents();
		if (_saveRequested && !SVBlobSerializer.IsSavingPaused)
		{
			WriteUserBlob();
		}
	}

	/// <summary>Going to the background saves and hands the blob to cloud sync.</summary>
	private void OnApplicationPause(bool paused)
	{
		if (paused)
		{
			SaveImmediate();
		}
	}

	private void OnApplicationQuit()
	{
		WriteUserBlob();
	}

	#endregion
}
