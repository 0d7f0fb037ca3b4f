using System;
using Wellezo.Core;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;


// ----------------------------------------------------------------------------
// This is intended to contain the handful of 'common properties'
// used by the save blobs, such as the version requirements,
// with some helper methods as well.
//
// Every bit if info here is completely game-agnostic.
// ----------------------------------------------------------------------------
public class SVCloudSyncV3BlobInfo
{
	// Keys used by the Blob
	protected const string kAdminModificationCounter 	= "AdminModificationCounter";
	/// <summary>
	/// These key strings are written into cloud metadata, so renaming one stops existing saves from
	/// loading that field.
	/// </summary>
	protected const string kRequiredAppVersion 			= "RequiredAppVersion";
	protected const string kRequiredDlcVersion 			= "RequiredDlcVersion";
	protected const string kRequiredDlcFiles			= "RequiredDlcFiles";
	protected const string kCOPPAFlag 					= "COPPAFlag";
	protected const string kUniqueID 					= "UniqueID";
    protected const string kDetails                     = "Details";
    protected const string kCloudSyncInfo               = "CloudSyncInfo";
    
    /// <summary>
    /// History and counts are stored as parallel key and value lists, where index i of the keys
    /// pairs with index i of the values.
    /// </summary>
    private const string kSaveHistoryKeys               = "SaveHistoryKeys";
    private const string kSaveHistoryValues             = "SaveHistoryValues";
    private const string kSaveCountKeys                 = "SaveCountKeys";
    private const string kSaveCountValues               = "SaveCountValues";

	// Admin
	public long AdminModificationCounter = 0;
	
	// Version Information
	public long	RequiredAppVersion	= 0;	// VersionNeededToOpenGame
	public long	RequiredDlcVersion	= 0;	// DataVersionNeededToOpenGame
	
    // List of file hashes that must be downloaded for this blob -- used to
    // ensure the blob cannot be used by an older save as those DLC files may
    // not be present on the client.
    public List<string>	RequiredDlcFiles = null;

	// COPPA
	public bool	COPPAFlag	= false;
		
	// Game-specific value describing the user's current state, for example:
	//  - Player Level/HQ Level
	//  - Total amount of cash
	//  - Last Visit/Interact
	public Dictionary<string, object>	Details	= null;
	
	public string UniqueID = null;
    /// <summary>
    /// Maps a device id to the GUID stamped by that device's most recent save (see OnSavingBlob).
    /// </summary>
    public Dictionary<string, string> SaveHistory;
    /// <summary>
    /// Maps a device id to how many saves that device has made to this blob.
    /// </summary>
    public Dictionary<string, int> SaveCount;

    // Constructor
    public SVCloudSyncV3BlobInfo()
	{
	}
    
    /// <summary>
    /// The base returns empty. The resolve dialog shows this text for each save, so subclasses
    /// override it.
    /// </summary>
    public virtual string GetLocalizedSummaryString()
	{
		return string.Empty;
	}

	public virtual string GetLocalizedShortSummaryString()
	{
		return string.Empty;
	}
	
	// Load the blob info from the CloudSync metadata dictionary
	public bool LoadFromBlobString( string jsonStr )
	{
		// A null string returns false and leaves every field as it was.
		if ( jsonStr == null )
		{
 	   		return false;
  		}

 	   	Dictionary<string, object> blob;
 	   	
		try
		{
  			// The "as" cast yields null for JSON that is not an object, and LoadFromBlobJson then
  			// returns false. The catch also swallows exceptions thrown inside LoadFromBlobJson.
  			blob = Wellezo.Core.UnityUtil.Json.Deserialize(jsonStr) as Dictionary<string, object>;
 			return ( LoadFromBlobJson(blob) );
		}
		catch
		{
			Debug.LogError("Could not deserialize cloud sync blob info.");
		}

 	   	return false;
	}

	// Preferred method for parsing a blob info.
	// The parameter metadata can be found in .blobMetadata in CloudSyncV3's callback object (UserData) or in the HTTP reply json when retrieving or listing.
	public bool LoadFromBlobMetadata(Dictionary<string, object> metadata)
	{
        // Details is overwritten even when the key is absent, which leaves it null.
        Details = WellezoUtil.GetDictionary(metadata, kDetails);
        
        Dictionary<string, object> cloudSyncInfo = WellezoUtil.GetDictionary(metadata, kCloudSyncInfo);
        
        // Without CloudSyncInfo, the version, COPPA, history and count fields keep whatever values
        // they already had.
        if (cloudSyncInfo != null)
        {
            LoadFromCloudSyncInfo(cloudSyncInfo);
        }

		// Runs last so that overrides see the loaded Details.
		LoadDetails();

		// Always true, even when CloudSyncInfo was missing.
		return true;
	}

