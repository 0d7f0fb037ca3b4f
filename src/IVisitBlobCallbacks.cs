using System.Collections.Generic;

/// <summary>
/// Restores state from another player's saved city while visiting it.
/// </summary>
public interface IVisitBlobCallbacks
{
	void RestoreOnVisit(Dictionary<string, object> membersAndValues);
}
