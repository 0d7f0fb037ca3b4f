using System.Collections.Generic;
using Wellezo.Core.UnityUtil;

/// <summary>
/// The game manager's side of a visit: another player's city is given to the registered components
/// as if it were the player's own (those that keep a visited city apart get it through
/// IVisitBlobCallbacks.RestoreOnVisit), and nothing is saved over the player's blob meanwhile (see
/// SVVisitModeManager, which brings home back through LoadUserBlob).
/// </summary>
public partial class SVGameManager
{
	/// <summary>
	/// Gives the registered components the saved data in the contents of another player's user blob,
	/// as LoadUserBlob does with the player's own. False when it holds no city.
	/// </summary>
	public bool LoadVisitedUserBlob(string contents)
	{
		Dictionary<string, object> blob = Json.Deserialize(contents) as Dictionary<string, object>;
		Dictionary<string, object> components = blob == null ? null : WellezoUtil.GetDictionary(blob, kComponentsKey);
		if (components == null)
		{
			return false;
		}
		_pendingComponentData = components;
		foreach (IUserBlobCallbacks2 component in _registered)
		{
			_waitingForRestore.Add(component);
		}
		RestorePendingComponents();
		return true;
	}
}
