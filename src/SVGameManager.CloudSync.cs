using System;

/// <summary>
/// The game manager's cloud side: the cloud sync the startup hands over, which uploads the
/// stored user blob and makes the cloud-sync metadata of each save.
/// </summary>
public partial class SVGameManager
{
	private SVCloudSyncV3 _cloudSync;
	private bool _cloudSyncRunning;

	public void InitCloudSync(SVCloudSyncV3 cloudSync)
	{
		_cloudSync = cloudSync;
	}

	partial void UploadToCloud(Action onDone, ref bool started)
	{
		if (_cloudSync == null || !_cloudSync.IsEnabled || _cloudSyncRunning)
		{
			return;
		}
		SVBlobIO blob = new SVBlobIO(kUserBlobName, true);
		blob.ReadContentsFromLocalStorageImmediate(false);
		if (blob.CompressedContents == null)
		{
			return;
		}
		started = true;
		_cloudSyncRunning = true;
		_cloudSync.Upload(Convert.ToBase64String(blob.CompressedContents), delegate(SVCloudSyncV3.SyncResult result)
		{
			_cloudSyncRunning = false;
			if (onDone != null)
			{
				onDone();
			}
		});
	}

	partial void CreateCloudSyncBlobInfo(ref SVCloudSyncV3BlobInfo info)
	{
		if (_cloudSync != null)
		{
			info = _cloudSync.CreateCloudSyncBlobInfo();
		}
	}
}
