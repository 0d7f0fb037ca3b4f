/// <summary>
/// A blob kept on the device: its text (Contents) and the compressed bytes that are stored and
/// sent (CompressedContents). The base of the immediate and coroutine storages.
/// </summary>
public interface ISVLocalBlobStorage
{
	string Contents { get; set; }
	byte[] CompressedContents { get; set; }

	/// <summary>True while nothing has been stored under this blob's name.</summary>
	bool IsNew();

	/// <summary>True when a stored blob exists and can be read back.</summary>
	bool IsValid();

	/// <summary>Reads the stored blob and fills both Contents and CompressedContents.</summary>
	void ReadContentsFromLocalStorageImmediate();

	string Decompress(byte[] compressed);
}