	public void SaveToBlobMetadata(Dictionary<string, object> metaData)
	{
	    // Details must be set before saving, because GetEnumerator on a null Details throws here.
	    metaData[kDetails] = new BlobSaveDictionary( Details.GetEnumerator(), true);
        metaData[kCloudSyncInfo] = SaveToCloudSyncInfo();
	}
	
	public BlobSaveDictionary SaveToCloudSyncInfo()
	{
	    BlobSaveDictionary serializer = new BlobSaveDictionary();
	    serializer.Add( kAdminModificationCounter, AdminModificationCounter );
	    serializer.Add( kRequiredAppVersion, RequiredAppVersion );
	    serializer.Add( kRequiredDlcVersion, RequiredDlcVersion );
        // The key is omitted when null. Loading then yields null, which
        // VerifyRequiredFilesExistInManifest treats as no requirements.
        if (RequiredDlcFiles != null)
        {
            serializer.Add( kRequiredDlcFiles, new BlobSaveList(RequiredDlcFiles.GetEnumerator(), true ));
        }
	    serializer.Add( kCOPPAFlag, COPPAFlag );
	    serializer.Add( kUniqueID, UniqueID );

        // SaveCount is enumerated below whenever SaveHistory is set, and OnSavingBlob creates both
        // together.
        if (SaveHistory != null)
        {
            List<string> saveHistoryKeys = new List<string>();
            List<string> saveHistoryValues = new List<string>();
            foreach (KeyValuePair<string, string> entry in SaveHistory)
            {
                saveHistoryKeys.Add(entry.Key);
                saveHistoryValues.Add(entry.Value);
            }

            serializer.Add(kSaveHistoryKeys, new BlobSaveList(saveHistoryKeys.GetEnumerator(), true));
            serializer.Add(kSaveHistoryValues, new BlobSaveList(saveHistoryValues.GetEnumerator(), true));

            List<string> saveCountKeys = new List<string>();
            List<string> saveCountValues = new List<string>();
            foreach (KeyValuePair<string, int> count in SaveCount)
            {
                saveCountKeys.Add(count.Key);
                // Counts are written as strings with a leading space, e.g. 5 becomes " 5".
                // Convert.ToInt32 in LoadSaveCount accepts the leading whitespace.
                saveCountValues.Add(" " + count.Value);
            }
            serializer.Add(kSaveCountKeys, new BlobSaveList(saveCountKeys.GetEnumerator(), true));
            serializer.Add(kSaveCountValues, new BlobSaveList(saveCountValues.GetEnumerator(), true));
        }

        return serializer;
	}

    /// <summary>
    /// Ensures that all the required files for the blob are present in the passed
    /// in filesystem manifest. Used as a secondary check to ensure the blob does not
    /// require more DLC than the game has downloaded.
    /// </summary>
    /// <returns>Whether ALL of the required files are present.</returns>
	public bool VerifyRequiredFilesExistInManifest(SVAssetManifest manifest)
	{
        // No requirements.
	    if (RequiredDlcFiles == null)
	    {
	        return true;
	    }
        
        // No manifest and there are some requirements --> Nope
        if (manifest == null)
        {
            return false;
        }

        // Requirements are matched by exact string against the manifest's names without hashes.
        List<string> loadedFiles = manifest.AllFilesWithoutHashes;
        
        // Check each required file against the loaded files collection.
        bool bFoundAllFiles = true;
        // There is no early exit, so every missing file gets logged before returning false.
        foreach (string requiredFile in RequiredDlcFiles)
        {
            if (!loadedFiles.Contains(requiredFile))
            {
                Debug.LogError("A specific DLC file that the blob requires is not currently loaded: " + requiredFile);
                bFoundAllFiles = false;
            }
        }
        return bFoundAllFiles;
	}

    /// <summary>
    /// Call before each save. It stamps this device's entry in both SaveHistory and SaveCount.
    /// </summary>
    public void OnSavingBlob()
    {
        if (SaveHistory == null)
        {
            SaveHistory = new Dictionary<string, string>();
        }
        if (SaveCount == null)
        {
            SaveCount = new Dictionary<string, int>();
        }

        string deviceId = UnityEngine.SystemInfo.deviceUniqueIdentifier;
        // A fresh GUID on every save means any later save from this device changes its history
        // entry, and the resolver compares these entries.
        SaveHistory[deviceId] = WellezoUtil.GenerateDeviceAndTimeHashGuid();
        int currentCount = 0;
        // A device's first save stores 0 here, so after the increment its count is 1.
        if (!SaveCount.TryGetValue(deviceId, out currentCount))
        {
            SaveCount[deviceId] = 0;
        }
        SaveCount[deviceId]++;
    }

