using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Core.Net;
using Wellezo.Dravalin;

// WHAT IS THIS?
// system for syncing blobs with hazelnut using cas tokens
// - handles CAS mismatch situations by calling "getblobcompressed"
// - handles CAS mismatch by auto uploading if timestamps match exactly and cas is valid.
// - handles CAS mismatch by polling the user for a decision
//   - and retries the original syncblobcompressed request once the user has made a decision
// - we want to maintaint that the stored casKey in userprefs only changes upon upload
//   - we do not update our stored cas key unless we receive a "successful" response from
//   - the server (200 code OR a decision made by the user)
// - we update frequently (Sync button, Sync after login, on collect)
//   - we do not wait for new blob to be received before continuing game


public class SVCloudSyncV3 : MonoBehaviour
{
    private const string kLogGroup = "SVCloudSyncV3";
    private string _persistentLocalCasKey;
    private string _remoteCas;
    private string _remoteCompressedBlob;

    private Func<string> _playerIdPredicate;
    private ISVLocalBlobStorageImmediate _localBlob;
    private string _blobType;
    private bool _waitingForServerResponse;
    private bool _waitingForConflictResolution;
    private bool _uploadLocalUserBlobSucceeded;
    private bool _createRemoteUserBlobSucceeded;

    // true if the remote blob does not exist (GetCasToken returned an error)
    private bool _remoteBlobDoesNotExist;
    private bool _syncConditionsValid;

    private IMobileStorageManager _mobileStorageManager;

    private ISVCloudSyncConflictResolver _conflictResolver;
    private SVCloudSyncV3ConflictResolutionResults _conflictResolutionResults;

    public delegate SVCloudSyncV3BlobInfo CreateCloudSyncBlobInfoHandler();

    public delegate void ResolveConflictHandler(SVCloudSyncV3ConflictResolutionResults results);

    /// <summary>
    /// This is static, so the last Initialize on any instance decides what CreateCloudSyncBlobInfo
    /// returns for all of them.
    /// </summary>
    private static CreateCloudSyncBlobInfoHandler _createCloudSyncInfoFunc;

    private bool _isEnabled;

    public enum SyncResult
    {
        NoActionTaken = 0,
        Uploaded,
        Downloaded
    }

    public bool IsEnabled
    {
        get {return _isEnabled;}
        set {_isEnabled = value;}
    }

    public string ConflictResolutionDialogShown
    {
        get
        {
            if (_conflictResolutionResults == null)
                return string.Empty;

            return _conflictResolutionResults.DialogShown;
        }
    }

    public delegate void SyncResultHandler(SyncResult result);

    private INetStatus netStatus;

    private string PersistentLocalCas
    {
        get
        {
            if (string.IsNullOrEmpty(_persistentLocalCasKey))
            {
                LogError("Cannot retrieve local cas until the localCasKey has been created.");
                return string.Empty;
            }
            else
            {
                // PlayerPrefs.GetString returns an empty string when the key was never set, which
                // counts as having no stored token.
                return PlayerPrefs.GetString(_persistentLocalCasKey);
            }
        }

        set
        {
            if (string.IsNullOrEmpty(_persistentLocalCasKey))
            {
                LogError("Cannot retrieve local cas until the localCasKey has been created.");
                return;
            }
            else
            {
                PlayerPrefs.SetString(_persistentLocalCasKey, value);
                // Save writes to disk immediately, so a stored token survives the app being killed
                // right after an upload.
                PlayerPrefs.Save();
            }
        }
    }

    // This method is provided so that we can avoid forcing a blob sync
    // if we haven't yet logged into wellezo with a player id.
    // eg. Right after a bulk client update.
    private bool IsLocalCASKeyCreated()
    {
        return !string.IsNullOrEmpty(_persistentLocalCasKey);
    }

    private string PlayerId
    {
        // The delegate is called on every access, so the id can change partway through a sync.
        get { return _playerIdPredicate(); }
    }

    private void Awake()
    {
        netStatus = Wellezo.Core.UnityUtil.Locator<Wellezo.Core.Net.INetLocator>.Instance.NetStatus;
    }

