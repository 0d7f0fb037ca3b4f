using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Wellezo.Core.JsonGameModel;
using Wellezo.Core.Util;
using Wellezo.Dravalin;
using Wellezo.Dravalin.ZLocalization;

/// <summary>
/// This class auto detects any conflicts, and resolves it. There are three events that can occur from calling ResolveConflict().
///     1. When this script can auto-resolve the conflict - it will tell you to the take local/remote.
///     2. When we are showing system messages - it will not call the callback until the customer is done with the dialog.
///     3. When we are about to auto-handle an admin modification of the blob - on the assumption they downloaded from a third-party source.
/// </summary>
public class SVCloudSyncV3DefaultConflictResolver : MonoBehaviour, ISVCloudSyncConflictResolver
{
    private const string kLogGroup = "SVCloudSyncV3";

    private string _localDeviceId = null;
    /// <summary>
    /// Recreated at the start of every ResolveConflict. The coroutines, HandleAdminModification and
    /// the dialog all report through it.
    /// </summary>
    private SVCloudSyncV3ConflictResolutionResults _results;

    public void Initialize(string localDeviceId)
    {
        _localDeviceId = localDeviceId;
    }

    /// <summary>
    /// Every branch ends in a single callback call, made directly, after a coroutine, or from the
    /// player's dialog choice.
    /// </summary>
    public virtual void ResolveConflict(byte[] localCompressedBlob, byte[] remoteCompressedBlob, SVCloudSyncV3.CreateCloudSyncBlobInfoHandler createCloudSyncFunc, SVCloudSyncV3.ResolveConflictHandler callback)
    {
        // This only logs, and resolution continues.
        if (string.IsNullOrEmpty(_localDeviceId))
        {
            Debug.LogError("SVCloudSyncV3DefaultConflictResolver - Must call Initialize before calling ResolveConflict");
        }

        _results = new SVCloudSyncV3ConflictResolutionResults();

        // Two null blobs count as a match, because BinaryMatch compares references first.
        if ( SVCloudSyncV3DefaultConflictResolver.BinaryMatch( remoteCompressedBlob, localCompressedBlob ) )
        {
            // Already the same - nothing to do.
            Log("ResolveConflict: local and remote blobs are a binary match.  Nothing to do.");
            SVDebugLog.SplunkLog("ResolveConflict: Blobs are a binary match.", "BlobConflictResolution");
            _results.ConflictResolved = true;
            _results.DebugResultCode = SVCloudSyncV3ConflictResolutionResults.eDebugResultCode.BinaryMatch;
            callback(_results);
            return;
        }
        
        // Create the remote info object
        SVCloudSyncV3BlobInfo remoteInfo = createCloudSyncFunc();
        // If the remote blob fails to unzip or parse, remoteInfo keeps its defaults (versions 0,
        // no COPPA flag, null history), so it passes every version check.
        remoteInfo.LoadFromBlobString(GetJsonFromCompressedBlob(remoteCompressedBlob));
        // Create the local info object.
        SVCloudSyncV3BlobInfo localInfo = createCloudSyncFunc();
        
        // With no local blob, localInfo keeps its defaults, including an admin counter of 0.
        if (localCompressedBlob != null)
        {
            localInfo.LoadFromBlobString(GetJsonFromCompressedBlob(localCompressedBlob));
        }
        
        // This static flag is cleared on every run and set only by the COPPA branch.
        SVSystemMessageManager.COPPAFlag = false;


        long gameRequiredAppVersion = WellezoConstants.AppVersionRequiredByCloudSync;
        long gameRequiredDlcVersion = SVProtoDatabase.GetSetting("DataVersion");
        bool bTakeRemoteBlobBasedOnHistory = false; // Did we, based on history, decide take the remote blob for an auto-resolve situation
        SVCloudSyncV3ConflictResolutionResults.eDebugResultCode autoResolveResultCode = SVCloudSyncV3ConflictResolutionResults.eDebugResultCode.None;
        
        // Checks stop at the first match: COPPA, app version, DLC, admin counter, missing local
        // blob, history, then manual. The version and DLC checks come before every branch that can
        // take the remote blob, so a blob this build cannot open is never picked automatically.
        if ( remoteInfo.COPPAFlag == true )
        {
            Log("ResolveConflict: Coppa flag conflict");
            SVSystemMessageManager.COPPAFlag = true;
            _results.DialogShown = SVCloudSyncV3ConflictResolutionResults.kCOPPAWarning;
            _results.DebugResultCode = SVCloudSyncV3ConflictResolutionResults.eDebugResultCode.CoppaFlag;
            // The callback runs only after the COPPA message finishes, with ConflictResolved still
            // false.
            StartCoroutine(this.COPPAWarning(remoteInfo.RequiredAppVersion, callback));
        }
        else if ( remoteInfo.RequiredAppVersion > gameRequiredAppVersion )
        {
            Log("ResolveConflict: app version conflict");
            SVDebugLog.SplunkLog("ResolveConflict: RequiredAppVersion " + remoteInfo.RequiredAppVersion + " > " + gameRequiredAppVersion, "BlobConflictResolution");
            
            // We currently have an app that is out of date with what we need for the cloud sync -- force upgrade is forced.
            _results.DialogShown = SVCloudSyncV3ConflictResolutionResults.kUpgradeAppDialog;
            _results.DebugResultCode = SVCloudSyncV3ConflictResolutionResults.eDebugResultCode.RequiredAppUpdate;
            StartCoroutine(this.CustomUpgradeApp(remoteInfo.RequiredAppVersion, gameRequiredAppVersion, callback));
        }
        else if (remoteInfo.RequiredDlcVersion > gameRequiredDlcVersion || // Either the version of the files are too old
                (!remoteInfo.VerifyRequiredFilesExistInManifest(SVAssetManager.LoadedManifest) && SVAssetManager.DlcEnabled)) // OR the blob specifically requires DLC we don't have downloaded
        {            
            Log("ResolveConflict: dlc version conflict");
            SVDebugLog.SplunkLog("ResolveConflict: RequiredDlcVersion " + remoteInfo.RequiredDlcVersion + " > " + gameRequiredDlcVersion, "BlobConflictResolution");
            
            // We currently have an out-of-date version of the game, we need to patch it again.
            _results.DialogShown = SVCloudSyncV3ConflictResolutionResults.kDownloadDlcDialog;
            _results.DebugResultCode = SVCloudSyncV3ConflictResolutionResults.eDebugResultCode.RequiredDlcUpdate;
            StartCoroutine(this.CustomDownloadDlc(remoteInfo.RequiredDlcVersion, callback));
        }
        else if (remoteInfo.AdminModificationCounter > localInfo.AdminModificationCounter)
        {
            Log("ResolveConflict: admin counter conflict. taking remote blob.");

            _results.DialogShown = SVCloudSyncV3ConflictResolutionResults.kTakeRemoteBlobDialog;
            _results.DebugResultCode = SVCloudSyncV3ConflictResolutionResults.eDebugResultCode.CSAdminModifiedOrCheater;

            // The log reads r.TakeRemoteBlob, so an override of HandleAdminModification decides
            // which side is reported.
            HandleAdminModification(delegate(SVCloudSyncV3ConflictResolutionResults r)
            {
                string localOrRemote = r.TakeRemoteBlob ? "remote" : "local";
                SVDebugLog.SplunkLog("ResolveConflict: AMC taking " + localOrRemote + ": " + remoteInfo.AdminModificationCounter + " > " + localInfo.AdminModificationCounter, "BlobConflictResolution");

                // Cloud Blob has an admin modified counter greater than ours, so someone admin'ed us -- Either due to teleport, or they downloaded this cloud blob from a
                // 3rd party source.
                // In this case, we either need to accept it for sure, or default to our version and increment our counter and modify a field.
                callback(r);
            });
        }
        else if (remoteInfo.AdminModificationCounter < localInfo.AdminModificationCounter)
        {
            Log("ResolveConflict: admin counter conflict. taking local blob.");
            SVDebugLog.SplunkLog("ResolveConflict: AMC taking local: " + remoteInfo.AdminModificationCounter + " < " + localInfo.AdminModificationCounter, "BlobConflictResolution");
            // We are the entity that modified this, we don't care if the blobs are totally different, 
            _results.ConflictResolved = true;
            _results.DebugResultCode = SVCloudSyncV3ConflictResolutionResults.eDebugResultCode.DeveloperModified;
            callback(_results);
        }
        else if (null == localCompressedBlob)
        {
            string resolveMessage = "ResolveConflict: failed to load local blob. taking remote blob.";
            Log(resolveMessage);
            _results.DialogShown = SVCloudSyncV3ConflictResolutionResults.kTakeRemoteBlobDialog;
            _results.ConflictResolved = true;
            _results.TakeRemoteBlob = true;
            _results.DebugResultCode = SVCloudSyncV3ConflictResolutionResults.eDebugResultCode.FailedLocalBlobLoad;
            SVDebugLog.SplunkLog(resolveMessage, "BlobConflictResolution");
            callback(_results);
        }
        else if (TryAutoResolveBasedOnHistory(_localDeviceId, 
            localInfo.SaveHistory, localInfo.SaveCount,
            remoteInfo.SaveHistory, remoteInfo.SaveCount,
            out bTakeRemoteBlobBasedOnHistory, out autoResolveResultCode))
        {
            // Store the results of whatever we decided, regardless of dialoghe shown.
            _results.DebugResultCode = autoResolveResultCode;
            
            // Even when history points to the remote blob, the player is asked to choose.
            if (bTakeRemoteBlobBasedOnHistory == true)
            {
                // The logic for history based resolution is not perfect, so give the user the ability to choose their game.
                Log("ResolveConflict: auto resolve based on history. should take remote blob. but just to be cautious, let's give them an option to choose between both.");
                SVDebugLog.SplunkLog("ResolveConflict: takeRemoteBlobBasedOnHistory is true, but showing the resolve dialog just in case.", "BlobConflictResolution");
                _results.DialogShown = SVCloudSyncV3ConflictResolutionResults.kManualResolveDialog;
                CustomManualResolveConflict(remoteInfo, localInfo, remoteCompressedBlob, callback, _results);
            }
            else
            {
                Log("ResolveConflict: auto resolve based on history. taking local blob.");
                SVDebugLog.SplunkLog("ResolveConflict: takeRemoteBlobBasedOnHistory is false. Taking local blob automatically.", "BlobConflictResolution");

                _results.ConflictResolved = true;
                callback(_results);
            }
        }
        else
        {
            Log("ResolveConflict: manual resolve conflict");
            _results.DialogShown = SVCloudSyncV3ConflictResolutionResults.kManualResolveDialog;
            _results.DebugResultCode = SVCloudSyncV3ConflictResolutionResults.eDebugResultCode.ManualResolve;
            
            // The cloud sync and local game blobs are different -- we have to pop up a dialog to ask the user to try again
            // to load the game. This might have been a bizarre state between blobs.
            CustomManualResolveConflict(remoteInfo, localInfo, remoteCompressedBlob, callback, _results);
        }
    }

