/// <summary>
/// Decides which of two differing copies of the saved blob to keep, the local or the remote, and
/// reports the choice through callback.
/// </summary>
public interface ISVCloudSyncConflictResolver
{
	void ResolveConflict(byte[] localCompressedBlob, byte[] remoteCompressedBlob, SVCloudSyncV3.CreateCloudSyncBlobInfoHandler createCloudSyncFunc, SVCloudSyncV3.ResolveConflictHandler callback);
}