    public static SVCloudSyncV3 CreateAndInitializeDefaultCloudSync(CreateCloudSyncBlobInfoHandler createCloudSyncInfoFunc)
    {
        GameObject cloudSyncObject = new GameObject("CloudSync");
        SVCloudSyncV3 cloudSync = cloudSyncObject.AddComponent<SVCloudSyncV3>();

        GameObject conflictResolverGameObject = new GameObject("CloudSyncConflictResolver");
        conflictResolverGameObject.transform.parent = cloudSyncObject.transform;

        SVCloudSyncV3DefaultConflictResolver defaultConflictResolver = conflictResolverGameObject.AddComponent<SVCloudSyncV3DefaultConflictResolver>();
        defaultConflictResolver.Initialize(SystemInfo.deviceUniqueIdentifier);

        MobileStorageManager mobileStorageManager = (MobileStorageManager)FindObjectOfType(typeof(MobileStorageManager));

        cloudSync.Initialize(() => {return SVGameManager.PlayerIDString;}, "v3", new SVBlobIO("UserBlob"), defaultConflictResolver, createCloudSyncInfoFunc, mobileStorageManager);

        return cloudSync;
    }

    public SVCloudSyncV3BlobInfo CreateCloudSyncBlobInfo()
    {
        return _createCloudSyncInfoFunc();
    }

    // not the "correct" way to setup for testing but lets see how it goes
    public void Initialize(Func<string> playerIdPredicate, string blobType, ISVLocalBlobStorageImmediate blob, ISVCloudSyncConflictResolver conflictResolver, CreateCloudSyncBlobInfoHandler createCloudSyncFunc, IMobileStorageManager mobileStorageManager)
    {
        _isEnabled = PlayerPrefs.GetInt("CloudSyncDisabled", 0) == 0;
        _playerIdPredicate = playerIdPredicate;
        _localBlob = blob;
        _blobType = blobType;
        _conflictResolver = conflictResolver;
        _mobileStorageManager = mobileStorageManager;
        _createCloudSyncInfoFunc = createCloudSyncFunc;
        // Both header values start empty or None, so a first upload carries no conflict choice.
        _uploadManualConflictResolutionChoice = string.Empty;
        _uploadDebugConflictResolutionResultCode = SVCloudSyncV3ConflictResolutionResults.eDebugResultCode.None;
    }

    public void Sync(SyncResultHandler resultHandler)
    {
        if (!_isEnabled)
        {
            resultHandler(SyncResult.NoActionTaken);
            return;
        }
        // Clearing these stops a previous sync's blob or results from being read by this run.
        _remoteCompressedBlob = null;

        _waitingForServerResponse = false;
        _conflictResolutionResults = null;

        StartCoroutine(DoSync(resultHandler));
    }

    public void Upload(string blob, SyncResultHandler resultHandler)
    {
        if (!_isEnabled)
        {
            resultHandler(SyncResult.NoActionTaken);
            return;
        }

        // Without a session the upload is dropped and not queued.
        if (_mobileStorageManager == null || DapiClientV2.Singleton.CurrentSessionObject == null)
        {
            resultHandler(SyncResult.NoActionTaken);
            return;
        }

        // An empty string here would replace the cloud save with nothing, so it is refused.
        if (string.IsNullOrEmpty(blob))
        {
            LogError("Attempting to upload an empty blob! This will overwrite the player's save file in the cloud");
            resultHandler(SyncResult.NoActionTaken);
            return;
        }

        // An empty player id leaves the current token empty, and an empty token always forces a
        // full sync below.
        string currentCasKey = string.Empty;

        if (!string.IsNullOrEmpty(PlayerId))
        {
           currentCasKey = _mobileStorageManager.GetCAS(PlayerId, _blobType);
        }

        // Without a stored-token key there is nothing to compare against, so a full sync runs
        // first to create it.
        if (!IsLocalCASKeyCreated())
        {
            // this case should never happen, but if it does, just call sync.
            Sync(resultHandler);
            return;
        }

        // if cas isn't the expected cas key
        if ((PersistentLocalCas != currentCasKey) || string.IsNullOrEmpty(currentCasKey))
        {
            // do a full sync,
            // because don't know what state of game other system is
            Sync(resultHandler);
            return;
        }

        // safe to do a "standard" upload
        // Things are okay, no need to ask the user.
        // Key missing and don't care, server will send updated cas key in response.
        SVDebugLog.SplunkLog("Uploading blob", kLogGroup, null);

        Dictionary<string, string> extraHeaders = new Dictionary<string, string>();
        // The chooser value and the result code are cleared again in OnUploadLocalUserBlobSuccess,
        // so they are sent with only one successful upload.
        extraHeaders.Add("BLOBCHOOSER", _uploadManualConflictResolutionChoice);
        extraHeaders.Add("BLOB_CLIENT_VERSION", SVPlugin.GetBundleVersion());
        extraHeaders.Add("BLOB_CLIENT_ID", string.Format("{0}", (int)WellezoConstants.ClientId));
        extraHeaders.Add("BLOB_CONFLICT_RESULT_CODE", string.Format("{0}", (int)_uploadDebugConflictResolutionResultCode));

        // Both flags are reset before the request, so a stale success from an earlier upload
        // cannot be read by WaitForUploadComplete.
        _uploadLocalUserBlobSucceeded = false;
        _waitingForServerResponse = true;

        HTTPUploadLocalUserBlob(_blobType, blob, PlayerId, extraHeaders);
        // The result is reported only after the callback clears the waiting flag.
        StartCoroutine(WaitForUploadComplete(resultHandler));
    }