    /// <summary>
    /// Customizable dialog that can display both the local and remote game info.
    /// </summary>
    protected virtual void CustomManualResolveConflict(SVCloudSyncV3BlobInfo remoteInfo, SVCloudSyncV3BlobInfo localInfo, byte[] remoteCompressedBlob, SVCloudSyncV3.ResolveConflictHandler callback, SVCloudSyncV3ConflictResolutionResults _results)
    {
        SVCloudSyncResolveDialog scdlg = null;

        // Without the UI manager or the dialog, the local blob is kept: ConflictResolved is set
        // and TakeRemoteBlob stays false.
        if (null != SVUIManager.Instance)
        {
            scdlg = SVUIManager.Instance.OpenDialogByProtoIdAndGetComponent<SVCloudSyncResolveDialog>("CloudSyncDialog");
        }
        
        if (scdlg == null)
        {
            Log("CustomManualResolveConflict does not have a dialog reference.");
            SVDebugLog.SplunkLog("ResolveConflict: Missing conflict resolver dialog.", "BlobConflictResolution");
            
            _results.ConflictResolved = true;
            callback(_results);
            return;
        }

        // Fill in the dialog and choices based on the existing data, both local and remote.
        const string blobName1 = "CloudSyncResolve_LocalSave";
        const string blobName2 = "CloudSyncResolve_CloudSave";

        string localBlobName = ZLoc.T("Dialogs", blobName1);
        string localBlobInfo = localInfo.GetLocalizedSummaryString();

        string cloudBlobName = ZLoc.T("Dialogs", blobName2);
        string cloudBlobInfo = remoteInfo.GetLocalizedSummaryString();

        // Any choice other than LOCAL takes the remote blob.
        scdlg.DisplayLocalVsRemoteOptions(localBlobName, localBlobInfo, cloudBlobName, cloudBlobInfo, false, delegate(SVCloudSyncResolveDialog.Choice choice)
        {
            if (choice == SVCloudSyncResolveDialog.Choice.LOCAL)
            {
                Log("ShowManualResolveDialog: User picked the local blob.");
                SVDebugLog.SplunkLog("ResolveConflict: User manually picked local blob.", "BlobConflictResolution");
                _results.ConflictResolved = true;
                callback(_results);
            }
            else
            {
                Log("ShowManualResolveDialog: User picked the remote blob.");
                SVDebugLog.SplunkLog("ResolveConflict: User manually picked remote blob.", "BlobConflictResolution");
                _results.TakeRemoteBlob = true;
                _results.ConflictResolved = true;
                callback(_results);
            }
        });
    }

