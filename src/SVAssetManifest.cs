using System.Collections.Generic;

/// <summary>
/// The list of downloaded content files (DLC) the asset manager has loaded, and when that content
/// was built.
/// </summary>
public class SVAssetManifest
{
	/// <summary>
	/// Build time of the content, in ticks.
	/// </summary>
	public long BuildTime;

	/// <summary>
	/// The content's file names, without their hash suffixes.
	/// </summary>
	public List<string> AllFilesWithoutHashes = new List<string>();
}