    private bool TryLoadBlobFromDisk(ISVLocalBlobStorageImmediate blob)
    {
        bool success = false;

        // New, invalid or unreadable blobs all return false without throwing. Read exceptions are
        // logged and left as a breadcrumb.
        if (_localBlob.IsNew())
        {
            Log("TryLoadBlobFromDisk - local blob is new.");
            success = false;
        }
        else if (!_localBlob.IsValid())
        {
            Log("TryLoadBlobFromDisk - local blob is invalid.");
            success = false;
        }
        else
        {
            try
            {
                blob.ReadContentsFromLocalStorageImmediate();
                Log("SUCCESS! read local blob.");
                success = true;
            }
            catch (Exception ex)
            {
                string msg = "CloudSync - " + ex.GetType().ToString() + " - " + ex.Message;
                LogError(msg);
                success = false;

                SVCrittercism.CrittercismLeaveBreadcrumb(msg);
            }
        }

        return success;
    }

    private IEnumerator DoSync(SyncResultHandler resultHandler)
    {
        // A failed load is only logged. The sync continues with whatever contents the blob holds,
        // possibly null, which fails the match check below.
        if (!TryLoadBlobFromDisk(_localBlob))
        {
            SVDebugLog.SplunkLog("Could not load the local blob.", kLogGroup);
        }
        ////////////////////////////////////////////////////////
        _syncConditionsValid = false;
        // Yielding on StartCoroutine pauses DoSync until the wait loop ends, either with valid
        // conditions or by timeout.
        yield return StartCoroutine(TryWaitForValidSyncConditions());
        if (!_syncConditionsValid)
        {
            Log("Invalid sync conditons. Could not sync.");
            resultHandler(SyncResult.NoActionTaken);
            yield break;
        }

        Log("Player id is - " + PlayerId);
        // The stored-token key is per player and blob type. Until a sync reaches this line the key
        // is empty, PersistentLocalCas reads as empty, and Upload defers to Sync.
        _persistentLocalCasKey = SVCloudSyncV3Utils.GetLocalCasKey(PlayerId, _blobType);
        // Both values are cleared before the request, so a failed response leaves no token and no
        // "missing" flag. A null remote token never equals the stored one, so the sync goes on
        // past the match check.
        _remoteCas = null;
        _remoteBlobDoesNotExist = false;

        // get current cas for this player's save file
        yield return StartCoroutine(HTTPRetrieveRemoteCAS());

        ////////////////////////////////////////
        // if previously saved cas matches current cas, no sync is necessasry!
        if (!string.IsNullOrEmpty(PersistentLocalCas) && _remoteCas == PersistentLocalCas && _localBlob.CompressedContents != null)
        {
            // no resync necessary
            Log("Remote and local CAS match! Good to go.");
            resultHandler(SyncResult.NoActionTaken);
            yield break;
        }

        ////////////////////////////////////////
        // blob doesn't exist
        if (_remoteBlobDoesNotExist)
        {
            // The blob won't exist when its First Time Sync.
            // SPOT SC004
            Log("Blob does not exist yet. Creating a blob.");
            // With no local contents, an empty string is sent and the remote blob is created
            // empty.
            string compressedBlobString = string.Empty;
            if (_localBlob.CompressedContents != null)
            {
                compressedBlobString = Convert.ToBase64String(_localBlob.CompressedContents);
            }

            yield return StartCoroutine(HTTPCreateRemoteUserBlob(compressedBlobString));

            if (_createRemoteUserBlobSucceeded)
            {
                // CreateRemoteUserBlob assigns the result of last CAS request to persistent storage.
                resultHandler(SyncResult.Uploaded);
                yield break;
            }

            resultHandler(SyncResult.NoActionTaken);
            yield break;
        }

        ///////////////////////////////////////////
        // something has changed remotely
        // so get the remote compressed blob and see if conflict resolution is necessary
        Log("Remote and local CAS do NOT match! making further checks");
        yield return StartCoroutine(HTTPRetrieveRemoteCompressedUserBlob());

        // A missing blob, a failed request and a switched player all end here with no change to
        // the stored token.
        if (string.IsNullOrEmpty(_remoteCompressedBlob))
        {
            resultHandler(SyncResult.NoActionTaken);
            yield break;
        }

        // The remote blob arrives as base64 text. Text that is not valid base64 throws
        // FormatException here, which ends the coroutine without calling resultHandler.
        byte[] remoteCompressedBlob = Convert.FromBase64String(_remoteCompressedBlob);

        ///////////////////////////////////////////
        // try to resolve the remote / local blob
        // NOTE: automatic conflict resolution may be immediate or may involve the user.
        _waitingForConflictResolution = true;
        // The waiting flag is set before the call because the resolver may finish immediately and
        // clear it from inside the call. Setting it afterwards would overwrite that and leave the
        // loop below waiting forever.
        _conflictResolver.ResolveConflict(_localBlob.CompressedContents,
                                          remoteCompressedBlob,
                                          _createCloudSyncInfoFunc,
                                          ConflictResolver_OnComplete);

        // wait for results
        while (_waitingForConflictResolution)
        {
            yield return null;
        }

        // The results are always assigned by ConflictResolver_OnComplete before the wait ends.
        // That callback already reads results.DebugResultCode, so results are non-null here.
        string resolutionDialogShown = _conflictResolutionResults.DialogShown;
        if (resolutionDialogShown != null && 
            (resolutionDialogShown == "UpgradeApp" || 
            resolutionDialogShown == "DownloadDlc"))
        {
            // Once an app-upgrade or DLC dialog is shown, this instance stops syncing. Every later
            // Sync and Upload returns NoActionTaken until IsEnabled is set back to true.
            IsEnabled = false;
            resultHandler(SyncResult.NoActionTaken);
            yield break;
        }

        ////////////////////////////////////////////
        // conflict resolution is complete --
        // update the local CAS key so the next sync won't trigger a conflict

        // we don't update the stored cas unless
        //   the server responds with a successful response
        // BUT we technically have received a successful response from server if:
        //      1. timestamp matched exactly, so we "auto-resolved" the conflict and uploaded a new save
        //      2. the player makes decision about what to do (including keep local save, since an upload will occur)

        if (_conflictResolutionResults.ConflictResolved)
        {
            // _remoteCas here is the token the storage manager held after the blob download.
            // Storing it makes the stored token match the manager's copy, so the next Upload does
            // not fall back to a full sync.
            PersistentLocalCas = _remoteCas;
        }

        SyncResult syncResult = SyncResult.NoActionTaken;

        // Take the remote blob and save it to the local device
        if (_conflictResolutionResults.TakeRemoteBlob)
        {
            // Spot SC003
            // note: this compressedBlob may actually be the same as _localBlob compressed contents, in the "ResolveNotNecessary" case
            _localBlob.CompressedContents = remoteCompressedBlob;
            // The remote bytes are written even when they equal the local ones, which happens when
            // no resolution was needed.
            _localBlob.WriteContentsToLocalStorageImmediate();

            if (_localBlob.CompressedContents == null)
            {
                LogError("SaveUserBlob write failed. blobIO.CompressedContents is null");
            }

            if (_conflictResolutionResults.DialogShown == "ManualResolve")
            {
                // The choice is sent as the BLOBCHOOSER header on the next upload. No upload
                // happens on this path, so it stays pending until an upload succeeds.
                _uploadManualConflictResolutionChoice = "CHOSE_REMOTE";
                IAPTransactionHistory.Instance.RefreshTransactionHistory(true);
            }

            syncResult = SyncResult.Downloaded;
            resultHandler(syncResult);
        }
        else //Upload local blob to the server
        {      
            if (_conflictResolutionResults.ConflictResolved && _conflictResolutionResults.DialogShown == "ManualResolve")
            {
                IAPTransactionHistory.Instance.RefreshTransactionHistory(false);
                // Scenario SC001 - Download Complete.
                _remoteCas = null;
                // After the player chooses the local save, the remote token is fetched again and
                // stored. The Upload below then compares against the newest token instead of the
                // one read before the dialog.
                yield return StartCoroutine(HTTPRetrieveRemoteCAS());
                if (!string.IsNullOrEmpty(_remoteCas))
                {
                    PersistentLocalCas = _remoteCas;
                }
                _uploadManualConflictResolutionChoice = "CHOSE_LOCAL";
            }

            // ToBase64String throws ArgumentNullException if the local contents are null.
            string compressedBlobString = Convert.ToBase64String(_localBlob.CompressedContents);
            // Upload compares the stored token with the storage manager's cached token. If they
            // differ or the cached one is empty, Upload starts a whole new Sync instead of
            // uploading.
            Upload(compressedBlobString, resultHandler);
        }
    }