    /// <summary>
    /// Customizable handling of an admin modification of the remote blob.
    /// Default is to take the remote blob and call the complete callback back to cloudsyncv3.
    /// </summary>
    protected virtual void HandleAdminModification(SVCloudSyncV3.ResolveConflictHandler callback)
    {
        // The default override takes the remote blob whenever its admin counter is higher.
        _results.ConflictResolved = true;
        _results.TakeRemoteBlob = true;
        callback(_results);
    }

    protected virtual IEnumerator CustomUpgradeApp(long versionNeeded, long versionWeActuallyHave, SVCloudSyncV3.ResolveConflictHandler callback)
    {
        foreach (var result in SVSystemMessageManager.ShowForceUpgrade(SVSystemMessageManager.SystemMessageType.ForceUpgrade, versionNeeded, versionWeActuallyHave))
        {
            yield return result;
        }
        // Called after every message step has been yielded, with ConflictResolved false.
        callback(_results);
    }

    protected virtual IEnumerator COPPAWarning(long forceUpgradeVersion, SVCloudSyncV3.ResolveConflictHandler callback)
    {
        foreach (var result in SVSystemMessageManager.ShowCOPPAWarning())
        {
            yield return result;
        }
        
        callback(_results);
    }

    protected virtual IEnumerator CustomDownloadDlc(long requiredDlcVersion, SVCloudSyncV3.ResolveConflictHandler callback)
    {
        // The dialog is only opened. The callback runs at once and does not wait for the player.
        SVGenericMultifunctionDialog.OpenLocalized("Error", "CloudSyncResolve_MissingDLC", "OK");
        callback(_results);

        yield break;
    }
    #region Helper Methods

