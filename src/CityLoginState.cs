/*
 * Runs the login-time conflict flow between the save blob on the device and the one stored on the
 * server for a player. EnsureInitialized must run first: it reads the local blob from storage,
 * then fetches and decompresses the remote blob, and caches both in fields that the choice dialog
 * later summarizes. Each Confirm method opens a dialog and turns the user's answer into the
 * callback the base auth state expects. EnsureAssociateSwapHandled writes the fetched remote blob
 * through its local-storage writer. CompleteLogin drops both cached blobs, so a later round needs
 * EnsureInitialized again.
 */
using UnityEngine;
using System;
using System.Collections;
using Wellezo.Dravalin;
using Wellezo.Core.Platform;
using System.Collections.Generic;

public class CityLoginState : InvestExpressAuthState
{
    /// <summary>
    /// Blob read from device storage by EnsureLocalBlobLoaded; null until then, and null again
    /// after CompleteLogin.
    /// </summary>
    private SVBlobIO localBlob;
    /// <summary>
    /// Blob fetched from the server. Its Contents stay unset when the fetch errors or decodes to
    /// the failure status, and the swap step then logs instead of saving.
    /// </summary>
    private SVBlobIO remoteBlob;

    /// <summary>
    /// Static helpers that act on the stored sessions rather than on this state's blobs.
    /// </summary>
    public static class Utils
    {
        public delegate void DeleteSessionFailure(string errorMsg);

        public delegate void DeleteSessionSuccess();

        /// <summary>
        /// Asks the anonymous-session service to delete the stored sessions. A non-null session in
        /// the reply counts as success: the new anonymous session is stored, the in-memory user
        /// blob is reset, the player id switches to that session's, and only then does callback
        /// run. A null session counts as failure, and the error message is logged and passed to
        /// errorCallback.
        /// </summary>
        public static void DeleteSession(DeleteSessionSuccess callback = null, DeleteSessionFailure errorCallback = null)
        {
            WellezoMiSocialAnonymous.DeleteStoredSessions(delegate (WellezoUsersession session, string errorMessage) {
                if (session != null)
                {
                    SVPlugin.StoreAnonSession();
                    SVGameManager.ResetUserBlob();
                    SVGameManager.SetPlayerId(session.PlayerId);
                    if (callback != null)
                    {
                        callback();
                    }
                }
                else
                {
                    Debug.LogError("DELETE SESSION FAILURE. errorMsg=" + errorMessage);
                    if (errorCallback != null)
                    {
                        errorCallback(errorMessage);
                    }
                }
            });
        }

        public static void DisintegrateAllAssociations(DeleteSessionSuccess callback = null, DeleteSessionFailure errorCallback = null)
        {
            Debug.LogError("TODO");
        }
    }

    public enum BlobChoice
    {
        None,
        Local,
        Remote
    }

    /// <summary>
    /// Runs the local read to completion before it starts the remote fetch. Callers yield on this
    /// coroutine, so both fields are set, or left without contents on failure, before any dialog
    /// reads them.
    /// </summary>
    public override IEnumerator EnsureInitialized(WellezoUsersession remoteSession)
    {
        yield return EnsureLocalBlobLoaded();
        yield return EnsureRemoteBlobLoaded(remoteSession.PlayerId);
    }

    /// <summary>
    /// snid is not read. The locked dialog takes the session only for its text, and confirmed runs
    /// when that dialog closes.
    /// </summary>
    public override void ConfirmPlayerIdLocked(ZDKSNID snid, WellezoUsersession session, Action confirmed)
    {
        ShowBlobLockedDialog(session, confirmed);
    }