    private IEnumerator WaitForUploadComplete(SyncResultHandler resultHandler)
    {
        while (_waitingForServerResponse)
        {
            yield return null;
        }

        if (_uploadLocalUserBlobSucceeded)
        {
            resultHandler(SyncResult.Uploaded);
        }
        else
        {
            Log("Failed to upload, trying to sync.");
            // A failed upload starts a full sync, which re-reads the token and may resolve a
            // conflict, rather than retrying the same upload.
            Sync(resultHandler);
        }
    }

    private IEnumerator TryWaitForValidSyncConditions()
    {
        // try waiting for valid sync position for N seconds
        // NOTE: this is a bit of band-aid fix to workaround the timing of client
        //    boot.  We need a more formal pattern for when calls are made to this function
        float syncWaitEndTime = Time.time + 10.0f;

        while (true)
        {
            bool syncConditionsValid = true;

            // sync conditions are invalid because the sessionObject has not been created their device's player ID hasn't been retrieved by the splash vo's yet
            if (DapiClientV2.Singleton.CurrentSessionObject == null)
            {
                syncConditionsValid = false;
            }

            // An id of "0" is treated the same as no id.
            if (string.IsNullOrEmpty(PlayerId) || PlayerId == "0")
            {
                syncConditionsValid = false;
            }

            // Sync conditions are invalid because new client is not online
            if (!netStatus.IsOnline)
            {
                syncConditionsValid = false;
            }

            if (syncConditionsValid)
            {
                _syncConditionsValid = true;
                break;
            }

            // timeout
            if (Time.time > syncWaitEndTime)
            {
                break;
            }

            yield return null;
        }
    }