    protected static bool BinaryMatch(byte[] bytes1, byte[] bytes2)
    {
        // Same reference, including both null.
        if (bytes1 == bytes2)
        {
            return true;
        }
        
        if (bytes1 == null || bytes2 == null || bytes1.Length != bytes2.Length)
        {
            return false;
        }
        
        for (int i = 0, c = bytes1.Length; i < c; ++i)
        {
            if (bytes1[i] != bytes2[i])
            {
                return false;
            }
        }
        return true;
    }
    
    protected string GetJsonFromCompressedBlob(byte[] compressedContents)
    {
        string jsonStr;
        
        try
        {
            // An empty or null result becomes "{}", which later loads as a blob with no MetaData.
            byte[] decompressed = SVZip.ConvertBytesZlib(compressedContents, Ionic.Zlib.CompressionMode.Decompress);

            if (decompressed == null || decompressed.Length == 0)
            {
                return "{}";
            }
            
            jsonStr = Encoding.UTF8.GetString(decompressed);
        }
        catch (System.Exception e)
        {
            LogError("Exception unzipping blob: " + e.Message);
            // Parsing "{}" finds no MetaData, so the info object keeps its defaults.
            jsonStr = "{}";
        }
        return jsonStr;
    }

    /// <summary>
    /// The body is empty, so Log messages are discarded and only LogError writes output.
    /// </summary>
    protected static void Log(string message)
    {
    }
    
