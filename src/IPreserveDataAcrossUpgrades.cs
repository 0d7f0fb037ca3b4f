using System.Collections.Generic;

/// <summary>
/// A component whose saved data is carried from a building to the building that replaces it on
/// upgrade.
/// </summary>
public interface IPreserveDataAcrossUpgrades
{
	BlobSaveDictionary GetBlobDataToSaveBeforeUpgrade();

	void RestoreFromBlobDataAfterUpgrade(Dictionary<string, object> membersAndValues);
}