    private bool IsPlayerIDSwitched(List<string> zids, string playerId)
    {
        // A response counts as belonging to another player when its first id differs from the
        // current one. A null or empty id list counts as the same player.
        if(zids != null && zids.Count > 0 && !zids[0].Equals(PlayerId))
        {
            return true;
        }
        return false;
    }

    private IEnumerator HTTPRetrieveRemoteCAS()
    {
        // The flag is set before the request in case the callback runs synchronously.
        _waitingForServerResponse = true;

        _mobileStorageManager.GetRemoteCAS(_blobType, PlayerId, OnRetrieveCASSuccess, OnRetrieveCASError);

        while (_waitingForServerResponse)
        {
            yield return null;
        }
    }

    private IEnumerator HTTPRetrieveRemoteCompressedUserBlob()
    {
        _waitingForServerResponse = true;

        _mobileStorageManager.GetBlob(_blobType, PlayerId, OnRetrieveBlobSuccess, OnRetrieveBlobError);

        while (_waitingForServerResponse)
        {
            yield return null;
        }
    }

    private void HTTPUploadLocalUserBlob(string blobType, string blob, string playerId, Dictionary<string, string> extraHeaders = null)
    {
        _mobileStorageManager.SaveBlob(blobType, blob, playerId, OnUploadLocalUserBlobSuccess, OnUploadLocalUserBlobError, extraHeaders);
    }

    private IEnumerator HTTPCreateRemoteUserBlob(string blob)
    {
        _createRemoteUserBlobSucceeded = false;
        _waitingForServerResponse = true;

        _mobileStorageManager.CreateBlob(_blobType, blob, PlayerId, OnCreateRemoteUserBlobSuccess, OnCreateRemoteUserBlobError);

        while (_waitingForServerResponse)
        {
            yield return null;
        }
    }

