/*
 * Loads, saves and appends franchise blobs through MobileStorageManager coroutines, and reports
 * each outcome through static events. loadTable keeps each player's state and the last remote CAS
 * values seen. A load first compares remote CAS values with the stored ones to mark players
 * NEEDS_LOAD, WAITING or MISSING, then fetches only NEEDS_LOAD players in one batch. The current
 * player instead takes a single-fetch path with custom headers. Every request is awaited by
 * polling a flag that both the success and the error callback clear, so the coroutine resumes on
 * either outcome.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using UnityEngine;

using Wellezo.Core.UnityUtil;
using Wellezo.Core.ZLogger;
using Wellezo.Utils.GUIDS;
using Wellezo.Dravalin;

public class FranchiseBlobLoadingManager : MonoBehaviour
{
	/// <summary>
	/// NEEDS_LOAD comes from a forced load or a changed CAS, LOADING lasts while a fetch is in
	/// flight, and DONE follows any fetch response, even one with a failed status. WAITING marks a
	/// changed append CAS with no append blob, and also an append being sent. MISSING marks a
	/// failed CAS lookup.
	/// </summary>
	private enum LoadingState {
		NEEDS_LOAD,
		LOADING,
		DONE,
		WAITING,
		MISSING,
	};

	private class LoadingInfo
	{
		public string PlayerId { get; set; }
		public LoadingState State;
		/// <summary>
		/// Remote CAS strings from the last check, compared by plain string equality; both start
		/// null, so the first check marks a player NEEDS_LOAD unless the remote value is also null.
		/// </summary>
		public string CAS;
		public string AppendCAS;

		public LoadingInfo(string playerId)
		{
			PlayerId = playerId;
		}

		public override string ToString() {
			return string.Format("[LoadingInfo {0} State={1} CAS={2} AppendCAS={3}]", PlayerId, State, CAS, AppendCAS);
		}
	}


	// Error codes
	public const string ERROR_TIMEOUT = "network_connection_error";
	/// <summary>
	/// Passed as FranchiseBlobEventArgs.Error on failed events; some failures pass null instead.
	/// </summary>
	public const string ERROR_DATA = "data_write_error";


	private static readonly Wellezo.Core.ZLogger.Logger log = new Wellezo.Core.ZLogger.Logger(typeof(FranchiseBlobLoadingManager));

	/// <summary>
	/// Caps LoadBlobsInternal at 5 passes, each followed by a one-second pause.
	/// </summary>
	private const int NUM_RETRIES = 5;

	/// <summary>
	/// Keyed by player id; entries are created on demand and never removed here.
	/// </summary>
	private SODictionary<LoadingInfo> loadTable = new SODictionary<LoadingInfo>();

	#region Events

	private static EventHandler<FranchiseBlobEventArgs> BlobLoadedHandler;
	/// <summary>
	/// Static handlers with synchronized add and remove, so subscriptions are shared by every
	/// instance; Raise passes Instance as the sender.
	/// </summary>
	public static event EventHandler<FranchiseBlobEventArgs> BlobLoaded {
		[MethodImpl(MethodImplOptions.Synchronized)]
		add { BlobLoadedHandler += value; }
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove { BlobLoadedHandler -= value; }
	}

	private static EventHandler<FranchiseBlobEventArgs> BlobSavedHandler;
	public static event EventHandler<FranchiseBlobEventArgs> BlobSaved {
		[MethodImpl(MethodImplOptions.Synchronized)]
		add { BlobSavedHandler += value; }
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove { BlobSavedHandler -= value; }
	}

	private static EventHandler<FranchiseBlobEventArgs> RequestsSentHandler;
	public static event EventHandler<FranchiseBlobEventArgs> RequestsSent {
		[MethodImpl(MethodImplOptions.Synchronized)]
		add { RequestsSentHandler += value; }
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove { RequestsSentHandler -= value; }
	}

	#endregion

	public static FranchiseBlobLoadingManager Instance {
		get { return SVSingleton<FranchiseBlobLoadingManager>.Get(); }
	}

	/// <summary>
	/// Check if a particular player franchise data is already loaded.
	/// </summary>
	public bool IsBlobLoadedForPlayerId(string playerId)
	{
		// MISSING also counts as loaded, so true means no fetch is pending, not that blob data
		// arrived.
		return loadTable.ContainsKey(playerId) && (LoadingState.DONE == loadTable[playerId].State || LoadingState.MISSING == loadTable[playerId].State);
	}

	/// <summary>
	/// Raise an event wrapper.
	/// </summary>
	static void Raise(EventHandler<FranchiseBlobEventArgs> theEvent, bool success, string playerId, string blobStr = null, string error = null)
	{
		// With no subscribers the event is dropped and nothing is built.
		if (theEvent != null) {
			theEvent.Invoke(Instance, new FranchiseBlobEventArgs {
				Success = success,
				PlayerId = playerId,
				BlobStr = blobStr,
				Error = error,
			});
		}
	}

	/// <summary>
	/// Null or empty ids are ignored; the current player goes through the single-fetch path without
	/// retries, while any other id goes through the retrying batch path.
	/// </summary>
	public void LoadBlob(string playerId, bool force = false)
	{
		if (string.IsNullOrEmpty(playerId)) return;

		if (playerId == SVGameManager.PlayerIDString) {
			StartCoroutine(LoadPlayerBlobInternal(force));
		} else {
			List<string> playerIds = new List<string>();
			playerIds.Add(playerId);
			StartCoroutine(LoadBlobsInternal(playerIds, force));
		}
	}

	public void LoadBlobs(List<string> playerIds, bool force = false)
	{
		// A null list throws here; the coroutine removes entries from this same list, so the
		// caller's list shrinks as players finish.
		if (playerIds.Count == 0) return;

		StartCoroutine(LoadBlobsInternal(playerIds, force));
	}

	IEnumerator LoadBlobsInternal(List<string> playerIds, bool force)
	{
		int numRetries = 0;

		// Example: ids A and B; A is fetched and becomes DONE, while B's append blob is absent so
		// B is WAITING; only B survives the pass and is rechecked, up to 5 passes in about five
		// seconds.
		while (numRetries < NUM_RETRIES && playerIds.Count > 0) {
			// Make sure our cas values are up to date.
			yield return StartCoroutine(UpdateLoadingTableForPlayerIds(playerIds, force));

			// Try to sync.
			yield return StartCoroutine(SyncBlobsForPlayerIds(playerIds));

			// Try to remove players that need to be loaded so we won't redundantly check their blobs next time.
			for (var i = playerIds.Count - 1; i >= 0; i--) {
				string playerId = playerIds[i];
				// Keeps only WAITING players; players with no table entry, such as those whose CAS
				// lookup failed, are dropped too.
				if (!loadTable.ContainsKey(playerId) || LoadingState.WAITING != loadTable[playerIds[i]].State) {
					playerIds.RemoveAt(i);
				}
			}

			numRetries++;
			yield return new WaitForSeconds(1);
		}
	}

	/// <summary>
	/// Same CAS refresh as the batch path, then one direct fetch with no retry loop.
	/// </summary>
	IEnumerator LoadPlayerBlobInternal(bool force)
	{
		List<string> playerIds = new List<string>();
		playerIds.Add(SVGameManager.PlayerIDString);
		yield return StartCoroutine(UpdateLoadingTableForPlayerIds(playerIds, force));

		// Try to sync.
		yield return StartCoroutine(SyncBlobForCurrentPlayerId());
	}

	IEnumerator UpdateLoadingTableForPlayerIds(List<string> playerIds, bool force)
	{
		// By force, all these players should load their blob unconditionally.
		if (force) {
			foreach (var playerId in playerIds) {
				if (!loadTable.ContainsKey(playerId)) {
					loadTable[playerId] = new LoadingInfo(playerId);
				}

				loadTable[playerId].State = LoadingState.NEEDS_LOAD;
			}
			yield break;
		}

		bool waitForResponse = true;
		bool waitForAppendResponse = true;

		List<string> zids = null;
		Dictionary<string, object> response = null;
		Dictionary<string, object> appendResponse = null;

		// Both CAS requests are started before any waiting so they run together; the loop below
		// resumes only after both callbacks have run.
		MobileStorageManager.Instance.GetMultipleRemoteCAS(FranchiseBlobUtils.BlobName, playerIds,
			(_zids, _response) => {
				zids = _zids;
				response = _response;
				waitForResponse = false;
			},
			(errorCode, errorDescription) => { // errorHandler
				LogHTTPError("Error fetching remote CASs for blobs", errorCode, errorDescription);
				waitForResponse = false;
			}
		);

		MobileStorageManager.Instance.GetMultipleRemoteAppendCAS(FranchiseBlobUtils.RequestBlobName, playerIds,
			(_zids, _response) => {
				// Only the response is kept; the ids from the first request drive the loop below.
				appendResponse = _response;
				waitForAppendResponse = false;
			},
			(errorCode, errorDescription) => { // errorHandler
				LogHTTPError("Error fetching remote CASs for append blobs", errorCode, errorDescription);
				waitForAppendResponse = false;
			}
		);

		while (waitForResponse || waitForAppendResponse) {
			yield return null;
		}

		// If either request failed, no entry changes, so players keep whatever state they already
		// had.
		if (zids == null || response == null || appendResponse == null) {
			yield break;
		}

		foreach (string playerId in zids) {
			// Determine if this specific franchise blob has changed
			string statusCode = null;
			// On a failed status the player becomes MISSING, gets a failed BlobLoaded with
			// ERROR_DATA, and skips the CAS update below.
			string remoteCAS = SVCloudSyncV3Utils.DecodeGetCASResponse(response, FranchiseBlobUtils.BlobName, playerId, out statusCode);
			if (WellezoConstants.StorageStatusCodeSuccess != statusCode) {
				if (!loadTable.ContainsKey(playerId)) {
					loadTable[playerId] = new LoadingInfo(playerId);
				}

				loadTable[playerId].State = LoadingState.MISSING;

				string errorData = SVCloudSyncV3Utils.DecodeGetCASErrorDataString(response, FranchiseBlobUtils.BlobName, playerId, out statusCode);
				LogDataError("Storage status code failure w/ remoteCAS.", statusCode, errorData, playerId);

				Raise(BlobLoadedHandler, false, playerId, null, ERROR_DATA);

				continue;
			}

			// Determine if this specific franchise requests blob has changed
			string statusCode2 = null;
			string remoteAppendCAS = SVCloudSyncV3Utils.DecodeGetCASResponse(appendResponse, FranchiseBlobUtils.RequestBlobName, playerId, out statusCode2);
			bool remoteAppendBlobExists = true;
			// A failed append lookup counts as absent only for other players; for the current
			// player the append blob is assumed to exist.
			if (playerId != SVGameManager.PlayerIDString && WellezoConstants.StorageStatusCodeFailure == statusCode2) {
				remoteAppendBlobExists = false;
			}

			if (!loadTable.ContainsKey(playerId)) {
				loadTable[playerId] = new LoadingInfo(playerId);
			}

			// Mark anywhere as needing to load if the blob has changed
			if (loadTable[playerId].CAS != remoteCAS) {
				// A blob CAS change wins over an append change; when neither differs the state is
				// left as it was, so DONE stays DONE.
				loadTable[playerId].State = LoadingState.NEEDS_LOAD;
			} else if (loadTable[playerId].AppendCAS != remoteAppendCAS) {
				// Only load Append if it is actually present. Otherwise we will never stop polling.
				if (remoteAppendBlobExists) {
					loadTable[playerId].State = LoadingState.NEEDS_LOAD;
				} else {
					// WAITING keeps the player in LoadBlobsInternal's list so the append blob is
					// polled again on the next pass.
					loadTable[playerId].State = LoadingState.WAITING;
				}
			}

			// Stored before the fetch happens. A failed fetch sets the player back to NEEDS_LOAD, so
			// later checks fetch again though these values match.
			loadTable[playerId].CAS = remoteCAS;
			loadTable[playerId].AppendCAS = remoteAppendCAS;
		}
	}

	IEnumerator SyncBlobForCurrentPlayerId()
	{
		// Only DONE is skipped, so a player left LOADING, WAITING or MISSING is fetched again on
		// any later call.
		string playerId = SVGameManager.PlayerIDString;

		// No blob for player (or already done).
		if (!loadTable.ContainsKey(playerId) || LoadingState.DONE == loadTable[playerId].State) {
			yield break;
		}

		// Blob for player is in the list to sync.
		loadTable[playerId].State = LoadingState.LOADING;

		bool waitForResponse = true;

		List<string> zids = null;
		Dictionary<string, object> response = null;

		MobileStorageManager.Instance.GetBlob(FranchiseBlobUtils.BlobName, playerId,
			(_zids, _response) => {
				zids = _zids;
				response = _response;
				waitForResponse = false;
			},
			(errorCode, errorDescription) => { // errorHandler
				LogHTTPError("Error fetching remote blob for current player", errorCode, errorDescription);
				waitForResponse = false;
			},
			FranchiseBlobUtils.GetCustomRequestHeadersForGetBlob(FranchiseBlobUtils.BlobName, playerId)
		);

		while (waitForResponse) {
			yield return null;
		}

		// On a request error the state stays LOADING, so the next call fetches again.
		if (zids == null || response == null) {
			Raise(BlobLoadedHandler, false, playerId, null, ERROR_TIMEOUT);
			yield break;
		}

		// We're officially done.
		loadTable[playerId].State = LoadingState.DONE;

		string statusCode = null;
		string blobStr = FranchiseBlobUtils.DecodeGetBlobResponse(response, playerId, out statusCode);
		if (WellezoConstants.StorageStatusCodeSuccess != statusCode) {
			string errorData = SVCloudSyncV3Utils.DecodeGetBlobErrorDataString(response, FranchiseBlobUtils.BlobName, playerId, out statusCode);
			LogDataError("Storage status code failure w/ blobStr.", statusCode, errorData, playerId);

			// The state is already DONE; this failure carries a null error, not ERROR_DATA as in
			// the batch path.
			Raise(BlobLoadedHandler, false, playerId, null, null);
			yield break;
		}

		Raise(BlobLoadedHandler, true, playerId, blobStr: blobStr);
	}

	IEnumerator SyncBlobsForPlayerIds(List<string> playerIds)
	{
		// Only NEEDS_LOAD players move to LOADING and join the batch; all other states are left
		// alone.
		List<string> playerIdsToLoad = new List<string>(playerIds.Count);

		foreach (var playerId in playerIds) {
			if (!loadTable.ContainsKey(playerId)) {
				continue;
			}

			switch (loadTable[playerId].State) {
				case LoadingState.NEEDS_LOAD:
					// Add player ids whose blobs need to load if needed
					loadTable[playerId].State = LoadingState.LOADING;
					playerIdsToLoad.Add(playerId);
					break;
				case LoadingState.LOADING:
					// Nothing to do, player blob already loading
					break;
				case LoadingState.DONE:
					// Nothing to do, player blob was already loaded
					break;
				case LoadingState.WAITING:
					// Nothing to do, informational flag
					break;
				case LoadingState.MISSING:
					// Nothing to do, informational flag
					break;
			}
		}

		// Cleanup to prevent accidental referencing.
		playerIds = null;

		// No player blobs need to be loaded
		if (playerIdsToLoad.Count == 0) yield break;

		bool waitForResponse = true;

		List<string> zids = null;
		Dictionary<string, object> response = null;

		// One request covers every queued player.
		MobileStorageManager.Instance.GetMultipleIdBlobs(FranchiseBlobUtils.BlobName, playerIdsToLoad,
			(_zids, _response) => {
				zids = _zids;
				response = _response;
				waitForResponse = false;
			},
			(errorCode, errorDescription) => { // errorHandler
				LogHTTPError("Error fetching remote blobs for playerIds", errorCode, errorDescription);
				waitForResponse = false;
			}
		);

		while (waitForResponse) {
			yield return null;
		}

		// These players go back to NEEDS_LOAD, so the next load fetches them again even though their
		// CAS values are already stored.
		if (zids == null || response == null) {
			foreach (string playerId in playerIdsToLoad) {
				loadTable[playerId].State = LoadingState.NEEDS_LOAD;
				Raise(BlobLoadedHandler, false, playerId, null, ERROR_TIMEOUT);
			}
			yield break;
		}

		// Players asked for but absent from zids stay LOADING; LoadBlobsInternal then drops them
		// because they are not WAITING.
		foreach (string playerId in zids) {
			// We're officially done.
			loadTable[playerId].State = LoadingState.DONE;

			string statusCode = null;
			string blobStr = FranchiseBlobUtils.DecodeGetBlobResponse(response, playerId, out statusCode);
			if (WellezoConstants.StorageStatusCodeSuccess != statusCode) {
				string errorData = SVCloudSyncV3Utils.DecodeGetBlobErrorDataString(response, FranchiseBlobUtils.BlobName, playerId, out statusCode);
				LogDataError("Storage status code failure w/ blobStr.", statusCode, errorData, playerId);

				Raise(BlobLoadedHandler, false, playerId, null, ERROR_DATA);
				continue;
			}

			Raise(BlobLoadedHandler, true, playerId, blobStr: blobStr);
		}
	}

	/// <summary>
	/// Null data is ignored; the dictionary is serialized to a JSON string before upload.
	/// </summary>
	public void SaveBlob(Dictionary<string, object> data)
	{
		if (data != null) {
			string dataStr = FranchiseBlobUtils.GetFranchiseBlobStrFromData(data);
			StartCoroutine(SaveBlobInternal(dataStr));
		}
	}

	IEnumerator SaveBlobInternal(string data)
	{
		// Saves always target the current player's blob.
		string playerId = SVGameManager.PlayerIDString;

		bool waitForResponse = true;

		Dictionary<string, object> response = null;

		MobileStorageManager.Instance.SaveBlob(FranchiseBlobUtils.BlobName, data, playerId,
			(_zids, _response) => { // successHandler
				response = _response;
				waitForResponse = false;
			},
			(errorCode, errorDescription) => { // errorHandler
				LogHTTPError("Error uploading blob for current player", errorCode, errorDescription);
				waitForResponse = false;
			},
			null
		);

		while (waitForResponse) {
			yield return null;
		}

		// Null here means the error callback ran instead of the success one.
		if (response == null) {
			Raise(BlobSavedHandler, false, playerId, null, ERROR_TIMEOUT);
			yield break;
		}

		string statusCode = null;
		FranchiseBlobUtils.DecodeSaveBlobResponse(response, playerId, out statusCode);
		if (WellezoConstants.StorageStatusCodeSuccess != statusCode) {
			string errorData = SVCloudSyncV3Utils.DecodeSaveBlobErrorDataString(response, FranchiseBlobUtils.BlobName, playerId, out statusCode);

			// Sometimes we get "Data present" errors when not asking for health; these are ignored.
			if (!errorData.Contains("Data present")) {
				LogDataError("Error saving blob for current player.", statusCode, errorData, playerId);
				Raise(BlobSavedHandler, false, playerId, null, ERROR_DATA);
			}

			// An ignored "Data present" error raises no BlobSaved event at all, neither success
			// nor failure.
			yield break;
		}

		Raise(BlobSavedHandler, true, playerId, null, null);
	}

	/// <summary>
	/// Each request is serialized with a trailing comma so that appends join into one list.
	/// Example: {"a":1}, then {"b":2}, give {"a":1},{"b":2}, which the parser turns into
	/// [{"a":1},{"b":2}] by dropping the last comma.
	/// </summary>
	public void AppendBlob(string playerId, Dictionary<string, object> data)
	{
		string dataStr = FranchiseBlobUtils.GetRequestStrFromData(data);
		StartCoroutine(AppendBlobInternal(playerId, dataStr));
	}

	IEnumerator AppendBlobInternal(string playerId, string data)
	{
		if (!loadTable.ContainsKey(playerId)) {
			loadTable[playerId] = new LoadingInfo(playerId);
		}
		// The target player stays WAITING while sending and after any failure, so
		// IsBlobLoadedForPlayerId reports false for it.
		loadTable[playerId].State = LoadingState.WAITING;

		bool waitForResponse = true;

		List<string> zids = null;
		Dictionary<string, object> response = null;

		MobileStorageManager.Instance.SaveAppendBlob(FranchiseBlobUtils.RequestBlobName, data, playerId,
			(_zids, _response) => { // successHandler
				zids = _zids;
				response = _response;
				waitForResponse = false;
			},
			(errorCode, errorDescription) => { // errorHandler
				LogHTTPError("Error uploading append to player's franchise blob", errorCode, errorDescription);
				waitForResponse = false;
			}
		);

		while (waitForResponse) {
			yield return null;
		}

		if (zids == null || response == null) {
			Raise(RequestsSentHandler, false, playerId, null, ERROR_TIMEOUT);
			yield break;
		}

		string statusCode = null;
		FranchiseBlobUtils.DecodeSaveAppendBlobResponse(response, playerId, out statusCode);
		if (WellezoConstants.StorageStatusCodeSuccess != statusCode) {
			string errorData = SVCloudSyncV3Utils.DecodeSaveAppendBlobErrorDataString(response, FranchiseBlobUtils.RequestBlobName, playerId, out statusCode);
			LogDataError("Error appending to player's franchise blob", statusCode, errorData, playerId);

			Raise(RequestsSentHandler, false, playerId, null, ERROR_DATA);
			yield break;
		}

		// After a successful append the player counts as loaded, so a batch load skips it until a
		// CAS check finds a change.
		loadTable[playerId].State = LoadingState.DONE;

		Raise(RequestsSentHandler, true, playerId, null, null);
	}

	// error handling utils

	static void LogHTTPError(string context, string errorCode, string errorDescription)
	{
		// Don't log NO_NETWORK or NETWORK_TIMEOUT
		if (errorCode == "10.0" || errorCode == "10.1") {
			// Suppressed.
		} else {
			log.ErrorParams("error=\"{0}\" errorCode=\"{1}\" errorDescription=\"{2}\"", context, errorCode, errorDescription);
		}
	}

	static void LogDataError(string context, string statusCode, string errorData, string playerId)
	{
		// Logs the requested player id because one batch response can cover several players.
		log.ErrorParams("error=\"{0}\" statusCode=\"{1}\" errorData=\"{2}\" playerIdRequested=\"{3}\"", context, statusCode, errorData, playerId);
	}
}

/// <summary>
/// BlobStr is set only on successful loads; Error holds one of the manager's error codes or null.
/// </summary>
public class FranchiseBlobEventArgs : EventArgs
{
	public bool Success;

	public string PlayerId;
	public string BlobStr;
	public string Error;
}