	// Parse Blob dictionary object
    private bool LoadFromBlobJson(Dictionary<string, object> data)
    {
		if ( data == null )
		{
			return false;
		}

		Dictionary<string,object> metadata = WellezoUtil.GetDictionary(data, "MetaData");

		if ( metadata == null )
		{
			return false;
		}    
        return LoadFromBlobMetadata(metadata);
    }

    /// <summary>
    /// Order matters: the longs, DLC list, COPPA flag and UniqueID load first and keep their values
    /// if a later step throws. Only history and counts are reset.
    /// </summary>
    private void LoadFromCloudSyncInfo(Dictionary<string, object> cloudSyncInfo)
    {
        try
        {
            LoadLongs(cloudSyncInfo);
            LoadDLCFiles(cloudSyncInfo);
            LoadCOPPAFlag(cloudSyncInfo);
            LoadUniqueId(cloudSyncInfo);
            LoadSaveHistory(cloudSyncInfo);
            LoadSaveCount(cloudSyncInfo);
        }
        catch (System.Exception exception)
        {
            // Reset any that we possibly loaded back to empty.
            SaveHistory = new Dictionary<string, string>();
            SaveCount = new Dictionary<string, int>();
            
            Debug.LogError("Error Loading Cloud Sync : " + exception);
        }
    }
	
	private void LoadLongs(Dictionary<string, object> cloudSyncInfo)
	{
		AdminModificationCounter   = WellezoUtil.GetOrDefaultInt64 (cloudSyncInfo, kAdminModificationCounter, 0);
		RequiredAppVersion         = WellezoUtil.GetOrDefaultInt64 (cloudSyncInfo, kRequiredAppVersion, 0);
		RequiredDlcVersion         = WellezoUtil.GetOrDefaultInt64 (cloudSyncInfo, kRequiredDlcVersion, 0);
	}

    private void LoadDLCFiles(Dictionary<string, object> cloudSyncInfo)
	{
        RequiredDlcFiles = WellezoUtil.GetList<string>(cloudSyncInfo, kRequiredDlcFiles);
	}
	
	private void LoadCOPPAFlag(Dictionary<string, object> cloudSyncInfo)
	{
		COPPAFlag                  = WellezoUtil.GetOrDefaultBoolean(cloudSyncInfo, kCOPPAFlag, false);
	}
	
	private void LoadUniqueId(Dictionary<string, object> cloudSyncInfo)
	{
		UniqueID                   = WellezoUtil.GetOrDefaultString (cloudSyncInfo, kUniqueID, null);
	}
    
    private void LoadSaveHistory(Dictionary<string, object> cloudSyncInfo)
    {
        List<string> keys = WellezoUtil.GetList<string>(cloudSyncInfo, kSaveHistoryKeys);
        List<string> values =  WellezoUtil.GetList<string>(cloudSyncInfo, kSaveHistoryValues);
        // This is replaced with an empty dictionary even when the lists are missing or mismatched,
        // so a failed load reads as no history rather than null.
        SaveHistory = new Dictionary<string, string>();

        if (keys != null && values != null)
        {
            if (keys.Count == values.Count)
            {
                for (int i = 0; i < keys.Count; i++)
                {
                    // Add throws on a duplicate device id. The catch in LoadFromCloudSyncInfo then
                    // resets both history and counts.
                    SaveHistory.Add(keys[i], values[i]);
                }
            }
            else
            {
                Debug.LogError("Error loading save history! Keys and Values arrays are different lengths!");
            }
        }
        else
        {
            Debug.LogError("Error loading save history! Keys or values is missing!");
        }
    }

    private void LoadSaveCount(Dictionary<string, object> cloudSyncInfo)
    {
        List<string> keys = WellezoUtil.GetList<string>(cloudSyncInfo, kSaveCountKeys);
        List<string> values =  WellezoUtil.GetList<string>(cloudSyncInfo, kSaveCountValues);
        SaveCount = new Dictionary<string, int>();

        if (keys != null && values != null)
        {
            if (keys.Count == values.Count)
            {
                for (int i = 0; i < keys.Count; i++)
                {
                    // A non-numeric value throws a FormatException here, which is handled the same
                    // way as a duplicate key.
                    SaveCount.Add(keys[i], Convert.ToInt32(values[i]));
                }
            }
            else
            {
                Debug.LogError("Error loading save count! Keys and Values arrays are different lengths!");
            }
        }
        else
        {
            Debug.LogError("Error loading save count! Keys or values missing!");
        }
    }
    
    protected virtual void LoadDetails()
	{
	}
}