    protected static void LogError(string message)
    {
        SVDebugLog.LogError(kLogGroup, message);
    }
    
    /// <summary>
    /// Handles automatically picking a save based on history comparison.
    /// The logic for this may be acceptable in some contexts, but it is likely to be
    /// game specific.
    /// </summary>
    /// <param name="myDeviceId">The current device ID</param>
    /// <param name="localHistory">The 'Save History' for the local blob</param>
    /// <param name="localSaveCount">The 'Save Count' for the local blob</param>
    /// <param name="remoteHistory">The 'Save History' for the remote blob</param>
    /// <param name="remoteSaveCount">The 'Save Count' for the remote blob</param>
    /// <param name="takeRemoteBlob">Should the remote blob be taken or not</param>
    /// <returns>Whether to auto-resolve or to prompt</returns>
    protected bool TryAutoResolveBasedOnHistory(
        string myDeviceId,
        Dictionary<string, string> localHistory, Dictionary<string, int> localSaveCount, 
        Dictionary<string, string> remoteHistory, Dictionary<string, int> remoteSaveCount,
        out bool takeRemoteBlob, out SVCloudSyncV3ConflictResolutionResults.eDebugResultCode autoResolveResultCode)
    {
        takeRemoteBlob = false;
        autoResolveResultCode = SVCloudSyncV3ConflictResolutionResults.eDebugResultCode.None;
        
        // Empty or missing history on exactly one side decides at once in favour of the side that
        // has history.
        if (remoteHistory == null || remoteHistory.Count == 0)
        {
            if (localHistory != null && localHistory.Count > 0)
            {
                Log("No remote history. Autoresolve and take local blob.");
                autoResolveResultCode = SVCloudSyncV3ConflictResolutionResults.eDebugResultCode.AutoResolve_Local_NoRemoteHistory;
                return true;
            }
        }
        else if (localHistory == null || localHistory.Count == 0)
        {
            if (remoteHistory != null && remoteHistory.Count > 0)
            {
                Log("No local history. Autoresolve and take remote blob.");
                autoResolveResultCode = SVCloudSyncV3ConflictResolutionResults.eDebugResultCode.AutoResolve_Remote_NoLocalHistory;
                takeRemoteBlob = true;
                return true;
            }
        }

        if (localHistory == null || remoteHistory == null)
        {
            Log("Save history missing on both blobs. Cannot autoresolve.");
            return false;
        }

        string localLastChange = string.Empty;
        // A device with no entry leaves null, so two blobs without an entry for this device
        // compare equal below.
        localHistory.TryGetValue(myDeviceId, out localLastChange);
        string remoteLastChange = string.Empty;
        remoteHistory.TryGetValue(myDeviceId, out remoteLastChange);
        bool remoteHasChangesFromOtherDevices = DoesRemoteHistoryHaveAnyChangesFromDevicesOtherThanMine(myDeviceId, localHistory, remoteHistory);

        // Equal entries mean this device made no save on either side since they split, so only
        // other devices can account for the difference.
        if (localLastChange == remoteLastChange)
        {
            if (remoteHasChangesFromOtherDevices)
            {
                Log("Remote blob has modifications made by another device -- Autoresolve with Remote!");
                autoResolveResultCode = SVCloudSyncV3ConflictResolutionResults.eDebugResultCode.AutoResolve_Remote_RemoteMods;
                takeRemoteBlob = true;
            }
            else
            {
                Log("Local and remote blobs have the same save history. Autoresolve and take local blob.");
                autoResolveResultCode = SVCloudSyncV3ConflictResolutionResults.eDebugResultCode.AutoResolve_Local_SameHistory;
            }

            return true;
        }

        // This device's entries differ and another device also changed the remote blob, so both
        // sides diverged.
        if (remoteHasChangesFromOtherDevices)
        {
            Log("Local and Remote blobs have conflicting save history -- Cannot Autoresolve!");
            autoResolveResultCode = SVCloudSyncV3ConflictResolutionResults.eDebugResultCode.AutoResolve_None_ConflictingHistory;
            return false;
        }

        // Only this device's own counts are compared. Other devices' counts are ignored.
        if (localSaveCount.ContainsKey(myDeviceId) && remoteSaveCount.ContainsKey(myDeviceId))
        {
            // This is checking the save count which is a number the increments every save
            // for a particular device.
            int myLocalSaveCount = localSaveCount[myDeviceId];
            int thereRemoteSaveCount = remoteSaveCount[myDeviceId];
            // It might be possible that the previous session has saved but never got a chance
            // to sync. This is a little bit of a cheat to allow just a few syncs to get past without
            // manual resolve.
            myLocalSaveCount += 3;
            if (myLocalSaveCount >= thereRemoteSaveCount)
            {
                Log("Local blob has changes, and remote blob does not. But, the local device has a greater save count. Autoresolve and take local blob. L = " + myLocalSaveCount + " R = " + thereRemoteSaveCount);
                autoResolveResultCode = SVCloudSyncV3ConflictResolutionResults.eDebugResultCode.AutoResolve_Local_GreaterSaveCount;
            }
            else
            {
                Log("Local blob has changes, and remote blob does not. But, the remote device has a greater save count. Autoresolve and take remote blob.  L = " + myLocalSaveCount + " R = " + thereRemoteSaveCount);
                autoResolveResultCode = SVCloudSyncV3ConflictResolutionResults.eDebugResultCode.AutoResolve_Remote_GreaterSaveCount;
                takeRemoteBlob = true;
            }
            return true;
        }

        Debug.LogError("Missing save count keys for devices. Cannot autoresolve.");
        autoResolveResultCode = SVCloudSyncV3ConflictResolutionResults.eDebugResultCode.AutoResolve_None_MissingKeys;
        return false;
    }

