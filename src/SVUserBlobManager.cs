using UnityEngine;

/// <summary>
/// The startup's handle on the user blob (added first by CityMobileStartup): saves asked for
/// through it go to SVGameManager's save, and CloudSyncNow writes the blob and syncs it with the
/// cloud at once instead of waiting for the next pause.
/// </summary>
public class SVUserBlobManager : MonoBehaviour
{
	private void Awake()
	{
		// Makes sure the blob's keeper exists before the managers that register with it wake.
		SVGameManager manager = SVGameManager.Instance;
	}

	public static void RequestSaveUserBlob()
	{
		SVGameManager.RequestSaveUserBlob();
	}

	/// <summary>Writes the blob now and hands it to cloud sync.</summary>
	public static void CloudSyncNow()
	{
		SVGameManager.Instance.SaveImmediate();
	}
}