    private void OnRetrieveBlobSuccess(List<string> zids, Dictionary<string, object> responseData)
    {
        _waitingForServerResponse = false;
        string statusCode;
        _remoteCompressedBlob = SVCloudSyncV3Utils.DecodeGetBlobResponse(responseData, _blobType, PlayerId, out statusCode);
        _remoteCas = _mobileStorageManager.GetCAS(PlayerId, _blobType);

        if(IsPlayerIDSwitched(zids,PlayerId))
        {
            LogWarning("player id is switched OnRetrieveBlobSuccess");
            return;
        }

        // The failure code means no remote blob exists, which is not an error.
        if (statusCode == WellezoConstants.StorageStatusCodeFailure)
        {
            Log("RetrieveBlob: Blob does not exist yet.");
            _remoteCompressedBlob = null;
        }
        // an error of some sort
        else if (statusCode == null || _remoteCompressedBlob == null)
        {
            LogError("RetrieveBlob: Blob response did not contain the expected fields.");
            _remoteCompressedBlob = null;
        }
        else if (_remoteCompressedBlob ==  null)
        {
            LogError("Unknown error: DecodeGetBlobResponse returned null");
        }
        // successfully retrieved blob
        else
        {
            Log("RetrieveBlob: Sucess! got blob from server.");
        }
    }

    private void OnRetrieveBlobError(string errorCode, string errorDescription)
    {
        _waitingForServerResponse = false;
        _remoteCompressedBlob = null;

        // This code is not logged but is still handled by the checks below.
        if (errorCode == "10.1")
        {
            // do nothing for now, don't know a better way to handle testcases because it causes enormous console spew
        }
        else
        {
            LogWarning("Download response error: (\"" + errorCode + "\", \"" + errorDescription + "\")");
        }

        if (errorCode == WellezoConstants.StorageStatusCodeFailure)
        {
            // do nothing for now, don't know a better way to handle testcases because it causes enormous console spew
        }
        else if (errorCode == WellezoConstants.StorageStatusCodeFailureAuth)
        {
            // a.k.a. Invalid CAS Key
            LogWarning("Auth Error");
        }
    }

    private void OnRetrieveCASSuccess(List<string> zids, Dictionary<string, object> responseData)
    {
        string statusCode;
        _remoteCas = SVCloudSyncV3Utils.DecodeGetCASResponse(responseData, _blobType, PlayerId, out statusCode);
        if (IsPlayerIDSwitched(zids, PlayerId))
        {
            LogWarning("player id is switched OnRetrieveCASSuccess");
        }
        else if (statusCode == WellezoConstants.StorageStatusCodeFailure)
        {
            Log("RetrieveCAS: Blob does not exist yet.");
            _remoteBlobDoesNotExist = true;
            _remoteCas = null;
        }
        // an error of some sort
        else if (statusCode == null || _remoteCas == null)
        {
            LogError("RetrieveCAS: Blob response did not contain the expected fields.");
            _remoteCas = null;
        }
        // successfully retrieved cas from server
        else
        {
            Log("RetrieveCAS: Sucess! got cas from server.");
        }

        // The coroutine sees this flag only on its next frame, so the fields set above are already
        // in place when it resumes.
        _waitingForServerResponse = false;
    }

    private void OnRetrieveCASError(string errorCode, string errorDescription)
    {
        _waitingForServerResponse = false;

        if (errorCode == "10.1")
        {
            // do nothing for now, don't know a better way to handle testcases because it causes enormous console spew
        }
        else
        {
            LogWarning("Download response error: (\"" + errorCode + "\", \"" + errorDescription + "\")");
        }

        // treat file not found like "do nothing"
        if (errorCode == WellezoConstants.StorageStatusCodeFailure)
        {
            Log("RetrieveCAS err: Blob does not exist yet.");
            _remoteBlobDoesNotExist = true;
        }
            // player id mismatch
        else if (errorCode == WellezoConstants.StorageStatusCodeFailureAuth)
        {
            LogWarning("Auth Error");
        }
    }

    private string _uploadManualConflictResolutionChoice;
    private SVCloudSyncV3ConflictResolutionResults.eDebugResultCode _uploadDebugConflictResolutionResultCode;
   