    private bool DoesRemoteHistoryHaveAnyChangesFromDevicesOtherThanMine(string myDeviceId, Dictionary<string, string> localHistory, Dictionary<string, string> remoteHistory)
    {
        bool remoteHasChangesFromOtherDevices = false;
        // A longer remote history is treated as a change from another device without checking the
        // entries.
        if (remoteHistory.Count > localHistory.Count)
        {
            remoteHasChangesFromOtherDevices = true;
        }
        else
        {
            foreach (KeyValuePair<string, string> remoteEntry in remoteHistory)
            {
                string deviceId = remoteEntry.Key;
                string remoteRevision = remoteEntry.Value;

                if (deviceId == myDeviceId)
                {
                    // This device's own entry is compared in TryAutoResolveBasedOnHistory instead.
                    continue; // This is us, don't check local vs remote history for this device.
                }

                string localRevision = string.Empty;
                if (localHistory.TryGetValue(deviceId, out localRevision))
                {
                    if (localRevision != remoteRevision)
                    {
                        remoteHasChangesFromOtherDevices = true;
                        break;
                    }
                    // Else the save history matches for this device and we can continue checking the rest.
                }
                else
                {
                    // The local save history does not have an entry for this device, which means some
                    // other device has modified this blob AFTER our last save.
                    remoteHasChangesFromOtherDevices = true;
                    break;
                }
            }
        }
        return remoteHasChangesFromOtherDevices;
    }
    #endregion
}