    public override void ConfirmPlayerIdSelected(WellezoUsersession session, Action<string> onSelected)
    {
        // Captured before the dialog opens, so a Local choice reports the player id of the session
        // that is current now, not at click time.
        WellezoUsersession localSession = DapiClientV2.Singleton.CurrentSessionObject;
        ShowSelectSessionDialog(delegate(BlobChoice choice)
        {
            string playerId;
            switch (choice)
            {
            case BlobChoice.Local:
                playerId = localSession.PlayerId;
                break;

            case BlobChoice.Remote:
                playerId = session.PlayerId;
                break;

            // None, or any other value, gives a null player id. The choice dialog reports None
            // when it closes without a button press.
            default:
                playerId = null;
                break;
            }
            if (onSelected != null)
            {
                onSelected(playerId);
            }
        });
    }

    /// <summary>
    /// fromPlayerId is not read. Both dialog outcomes go into one bool callback: true on confirm,
    /// false on cancel.
    /// </summary>
    public override void ConfirmBlobDelete(string fromPlayerId, Action<bool> confirmed)
    {
        ShowBlobDeleteConfirmDialog(delegate
        {
            confirmed(true);
        }, delegate
        {
            confirmed(false);
        });
    }

    /// <summary>
    /// Saves only when the remote blob exists and has non-empty contents. Otherwise it logs and
    /// ends without yielding, so the caller resumes at once. isAbandoned is only logged.
    /// </summary>
    public override IEnumerator EnsureAssociateSwapHandled(string fromPlayerId, WellezoUsersession session, bool isAbandoned)
    {
        if (remoteBlob == null)
        {
            Debug.LogError("EnsureAssociateSwapHandled remoteBlob is null");
        }
        else if (string.IsNullOrEmpty(remoteBlob.Contents))
        {
            Debug.LogError("EnsureAssociateSwapHandled remoteBlob.Contents is null");
        }
        else
        {
            SVDebugLog.SplunkLogSampled(string.Format("EnsureAssociateSwapHandled fromPlayerId={0}, isAbandoned={1}", fromPlayerId, isAbandoned), "CityLoginState");
            yield return EnsureBlobSavedToDisk(this.remoteBlob);
        }
    }

    /// <summary>
    /// Clears both cached blobs once login is done; a later conflict prompt needs EnsureInitialized
    /// to reload them.
    /// </summary>
    public override void CompleteLogin(ZDKSNID snid)
    {
        WellezoUsersession session = MonoBehaviourSingleton<WellezoUsersessionManager>.Singleton.GetSession(snid);
        if (session != null)
        {
        }
        this.remoteBlob = null;
        this.localBlob = null;
    }

    private IEnumerator EnsureLocalBlobLoaded()
    {
        // A new SVBlobIO is created on every call and replaces any earlier local blob.
        this.localBlob = new SVBlobIO("UserBlob", true);
        // Steps the inner coroutine by hand and re-yields each value, so this coroutine waits
        // exactly as long as the read does.
        IEnumerator enumerator = this.localBlob.ReadContentsFromLocalStorageCoroutine(true);
        while (enumerator.MoveNext())
        {
            object current = enumerator.Current;
            yield return current;
        }
    }

    private IEnumerator EnsureRemoteBlobLoaded(string playerId)
    {
        this.remoteBlob = new SVBlobIO("UserBlob", true);
        // Either the success callback or the error callback clears this flag. The loop below polls
        // it once per frame until one of them has fired.
        bool waitForRemoteBlob = true;
        Dictionary<string, object> response = null;
        // The "v3" key is also passed to DecodeGetBlobResponse below.
        MobileStorageManager.Instance.GetBlob("v3", playerId, delegate (List<string> _zids, Dictionary<string, object> _response) {
            response = _response;
            waitForRemoteBlob = false;
        }, delegate (string error, string errorDescription) {
            Log.ErrorParams("Error fetching remote blob. playerId={0} error=\"{1}\" errorDescription=\"{2}\"", playerId, error, errorDescription);
            // On error, response stays null and is still passed to the decoder.
            waitForRemoteBlob = false;
        }, null);
        while (waitForRemoteBlob)
        {
            yield return null;
        }
        string statusCode;
        // Decoding yields the Base64 text of the compressed blob and a status code. On the failure
        // code nothing is stored and remoteBlob keeps no contents.
        string remoteBlobCompressedStr = SVCloudSyncV3Utils.DecodeGetBlobResponse(response, "v3", playerId, out statusCode);
        if (WellezoConstants.StorageStatusCodeFailure != statusCode)
        {
            if (remoteBlobCompressedStr == null)
            {
                Log.ErrorParams("EnsureRemoteBlobLoaded. remoteBlobCompressedStr == null. statusCode == {0}", statusCode);
            }
            else
            {
                // The text is Base64 of compressed bytes. It is decoded into CompressedContents
                // and then decompressed into the Contents string that the dialogs and the save
                // step read. Malformed Base64 makes Convert.FromBase64String throw a
                // FormatException out of this coroutine.
                this.remoteBlob.CompressedContents = Convert.FromBase64String(remoteBlobCompressedStr);
                this.remoteBlob.Contents = this.remoteBlob.Decompress(this.remoteBlob.CompressedContents);
            }
        }
    }