    private void OnUploadLocalUserBlobSuccess(List<string> zids, Dictionary<string, object> responseData)
    {
        _waitingForServerResponse = false;
        // These header values are cleared on every successful response, even when the token below
        // cannot be read.
        _uploadManualConflictResolutionChoice = string.Empty;
        _uploadDebugConflictResolutionResultCode = SVCloudSyncV3ConflictResolutionResults.eDebugResultCode.None;

        if(string.IsNullOrEmpty(PlayerId))
        {
            LogError("player id is null on calling OnUploadLocalUserBlobSuccess");
            _remoteCas = null;
            return;
        }

        string statusCode;
        SVCloudSyncV3Utils.DecodeSaveBlobResponse(responseData, _blobType, PlayerId, out statusCode);
        _remoteCas = _mobileStorageManager.GetCAS(PlayerId, _blobType);

        // Success needs a status that is present and not the failure code, plus a non-empty token
        // from the storage manager.
        bool successfullyUploadedLocalBlob = statusCode != null && statusCode != WellezoConstants.StorageStatusCodeFailure && !string.IsNullOrEmpty(_remoteCas);

        if (successfullyUploadedLocalBlob)
        {
            _uploadLocalUserBlobSucceeded = true;
            PersistentLocalCas = _remoteCas;
            Log("Upload blob success!");
        }
        else
        {
            if(IsPlayerIDSwitched(zids,PlayerId))
                LogWarning("player id is switched OnUploadLocalUserBlobSuccess");
            else
                LogWarning("Upload blob failure. Could not decode server blob response. {0} - {1}", statusCode, _remoteCas);
            _remoteCas = null;
        }
    }

    private void OnUploadLocalUserBlobError(string errorCode, string errorDescription)
    {
        _waitingForServerResponse = false;

        // note:  no known way yet to get a valid zidStr to do a proper decodeSaveBlobResponse
        Log("Upload blob response error: (\"" + errorCode + "\", \"" + errorDescription + "\")");
    }

    private void OnCreateRemoteUserBlobSuccess(List<string> zids, Dictionary<string, object> responseData)
    {
        _waitingForServerResponse = false;

        string statusCode;
        SVCloudSyncV3Utils.DecodeCreateBlobResponse(responseData, _blobType, PlayerId, out statusCode);
        _remoteCas = _mobileStorageManager.GetCAS(PlayerId, _blobType);

        // The rule is the same as for uploads: a present, non-failure status and a non-empty
        // token.
        bool successfullyCreatedBlob = statusCode != null && statusCode != WellezoConstants.StorageStatusCodeFailure && !string.IsNullOrEmpty(_remoteCas);

        if (successfullyCreatedBlob)
        {
            _createRemoteUserBlobSucceeded = true;
            PersistentLocalCas = _remoteCas;
            Log("Create blob success!");
        }
        else
        {
            if (IsPlayerIDSwitched(zids, PlayerId))
                LogWarning("player id is switched OnCreateRemoteUserBlobSuccess");
            else
                LogWarning("Create blob failure. Could not decode server blob response.");
            _remoteCas = null;
        }
    }

    private void OnCreateRemoteUserBlobError(string errorCode, string errorDescription)
    {
        _waitingForServerResponse = false;
        LogWarning("Create blob response error: (\"" + errorCode + "\", \"" + errorDescription + "\")");
    }

    private void ConflictResolver_OnComplete(SVCloudSyncV3ConflictResolutionResults results)
    {
        _conflictResolutionResults = results;
        _uploadDebugConflictResolutionResultCode = results.DebugResultCode;
        _waitingForConflictResolution = false;
    }

    #region Logging Helper Functions
    /// <summary>
    /// Log and LogWarning discard their messages. Only LogError produces output.
    /// </summary>
    protected void Log(string format, params object[] args)
    {
        // verbose slog channel messages not included in production builds due to high frequency or information leakage.
    }

    protected void LogWarning(string format, params object[] args)
    {
    }

    protected void LogError(string format, params object[] args)
    {
        SVDebugLog.LogError(kLogGroup, LogAddPrefix(format, args));
    }

    private string LogAddPrefix(string format, params object[] args)
    {
        // The message is formatted only when there are arguments, so braces in plain messages do
        // not make string.Format throw.
        string result = args.Length > 0 ? string.Format(format, args) : format;
        // Example: "Upload failed" for player 42 and type v3 becomes "Upload failed\n[42 v3]".
        return string.Format("{0}\n[{1} {2}]", result, PlayerId, _blobType);
    }
    #endregion
}
