using System.Collections.Generic;

/// <summary>
/// The blob storage calls cloud sync makes, so that it can be given another storage. Blobs are
/// kept per player and blob type, each with a CAS token that changes on every write. Replies go
/// to the handlers; see MobileStorageManager for their shape.
/// </summary>
public interface IMobileStorageManager
{
	/// <summary>
	/// The CAS token last seen for this player's blob (from any reply), or an empty string.
	/// </summary>
	string GetCAS(string playerId, string blobType);

	void GetRemoteCAS(string blobType, string playerId, MobileStorageOpSuccessHandler successHandler, MobileStorageOpErrorHandler errorHandler);

	void GetBlob(string blobType, string playerId, MobileStorageOpSuccessHandler successHandler, MobileStorageOpErrorHandler errorHandler, Dictionary<string, string> customHeaders = null);

	void SaveBlob(string blobType, string blob, string playerId, MobileStorageOpSuccessHandler successHandler, MobileStorageOpErrorHandler errorHandler, Dictionary<string, string> extraHeaders = null);

	void CreateBlob(string blobType, string blob, string playerId, MobileStorageOpSuccessHandler successHandler, MobileStorageOpErrorHandler errorHandler);
}
