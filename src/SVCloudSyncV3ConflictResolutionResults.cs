/// <summary>
/// ConflictResolved stays false when a COPPA, upgrade or DLC notice was shown, so neither blob was
/// chosen.
/// </summary>
public class SVCloudSyncV3ConflictResolutionResults
{
    /// <summary>
    /// These names go into DialogShown.
    /// </summary>
    public const string kUpgradeAppDialog = "UpgradeApp";
    public const string kCOPPAWarning = "COPPAWarning";
    public const string kDownloadDlcDialog = "DownloadDlc";
    public const string kManualResolveDialog = "ManualResolve";
    public const string kTakeRemoteBlobDialog = "TakeRemote";
	
	// When this is true, we have found a conflict, we know if
	// we should use the local blob or the remote blob.
	public bool ConflictResolved = false;

	// When this is true, the conflict is resolved by using the
	// remote cloud sync blob.
	public bool TakeRemoteBlob = false;
    
    // The dialog that was shown. Empty if none.
    public string DialogShown = string.Empty;

    /// <summary>
    /// Records which branch decided. The resolver never reads this value. A history result that
    /// ends in the manual dialog keeps its AutoResolve code instead of ManualResolve.
    /// </summary>
    public enum eDebugResultCode
    {
        None = 0,
        BinaryMatch = 1,
        CoppaFlag = 2,
        RequiredAppUpdate = 3,
        RequiredDlcUpdate = 4,
        CSAdminModifiedOrCheater = 5,
        DeveloperModified = 6,
        FailedLocalBlobLoad = 7,
        AutoResolve_Local = 8,
        AutoResolve_Remote = 9,
        AutoResolve_Local_NoRemoteHistory = 10,
        AutoResolve_Remote_NoLocalHistory = 11,
        AutoResolve_Remote_RemoteMods = 12,
        AutoResolve_Local_SameHistory = 13,
        AutoResolve_None_ConflictingHistory = 14,
        AutoResolve_Local_GreaterSaveCount = 15,
        AutoResolve_Remote_GreaterSaveCount = 16,
        AutoResolve_None_MissingKeys = 17,
        ManualResolve = 18
    }
    
    public eDebugResultCode DebugResultCode = eDebugResultCode.None;
}