    /// <summary>
    /// Uses the same manual stepping as the local read, applied to the given blob's write
    /// coroutine.
    /// </summary>
    private IEnumerator EnsureBlobSavedToDisk(SVBlobIO blob)
    {
        IEnumerator enumerator = blob.WriteContentsToLocalStorageCoroutine(true);
        while (enumerator.MoveNext())
        {
            object current = enumerator.Current;
            yield return current;
        }
    }

    private void ShowBlobLockedDialog(WellezoUsersession session, Action onConfirm = null)
    {
        IEBlobLockedDialog component = SVUIManager.Instance.OpenDialogByProtoIdAndGetComponent<IEBlobLockedDialog>("AuthBlobLockedDialog");
        // LocReplacements is a flat array of key/value pairs; here socialNetworkName maps to the
        // session's network id as text. Assigning it localizes the dialog's labels straight away.
        component.LocReplacements = new string[] { "socialNetworkName", session.SnId.ToString() };
        component.Confirmed = onConfirm;
    }

    private void ShowSelectSessionDialog(Action<BlobChoice> onSelected = null)
    {
        // Each side gets an info object even when its blob or contents are missing, so the dialog
        // always shows two summaries. An unloaded side shows the summary of an info object that
        // was never loaded.
        CityCloudSyncBlobInfo localBlobInfo = new CityCloudSyncBlobInfo();
        if (this.localBlob != null && this.localBlob.Contents != null)
        {
            localBlobInfo.LoadFromBlobString(this.localBlob.Contents);
        }
        CityCloudSyncBlobInfo remoteBlobInfo = new CityCloudSyncBlobInfo();
        if (this.remoteBlob != null && this.remoteBlob.Contents != null)
        {
            remoteBlobInfo.LoadFromBlobString(this.remoteBlob.Contents);
        }
        IEBlobChoiceDialog component = SVUIManager.Instance.OpenDialogByProtoIdAndGetComponent<IEBlobChoiceDialog>("AuthBlobChoiceDialog");
        // Key/value pairs: localDetails, remoteDetails and nl, where nl supplies the platform line
        // break to the localized text.
        component.LocReplacements = new string[] { "localDetails", localBlobInfo.GetLocalizedShortSummaryString(), "remoteDetails", remoteBlobInfo.GetLocalizedShortSummaryString(), "nl", Environment.NewLine };
        // Set after the dialog opens; the dialog calls it only when it closes.
        component.Choose = onSelected;
    }

    private void ShowBlobDeleteConfirmDialog(Action onConfirm = null, Action onCancel = null)
    {
        IEBlobDeleteConfirmDialog component = SVUIManager.Instance.OpenDialogByProtoIdAndGetComponent<IEBlobDeleteConfirmDialog>("AuthBlobDeleteConfirmDialog");
        // The shown text and the check in GetUserConfirmationFromCurrentInput use the same keyword
        // constant.
        component.LocReplacements = new string[] { "deleteKeyword", IEBlobDeleteConfirmDialog.kDeleteKeyword };
        component.Confirmed = onConfirm;
        component.Cancelled = onCancel;
    }
}
